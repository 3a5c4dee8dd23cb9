/*
 * Base class for animated modal windows. Enabling starts a coroutine that blocks input until the
 * Animator leaves the Show state, starts a per-frame overflow check and moves the window to the
 * top of its siblings. Close plays a click, blocks input and sets hide, deactivating the window
 * once the Hidden state is reached. Show turns the object off and on so that OnEnable runs again
 * even if the window is already open.
 */
using System.Collections;
using UnityEngine;

public class ShadeWindow : MonoBehaviour
{
    protected Animator anim;
    protected CanvasGroup canvasGroup;

    protected virtual void Awake()
    {
        anim = GetComponent<Animator>();
        canvasGroup = GetComponent<CanvasGroup>();
        // A CanvasGroup is added when missing, because the show and hide coroutines toggle its
        // interactable flag.
        if (canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
    }

    protected virtual void OnEnable()
    {
        StartCoroutine(Showing());
        StartCoroutine(TrackOverflow());
        transform.SetAsLastSibling();
    }

    protected virtual void OnDisable() { }

    public virtual void Close()
    {
        Broadcaster.Broadcast("PlayOneShot", "btnClick");
        StartCoroutine(Hiding());
    }

    protected virtual IEnumerator Showing()
    {
        canvasGroup.interactable = false;
        // Rebind resets the Animator to its default state, so the show animation restarts on every
        // enable.
        anim.Rebind();
        yield return new WaitUntil(() => !anim.GetCurrentAnimatorStateInfo(0).IsName("Show"));
        canvasGroup.interactable = true;
    }

    protected virtual IEnumerator Hiding()
    {
        canvasGroup.interactable = false;
        anim.SetBool("hide", true);
        yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).IsName("Hidden"));
        gameObject.SetActive(false);
    }

    public virtual void Show()
    {
        gameObject.SetActive(false);
        gameObject.SetActive(true);
    }

    public IEnumerator TrackOverflow()
    {
        while (true)
        {
            yield return null;

            bool overflow = false;
            // Checks only later siblings: any active one with a ShadeWindow sits on top and sets
            // overflow. The loop ends when deactivating the object stops its coroutines.
            for (int i = transform.GetSiblingIndex() + 1; !overflow && i < transform.parent.childCount; i++)
            {
                Transform t = transform.parent.GetChild(i);
                overflow = t.gameObject.activeSelf && t.GetComponent<ShadeWindow>() != null;
            }
            anim.SetBool("overflow", overflow);
        }
    }

    public virtual void Back()
    {
        Close();
    }
}
