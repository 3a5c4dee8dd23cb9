using UnityEngine;

/// <summary>
/// Resets rotation every frame so the object stays upright whatever its parents do.
/// </summary>
public class fixAngle : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		transform.eulerAngles = new Vector3 (0, 0, 0);
	}
}
