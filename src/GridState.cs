/*
 * Holds a level's grid as a list of GridStatePage children built from the LevelDescriptor,
 * exposing only the current page as a 10 by 10 cell grid. Assigning descriptor reloads it: pages
 * are cleaned, rebuilt, the last one is shown, item pools are prewarmed, and GridLoop restarts.
 * Enumerating the component yields the current page's non-null cells row by row, and items maps
 * those to occupied items. Every page switch goes through SetPage. It resets touch tracking,
 * reinitialises HiddenSystem, broadcasts PageChanged and starts a scroll that moves the current
 * page to the local origin.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using ItemsEnumerable = GridState.ItemsEnumerable;

public class GridState : MonoBehaviour, IEnumerable<Cell> {

	public Cell lastTouched;
	public Cell prevLastTouched;

	[SerializeField]
	private LevelDescriptor _descriptor;
    GridLoop gridLoop;
    ItemsEnumerable _items;
	
    HiddenSystem hiddenSystem;
    ItemFactory itemFactory;
	ItemCoverFactory itemCoverFactory;	
	int cnt;

	public List<GridStatePage> pages; 

	/// <summary>
	/// Hides Component.transform, so code here that uses transform (PushItem, collecting, the
	/// scroll coroutines) acts on the current page. Load uses base.transform to parent pages to the
	/// grid object itself.
	/// </summary>
	public Transform transform {
		get {
			if (pages.Count <= page)
				return gameObject.transform;
			return curPage.transform;
		}
	}
	public int page { get; private set; }
	public static bool botMode;

	public GridStatePage curPage {
		get {
			return pages[page];
		}
	}

	public LevelDescriptor.PageDescriptor currentPageDescriptor {
		get { return descriptor.pages[page]; }
	}

	public bool isTargetType(ItemType type) {
		return descriptor.target.Where(t => t.itemType == type).Any();
	}

	int getItemState(AbstractItem item) {
		return item != null && item is ItemWithState ? ((ItemWithState)item).state : -1;
	}
	/// <summary>
	/// Null or stateless items count as matching any state.
	/// </summary>
	bool isSameStateItem(AbstractItem item, int state) {
		return item == null ||
				!(item is ItemWithState) || ((ItemWithState)item).state == state;
	}

	/// <summary>
	/// this.Count() measures the current page, so each of the four types starts at a quarter of its
	/// cells (80 cells gives 20). Per page, it tallies types held by opaque containers with a
	/// specific content type, and every type after the first in each item's ThisWithNext. A type's
	/// count becomes max(existing + cnt, page tally), so the busiest page wins rather than pages
	/// adding up.
	/// </summary>
	public void Warming() {
		var counts = new Dictionary<ItemType, int>();
		counts[ItemType.FLAPPER] = this.Count()/4;
		counts[ItemType.CROSS] = this.Count()/4;
		counts[ItemType.FLYER] = this.Count()/4;
		counts[ItemType.BOMB] = this.Count()/4;
		foreach (var page in pages) {
			var tmp = new Dictionary<ItemType, int>();
			foreach (var item in page.Select(i => i.item).Where(i => i != null)) {
				if (item is ContainerItem && !((ContainerItem)item).transparent && ((ContainerItem)item).containedType != ItemType.ANY) {
					var t = ((ContainerItem)item).containedType;
					tmp[t] = (tmp.ContainsKey(t) ? tmp[t] : 0) + 1;
				}
                foreach (var t in item.type.ThisWithNext().Skip(1)) {
                    tmp[t] = (tmp.ContainsKey(t) ? tmp[t] : 0) + 1;
                }
			}
			foreach (var p in tmp) {
				counts[p.Key] = Mathf.Max((counts.ContainsKey(p.Key) ? counts[p.Key] : 0) + cnt, p.Value);
			}
		}
        // Capped spawns add their max for each related type.
        foreach (var spawn in descriptor.spawn.Where(i => i.max < uint.MaxValue)) {
            foreach (var type in spawn.itemType.ThisWithNext()) {
                counts[type] = (counts.ContainsKey(type) ? counts[type] : 0) + (int)spawn.max;
            }
        }
        foreach (var spawn in descriptor.spawn.Where(i => i.max == uint.MaxValue)) {
            // Example: largest page 81 cells with 3 unlimited spawns gives 81/2=40 each. One or
            // two unlimited spawns give 81.
            var need = pages.Select(i => i.Count()).Max() / Mathf.Max(1, descriptor.spawn.Where(i => i.max == uint.MaxValue).Count() - 1);
            foreach (var type in spawn.itemType.ThisWithNext()) {
                counts[type] = (counts.ContainsKey(type) ? counts[type] : 0) + need;
            }
        }
        foreach (var p in counts.AsEnumerable()) {
            var item = GlobalCacheFinder.GetComponentCached<AbstractItem>(itemFactory.GetPrefab(p.Key, true));
            item.Warm(p.Value);
        }
	}

    public LevelDescriptor descriptor {
        get { return _descriptor; }
        set {
            _descriptor = value;
            Reload();
        }
	}

	public IEnumerable<AbstractItem> items {
		get { return _items; }
	}

	public bool idle {
		get {
			foreach (var item in items) {
				if (!item.idle) {
					return false;
				}
			}
			return true;
		}
	}
	
	/// <summary>
	/// Rows i and columns j both run 0 to 9 through the indexer, so the cells come from the page's
	/// scrolled view.
	/// </summary>
	public IEnumerator<Cell> GetEnumerator() {
		if (pages.Count <= page)
			yield break;

		for (int i = 0; i < 10; i++) {
			for (int j = 0; j < 10; j++) {
				if (this[i, j] != null)
					yield return this[i, j];
			}
		}
	}
	
	IEnumerator IEnumerable.GetEnumerator() {
		return GetEnumerator();
	}

	/// <summary>
	/// Walks items in random order and replaces the first matchable item whose descriptor cell has
	/// no fixed item and no cover. The new item takes its position and cell, and the old one goes
	/// back to its pool. If none qualifies, the type is queued in itemFactory.itemsToSpawn.
	/// </summary>
	public void PushItem(ItemType item) {
		foreach (var a in CollectionsHelper.Shuffle(items)) {
			if (!(a is MatchableItem))
				continue;
			var d = descriptor[page, a.cell.row, a.cell.column];
			if (d.item != ItemType.ANY || d.itemCover != ItemCoverType.NONE)
				continue;
			var orb = itemFactory.Create(item);
			orb.transform.parent = transform;
			orb.transform.localPosition = a.cell.transform.localPosition;
			orb.cell = a.cell;
			a.PoolRelease();
			return;
		}
		itemFactory.itemsToSpawn.Add(item);
	}

	public class ItemsEnumerable : IEnumerable<AbstractItem> {
		private readonly GridState parent;

		public ItemsEnumerable(GridState parent) {
			this.parent = parent;
		}

		public IEnumerator<AbstractItem> GetEnumerator() {
			foreach (var cell in parent) {
				// Uses Unity's object truth test, so destroyed items are skipped as well as null
				// ones.
				if (cell.item)
					yield return cell.item;
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}

	void Awake() {
		itemCoverFactory = GlobalCacheFinder.FindObjectOfType<ItemCoverFactory>();
		itemFactory = GlobalCacheFinder.FindObjectOfType<ItemFactory>();
		gridLoop = GetComponent<GridLoop>();
		hiddenSystem = GetComponent<HiddenSystem>();
		pages = new List<GridStatePage>();
		 
		_items = new GridState.ItemsEnumerable(this);
		Broadcaster.Subscribe(gameObject, new[] { "SavedNewGridState" });
    }

    void Reload() {
        Clean();
        Load();
    }

	/// <summary>
	/// page is set to i before pc.Load, so anything reading page during building sees the page
	/// being built. Pages sit 11 units apart, so page 2 starts at x=22.
	/// </summary>
	void Load() {
        gridLoop.Stop();
        itemFactory.spawn = descriptor.spawn;
		GC.Collect();
        Clean();

		for (int i = 0; i < descriptor.pages.Length; i++) {
			var p = new GameObject("page" + i);
			p.transform.SetParent(base.transform, false);
			var pc = p.AddComponent<GridStatePage>();
            pages.Add(pc);
			page = i;
			pc.Load(i, descriptor);
            p.SetActive(false);
			p.transform.localPosition = Vector3.zero;
			p.transform.localPosition = Vector3.right * 11 * i;
		}
        // The last page is shown first and snapped into place with a fast scroll.
        SetPage(pages.Count-1, true);
		foreach (var item in this) {
			item.cellCover.CoverChanged();
		}
		Warming();
        gridLoop.Run();
    }

	/// <summary>
	/// Destroy takes effect at the end of the frame, while the list is emptied immediately.
	/// </summary>
	public void Clean() {
		foreach (var page in pages) {
			page.Clean();
			Destroy(page.gameObject);
		}
		pages.Clear();
	}

	/// <summary>
	/// Precondition: page n must exist and contain at least one cell, because First() throws on an
	/// empty page.
	/// </summary>
	void SetPage(int n, bool fast, Action onComplete = null) {
        page = n;
		pages[n].gameObject.SetActive(true);
		lastTouched = curPage.First();
		prevLastTouched = lastTouched;

        hiddenSystem.Init(descriptor.pages[page]);
        StartCoroutine(ScrollToCurrentPage(fast, onComplete));
        Broadcaster.Broadcast("PageChanged");
	}

    void DeactivateOtherPages() {
        for (int i = 0; i < pages.Count; i++) {
            pages[i].gameObject.SetActive(i == page);
        }
    }

	/// <summary>
	/// Eases the current page to local zero with sin(π/2·t) over one second. Each frame the other
	/// pages are shifted by the same world delta, so their spacing is kept. Example: making page 1
	/// at x=11 current slides it to 0 and page 0 from 0 to -11. Other pages are then deactivated
	/// and onComplete runs.
	/// </summary>
	IEnumerator ScrollToCurrentPage(bool fast, Action onComplete = null) {
		var targetPos = Vector3.zero;
		var startPos = transform.localPosition;
		if (!fast) {
			float duration = 1;
			for (float f = 0; f < duration; f += Time.deltaTime) {
				var t = f / duration;
				t = Mathf.Sin(Mathf.PI / 2 * t);
				Vector3 oldPos = transform.position;
				transform.localPosition = Vector3.Lerp(startPos, targetPos, t);
                for (int i = 0; i < pages.Count; i++) {
                    if (page == i)
                        continue;
                    pages[i].transform.position -= oldPos;
                    pages[i].transform.position += transform.position;
                }
                yield return null;

			}
		}
        Vector3 oldPos2 = transform.position;
		transform.localPosition = targetPos;
        for (int i = 0; i < pages.Count; i++) {
            if (page == i)
                continue;
            pages[i].transform.position -= oldPos2;
            pages[i].transform.position += transform.position;
        }

        DeactivateOtherPages();
        if (onComplete != null)
			onComplete();
	}

	public IEnumerator ScrollPages(int from, int to) {
		if (from < 0 || from >= pages.Count || to < 0 || to >= pages.Count || from == to)
			yield break;

		var pagesStart = new Vector3[pages.Count];
	    // Start positions are captured before SetPage. Its fast scroll finishes immediately and
	    // snaps the pages, and the loop below then drives every page from these captured
	    // positions. The target page therefore ends where the from page started; from 0 to 2 at 0,
	    // 11 and 22 shifts all pages by -22 over two seconds.
	    var pageDist = -(pages[to].transform.localPosition - pages[from].transform.localPosition);
		for (int i = 0; i < pages.Count; i++)
			pagesStart[i] = pages[i].transform.localPosition;
        SetPage(to, true);

		// The fast scroll inside SetPage deactivated the other pages, so all are shown again for
		// the slide.
		for (int i = 0; i < pages.Count; i++) 
			pages[i].gameObject.SetActive(true);

		// Duration in seconds equals the page difference, in either direction.
		float timeout = Mathf.Abs(from - to);

		for (float f = 0; f < timeout; f += Time.deltaTime) {
			var t = Mathf.Sin(Mathf.PI/2 * f / timeout);
			for (int i = 0; i < pages.Count; i++) {
				pages[i].transform.localPosition = pagesStart[i] + t * pageDist;
			}

			yield return null;
		}

		for (int i = 0; i < pages.Count; i++) {
			pages[i].transform.localPosition = pagesStart[i] + pageDist;
			pages[i].gameObject.SetActive(page == i);
		}
    }

    /// <summary>
    /// Runs the given coroutine to completion, then decrements cnt, which Warming adds to each
    /// type's count.
    /// </summary>
    IEnumerator WaitAndDecCounter(IEnumerator coroutine) {
        yield return coroutine;
        cnt--;
    }

    public bool collecting {
		get {
			// Checks only direct children of the current page for an AbstractItem marked
			// collected.
			return transform.OfType<Transform>()
				.Select(i => GlobalCacheFinder.GetComponentCached<AbstractItem>(i.gameObject))
				.Where(i => i != null)
				.Any(i => i.collected);
		}
	}

    /// <summary>
    /// A next page must exist, since SetPage indexes pages directly. This enumerator ends at once,
    /// so completion is reported only through onComplete.
    /// </summary>
    public IEnumerator NextPage(Action onComplete = null) {
        SetPage(page + 1, false, onComplete);
        yield break;
	}

    public Cell this[int i, int j] {
        get {
			if (pages.Count <= page)
				return null;
            // Out-of-range indices return null instead of throwing, which lets neighbour lookups
            // run off the edge safely.
            if (i < 0 || i >= 10 || j < 0 || j >= 10)
                return null;
			return curPage.GetScrolledCell(i, j);
        }
    }
}
