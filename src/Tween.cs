/// <summary>Easing curves on 0..1.</summary>
public static class Tween
{
    /// <summary>Quadratic ease-in-out: slow start, fastest at 0.5, slow end.</summary>
    public static float QuadInOut(float t)
    {
        return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
    }
}
