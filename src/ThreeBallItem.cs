using System.Collections;
using UnityEngine;

/// <summary>
/// The three-ball booster (the BALL3 start booster puts it on the board): when it fires, a red, a
/// green and a blue ball roll through the rows above, at and below it, as the ball tool's one
/// ball does through a single row.
/// </summary>
public class ThreeBallItem : BoostItem
{
    protected override IEnumerator Collecting()
    {
        yield return base.Collecting();
        PlaySound(collectedSound);
        bool jam = jammed;
        var p = cell != null ? cell.transform.position : transform.position;
        cell = null;
        selfSprite.enabled = false;
        shadowSprite.enabled = false;
        var balls = GlobalCacheFinder.FindObjectOfType<BallProcessor>();
        var rolling = new[]
        {
            StartCoroutine(balls.ProcessLine(p + Vector3.up, BallBehavior.BallColor.RED, false, jam)),
            StartCoroutine(balls.ProcessLine(p, BallBehavior.BallColor.GREEN, false, jam)),
            StartCoroutine(balls.ProcessLine(p + Vector3.down, BallBehavior.BallColor.BLUE, false, jam)),
        };
        foreach (var ball in rolling) yield return ball;
        SilentCollect();
    }

    public override void Reused()
    {
        base.Reused();
        selfSprite.enabled = true;
        shadowSprite.enabled = true;
    }
}
