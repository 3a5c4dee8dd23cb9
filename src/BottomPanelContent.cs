/*
 * Base for bottom panels that close by themselves: ShowBottomPanel records the component that
 * opened the panel, and a coroutine clears the animator's "show" flag once that component is gone.
 */
using UnityEngine;

public class BottomPanelContent : MonoBehaviour
{
    protected Animator anim;
    protected MonoBehaviour initiator;

    protected virtual void Awake()
    {
        anim = GetComponent<Animator>();
        Broadcaster.Subscribe(gameObject, new string[] { "ShowBottomPanel", "HideBottomPanel", "ProfileSync" });
    }

    public virtual void ShowBottomPanel(MonoBehaviour initiator)
    {
        this.initiator = initiator;
        StartCoroutine(WaidAndHide());
    }

    public void HideBottomPanel()
    {
        anim.SetBool("show", false);
    }

    System.Collections.IEnumerator WaidAndHide()
    {
        // The wait ends as soon as the initiator is destroyed, disabled or inactive, and then the
        // panel hides.
        yield return new WaitWhile(() =>
        {
            return initiator != null && initiator.isActiveAndEnabled;
        });

        HideBottomPanel();
    }
}
