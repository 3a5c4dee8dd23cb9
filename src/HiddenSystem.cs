/*
 * Places a page's hidden objects on the grid and collects those whose cells are all uncovered.
 * Init turns the page's per-type counts into a prefab list, and PlaceObjects fits that list by
 * backtracking search. The objects list it fills is what HiddenObject.CanPlace reads to avoid
 * overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;

public class HiddenSystem : MonoBehaviour
{
	[ReadOnly]
	public List<HiddenObject> objects;
	private GridState state;
	private ItemFactory factory;

	private void Awake()
	{
		factory = GlobalCacheFinder.FindObjectOfType<ItemFactory>();
		state = GlobalCacheFinder.FindObjectOfType<GridState>();
		objects = new List<HiddenObject>();
	}

	public void Init(LevelDescriptor.PageDescriptor descriptor)
	{
		foreach (var spObj in objects)
		{
			spObj.PoolRelease();
		}
		objects.Clear();
		var needPlacePrefabs = new List<HiddenObject>();
		// Example: counts {1, 0, 2} give prefab 2, prefab 2, prefab 0, so higher indices are
		// placed first.
		for (int i = descriptor.hiddenObjects.Length - 1; i >= 0; i--)
		{
			if (descriptor.hiddenObjects[i] <= 0)
				continue;
			var item = ItemFactoryConfig.Instance.hiddenObjects[i];
			for (int j = 0; j < descriptor.hiddenObjects[i]; j++)
			{
				needPlacePrefabs.Add(item);
			}
		}
		PlaceObjects(needPlacePrefabs);
	}

	bool PlaceObjects(IEnumerable<HiddenObject> needPlacePrefabs)
	{
		if (!needPlacePrefabs.Any())
			return true;
		var first = needPlacePrefabs.First();
		var target = first.PoolGetOrCreate();
		target.transform.parent = state.transform;
		var shuffledTypes =
			(Enum.GetValues(typeof(HiddenObject.PlacementType)).OfType<HiddenObject.PlacementType>()).Shuffle().ToArray();
		foreach (var r in shuffledTypes)
		{
			// Candidate cells are computed before this object is added, and each is tried in turn.
			// If the remaining prefabs can't be placed, the object is removed and the next cell or
			// rotation is tried.
			var freeCells = state.curPage.Where(c => target.CanPlace(c.row, c.column, r)).Shuffle().ToArray();
			foreach (var cell in freeCells)
			{
				target.Setup(cell.row, cell.column, r);
				objects.Add(target);
				if (PlaceObjects(needPlacePrefabs.Skip(1)))
					return true;
				else
					objects.Remove(target);
			}
		}
		target.PoolRelease();
		return false;
	}

	public bool processAvailable
	{
		get { return objects.Any(i => i.open); }
	}

	public IEnumerator Process()
	{
		var collected = new List<HiddenObject>();
		// i only advances when nothing is removed, since RemoveAt shifts the next object into slot
		// i.
		for (int i = 0; i < objects.Count;)
		{
			var obj = objects[i];
			if (obj.open)
			{
				obj.Collect();
				collected.Add(obj);
				objects.RemoveAt(i);
			}	
			else
			{
				++i;
			}
		}
		yield return new WaitWhile(() => collected.Any(i => i.isActiveAndEnabled));
	}
}
