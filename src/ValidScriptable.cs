using System;
using UnityEngine;

public abstract class ValidScriptable : ScriptableObject
{
    protected static T[] Load<T>(string path)
        where T : UnityEngine.Object
    {
        T[] arr = null;
        // Resources.LoadAll returns all assets of type T under the given Resources path.
        if (arr == null)
        {
            arr = Resources.LoadAll<T>(path);
        }

        return arr;
    }
}
