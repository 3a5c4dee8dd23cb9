using UnityEngine;

/// <summary>
/// Frame-rate meter: fps is the number of frames over the last `frequency` seconds of real time, divided by
/// that time. Each measurement is passed on to DefaultSettings.
/// </summary>
public class HUDFPS : MonoBehaviour
{
    public float frequency = 0.5f;
    public float fps { get; private set; }

    private int frames;
    private float elapsed;

    void Update()
    {
        frames++;
        elapsed += Time.unscaledDeltaTime;
        if (elapsed < frequency) return;
        fps = frames / elapsed;
        frames = 0;
        elapsed = 0;
        DefaultSettings.FpsMeasured(fps);
    }
}
