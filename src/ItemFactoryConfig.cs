/*
 * A ScriptableObject loaded lazily from Resources under "itemFactoryConfig". It holds the item
 * prefab list and maps an item type to its prefab and to that prefab's sprite and shadow.
 */
using System.Linq;
using UnityEngine;

public class ItemFactoryConfig : ScriptableObject {
	private static ItemFactoryConfig instance;

	public static ItemFactoryConfig Instance {
		get {
			if (instance == null) instance = Resources.Load<ItemFactoryConfig>("itemFactoryConfig");
			return instance;
		}
	}

	public GameObject[] prefabs;
	public Material simpleAdditiveMaterial;
	public HiddenObject[] hiddenObjects;

	public GameObject GetPrefab(ItemType type, bool spawnDrop = true, bool forIce = false) {
		// Returns the first prefab whose AbstractItem has the requested type, or null; the two
		// flags do not affect the lookup.
		var prefab = prefabs.FirstOrDefault(i => GlobalCacheFinder.GetComponentCached<AbstractItem>(i).type == type);

		if (prefab == null) return null;
		return prefab;
	}

	public Sprite GetSprite(ItemType type) {
		// Any failure along the chain, such as no prefab for the type, yields null instead of an
		// exception.
		try {
			return GlobalCacheFinder.GetComponentCached<AbstractItem>(GetPrefab(type)).selfSprite.sprite;
		} catch {
			return null;
		}
	}

	public Sprite GetShadow(ItemType type) {
		try {
			return GlobalCacheFinder.GetComponentCached<AbstractItem>(GetPrefab(type)).shadowSprite.sprite;
		} catch {
			return null;
		}
	}

	/// <summary>
	/// Runs in the editor, so null slots never stay in prefabs and the type lookup can read each
	/// entry's component.
	/// </summary>
	private void OnValidate() {
		//Remove empty items from prefabs
		prefabs = prefabs.Where(i => i != null).ToArray();
	}
}
