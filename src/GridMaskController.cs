/*
 * Resizes and moves the grid's sprite mask to match whether the current page is scrolled from the
 * top and whether it can still scroll. The mask is disabled while the MenuPlay UI is active. Start
 * loops for the object's lifetime. Each pass reads the three flags, lerps scale and position to
 * the target over about one second, then waits until any flag differs from the values that pass
 * used.
 */
#pragma warning disable 0168

using UnityEngine;
using System.Collections;
public class GridMaskController : MonoBehaviour {
    GridState state;

    void Awake() {
        state = GlobalCacheFinder.FindObjectOfType<GridState>();
        mask = GetComponent<SpriteMask>();
    }

    IEnumerator Start() {
        while (true) {
            // Flags are copied to locals so the WaitUntil below compares live values against what
            // this pass animated to.
            var topOpen = gridTopOpen;
            var bottomOpen = gridBottomOpen;
            var needHide = maskNeedHide;

            mask.enabled = !needHide;

                const float OpenTopOffset = 0.2f;
                const float OpenBottomOffset = 1f;

                // Worked values: both closed gives height 11.2 at y -0.4. Top open gives 11 at
                // -0.5. Bottom open gives 10.2 at 0.1. Both open gives 10 at 0.
                var targetScale = new Vector3(12f, 10f + OpenTopOffset + OpenBottomOffset, 1f);
                var targetPos = new Vector3(0, (OpenTopOffset - OpenBottomOffset) / 2f, 0);
                if (topOpen) {
                    targetScale.y -= OpenTopOffset;
                    targetPos.y -= OpenTopOffset / 2f;
                }
                if (bottomOpen) {
                    targetScale.y -= OpenBottomOffset;
                    targetPos.y += OpenBottomOffset / 2f;
                }

                var srcScale = transform.localScale;
                var srcPos = transform.localPosition;
                // t grows by frame time, so the move lasts about one second. The final assignments
                // land exactly on target.
                for (float t = 0; t < 1; t += Time.deltaTime) {
                    transform.localScale = Vector3.Lerp(srcScale, targetScale, t);
                    transform.localPosition = Vector3.Lerp(srcPos, targetPos, t);
                    yield return null;
                }
                transform.localScale = targetScale;
                transform.localPosition = targetPos;
            yield return new WaitUntil(() => gridTopOpen != topOpen || gridBottomOpen != bottomOpen ||
				(needHide != maskNeedHide));
        }
    }

    SpriteMask mask;
	bool maskNeedHide { get {return UIManager.Active<MenuPlay>();}}
    bool gridTopOpen {
        get {
            // Any exception, such as indexing an empty page list before a level loads, reads as
            // closed.
            try {
                return state.curPage.scrolled > 0;
            } catch {
                return false;
            }
        }
    }

    bool gridBottomOpen {
        get {
            try {
                return state.curPage.canScroll;
            } catch {
                return false;
            }
        }
    }
}
