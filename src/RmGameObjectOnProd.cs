/*
 * Destroys its own GameObject as soon as it wakes, with no condition.
 */
using UnityEngine;

public class RmGameObjectOnProd : MonoBehaviour
{
	private void Awake()
	{
		Destroy(gameObject);
	}
}
