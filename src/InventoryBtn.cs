/*
 * Each frame the button is visible and clickable only while the active cat is not the box cat.
 * Clicking it opens the inventory.
 */
using UnityEngine;

public class InventoryBtn : MonoBehaviour
{
    CanvasGroup cg;

    void Awake()
    {
        cg = GetComponent<CanvasGroup>();
    }

    void Update()
    {
        cg.blocksRaycasts = CatPrefs.ActiveCatName != CatPrefs.DEFAULT_CAT;
        cg.alpha = cg.blocksRaycasts ? 1 : 0;
    }

    public void Click()
    {
        UIManager.UI<InventoryUI>().Show();
    }
}
