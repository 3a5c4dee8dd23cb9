/*
 * Popup listing the current level's targets. Show rebuilds the item list, sets isActive and
 * restarts the animation. isActive becomes false only after the Animator first reaches
 * TargetPreviewShowing and then TargetPreviewHidden.
 */
using System.Collections;
using static Net.OpLogConnector;
using UnityEngine;
using UnityEngine.UI;

public class TargetPreview : MonoBehaviour
{
    [SerializeField] private RectTransform containerItems;
    [SerializeField] private GameObject prefabItem;

    public bool isActive { get; private set; }

    private Animator animator;

    private void Awake()
    {
        animator = gameObject.GetComponent<Animator>();
    }

    public void Show()
    {
        LevelDescriptor d = LevelDescriptor.Get(UserPrefs.currentLevelId);
        ItemInfo.CreateTargetList(d, containerItems, prefabItem, ItemInfo.Mode.Target);

        isActive = true;

        // Stopping the previous wait and rebinding lets a repeated Show start over, instead of an
        // older coroutine clearing isActive early.
        StopAllCoroutines();
        animator.Rebind();
        StartCoroutine(WaitUntilHidden());
    }

    
    private IEnumerator WaitUntilHidden()
    {
        animator.SetTrigger("show");
        yield return new WaitUntil(() => animator.GetCurrentAnimatorStateInfo(0).IsName("TargetPreviewShowing"));
        yield return new WaitUntil(() => animator.GetCurrentAnimatorStateInfo(0).IsName("TargetPreviewHidden"));

        isActive = false;
    }
}
