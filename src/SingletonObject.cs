using UnityEngine;
using System.Linq;

/// <summary>
/// Keeps only the first GameObject with a given name alive across scene loads and registers its
/// components with GlobalCacheFinder.
/// </summary>
public class SingletonObject: MonoBehaviour
{
    void Awake()
    {
        // If there is more than one instance, destroy the extra.
        if (FindObjectsOfType<GameObject>().Where(i => i.name.Equals(name)).Count() > 1)
        {
            Destroy(gameObject);
        }
        else
        {
            DontDestroyOnLoad(gameObject);
            foreach (var m in GetComponents<MonoBehaviour>())
            {
                if (m != null)
                    GlobalCacheFinder.FindObjectOfType(m.GetType());
            }
        }
    }
}
