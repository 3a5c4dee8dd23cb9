/*
 * Displays the active cat. Each CatsUpdated broadcast releases the old children to the pool and
 * spawns the new cat, and a coroutine fires a happy trigger at random intervals. Each frame it
 * sets animator flags from sibling objects and shows a pillow under any cat other than the box
 * cat.
 */
using UnityEngine;
using System.Collections;

public class MainCat : MonoBehaviour
{
    public RectTransform catPlacement;
    public GameObject pillow;

    Animator ani;
    Animator catAnimator;

    public bool syncEnabled;

    int hashHappy = Animator.StringToHash("happy");

    void Awake()
    {
        Broadcaster.Subscribe(gameObject, "CatsUpdated");
        UpdateCat();

        ani = GetComponent<Animator>();
    }

    void OnEnable()
    {
        syncEnabled = true;
    }

    void CatsUpdated()
    {
        if (syncEnabled)
            UpdateCat();
    }

    public void UpdateCat()
    {
        SetCat(CatPrefs.ActiveCatName);
    }

    public void SetCat(string catName)
    {
        foreach (Transform c in catPlacement)
            c.PoolRelease();

        if (string.IsNullOrEmpty(catName))
            return;

        var item = CatConf.Configs[catName].CreateCat();
        item.transform.SetParent(catPlacement, false);
        catAnimator = item.GetComponent<Animator>();
        // The coroutine starts only while the object is active. Stopping first means only one loop
        // runs.
        if (isActiveAndEnabled)
        {
            StopAllCoroutines();
            StartCoroutine(SometimesHappy());
        }
    }

    public void Click()
    {
        UIManager.UI<InventoryUI>().Show();
    }

    public void Update()
    {
        bool hide = false, selector = false;

        // Siblings are scanned from the last child down, stopping at the first active one that is
        // a gift selector or tagged hideUI. Inventory objects do not count as hideUI.
        for (int i = transform.parent.childCount - 1; i >= 0 && !hide && !selector; i--)
        {
            var ch = transform.parent.GetChild(i);
            selector = ch.gameObject.activeInHierarchy && ch.name.StartsWith("GetCatMainGift");
            hide = ch.gameObject.activeInHierarchy && ch.tag == "hideUI" && !ch.name.StartsWith("Inventory");
        }
        ani.SetBool("selector", selector);
        ani.SetBool("hideUI", hide);

        pillow.SetActive(catPlacement.childCount > 0 && catPlacement.GetChild(0) != null
            && catPlacement.GetChild(0).GetComponentCached<Cat>() != null
            && catPlacement.GetChild(0).GetComponentCached<Cat>().CatName != CatPrefs.DEFAULT_CAT);
    }

    IEnumerator SometimesHappy()
    {
        while (true)
        {
            // Integer Random.Range excludes the upper bound, so waits are 10 to 29 whole seconds.
            yield return new WaitForSeconds(Random.Range(10, 30));
            if (catAnimator != null)
                catAnimator.SetTrigger(hashHappy);
        }
    }
}
