/*
 * Plays a switch animation as one item replaces another. The effect copies the old and new items'
 * sprites and shadows into its own layers and hides the real sprites. It moves the new item onto
 * the old one's position and plays the animation there. Afterwards the real sprites are shown
 * again, the optional callback runs and the effect returns to the pool.
 */
using System;
using System.Collections;
using UnityEngine;

public class SwitchEffectBehaviour : MonoBehaviour
{
    public SpriteRenderer oldBase;
    public SpriteRenderer oldShadow;
    public SpriteRenderer oldLight;
    public SpriteRenderer newBase;
    public SpriteRenderer newShadow;
    public SpriteRenderer newLight;

    public Animation switchAnim;

    public void Switch(AbstractItem src, AbstractItem dst, Action cb = null)
    {
        StartCoroutine(Switching(src, dst, cb));
    }

    IEnumerator Switching(AbstractItem src, AbstractItem dst, Action cb)
    {
        if (dst != null && src != null)
        {
            dst.transform.position = src.transform.position;
        }
        oldBase.sprite = src.selfSprite == null ? null : src.selfSprite.sprite;
        oldLight.sprite = oldBase.sprite;
        oldShadow.sprite = src.shadowSprite == null ? null : src.shadowSprite.sprite;

        // dst may be null, and a null dst or missing renderer leaves the new base and shadow
        // layers empty.
        newBase.sprite = dst == null || dst.selfSprite == null ? null : dst.selfSprite.sprite;
        // Without a new sprite, the new highlight falls back to the old one.
        newLight.sprite = newBase.sprite == null ? oldLight.sprite : newBase.sprite;
        newShadow.sprite = dst == null || dst.shadowSprite == null ? null : dst.shadowSprite.sprite;

        if (src.selfSprite != null) src.selfSprite.enabled = false;
        if (src.shadowSprite != null) src.shadowSprite.enabled = false;

        if(dst != null) {
          if (dst.selfSprite != null) dst.selfSprite.enabled = false;
          if (dst.shadowSprite != null) dst.shadowSprite.enabled = false;
        }

        transform.position = src.transform.position;
        switchAnim.Play();
        yield return new WaitWhile(() => switchAnim.isPlaying);
        if (src.selfSprite != null) src.selfSprite.enabled = true;
        if (src.shadowSprite != null) src.shadowSprite.enabled = true;
        
        if(dst != null) {
          if (dst.selfSprite != null) dst.selfSprite.enabled = true;
          if (dst.shadowSprite != null) dst.shadowSprite.enabled = true;
        }
        
        // The callback runs before the pool release.
        if (cb != null) cb();
        gameObject.PoolRelease();
    }
}
