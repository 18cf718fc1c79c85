/*
 * Serializable stage record: number, move count, map type code and tile data string.
 */
using UnityEngine;

[System.Serializable]
public class StageData
{
    public int stageNum;
    public int moveCount;
    public int map_type;
    public string data;
}
