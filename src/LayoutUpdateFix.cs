/*
 * Forces the LayoutGroup on the same object to rebuild whenever the number of active children
 * changes, by switching the group off and back on. It runs in edit mode as well.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class LayoutUpdateFix : MonoBehaviour
{

	private LayoutGroup layout;

	private int lastEnabledCnt;
	
	private void Awake()
	{
		layout = GetComponent<LayoutGroup>();
	}

	private void Update()
	{
		// Awake must have found a LayoutGroup, because it is used here without a null check.
		if (!layout.enabled)
		{
			return;
		}

		int enabledCount = 0;
		for(int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (child.gameObject.activeSelf)
			{
				enabledCount++;
			}
		}
		
		// Example: three active children last frame and one hidden now gives 2 ≠ 3, so 2 is stored
		// and the layout is toggled once. The count starts at 0, so the first frame with active
		// children toggles once.
		if (enabledCount != lastEnabledCnt)
		{
			lastEnabledCnt = enabledCount;
			layout.enabled = false;
			layout.enabled = true;
		}
	}
}
