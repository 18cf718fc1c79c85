/// <summary>
/// Board shapes, columns then rows: MAP_34 is 3 wide and 4 high. StageData.map_type holds the value.
/// </summary>
public enum MapType
{
    MAP_33,
    MAP_34,
    MAP_43,
    MAP_44,
    MAP_45,
    MAP_54,
    MAP_55
}
