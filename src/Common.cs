/*
 * Returns the first existing component of type T, or creates a named object with T kept across
 * scene loads.
 */
using UnityEngine;

public class Common : MonoBehaviour
{
    public static T CreateSingleton<T>(string name) where T : Component
    {
        T me = FindObjectOfType(typeof(T)) as T;
        if (me == null)
        {
            GameObject singleton_obj = new GameObject(name);
            me = singleton_obj.AddComponent<T>();
            DontDestroyOnLoad(me);
        }
        return me;
    }
}
