using System.Collections;
using UnityEngine;

/// <summary>
/// Jelly. JellyProcessor makes a new one on a jelly beside the prey and sets eatTarget: it slides
/// over the prey, takes its cell, and clears eatTarget. A hit clears the jelly (a JELLY goal).
/// </summary>
public class FoamItem : HitableItem
{
    AbstractItem _eatTarget;

    public AbstractItem eatTarget
    {
        get { return _eatTarget; }
        set
        {
            _eatTarget = value;
            if (value != null)
                StartCoroutine(Eating(value));
        }
    }

    IEnumerator Eating(AbstractItem prey)
    {
        selfSprite.sortingLayerName = shadowSprite.sortingLayerName = "MovingItem";
        while (prey.isActiveAndEnabled && transform.position != prey.transform.position)
        {
            transform.position = Vector3.MoveTowards(transform.position, prey.transform.position, moveSpeed * Time.deltaTime);
            yield return null;
        }
        selfSprite.sortingLayerName = shadowSprite.sortingLayerName = "Items";
        if (prey.isActiveAndEnabled && prey.cell != null)
            prey.FadeReplaceItem(this);
        else
            SilentCollect(); // nothing left to eat: counts as cleared, as the goal was raised for it
        _eatTarget = null;
    }

    public override void Reused()
    {
        _eatTarget = null;
        base.Reused();
    }
}
