/*
 * Lets Unity's JsonUtility read and write top-level JSON arrays by wrapping the array in an object
 * with a single "content" field on the way in and stripping that wrapper on the way out.
 */
using UnityEngine;
public static class JsonArrayUtility
{
    [System.Serializable]
    public class Container<T>
    {
        public T[] content;
    }

    public static T[] FromJson<T>(this string json)
    {
        json = "{\"content\":" + json + "}";
        Container<T> wrapper = JsonUtility.FromJson<Container<T>>(json);
        return wrapper.content;
    }

    public static string ToJson<T>(this T[] arr)
    {
        if (arr == null) return null;
        if (arr.Length == 0) return "[]";
        string wrappedJson = JsonUtility.ToJson(new Container<T> { content = arr});   // i.e. "{"content":[{"id":1},{"id":2}]}"
        // Keeps everything after the first colon, so "{"content":[...]}" becomes "[...]}"; the
        // next line then drops the closing brace.
        wrappedJson = wrappedJson.Split(new[] {':'}, 2)[1];
        wrappedJson = wrappedJson.Substring(0, wrappedJson.Length - 1);
        return wrappedJson.Trim();
    }
}
