/*
 * Holds a rest animation name, "rest" by default, and runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FixAnimationRestFrames : MonoBehaviour {
    public string restAnimationName = "rest";
}
