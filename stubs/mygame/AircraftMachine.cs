// Stands in for the mygame plug-in's AircraftMachine: plays a plotted move of its object, through
// the plot's offsets from where it stands, in `duration` seconds, and back.
using System.Collections;
using UnityEngine;

namespace mygame
{
    public class AircraftMachine : MonoBehaviour
    {
        public Vector3[] plot = { new Vector3(0, 0.15f, 0), new Vector3(0, -0.05f, 0) };
        public float duration = 0.3f;

        Vector3 origin;
        Coroutine running;

        public void MovePlot()
        {
            if (running != null)
            {
                StopCoroutine(running);
                transform.localPosition = origin;
            }
            origin = transform.localPosition;
            running = StartCoroutine(Plotting());
        }

        IEnumerator Plotting()
        {
            int legs = plot.Length + 1;
            for (float t = 0; t < duration; t += Time.deltaTime)
            {
                float f = t / duration * legs;
                int i = (int)f;
                var a = i == 0 ? Vector3.zero : plot[i - 1];
                var b = i < plot.Length ? plot[i] : Vector3.zero;
                transform.localPosition = origin + Vector3.Lerp(a, b, f - i);
                yield return null;
            }
            transform.localPosition = origin;
            running = null;
        }
    }
}
