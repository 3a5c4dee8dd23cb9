using System.Collections;
using UnityEngine;

/// <summary>
/// A cover (ice) over a piece: the piece is blocked and cannot move while it has one. A hit breaks
/// it: it fades out, leaves the piece and goes back to the pool.
/// </summary>
public class ItemCover : MonoBehaviour
{
    public ItemCoverType type;
    public float breakTime = 0.3f;

    ItemWithCover _item;

    /// <summary>Kept in step with ItemWithCover.cover; the cover sits on its piece.</summary>
    public ItemWithCover item
    {
        get { return _item; }
        set
        {
            if (_item == value)
                return;
            var old = _item;
            _item = value;
            if (old != null && old.cover == this)
                old.cover = null;
            if (_item == null)
            {
                this.PoolRelease();
                return;
            }
            _item.cover = this;
            transform.SetParent(_item.transform, false);
            transform.localPosition = Vector3.zero;
        }
    }

    public bool broken { get; private set; }

    public void Reused()
    {
        broken = false;
        SetAlpha(1f);
    }

    public void Hit()
    {
        if (broken)
            return;
        broken = true;
        StartCoroutine(Breaking());
    }

    IEnumerator Breaking()
    {
        for (float t = 0; t < breakTime && !AbstractItem.botMode; t += Time.deltaTime)
        {
            SetAlpha(1f - t / breakTime);
            yield return null;
        }
        if (item != null)
            item.cover = null;
        else
            this.PoolRelease();
    }

    void SetAlpha(float a)
    {
        foreach (var r in GetComponentsInChildren<SpriteRenderer>(true))
            r.color = new Color(r.color.r, r.color.g, r.color.b, a);
    }
}
