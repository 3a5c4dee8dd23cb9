/// <summary>A piece whose stage is a number (a level writes it as a digit after the glyph).</summary>
public interface ItemWithState
{
    int state { get; set; }
}

/// <summary>Takes a hit from a match beside it (BreakableMatch) or a rolling ball.</summary>
public interface IHitableItem
{
    void Hit();
}

/// <summary>Takes a booster's direct impact; needJam asks for jam to spread.</summary>
public interface IBoostImpact
{
    void BoostImpact(bool needJam);
}

/// <summary>Takes the side impact next to a bubble's target.</summary>
public interface IBoostSecondImpact
{
    void BoostSecondImpact();
}

/// <summary>Takes the nudge next to a blast or a rocket's target (MissleItem.ThirdImpact).</summary>
public interface IBoostThirdImpact
{
    void BoostThirdImpact();
}

/// <summary>Marks a piece that stops booster impacts.</summary>
public interface IBoostBlocker
{
}

/// <summary>A piece that makes new pieces once it is charged (ProducerProcessor).</summary>
public interface IProducerItem
{
    bool canProduce { get; }
    void StartProduction();
}
