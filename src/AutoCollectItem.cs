/*
 * Builds an item that collects itself. One frame after starting, it waits until its parent is the
 * grid object, then waits wait seconds, then runs Collecting, which first applies the boost impact
 * to its cell. While effective is set and the object is active, type reports that value.
 */
using System.Collections;
using UnityEngine;

public class AutoCollectItem : AbstractItem, IBoostImpact
{
    public override ItemType type
    {
        get
        {
            if (effective != null && isActiveAndEnabled)
                return (ItemType)effective;
            return base.type;
        }
    }
    public ItemType? effective;
    public float wait = 0.2f;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override IEnumerator MainProgram()
    {
        CellChanged();
        yield return null;
        yield return new WaitUntil(() => gridState.transform == transform.parent);
        yield return new WaitForSeconds(wait);
        yield return base.Collecting();
    }

    protected override IEnumerator Collecting()
    {
        if(cell != null)
            cell.BoostImpact(false, true);
        return base.Collecting();
    }

    /// <summary>
    /// Each life starts already collected, with no effective type, so idle is false from the
    /// outset.
    /// </summary>
    public override void Reused()
    {
        base.Reused();
        collected = true;
        effective = null;
    }

    public void BoostImpact(bool needJam)
    {
        if (cell != null)
            cell.BoostImpact(needJam, true);
    }
}
