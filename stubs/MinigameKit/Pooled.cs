// Stands in for the MinigameKit plug-in's pooling helper, Pooled<T>. The game pools prefabs itself
// (PoolExt in the game assembly); this hands on to it, so PoolWarm and PoolRelease see the same
// instances. Without the game loaded it instantiates.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MinigameKit
{
    public static class PoolingExtensions
    {
        static readonly Type gamePool = AppDomain.CurrentDomain.GetAssemblies()
            .Select(a => a.GetType("PoolExt")).FirstOrDefault(t => t != null);
        static readonly HashSet<GameObject> reserved = new HashSet<GameObject>();

        /// <summary>
        /// An instance of prefab from the pool, under parent. The first call for a prefab keeps
        /// reserve instances ready in the pool.
        /// </summary>
        public static T Pooled<T>(this T prefab, Transform parent, int reserve) where T : Component
        {
            GameObject go;
            if (gamePool == null)
                go = UnityEngine.Object.Instantiate(prefab.gameObject);
            else
            {
                if (reserved.Add(prefab.gameObject))
                    Call("PoolWarm", prefab.gameObject, reserve);
                go = (GameObject)Call("PoolGetOrCreate", prefab.gameObject);
            }
            go.transform.SetParent(parent, false);
            return go.GetComponent<T>();
        }

        static object Call(string method, params object[] args)
        {
            return gamePool.GetMethods().First(m => m.Name == method && !m.IsGenericMethodDefinition
                && m.GetParameters()[0].ParameterType == typeof(GameObject)).Invoke(null, args);
        }
    }
}
