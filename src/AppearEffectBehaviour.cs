/*
 * Plays an appear animation in place of an item. The effect copies the item's sprite into its
 * highlight and base layers and copies its shadow sprite. It takes the item's position and sprite
 * rotation, and hides the real item by scaling it to zero. When the animation ends, the item is
 * set back to unit scale, the effect returns to the pool and then the callback runs.
 */
using System;
using System.Collections;
using UnityEngine;

public class AppearEffectBehaviour : MonoBehaviour
{
    public SpriteRenderer highLight;
    public SpriteRenderer baseLayer;
    public SpriteRenderer shadow;

    public Animation animation;
    private AbstractItem item;

    public void Run(AbstractItem item, Action cb)
    {
        highLight.sprite = item.selfSprite.sprite;
        baseLayer.sprite = highLight.sprite;
        shadow.sprite = item.shadowSprite.sprite;
        transform.position = item.transform.position;
        transform.rotation = item.selfSprite.transform.rotation;
        item.transform.localScale = Vector3.zero;
        // The item is kept so the coroutine can restore this same item's scale when the animation
        // finishes.
        this.item = item;
        StartCoroutine(WaitReleaseCb(cb));
    }

    IEnumerator WaitReleaseCb(Action cb)
    {
        animation.Play();
        while (animation.isPlaying)
        {
            yield return null;
        }

        item.transform.localScale = Vector3.one;
        gameObject.PoolRelease();
        cb();
    }
}
