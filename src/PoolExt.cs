/*
 * Extension methods that forward to Pool, returning null or doing nothing when the component or
 * GameObject is null. A destroyed Unity object also compares equal to null here. Callers can
 * therefore release, fetch or warm pooled objects without their own checks.
 */
using UnityEngine;

public static class PoolExt
{
	public static void PoolRelease(this Component c)
	{
		if (c == null)
		{
			return;
		}
        PoolRelease(c.gameObject);
    }

    public static void PoolRelease(this GameObject c)
    {
        if (c == null)
        {
            return;
        }
        Pool.Release(c);
    }

	public static T PoolGetOrCreate<T>(this T prefab)
		where T : Component
	{
		if (prefab == null)
		{
			return null;
		}
		// Fetches or creates the prefab's GameObject, then returns its component of type T.
		return prefab.gameObject.PoolGetOrCreate().GetComponentCached<T>();
    }
	public static GameObject PoolGetOrCreate(this GameObject prefab)
	{
        if (prefab == null)
        {
            return null;
        }
        return Pool.GetOrCreate(prefab.gameObject);
	}

	public static void PoolWarm(this Component prefab, int cnt)
	{
		if (prefab == null)
		{
			return;
		}
		prefab.gameObject.PoolWarm(cnt);
	}
	public static void PoolWarm(this GameObject prefab, int cnt)
	{
		if (prefab == null)
		{
			return;
		}
		Pool.Warm(prefab.gameObject, cnt);
	}
}
