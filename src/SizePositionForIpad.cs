using UnityEngine;

/// <summary>
/// On screens whose height-to-width ratio is below 1.55, such as 4:3 at 1.33, Awake moves the
/// object up by deltaY and scales it to deltaSize.
/// </summary>
public class SizePositionForIpad : MonoBehaviour 
{

    [SerializeField]
    private float deltaY;
    [SerializeField]
    private float deltaSize = 1f;

    void Awake()
    {
        if ((float)Screen.height / (float)Screen.width < 1.55f)
        {
            transform.localPosition += new Vector3(0, deltaY, 0);

            transform.localScale = Vector3.one * deltaSize;
        }
    }

}
