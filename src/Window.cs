/*
 * Abstract base for dialogs. Awake adds a CanvasGroup that starts non-interactive; OnEnable makes
 * it interactive and sends ShowWindow, and OnDisable sends CloseWindow. Subclasses run
 * CloseAnimation to block input, trigger hide, play a click and deactivate once the isHide state
 * is reached.
 */
using System.Collections;
using UnityEngine;

public abstract class Window : MonoBehaviour
{
    private Animator anim;
    private CanvasGroup canvasGroup;

    protected virtual void Awake()
    {
        anim = GetComponent<Animator>();
        gameObject.AddComponent<CanvasGroup>();
        canvasGroup = GetComponent<CanvasGroup>();
        // Starts non-interactive; because Awake runs before the first OnEnable, a window that
        // starts active becomes interactive right away.
        canvasGroup.interactable = false;
    }

    public virtual void Show()
    {
        Broadcaster.Broadcast("PlayOneShot", "OpenDialog");
    }

    protected virtual void OnEnable()
    {
        canvasGroup.interactable = true;
        Broadcaster.SendEvent("ShowWindow");
    }

    private void OnDisable()
    {
        Broadcaster.SendEvent("CloseWindow");
    }

    public virtual void EndAnimation()
    {
    }

    protected IEnumerator CloseAnimation()
    {
        canvasGroup.interactable = false;
        anim.SetTrigger("hide");
        Broadcaster.Broadcast("PlayOneShot", "btnClick");
        yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).IsName("isHide"));
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Checks for a state named hide, which differs from the isHide state that CloseAnimation waits
    /// for.
    /// </summary>
    public bool isHiding => anim.GetCurrentAnimatorStateInfo(0).IsName("hide");
}
