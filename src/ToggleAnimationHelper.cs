/*
 * Mirrors the Toggle on the same object into the Animator's "on" bool. OnEnable re-applies the
 * current value each time the object is enabled, so the animation matches the toggle.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleAnimationHelper : MonoBehaviour 
{
    private static readonly int on = Animator.StringToHash("on");

    new private Toggle toggle;
    private Animator animator;

    private void Awake()
    {
        animator = GetComponent<Animator>();
        toggle = GetComponent<Toggle>();

        toggle.onValueChanged.AddListener(OnValueChanged);
    }

    void OnEnable()
    {
        OnValueChanged(toggle.isOn);
    }

    void OnValueChanged(bool state)
    {
        animator.SetBool(on, state);
    }
}
