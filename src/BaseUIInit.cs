/*
 * Plays a level's intro each time a LevelStarted broadcast arrives. The coroutine waits for the
 * grid loop to be idle. It scrolls the first page forward and back, or pages back to the first
 * page, with the field blocked while it does so. It then shows this object's animator and the
 * target preview and starts any tutorial. Once the preview closes, it unblocks the field and sets
 * completed. HideField and ShowInField change the alpha of grid sprites that are not under a
 * GridController.
 */
using System.Collections;
using LocalizationEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;

public class BaseUIInit : MonoBehaviour {
    public GameObject blocker;

    void Awake() {
        // Registers for the LevelStarted broadcast, which the LevelStarted method below handles.
        Broadcaster.Subscribe(gameObject, "LevelStarted");
    }

    /// <summary>
    /// False while the intro runs. Set true only after the target preview is gone and the field is
    /// unblocked, and reset on every level start.
    /// </summary>
    public bool completed { get; private set; }

    IEnumerator Starting() {
        var state = GlobalCacheFinder.FindObjectOfType<GridState>();

        yield return new WaitUntil(() => GlobalCacheFinder.FindObjectOfType<GridLoop>().state == GridLoop.LoopState.WAIT_CMD);

        // Stays 0 when the first page can't scroll. Later steps use it to decide whether to pause
        // and scroll back.
        var scrollAvailable = 0;
        if (state.pages[0].canScroll) {
            scrollAvailable = state.pages[0].scrollAvailable;
            // Scrolls the first page to its end. The negative scroll further down reverses it.
            yield return state.pages[0].Scroll(scrollAvailable, true);
        }

        GlobalCacheFinder.FindObjectOfType<FrameHighLight>().BlockField();

        // Waits until only one scene is loaded before continuing the intro.
        yield return new WaitUntil(() => SceneManager.sceneCount == 1);
        // The short pause comes only when there is something to scroll back.
        if (state.pages.Count > 1 || scrollAvailable > 0) {
            yield return new WaitForSeconds(0.25f);
        }

        // With several pages, it moves from the current page back to page 0. Otherwise it undoes
        // the first-page scroll, if there was one.
        if (state.pages.Count > 1) {
            yield return state.ScrollPages(state.page, 0);
        } else if (scrollAvailable > 0) {
            yield return state.pages[0].Scroll(-scrollAvailable, false);
        }
        var anim = GetComponent<Animator>();
        anim.SetBool("show", true);

        var targetPreview = UIManager.UI<TargetPreview>();
        targetPreview.Show();


        // Gives the preview 3.25 seconds before any tutorial starts.
        yield return new WaitForSeconds(3.25f);

        TutorialService.StartTutorialIfExist();

        // The field stays blocked until the preview is no longer active. The preview's object is
        // then destroyed.
        yield return new WaitWhile(() => targetPreview.isActive);
        Destroy(targetPreview.gameObject);

        GlobalCacheFinder.FindObjectOfType<FrameHighLight>().UnBlockField();
        completed = true;

        // Waits two frames after completion before removing the blocker.
        yield return null;
        yield return null;
        if (blocker != null) {
            Destroy(blocker);
        }
    }

    void LevelStarted() {
        // Stops an intro that is still running, so a restarted level never runs two at once.
        StopAllCoroutines();
        completed = false;
        StartCoroutine(Starting());
    }

    public void HideField() {
        // Keeps the RGB values and zeroes only alpha. The filter skips sprites with a
        // GridController among their parents.
        var renderers = GlobalCacheFinder.FindObjectOfType<GridState>()
            .GetComponentsInChildren<SpriteRenderer>().Where(i => i.GetComponentsInParent<GridController>(true).Length == 0).ToArray();
        foreach (var renderer in renderers) {
            renderer.color = new Color(renderer.color.r, renderer.color.g, renderer.color.b, 0);
        }
    }

    IEnumerator ShowInField() {
        var renderers = GlobalCacheFinder.FindObjectOfType<GridState>()
            .GetComponentsInChildren<SpriteRenderer>().Where(i => i.GetComponentsInParent<GridController>(true).Length == 0).ToArray();
        var cells = renderers.Where(a => a.GetComponent<Cell>());

        var center = Vector3.zero;
        foreach (var r in cells) {
            center += r.transform.position;
        }
        center *= 1f / cells.Count();

        var maxDist = renderers.Max(r => (r.transform.position - center).magnitude);
        yield return new WaitForSeconds(2);
        // t falls from 1 to 0 over about 1.5 seconds. Alpha is clamp01(1 + ((maxDist - d)*3 -
        // t*maxDist*4)/maxDist). With maxDist 1, the centre (d 0) is invisible at t 1 and fully
        // shown from t 0.75. The edge (d 1) stays at 0 until t 0.25 and reaches 1 only at t 0. The
        // reveal therefore spreads outward.
        for (float t = 1; t > 0; t -= Time.deltaTime / 1.5f) {
            foreach (var renderer in renderers) {
                var dist = (renderer.transform.position - center).magnitude;
                dist = (maxDist - dist)*3 - t * maxDist * 4;
                var alpha = Mathf.Clamp01(1 + dist / maxDist);
                var color = renderer.color;
                color.a = alpha;
                renderer.color = color;
            }
            yield return null;
        }
        yield return null;
        // The loop stops with t just above 0, so the last frame may leave edge sprites slightly
        // transparent. This pass forces full alpha.
        foreach (var renderer in renderers) {
            renderer.color = new Color(renderer.color.r, renderer.color.g, renderer.color.b, 1);
        }
    }
}
