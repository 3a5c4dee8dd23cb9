/*
 * Chooses and builds grid items. Create takes a prefab from the pool, or instantiates it if the
 * pool gives none, parents it under the grid's GridState and broadcasts "Reused" to it. When
 * ItemType.ANY is asked for, GetRandomItemType first drains the itemsToSpawn queue. Once the queue
 * is empty, it makes a weighted random pick among the level's spawn descriptors, filtered by
 * context and by how many matching items are already on the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>Spawn items</summary>
public class ItemFactory : MonoBehaviour {
	/// <summary>
	/// Spawn rules the random pick draws from; each entry has an item type, a weight, min and max
	/// counts, and a deepCheck flag.
	/// </summary>
	[ReadOnly] public LevelDescriptor.SpawnDescriptor[] spawn;
	/// <summary>
	/// First-in, first-out queue of forced types that ANY requests use before any random pick.
	/// </summary>
	public readonly List<ItemType> itemsToSpawn = new List<ItemType>();

	private GameObject[] prefabs {
		get { return ItemFactoryConfig.Instance.prefabs; }
	}
	private GridState _state;
	private GridState state {
		get {
			// Looked up once and cached on first use.
			if (_state == null) _state = GlobalCacheFinder.FindObjectOfType<GridState>();
			return _state;
		}
	}

	public GameObject GetPrefab(ItemType type, bool spawnDrop = true, bool forIce = false) {
		// The visible/ice flags passed to Create arrive here as spawnDrop/forIce and only steer
		// the random pick.
		if (type == ItemType.ANY) type = GetRandomItemType(spawnDrop, forIce);
		return ItemFactoryConfig.Instance.GetPrefab(type);
	}

	public AbstractItem Create(GameObject prefab) {
		var item = PoolExt.PoolGetOrCreate(GlobalCacheFinder.GetComponentCached<AbstractItem>(prefab));
		// Falls back to a fresh instance when the pool returns null.
		if (item == null) item = GlobalCacheFinder.GetComponentCached<AbstractItem>(Instantiate(prefab));
		item.transform.parent = state.transform;
		Broadcaster.Broadcast("Reused", null, item.gameObject);
		return item;
	}

	public AbstractItem Create(ItemType type, bool visible = true, bool ice = false) {
		var prefab = GetPrefab(type, visible, ice);
		return Create(prefab);
	}

	private static System.Random random = new System.Random();
	private ItemType GetRandomItemType(bool spawnDrop, bool forCover) {
		if (itemsToSpawn.Count > 0) {
			var result = itemsToSpawn[0];
			itemsToSpawn.RemoveAt(0);
			return result;
		}

		// Keeps only types with an ItemWithCover prefab when forCover is set, drops types with a
		// DropdownItem prefab when spawnDrop is false, and excludes PIGNATA while HeroMode is
		// activated.
		var filteredByContext = spawn
			.Where(i => !forCover || prefabs.Select(GlobalCacheFinder.GetComponentCached<AbstractItem>).OfType<ItemWithCover>().Any(j => j.type == i.itemType))
			.Where(i => spawnDrop || !prefabs.Select(GlobalCacheFinder.GetComponentCached<AbstractItem>).OfType<DropdownItem>().Any(j => j.type == i.itemType))
			.Where(i => i.itemType != ItemType.PIGNATA || !GlobalCacheFinder.FindObjectOfType<HeroMode>().activated);

		// Counts items already on the grid for each descriptor; with deepCheck, a container counts
		// by its contained type, matched through ThisWithNext.
		var counts = filteredByContext
			.ToDictionary(i => i, i => (uint) state.items.Where(it => i.deepCheck ? (it is ContainerItem ? ((ContainerItem) it).containedType : it.type).ThisWithNext().Contains(i.itemType) : it.type == i.itemType).Count());
		// If any descriptor is below its minimum, only those below their minimum stay candidates;
		// every candidate must also be below its maximum.
		var minOccured = counts.Where(p => p.Key.min > p.Value).Any();

		var filteredByMinMax = filteredByContext
			.Where(sd => !minOccured || sd.min > counts[sd])
			.Where(sd => sd.max > counts[sd]);

		var sorted = filteredByMinMax.OrderBy(i => random.Next());
		var weight = (int) sorted.Sum(i => i.weight);
		// No candidates, or all with zero weight, gives NONE.
		if (weight == 0) return ItemType.NONE;

		// Roulette pick: with weights 3 and 1 (total 4) and a roll of 2, the first entry takes
		// 2-3=-1 and is chosen; a roll of 3 passes the first entry (3-3=0) and picks the second.
		weight = random.Next() % weight;
		var spawnDescriptor = sorted.OrderBy(i => random.Next()).First(sd => {
			weight -= (int) sd.weight;
			return weight < 0;
		});
		return spawnDescriptor != null ? spawnDescriptor.itemType : ItemType.NONE;
	}
}
