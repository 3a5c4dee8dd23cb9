namespace Boosts
{
    /// <summary>
    /// Boosters as the server counts them (ProfileConnector and BoostOpLog send the integer). NONE
    /// is 0: a level without "suggested" and an unset field read as no booster. Then the start
    /// boosters in the order LevelManager applies them, then the in-level tools.
    /// </summary>
    public enum BoostType
    {
        NONE = 0,
        PLUS5,
        BOMB,
        BALL3,
        BOMB_FLAPPER,
        COLOR,
        KITE2,
        BIRD,
        BALL,
        CAT_PAW
    }
}
