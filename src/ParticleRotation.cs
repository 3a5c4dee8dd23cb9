/*
 * Spins the object about Z by rotationSpeed degrees per second, also in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ParticleRotation : MonoBehaviour {
    public float rotationSpeed = 90;
    void Update () {
        transform.eulerAngles += new Vector3(0,0,1) * (rotationSpeed * Time.deltaTime );
    }

}
