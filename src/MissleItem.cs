/*
 * Rocket booster. When collected it may first consume a booster partner, then plays a glow and
 * particle lead-in, then fires pooled Missle objects one every 0.2 s at cells chosen by GetTarget.
 * Each rocket's burst callback damages its cell, may nudge neighbours through ThirdImpact and may
 * create a target star. A flying counter makes Collecting wait for every burst before
 * SilentCollect. The static used list is shared by all instances, so the first fallback stages of
 * target searches skip cells held by rockets still in flight. Target choice favours open goals
 * before blockers and random cells.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MinigameKit;
using UnityEngine;
using mygame;

/// <summary>
/// Pool
/// </summary>
public class MissleItem : BoostItem
{
	public Missle misslesPrefab;
	public SpriteRenderer lighting;
	public GameObject startParticle;
	public int multiplier = 1;
	public int multiplierMatchableCollectedCount;

	static List<Cell> used  = new List<Cell>();

	/// <summary>
	/// Pool reuse: restores a single rocket count and the idle visuals.
	/// </summary>
	public override void Reused()
	{
		base.Reused();

		multiplier = 1;
		startParticle.SetActive(false);
		lighting.enabled = false;

		selfSprite.enabled = true;
		selfSprite.color = Color.white;

		shadowSprite.enabled = true;
		shadowSprite.color = Color.white;
	}

	/// <summary>
	/// Accepts these partners: other rockets, flapper and bomb boosters, or any movable non-booster
	/// item. The type is resolved through its prefab's cached item component.
	/// </summary>
	public override bool IsAccept(ItemType type)
	{
		var parentPrefab = ItemFactoryConfig.Instance.GetPrefab(type);
		var parentItem = GlobalCacheFinder.GetComponentCached<AbstractItem>(parentPrefab);
		return
			parentItem is MissleItem ||
			parentItem is FlapperItem ||
			parentItem is BombItem ||
            (parentItem is MoveableItem && (parentItem as MoveableItem).canMove && !(parentItem is BoostItem));
	}

	protected override IEnumerator Collecting()
	{
		const int widthMultiplier = 1;

		// A booster partner is consumed first and announced as a combo. Only a second rocket of
		// the same type doubles the count.
		AbstractItem pair = curPair;
		if (pair is BoostItem)
		{
			// Two kites fire twice the rockets.
			if (pair.type == type)
			{
				multiplier = 2;
			}
			Broadcaster.SendEvent("ComboCollected", new [] { this, pair }, new GameObject[0]);
			yield return consumePair();
		}

		GetComponent<AircraftMachine>().MovePlot();

		List<Transform> particleTrajectory = new List<Transform>();

		// The glow fades in from alpha 0 to 1 over 0.3 s.
		lighting.enabled = true;
		lighting.color = new Color(1f, 1f, 1f, 0f);
        for (float startT = 0; startT < 0.3; startT += Time.deltaTime)
        {
            lighting.color = new Color(1f, 1f, 1f, startT / 0.3f);
            yield return null;
        }

		// Ten pulses. Each restarts the start particle, holds 0.2 s, then waits until its particle
		// system stops playing.
		for (int i = 0; i < 10; i++)
		{
			startParticle.SetActive(true);
			startParticle.SetActive(false);
            lighting.color = new Color(1f, 1f, 1f, 1f);
			for (float startT = 0; startT < 0.2f; startT += Time.deltaTime)
            {
                yield return null;
            }

			ParticleSystem ps = startParticle.GetComponent<ParticleSystem>();
			if (!ps.isPlaying)
			{
				ps.Play();
			}
			startParticle.SetActive(true);
			while (ps.isPlaying)
			{
				yield return null;
			}
		}
		lighting.enabled = false;

		particleTrajectory.Clear();
		// Gathers trajectory transforms from every child particle system, inactive ones included,
		// and rescales them so they can ride on the rockets.
		foreach (ParticleSystem pps in startParticle.GetComponentsInChildren<ParticleSystem>(true))
		{
			particleTrajectory.AddRange(from i in pps.Trajectory()
										select i.transform);
		}
		foreach (Transform i in particleTrajectory)
		{
			i.SetParent(transform);
			i.localScale = new Vector3(1f, 1f, 1f);
		}

		// Integer division. Multiplier 1 with no counted matchables gives 6/1-1 = 5 rockets; a
		// rocket pair gives 11; a count of 1 gives 6/2-1 = 2.
		int cnt = 6 * multiplier / (multiplierMatchableCollectedCount + 1) - 1;
		bool starCreated = CreateTargetStar(0);
		// Rockets still to burst; the booster leaves, and the board may fall, only after the last one.
		int flying = 0;

		for (int i = 0; i < cnt; ++i)
		{
			var misslePool = GlobalCacheFinder.Find("MisslesPool", true);
			var missle = misslesPrefab.Pooled<Missle>(misslePool.transform, DataLoader.BoostersMap["bomb"]);
			missle.transform.position = transform.position;
			// The trajectory objects move onto each new rocket in turn, so they end up on the last
			// one launched.
			foreach (var i2 in particleTrajectory)
			{
				i2.SetParent(missle.transform);
			}

			Cell t = null;

			// Every rocket after the first also pushes the target's neighbours through
			// ThirdImpact. The first hits only its own cell.
			if (i != 0)
			{
				// The first two rockets search in boosted mode. When a jam goal is open and this
				// booster is not jammed, that mode lets them pick jam-covered cells. A null target
				// ends launching early.
				t = GetTarget(i < widthMultiplier * 2);
				if (t == null)
				{
					break;
				}
                // Reserved until burst, so later searches skip this cell in their used-aware
                // stages.
                used.Add(t);
				missle.Launch(t.transform, delegate
				{
					flying--;
					used.Remove(t);

                    // The burst point is the impulse centre, so neighbours are pushed away from
                    // it.
                    ThirdImpact(t, t.transform.position);
                    // A jammed booster spreads jam to an emptied target before the boost impact.
                    if (t.item == null && jammed)
					{
						t.GiveJam();
					}
					t.BoostImpact(jammed);
					starCreated |= CreateTargetStar();
				},
				delegate
				{
					missle.gameObject.PoolRelease();
				});
			}
			else
			{
				Cell k = GetTarget(i < widthMultiplier * 2);
				if (k == null)
				{
					break;
				}
                used.Add(k);
                missle.Launch(k.transform, delegate
				{
                    flying--;
                    used.Remove(k);

                    if (k.item == null && jammed)
					{
						k.GiveJam();
					}
					k.BoostImpact(jammed);
					starCreated |= CreateTargetStar();
				},
				delegate
				{
					missle.gameObject.PoolRelease();
				});
			}
			// Decremented in the burst callback. The WaitWhile below holds collection until it
			// returns to zero.
			flying++;
			yield return new WaitForSeconds(0.2f);
		}
		yield return new WaitWhile(() => flying > 0);
		SilentCollect(starCreated);
	}

	/// <summary>
	/// Acts only when t is empty or holds an unblocked matchable or booster item. Each orthogonal
	/// neighbour with an item and no wall between gets an impulse pointing away from center and, if
	/// it implements IBoostThirdImpact, that reaction. Passing an impacted set makes a neighbour
	/// shared by several calls react once.
	/// </summary>
	public static void ThirdImpact(Cell t, Vector3 center, HashSet<Cell> impacted = null)
	{
		if (t.item == null || ((t.item is MatchableItem || t.item is BoostItem) && !(t.item as ItemWithCover).blocked))
		{
			for (int i = -1; i <= 1; ++i)
			{
				for (int j = -1; j <= 1; ++j)
				{
					// Of the nine offsets, only the four with |i|+|j| = 1 pass: up, down, left and
					// right.
					if (Mathf.Abs(i) + Mathf.Abs(j) != 1)
					{
						continue;
					}
					var a = GlobalCacheFinder.FindObjectOfType<GridState>()[t.row + i, t.column + j];
					if (a == null || a.item == null)
					{
						continue;
					}
					if (Cell.HasWallBetween(t, a))
					{
						continue;
					}
					if (impacted != null)
					{
						if (impacted.Contains(a))
						{
							continue;
						}
						impacted.Add(a);
					}

				    a.item.impulse = (a.transform.position - center).normalized;
				    if (a.item is IBoostThirdImpact)
				    {
					    (a.item as IBoostThirdImpact).BoostThirdImpact();
				    }
				}
			}
		}
	}

	/// <summary>
	/// Uses the same neighbour rule as ThirdImpact but sets no impulse and keeps no dedupe set,
	/// triggering IBoostSecondImpact instead.
	/// </summary>
	public static void SecondImpact(Cell t)
	{
		if (t.item == null || ((t.item is MatchableItem || t.item is BoostItem) && !(t.item as ItemWithCover).blocked))
		{
			for (int i = -1; i <= 1; ++i)
			{
				for (int j = -1; j <= 1; ++j)
				{
					if (Mathf.Abs(i) + Mathf.Abs(j) != 1)
					{
						continue;
					}
					var a = GlobalCacheFinder.FindObjectOfType<GridState>()[t.row + i, t.column + j];
					if (a == null || a.item == null)
					{
						continue;
					}
					if (Cell.HasWallBetween(t, a))
					{
						continue;
					}
					if (a.item is IBoostSecondImpact)
					{
						(a.item as IBoostSecondImpact).BoostSecondImpact();
					}
				}
			}
		}
	}

	/// <summary>
	/// Tries sources in order, each only if the previous gave null. With a jam goal open it uses
	/// the jam rule; otherwise the goal filter runs for unfinished goals, then all goals. Fallbacks
	/// follow: untargeted blockers, blockers anywhere, any untargeted item, any item, any cell.
	/// items is a lazy query, so each use re-reads the board and used. The stages over
	/// gridState.items and the final cell pick ignore used.
	/// </summary>
	private Cell GetTarget(bool boosted)
	{
        var items = from i in gridState.items
                    where !used.Contains(i.cell)
                    where !i.collected
                    select i;
        Cell target = null;

        var jamGoalOpen = GlobalCacheFinder.FindObjectOfType<Collector>().children.Where(i => i.item == ItemType.JAM && i.collected < i.target).Any();
		if (jamGoalOpen)
		{
		    // With jam open, a jammed booster picks any untargeted cell lacking jam. Otherwise
		    // only boosted searches pick jam-covered cells, and the rest fall through to blockers.
		    target = gridState.Where(i => !used.Contains(i) &&
            (jammed ? i.cover != CellCoverType.JAM : boosted ? i.cover == CellCoverType.JAM : false)).RandomElementOrDefault();
		}
		else
		{
			target = TargetIenumerationFilter(items, true);

            if (target == null)
            {
                target = TargetIenumerationFilter(items, false);
            }
        }

        if (target == null)
        {
			target = items.Where(i => IsBlocker(i)).Select(i => i.cell).RandomElementOrDefault();
		}

        if (target == null)
        {
            target = gridState.items.Where(i => IsBlocker(i)).Select(i => i.cell).RandomElementOrDefault();
        }

		if (target == null)
		{
			target = items.Select(i => i.cell).RandomElementOrDefault();
		}

        if (target == null)
        {
            target = gridState.items.Select(i => i.cell).RandomElementOrDefault();
        }

        if (target == null)
        {
            return gridState.RandomElementOrDefault();
        }

		return target;
	}

    /// <summary>
    /// Breakable and Kinder items, or covered items whose cover currently blocks them.
    /// </summary>
    private bool IsBlocker(AbstractItem i)
    {
        return i != null && (i is BreakableItem || i is KinderItem || (i is ItemWithCover && (i as ItemWithCover).blocked));
    }

    /// <summary>
    /// Returns a cell serving a collection goal, or null. checkCollected true limits goals to those
    /// with collected &lt; target; false uses every goal type. Droppable items themselves are
    /// removed from src.
    /// </summary>
    private Cell TargetIenumerationFilter(IEnumerable<AbstractItem> src, bool checkCollected)
	{
		src = src.Where(i => !(i is DropdownItem));
		var collector = GlobalCacheFinder.FindObjectOfType<Collector>();
		var needCollect = from j in collector.children where !checkCollected || j.collected < j.target select j.item;
        var needCollectDropTypes = from i in needCollect
                                   let parentPrefab = ItemFactoryConfig.Instance.GetPrefab(i)
                                   let item = GlobalCacheFinder.GetComponentCached<AbstractItem>(parentPrefab)
                                   where item is DropdownItem
                                   select i;

        // For droppable goals, a blocked drop on the board is hit directly. Otherwise an
        // impactable item in some drop's fall path is hit, blockers first, ties broken randomly.
        if (needCollectDropTypes.Any())
        {
            var drops = gridState.items.OfType<DropdownItem>().Where(i => needCollectDropTypes.Contains(i.type)).ToArray();
            AbstractItem drop = drops.Where(i => IsBlocker(i)).FirstOrDefault();
            if (drop != null)
            {
                return drop.cell;
            }
            else if (drops.Length > 0)
            {
                drop = src.Where(
                    i => i is IBoostImpact &&
                    drops.Where(d => IsUnder(i, d)).Any()
                ).OrderBy(i => IsBlocker(i) ? 0 : 1).ThenBy(i => UnityEngine.Random.value).FirstOrDefault();
                if (drop != null)
                {
                    return drop.cell;
                }
            }
        }

		// First items whose type's ThisWithNext set meets a goal type, then transparent containers
		// holding such a type.
		var prepare = src.Where(i => i.type.ThisWithNext().Intersect(needCollect).Any());
		var o = prepare.RandomElementOrDefault();
		if (o != null)
		{
			return o.cell;
		}

		var prepare2 = from i in src.OfType<ContainerItem>()
                       where i.transparent
                       where i.containedType.ThisWithNext().Intersect(needCollect).Any()
                       select i as AbstractItem;
		o = prepare2.RandomElementOrDefault();
		if (o != null)
		{
			return o.cell;
		}

		if (needCollect.Contains(ItemType.COOKIE))
		{
			var cookies = from i in src where i.cell.cover == CellCoverType.COOKIE select i;
			o = cookies.RandomElementOrDefault();
			if (o != null)
			{
				return o.cell;
			}
		}

		if (needCollect.Contains (ItemType.DOUBLE_COOKIE))
		{
			var cookies = from i in src where i.cell.cover == CellCoverType.DOUBLE_COOKIE || i.cell.cover == CellCoverType.DOUBLE_COOKIE_BROKEN select i;
			o = cookies.RandomElementOrDefault();
			if (o != null)
			{
				return o.cell;
			}
		}

		// Hidden goal: prefer covered items next to an already opened cell of a hidden object. If
		// none is opened or none borders one, pick covered items that have a covered orthogonal
		// neighbour.
		if (needCollect.Contains(ItemType.HIDDEN1))
		{
            var cords = GlobalCacheFinder.FindObjectOfType<HiddenSystem>().objects.SelectMany(i => i.affectedCells);
			var opened = cords.Where(i => !CellCoverTypeExt.IsCover(i.cover));
			var coverRightOpenInteriorItems = from i in src where CellCoverTypeExt.IsCover(i.cell.cover)
                                                            where opened.Any(j => i.cell.Distance(j) == 1)
                                              select i;
			if (opened.Any() && coverRightOpenInteriorItems.Any())
			{
				o = coverRightOpenInteriorItems.RandomElementOrDefault();
				if (o != null)
				{
					return o.cell;
				}
			}
			else
			{
				var coverItem = from i in src where CellCoverTypeExt.IsCover(i.cell.cover)
                                where
                                (
                                    gridState[i.cell.row, i.cell.column - 1] != null && CellCoverTypeExt.IsCover(gridState[i.cell.row, i.cell.column - 1].cover) ||
                                    gridState[i.cell.row, i.cell.column + 1] != null && CellCoverTypeExt.IsCover(gridState[i.cell.row, i.cell.column + 1].cover) ||
                                    gridState[i.cell.row - 1, i.cell.column] != null && CellCoverTypeExt.IsCover(gridState[i.cell.row - 1, i.cell.column].cover) ||
                                    gridState[i.cell.row + 1, i.cell.column] != null && CellCoverTypeExt.IsCover(gridState[i.cell.row + 1, i.cell.column].cover)
                                )
                                select i;
				o = coverItem.RandomElementOrDefault();
				if (o != null)
				{
					return o.cell;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Walks down from the drop's cell, taking the down portal link when there is one and the cell
	/// at row+1 otherwise. Returns true if the item's cell is reached, false once the walk leaves
	/// the grid.
	/// </summary>
	public bool IsUnder(AbstractItem item, DropdownItem drop)
	{
		var cell = drop.cell;
		while (cell != null)
		{
			if (cell == item.cell)
			{
				return true;
			}
			if (cell != null)
			{
				if (cell.toDownPortalLink != null)
				{
					cell = cell.toDownPortalLink;
				}
				else
				{
					cell = gridState[cell.row + 1, cell.column];
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Prewarms three rockets per booster warmed.
	/// </summary>
	public override void Warm(int cnt)
	{
		base.Warm(cnt);

		misslesPrefab.PoolWarm(cnt * 3);
	}
}
