/*
 * Activates onObjects and deactivates offObjects when the toggle is on, and the reverse when it is
 * off. Awake applies the current state before subscribing, so both lists match from the start.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleGameObjectHelper : MonoBehaviour 
{
    [SerializeField]
    new private Toggle toggle;
    [SerializeField]
    private GameObject[] onObjects = new GameObject[0];
    [SerializeField]
    private GameObject[] offObjects = new GameObject[0];

    private void Awake()
    {
        OnToggleValueChanged(toggle.isOn);
        toggle.onValueChanged.AddListener(OnToggleValueChanged);
    }

    private void OnDestroy()
    {
        // Unsubscribes so the toggle, which may outlive this component, keeps no handler pointing
        // to it.
        toggle.onValueChanged.RemoveListener(OnToggleValueChanged);
    }

    private void OnToggleValueChanged(bool newValue)
    {
        foreach (var o in onObjects) o.SetActive(newValue);
        foreach (var o in offObjects) o.SetActive(!newValue);
    }
}
