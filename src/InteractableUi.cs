/*
 * Makes the CanvasGroup interactable and registers this object with Broadcaster for LoadSplash,
 * whose handler turns interaction off.
 */
using UnityEngine;

public class InteractableUi : MonoBehaviour {
	private CanvasGroup canvasGroup;
    void Awake()
    {
        Broadcaster.Subscribe(gameObject, "LoadSplash");
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.interactable = true;
    }

    void LoadSplash()
    {
        canvasGroup.interactable = false;
    }
}
