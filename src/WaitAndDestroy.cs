/*
 * Stop halts the particle system, then destroys the object after the particles' start lifetime has
 * passed.
 */
using UnityEngine;
using System.Collections;

public class WaitAndDestroy : MonoBehaviour {
    public void Stop() {
        var ps = GetComponent<ParticleSystem>();
        ps.Stop();
        StartCoroutine(WaitDestroy(ps.startLifetime));
    }

    IEnumerator WaitDestroy(float delta) {
        yield return new WaitForSeconds(delta);
        Destroy(gameObject);
    }
}
