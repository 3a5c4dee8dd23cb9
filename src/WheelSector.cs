using UnityEngine;

/// <summary>
/// One sector of the fortune wheel: the boost it gives, and its angle around the wheel centre, which Wheel
/// rewrites each time it looks for the sector under the arrow.
/// </summary>
public class WheelSector : MonoBehaviour
{
    public float angle;
    public Boosts.BoostType boost;
}
