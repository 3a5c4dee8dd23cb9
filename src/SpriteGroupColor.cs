using UnityEngine;

/// <summary>
/// Runs in the editor too; colour is pushed to child sprites only when it changes, but sprites
/// added later keep their colour until the next change.
/// </summary>
[ExecuteInEditMode]
public class SpriteGroupColor : MonoBehaviour {
	public Color c  = Color.white;

	Color? last;
	
	// Update is called once per frame
	void Update () {
		if (c == last)
			return;

		last = c; 

		foreach (var r in GetComponentsInChildren<SpriteRenderer>())
			r.color = c;
	}
}
