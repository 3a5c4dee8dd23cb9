using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Random picks over sequences. They draw from UnityEngine.Random, so a seed set there repeats them.
/// </summary>
public static class CollectionsHelper
{
    /// <summary>A shuffled copy (Fisher-Yates).</summary>
    public static List<T> Shuffle<T>(this IEnumerable<T> src)
    {
        var list = src.ToList();
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            var t = list[i];
            list[i] = list[j];
            list[j] = t;
        }
        return list;
    }

    /// <summary>Throws on an empty sequence.</summary>
    public static T RandomElement<T>(this IEnumerable<T> src)
    {
        var list = src.ToList();
        if (list.Count == 0)
            throw new InvalidOperationException("Sequence contains no elements");
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    /// <summary>Picks by its own seed and advances it, so the picks repeat for a seed.</summary>
    public static T RandomElement<T>(this IEnumerable<T> src, ref int seed)
    {
        var list = src.ToList();
        if (list.Count == 0)
            throw new InvalidOperationException("Sequence contains no elements");
        var r = new Random(seed);
        seed = r.Next();
        return list[r.Next(list.Count)];
    }

    public static T RandomElementOrDefault<T>(this IEnumerable<T> src)
    {
        var list = src.ToList();
        return list.Count == 0 ? default(T) : list[UnityEngine.Random.Range(0, list.Count)];
    }
}
