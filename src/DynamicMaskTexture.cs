/*
 * Builds a translucent black overlay with soft-edged holes wherever DynamicMaskHole children sit.
 * In play mode, Start fades a white cover on the parent image up to the overlay darkness and hides
 * the opaque child graphics. It then bakes the mask texture in MkTexture, fades the cover out
 * while raising this image's alpha so the total darkness holds steady, and finally shows the
 * children again. LateUpdate reruns Start when the camera switches between portrait and landscape,
 * but not while a run is in progress. OnDestroy frees the texture and sprite and clears the
 * cover's alpha, and MkTexture calls it first.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class DynamicMaskTexture : MonoBehaviour
{
    Texture2D texture;
    Sprite maskSprite;

    void LateUpdate()
    {
        // Portrait means an aspect below 1. A rotation seen while no build is running starts a
        // fresh build, because hole screen positions change with the layout.
        if (!inProgress && vertical != (Camera.main.aspect < 1))
        {
            StopAllCoroutines();
            StartCoroutine(Start());
        }
    }

    IEnumerator Start()
    {
        inProgress = true;
        vertical = (Camera.main.aspect < 1);

        var img = GetComponent<Image>();
        if (Application.isPlaying)
        {
            var cover = transform.parent.gameObject.GetComponent<Image>();
            var spritetex = new Texture2D(64, 64, TextureFormat.ARGB4444, false);
            for (int i = 0; i < 64; ++i)
                for (int j = 0; j < 64; ++j)
                    spritetex.SetPixel(i, j, Color.white);
            spritetex.Apply();
            cover.sprite = Texture2DExtension.MkSprite(spritetex);

            img.color = transparentColor;
            // This image was just made fully transparent, so it is not collected. The collected
            // graphics are hidden while the mask rebuilds and are restored to alpha 1 at the end.
            var disabled = this.GetComponentsInChildren<Graphic>()
                .Where(i => i.color.a > 0.9)
                .ToArray();
            foreach (var i in disabled)
            {
                var c = i.color;
                c.a = 0;
                i.color = c;
            }

            // Time advances t by three times deltaTime, so each fade lasts about a third of a
            // second, roughly 20 frames at 60 fps.
            for (float t = 0; t < 1.0f; t += Time.deltaTime * 3)
            {
                cover.color = Color.Lerp(transparentColor, backColor, t);
                yield return null;
            }

            img.color = transparentColor;
            MkTexture();

            for (float t = 0; t < 1.0f; t += Time.deltaTime * 3)
            {
                foreach (var i in disabled)
                {
                    var c = i.color;
                    c.a = t;
                    i.color = c;
                }

                cover.color = Color.Lerp(backColor, transparentColor, t);

                var c2 = img.color;
                // The cover and this image stack two black layers, so the total coverage is 1 - (1
                // - cover) × (1 - img). Solving for a total of 0.7 gives this formula. With the
                // cover at 0.35, img gets 1 - 0.3 / 0.65 ≈ 0.54, and with the cover at 0, img gets
                // 0.7. The cover never exceeds 0.7 here, so the divisor stays at least 0.3.
                c2.a = 1 - (1 - backColor.a) / (1 - cover.color.a);
                img.color = c2;
                yield return null;
            }
            // The fade loop stops before t reaches 1, so full alpha is set explicitly.
            foreach (var i in disabled)
            {
                var c = i.color;
                c.a = 1;
                i.color = c;
            }

            MonoBehaviour.Destroy(spritetex);
            MonoBehaviour.Destroy(cover.sprite);
            cover.color = Color.clear;
        }
        else
        {
            // Edit mode only tints the image and builds no mask texture.
            img.color = backColor;
        }
        inProgress = false;
    }

    public static readonly Color backColor = new Color(0, 0, 0, 0.7f);
    public static readonly Color transparentColor = new Color(backColor.r, backColor.g, backColor.b, 0);

    /// <summary>
    /// The weights sum to about 1. Uniform areas keep their value, and hole edges get a one-texel
    /// soft falloff.
    /// </summary>
    readonly static float[,] blurMatrix = new float[,]{
    { 0.077847f, 0.123317f, 0.077847f},
    { 0.123317f, 0.195346f, 0.123317f},
    { 0.077847f, 0.123317f, 0.077847f}};

    /// <summary>
    /// downscale: one texel covers downscale CSS pixels (dpi/96), so at 192 dpi
    /// and downscale 3 a texel is 6 screen pixels.
    /// </summary>
    void MkTexture(int downscale = 3)
    {
        // Frees any earlier texture and its sprite before building a new one.
        OnDestroy();
        var img = GetComponent<Image>();

        var corners = new Vector3[4];
        img.rectTransform.GetWorldCorners(corners);

        // With raycastTarget off, UI raycasts pass through the overlay to controls beneath it.
        img.color = backColor;
        img.raycastTarget = false;

        var screenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, corners[0]);
        var lastScreenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, corners[2]);

        // Screen.dpi is 0 on some platforms; it is floored at 72, as for the holes below.
        float pixelPitch = (downscale * Mathf.Max(Screen.dpi, 72) / 96);

        // The size is the screen span divided by the pitch, rounded up. A 900-pixel span at pitch
        // 3 gives 300 texels, and 901 pixels gives 301.
        int textureW = Mathf.CeilToInt(((lastScreenPos.x) - (screenPos.x)) / pixelPitch);
        int textureH = Mathf.CeilToInt(((lastScreenPos.y) - (screenPos.y)) / pixelPitch);
        // A value of 1 marks full overlay and 0 marks a hole. Everything starts dark.
        var data = new float[textureW, textureH];
        var c = new Color(1, 1, 1, 1);

        for (int y = 0; y < textureH; ++y)
            for (int x = 0; x < textureW; ++x)
                data[x, y] = 1;

        foreach (var i in GetComponentsInChildren<DynamicMaskHole>().Select(i => i.GetComponent<UnityEngine.UI.Image>()))
        {
            i.rectTransform.GetWorldCorners(corners);
            var screenPosI = RectTransformUtility.WorldToScreenPoint(Camera.main, corners[0]);
            var lastScreenPosI = RectTransformUtility.WorldToScreenPoint(Camera.main, corners[2]);

            var minDpi = Mathf.Max(Screen.dpi, 72);
            // The padding is half of a tenth of an inch in pixels: 3.6 pixels at 72 dpi and 16
            // pixels at 320 dpi. It shrinks each hole on every side, so a hole narrower than twice
            // the padding marks nothing.
            float padingPix = minDpi / 10 / 2;

            // The loops walk the hole one screen pixel at a time and zero the nearest texel.
            // Clamping pushes any part of a hole outside the overlay onto its edge texels.
            for (float x = screenPosI.x + padingPix; x <= lastScreenPosI.x - padingPix; ++x)
                for (float y = screenPosI.y + padingPix; y <= lastScreenPosI.y - padingPix; ++y)
                    data[Mathf.Clamp(Mathf.RoundToInt((x - screenPos.x) / pixelPitch), 0, textureW - 1),
                        Mathf.Clamp(Mathf.RoundToInt((y - screenPos.y) / pixelPitch), 0, textureH - 1)] = 0;
        }

        texture = new Texture2D(textureW, textureH, TextureFormat.Alpha8, false);
        for (int y = 0; y < texture.height; ++y)
            for (int x = 0; x < texture.width; ++x)
            {
                // Clamped sampling repeats the border texels, so the outer edge of the overlay
                // stays dark instead of fading.
                float a = 0;
                for (int blurX = -1; blurX <= 1; ++blurX)
                    for (int blurY = -1; blurY <= 1; ++blurY)
                        a += blurMatrix[blurX + 1, blurY + 1] * data[Mathf.Clamp(x + blurX, 0, textureW - 1), Mathf.Clamp(y + blurY, 0, textureH - 1)];
                // Alpha8 keeps only the blurred coverage. The image color backColor then turns it
                // into 0.7 black, clear inside holes.
                c.a = a;
                texture.SetPixel(x, y, c);
            }

        texture.Apply();

        // Both references are kept so that OnDestroy can free them at the next rebuild or when the
        // object is destroyed.
        img.sprite = maskSprite = Texture2DExtension.MkSprite(texture);
    }

    void OnDestroy()
    {
        if (texture != null)
        {
            MonoBehaviour.Destroy(maskSprite);
            DestroyTexture(texture);
            texture = null;
        }

        // This also runs at the start of every rebuild and on real destruction, so the cover
        // always ends up with alpha 0.
        var cover = transform.parent.gameObject.GetComponent<Image>();
        var c = cover.color;
        c.a = 0;
        cover.color = c;
    }

    void DestroyTexture(Texture2D t)
    {
        if (t != null)
        {
            // Unity allows only DestroyImmediate outside play mode, and this component also runs
            // in the editor.
            if (Application.isPlaying)
                MonoBehaviour.Destroy(t);
            else
                MonoBehaviour.DestroyImmediate(t);
        }
    }

    /// <summary>
    /// Starting true means LateUpdate cannot launch a build before the first Start run finishes.
    /// </summary>
    bool inProgress = true;
    bool vertical;
}
