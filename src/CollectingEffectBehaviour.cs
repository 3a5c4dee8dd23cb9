/*
 * Collect animation for an item. Sprites come from the item factory config by item type, and the
 * real item is scaled to zero. The effect then either waits for its animation or, when given a
 * position, glides there during the clip. After that it returns to the pool and calls back.
 */
using System;
using System.Collections;
using UnityEngine;

public class CollectingEffectBehaviour : MonoBehaviour
{
    public SpriteRenderer highLight;
    public SpriteRenderer baseLayer;
    public SpriteRenderer shadow;

    public Animation animation;
    private Vector3? moveToPos;

    public void Run(AbstractItem item, Action cb, Vector3? moveToPos = null)
    {
        highLight.sprite = ItemFactoryConfig.Instance.GetSprite(item.type);
        baseLayer.sprite = highLight.sprite;
        shadow.sprite = ItemFactoryConfig.Instance.GetShadow(item.type);
        item.transform.localScale = Vector3.zero;
        transform.position = item.transform.position;
        this.moveToPos = moveToPos;
        StartCoroutine(WaitReleaseCb(cb));
    }

    IEnumerator WaitReleaseCb(Action cb)
    {
        animation.Play();
        if (moveToPos != null)
        {
            Vector3 src = transform.position;
            Vector3 dst = moveToPos.Value;
            for (float t = 0; t < animation.clip.length; t += Time.deltaTime)
            {
                var l = t / animation.clip.length;
                // Scaling by 1.5 makes the move finish at two-thirds of the clip. For a 0.6 s
                // clip, t = 0.4 gives l = 1.0. Lerp clamps larger values, so the effect then stays
                // at dst.
                l = l * 3 / 2;
                transform.position = Vector3.Lerp(src, dst, l);
                yield return null;
            }
        }
        else
        {
            yield return new WaitWhile(() => animation.isPlaying);
        }

        gameObject.PoolRelease();
        cb();
    }
}
