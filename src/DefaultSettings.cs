using UnityEngine;

/// <summary>
/// Graphics settings chosen while playing: once the frame rate that HUDFPS measures stays below LOW_FPS for
/// LOW_SAMPLES measurements in a row, the screen resolution is halved for the rest of the session (lowRes; the
/// session log then leaves out the screen size, which is no longer the device's). ignoreDownFps is set while a
/// window slows the frames on purpose (the tutorial video), so those drops do not count.
/// </summary>
public static class DefaultSettings
{
    const float LOW_FPS = 20f;
    const int LOW_SAMPLES = 10;

    public static bool ignoreDownFps;
    public static bool lowRes { get; private set; }

    static int lowSamples;

    public static void FpsMeasured(float fps)
    {
        if (lowRes) return;
        lowSamples = ignoreDownFps || fps >= LOW_FPS ? 0 : lowSamples + 1;
        if (lowSamples < LOW_SAMPLES) return;
        lowRes = true;
        Screen.SetResolution(Screen.width / 2, Screen.height / 2, true);
    }
}
