using System;

/// <summary>Neighbour cells as the bits of SpriteAngleConfig.GetMask, clockwise from the top.</summary>
[Flags]
public enum Neighbour
{
    TOP = 1 << 0,
    TOP_RIGHT = 1 << 1,
    RIGHT = 1 << 2,
    BOTTOM_RIGHT = 1 << 3,
    BOTTOM = 1 << 4,
    BOTTOM_LEFT = 1 << 5,
    LEFT = 1 << 6,
    TOP_LEFT = 1 << 7,
    SELF = 1 << 8
}

/// <summary>What a border sprite needs of one neighbour: anything, a cell, or no cell.</summary>
public enum NeigborState
{
    ANY,
    FILLED,
    EMPTY
}

public static class NeigborStateExt
{
    public static bool Match(this NeigborState s, bool present)
    {
        return s == NeigborState.ANY || (s == NeigborState.FILLED) == present;
    }
}
