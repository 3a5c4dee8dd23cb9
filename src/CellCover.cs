/*
 * Draws a cell's cover and the jam edge pieces, cross-fading each change. SetSprite moves the
 * current sprite onto an "old" renderer and starts the new one transparent. Update fades new
 * sprites in, then fades old ones out, then runs the highlight blink, and sleeps once nothing is
 * left to animate. Cell.SetCover calls CoverChanged, which picks the cover sprite and refreshes
 * the jam pieces of the 3x3 block around the cell, since each piece's shape depends on its
 * neighbours.
 */
using System;
using System.Linq;
using UnityEngine;

public class CellCover : MonoBehaviour
{

  [Serializable]
  public class CoverSprite
  {
    public CellCoverType type;
    public Sprite sprite;
    public Sprite shadow;
  }
  
  public CoverSprite[] sprites;
  public SpriteRenderer coverBase;
  public SpriteRenderer shadow;
  public SpriteRenderer oldCoverBase;
  public SpriteRenderer oldShadow;
  public SpriteRenderer highlight;
  public Cell cell;
  public SpriteAngle[] jamAngles;

  private GridLoop loop;
  private SpriteRenderer[] oldSrs;
  private SpriteRenderer[] newSrs;
  private bool sleep;
  /// <summary>
  /// 1 while the grid loop is stopped, which pushes every fade and blink straight to its end in one
  /// frame.
  /// </summary>
  private float stoppedAddendum { get { return loop.state == GridLoop.LoopState.STOPPED ? 1 : 0; } }
  private float blinkStage = 1;

  private void SetSprite(SpriteRenderer old, SpriteRenderer nw, Sprite s)
  {
    if (nw.sprite == s)
      return;
    old.sprite = nw.sprite;
    old.color = new Color(1, 1, 1, 1 - stoppedAddendum);
    nw.sprite = s;
    nw.color = new Color(1, 1, 1, stoppedAddendum);
    sleep = false;
  }

  void Awake()
  {
    oldSrs = (new SpriteRenderer[] {oldCoverBase, oldShadow}).Concat(
      jamAngles.Select((i) => i.oldTarget)
    ).ToArray();

    newSrs = (new SpriteRenderer[] {coverBase, shadow}).Concat(
      jamAngles.Select((i) => i.target)
    ).ToArray();

    loop = FindObjectOfType<GridLoop>();
  }
  
  void Update()
  {
    if (sleep)
      return;
    sleep = true;
    foreach (var sr in newSrs)
    {
      sr.enabled = sr.sprite != null;
      if (!sr.enabled)
        continue;
    
      if (sr.color.a < 1)
      {
        if (!sr.enabled)
          continue;
        var a = sr.color.a;
        // Fades in with alpha' = sqrt(alpha² + 4·dt): from 0 at dt 0.016 the result is about 0.25,
        // and full alpha comes after about 0.25 s.
        a = a * a + Time.deltaTime * 4 + stoppedAddendum;
        a = Mathf.Sqrt(a);
        a = Mathf.Clamp01(a);
        sr.color = new Color(1, 1, 1, a);
        sleep = false;
      }
    }
    // Old sprites start fading only after every new sprite is fully opaque.
    if (sleep)
    {
      foreach (var sr in oldSrs)
      {
        sr.enabled = sr.sprite != null;
        if (!sr.enabled)
          continue;

        float a = sr.color.a;
        a = Mathf.Sqrt(a);
        a -= Time.deltaTime * 4 + stoppedAddendum;
        // The old sprite is dropped at zero alpha, so its renderer is disabled on the next pass.
        if (a <= 0)
          sr.sprite = null;
        else
        {
          a *= a;
          sr.color = new Color(1, 1, 1, a);
        }

        sleep = false;
      }
    }
    // blinkStage rises to 1 at 3 per second; the highlight alpha, 0.75·sin(π·stage), peaks at
    // stage 0.5.
    blinkStage = Mathf.Clamp01(blinkStage + Time.deltaTime * 3 + stoppedAddendum);
    highlight.enabled = blinkStage < 1;
    if (highlight.enabled)
    {
      highlight.color = new Color(1, 1, 1, 0.75f * Mathf.Sin(Mathf.PI * blinkStage));
      sleep = false;
    }
  }

  public void Blink()
  {
    // A blink restarts only once past halfway, and the stage is mirrored so the flash is not cut
    // short: 1 becomes 0, and 0.7 becomes 0.3.
    if (blinkStage > 0.5f)
    {
      blinkStage = 1 - blinkStage + stoppedAddendum;
      sleep = false;
    }
  }

  public void CoverChanged()
  {
    // A cover with no sprite entry gets null sprites, so the current cover fades out.
    var sprite = sprites.FirstOrDefault((s) => s.type == cell.cover);
    SetSprite(oldCoverBase, coverBase, sprite == null ? null : sprite.sprite);
    SetSprite(oldShadow, shadow, sprite == null ? null : sprite.shadow);
    
    var page = FindObjectOfType<GridState>().curPage;
    for (int dr = -1; dr <= 1; dr++)
      for (int dc = -1; dc <= 1; dc++)
      {
        var cell = page.GetScrolledCell(this.cell.row + dr, this.cell.column + dc);
        if (cell != null)
          cell.cellCover.UpdateJamSprites();
      }
    Blink();
  }

  void UpdateJamSprites()
  {
    var mask = SpriteAngleConfig.GetMask(cell, c => c.cover == CellCoverType.JAM);

    foreach (var j in jamAngles)
    {
      var nw = SpriteAngleConfig.FindSpriteByMask(j.sprites, mask);
      SetSprite(j.oldTarget, j.target, nw);
    }
  }


}
