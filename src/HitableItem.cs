/// <summary>
/// A piece that is worn down by hits: a match beside it, a ball, a booster's impact. A hit marks it
/// collected, so MainProgram runs Collecting; subclasses turn hits into layers or stages.
/// </summary>
public class HitableItem : AbstractItem, IHitableItem, IBoostImpact
{
    public virtual void Hit()
    {
        collected = true;
    }

    /// <summary>A booster hits it like a match does; jam does not spread under it.</summary>
    public void BoostImpact(bool needJam)
    {
        Hit();
    }
}
