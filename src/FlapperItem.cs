using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Line booster (a 4-in-a-row makes one): state 0 clears its column, state 1 its row; swapped with
/// another line booster it clears both. The blast runs outward from it at item speed.
/// </summary>
public class FlapperItem : BoostItem, ItemWithState
{
    int _state;

    /// <summary>A negative state picks a direction at random.</summary>
    public int state
    {
        get { return _state; }
        set
        {
            _state = value < 0 ? Random.Range(0, 2) : value;
            transform.localRotation = Quaternion.Euler(0, 0, horizontal ? 90 : 0);
        }
    }

    bool horizontal { get { return _state == 1; } }

    /// <summary>Another line booster, or a plain piece that can move; other boosters take the pair.</summary>
    public override bool IsAccept(ItemType type)
    {
        AbstractItem item = GlobalCacheFinder.GetComponentCached<AbstractItem>(factory.GetPrefab(type));
        return item is FlapperItem || item is MoveableItem && (item as MoveableItem).canMove && !(item is BoostItem);
    }

    public override void Reused()
    {
        base.Reused();
        state = -1;
        selfSprite.enabled = true;
        shadowSprite.enabled = true;
    }

    protected override IEnumerator Collecting()
    {
        yield return base.Collecting();
        bool cross = curPair is FlapperItem;
        if (cross)
        {
            Broadcaster.SendEvent("ComboCollected", new[] { this, curPair }, new GameObject[0]);
            yield return consumePair();
        }
        PlaySound(collectedSound);
        bool jam = jammed;
        var p = cell != null ? cell.transform.position : transform.position;
        cell = null;
        selfSprite.enabled = false;
        shadowSprite.enabled = false;

        var line = gridState
            .Where(c => (cross || horizontal) && Mathf.Abs(c.transform.position.y - p.y) < 0.5f
                || (cross || !horizontal) && Mathf.Abs(c.transform.position.x - p.x) < 0.5f)
            .OrderBy(c => ((Vector2)(c.transform.position - p)).magnitude)
            .ToArray();
        Cell.BreakAffectedWalls(line);
        var impacted = new HashSet<Cell>(line);
        float reach = 0;
        foreach (var c in line)
        {
            for (float d = ((Vector2)(c.transform.position - p)).magnitude; reach < d; reach += moveSpeed * Time.deltaTime)
                yield return null;
            MissleItem.ThirdImpact(c, p, impacted);
            c.BoostImpact(jam, false);
        }
        SilentCollect();
    }
}
