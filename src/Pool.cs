/*
 * Object pool keyed by prefab. Idle copies sit under an inactive child container of a Pool
 * singleton created on first use. GetOrCreate takes a copy from the prefab's set or instantiates
 * one tagged with a PrefabHolder naming its prefab. Release puts a tagged object back in that set
 * and destroys untagged ones. Warm instantiates enough copies to top the idle set up to a count.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

public class Pool : MonoBehaviour
{
	private Dictionary<GameObject, HashSet<GameObject>> pool = new Dictionary<GameObject, HashSet<GameObject>>();

	private GameObject container;
	private void Awake()
	{
		container = new GameObject("container");
		container.transform.parent = this.transform;
		container.SetActive(false);
	}

    /// <summary>
    /// Returns null for an unknown prefab or an empty set; otherwise it removes whichever member
    /// the HashSet yields first and detaches it, keeping its world position.
    /// </summary>
    internal GameObject Get(GameObject key)
    {
		if (!pool.ContainsKey(key))
		{
			return null;
		}
		var set = pool[key];

		if (set.Count < 1)
		{
			return null;
		}

		var go = set.First();
		set.Remove(go);
		go.transform.SetParent(null,true);
		return go;
	}
    internal void Put(GameObject key, GameObject value)
    {
		if (!pool.ContainsKey(key))
		{
			pool[key] = new HashSet<GameObject>();
		}
		if(value != null)
			value.transform.SetParent(container.transform, false);
		pool[key].Add(value);
	}

	#region static


	/// <summary>
	/// Cleared in OnDestroy, so the next access builds a fresh Pool object.
	/// </summary>
	private static Pool instance = null;
	static Pool Instance
	{
		get
		{
			if(instance == null)
			{
				var go = new GameObject("Pool");
				instance = go.AddComponent<Pool>();
			}
			return instance;
		}
	}

	void OnDestroy()
	{
		instance = null;
	}

	internal static T GetOrCreate<T>(T prefab) 
		where T : Component
	{
		return GetOrCreate(prefab.gameObject).GetComponentCached<T>();
	}

	internal static GameObject GetOrCreate(GameObject prefab)
	{
		var go = Pool.Pull(prefab);


		if (go == null)
		{
			go = GameObject.Instantiate(prefab);

			go.AddComponent<PrefabHolder>().prefab = prefab;
		}

		return go;
	}

	internal static void Release(Component c)
	{
		Release(c.gameObject);
	}
	internal static void Release(GameObject go)
	{
		// Objects that did not come from GetOrCreate or Warm have no holder and are destroyed
		// rather than pooled.
		var holder = go.GetComponentCached<PrefabHolder>();

		if(holder == null)
		{
			Destroy(go);
			return;
		}
		Push(holder.prefab, go);
	}

	private static void Push(GameObject key, GameObject val)
	{
		Instance.Put(key, val);
	}
	private static GameObject Pull(GameObject key)
	{
		return Instance.Get(key);
	}

	internal static void Warm(GameObject prefab, int cnt)
	{
		Instance.StartCoroutine(Instance.Warming(prefab, cnt));
	}

	IEnumerator Warming(GameObject prefab, int cnt)
	{

		if (pool.ContainsKey(prefab))
		{
			var set = pool[prefab];
			// Only idle pooled copies are counted; e.g. Warm(prefab, 10) with 4 idle creates 6,
			// and objects currently in use are not subtracted.
			cnt -= set.Count;
		}

		if (cnt < 1)
		{
			yield break;
		}

		var aditional = new List<GameObject>();
		for (int k = 0;k < cnt; k++)
		{
			var go = GameObject.Instantiate(prefab);
			go.AddComponent<PrefabHolder>().prefab = prefab;
			aditional.Add(go);
		}
		// New copies stay active in the scene for two frames before Release moves them under the
		// inactive container.
		yield return null;
		yield return null;
		foreach(var go in aditional)
		{
			Release(go);
		}
	}

	public class PrefabHolder : MonoBehaviour
	{
		public GameObject prefab;
	}
	#endregion
}
