/*
 * Base for config assets; Load returns every T asset under a Resources path.
 */
using System;
using UnityEngine;

public abstract class ValidScriptable : ScriptableObject
{
    protected static T[] Load<T>(string path)
        where T : UnityEngine.Object
    {
        return Resources.LoadAll<T>(path);
    }
}
