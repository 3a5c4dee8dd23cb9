/*
 * Fades this object's CanvasGroup alpha in steps over frames, through coroutines that the caller
 * starts. Awake makes the group fully opaque first.
 */
using UnityEngine;
using System.Collections;

public class FadeEffect : MonoBehaviour
{

    private CanvasGroup canvasGroup;

    private const float SPEED_DEFAULT = 2.0f;

    // Use this for initialization
    protected void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 1f;
    }

    private IEnumerator setAlpha(float i)
    {
        canvasGroup.alpha = i;
        yield return null;
    }

    public IEnumerator FadeIn(float factor = SPEED_DEFAULT)
    {
        // Alpha changes by deltaTime times factor each frame, so the default factor of 2 covers
        // the full range in about half a second. The final setAlpha then sets the exact end value,
        // because the loop stops short of it.
        for (float i = 0.0f; i < 1f; i += Time.deltaTime * factor)
        {
            yield return setAlpha(i);
        }
        yield return setAlpha(1f);
    }

    public IEnumerator FadeOut(float factor = SPEED_DEFAULT)
    {
        for (float i = 1f; i > 0f; i -= Time.deltaTime * factor)
        {
            yield return setAlpha(i);
        }
        yield return setAlpha(0f);
    }
}
