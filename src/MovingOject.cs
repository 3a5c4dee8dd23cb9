/*
 * Moves the third child back and forth along the line from the first child to the second, jumping
 * back to the start at the end of every cycle, in play mode and in the editor. A cycle lasts 1 /
 * Velocity seconds, so 4 seconds at the default of 0.25.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MovingOject : MonoBehaviour
{
    public float MinDelay = 0;
    public float MaxDelay = 1.0f;
    public float Velocity = 0.25f;

    private Transform _Start = null;
    private Transform _End = null;
    private Transform _Object = null;

    // Use this for initialization
    void Start()
    {
        // Needs at least three children; with fewer, all three references stay null and Update and
        // the gizmo do nothing.
        if (transform.childCount > 2)
        {
            _Start = transform.GetChild(0);
            _End = transform.GetChild(1);
            _Object = transform.GetChild(2);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (_Start != null && _End != null)
        {
            // The fraction is Time.time * Velocity wrapped into 0..1; at a Velocity of 0.25 and a
            // time of 6 seconds it is 0.5, the midpoint.
            _Object.position = Vector3.Lerp(_Start.position, _End.position, (Time.time * Velocity) % 1f);
        }
    }

    void OnDrawGizmos()
    {
        if (_Start != null && _End != null)
        {
            Gizmos.DrawLine(_Start.position, _End.position);
        }
    }
}
