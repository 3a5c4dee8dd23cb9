/*
 * Each frame, after Update, turns this object's Image and SpriteRenderer on or off, depending on
 * whether their color alpha is above 0.01.
 */
using UnityEngine;
using UnityEngine.UI;

public class HideWhenColorIs0 : MonoBehaviour
{
    private Image image;
    private SpriteRenderer spr;

    private void Awake()
    {
        image = GetComponent<Image>();
        spr = GetComponent<SpriteRenderer>();
    }

    private void LateUpdate()
    {
        if (image != null)
            image.enabled = image.color.a > 0.01f;
        if (spr != null)
            spr.enabled = spr.color.a > 0.01f;
    }
}
