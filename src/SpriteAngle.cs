using System;
using UnityEngine;

/// <summary>
/// One corner or edge sprite of a cell cover: CellCover picks its sprite from sprites by the
/// neighbour mask and cross-fades from oldTarget to target.
/// </summary>
[Serializable]
public class SpriteAngle
{
    public SpriteRenderer target;
    public SpriteRenderer oldTarget;
    public SpriteAngleConfig[] sprites;
}
