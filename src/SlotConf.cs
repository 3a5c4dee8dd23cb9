/*
 * Keeps named slots, each a transform with an optional default prefab and skin. It resets slots to
 * their defaults and places objects into them, and it works in the editor too.
 */
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
public class SlotConf : MonoBehaviour
{
    [System.Serializable]
    public class Slot
    {
        public string name;
        public Transform transform;
        public GameObject DefaultPrefab;
        public string DefaultSkinName;
    }

    public Slot[] slots;

    void Awake()
    {
        // In edit mode, Awake leaves the slots as they are.
        if (Application.isPlaying)
        {
            SetupDefaults();
        }
    }

    public void SetupDefaults()
    {
        foreach (var i in slots)
        {
            SetupDefault(i);
        }
    }

    static void SetupDefault(Slot s)
    {
        // Children are copied to an array first; in play mode they go back to the pool, and in the
        // editor they are destroyed at once.
        foreach (var i in s.transform.OfType<Transform>().ToArray())
        {
            if (Application.isPlaying)
            {
                i.gameObject.PoolRelease();
            }
            else
            {
                DestroyImmediate(i.gameObject);
            }
        }
        var prefab = s.DefaultPrefab;
        var skin = s.DefaultSkinName;
        if (prefab != null)
        {
            var spawned = prefab.PoolGetOrCreate();
            spawned.transform.SetParent(s.transform, false);
            if (!string.IsNullOrEmpty(skin))
            {
                var skinConf = spawned.GetComponentCached<SkinConf>();
                if (skinConf != null)
                {
                    skinConf.ApplySkin(skin);
                }
            }
        }
    }

    public bool SetupSlot(string slotName, Transform obj, bool destroyIfSlotMissing=true)
    {
        // Uses the first slot with that name. If there is none, obj is released unless
        // destroyIfSlotMissing is false, and false is returned.
        var slot = slots.FirstOrDefault(i => i.name == slotName);
        if (slot == null)
        {
            if (obj != null && destroyIfSlotMissing)
            {
                obj.gameObject.PoolRelease();
            }
            return false;
        }
        // Resetting clears anything placed earlier, so a slot keeps only the last object set into
        // it, next to its default.
        SetupDefault(slot);
        if (obj != null)
        {
            obj.SetParent(slot.transform, false);
        }
        return true;
    }
}
