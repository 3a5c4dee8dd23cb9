/*
 * One candidate corner sprite. It is chosen when every neighbour in filled passes the test and
 * every neighbour in empty fails it. GetMask packs neighbour tests into bits: bit 0 is (row-1,
 * col), going round through bit 7 at (row-1, col-1), with bit 8 for the cell itself. For example,
 * only (row-1, col) and (row, col+1) passing gives 1 + 4 = 5.
 */
using System;
using UnityEngine;

[Serializable]
public struct SpriteAngleConfig
{
  public Sprite sprite;
  public Neighbour[] filled;
  public Neighbour[] empty;

  bool IsMatched(int mask)
  {
    foreach (var s in filled)
      if (((int) s & mask) == 0)
        return false;
    
    foreach (var s in empty)
      if (((int) s & mask) != 0)
        return false;
    return true;
  }

  static int GetCellMask(Predicate<Cell> test, int row, int column)
  {
    var state = GlobalCacheFinder.FindObjectOfType<GridState>();
    var cell = state.curPage.GetScrolledCell(row, column);
    // A missing or off-page cell counts as failing the test.
    if (cell == null)
      return 0;
    return test(cell) ? 1 : 0;
  }

  public static int GetMask(Cell cell, Predicate<Cell> test)
  {
    if (cell == null)
      return 0;
    return (GetCellMask(test, cell.row - 1, cell.column) << 0) +
           (GetCellMask(test, cell.row - 1, cell.column + 1) << 1) +
           (GetCellMask(test, cell.row, cell.column + 1) << 2) +
           (GetCellMask(test, cell.row + 1, cell.column + 1) << 3) +
           (GetCellMask(test, cell.row + 1, cell.column) << 4) +
           (GetCellMask(test, cell.row + 1, cell.column - 1) << 5) +
           (GetCellMask(test, cell.row, cell.column - 1) << 6) +
           (GetCellMask(test, cell.row - 1, cell.column - 1) << 7) +
           (GetCellMask(test, cell.row, cell.column) << 8);
  }

  public static Sprite FindSpriteByMask(SpriteAngleConfig[] cfgs, int mask)
  {
    // The first matching config in array order wins, so more specific configs must come first.
    // null means none matched.
    foreach (var cfg in cfgs)
      if (cfg.IsMatched(mask))
        return cfg.sprite;
    return null;
  }
}
