/*
 * Shows the corner decoration of an empty cell. left and top pick the horizontal, vertical and
 * diagonal neighbour slots that are read from the current grid page. Configure turns on each
 * listed sprite whose three NeigborState conditions match those neighbours and turns the others
 * off. Awake needs an EmptyCell on the parent object.
 */
using System;
using UnityEngine;

namespace CellEmpty
{
  public class Angle : MonoBehaviour
  {
    public bool left;
    public bool top;
    public AngleSprite[] sprites;

    protected EmptyCell cell;
    protected GridState gridState;

    int offsetTop { get { return top ? -1 : 1; }}
    int offsetLeft { get { return left ? -1 : 1; }}
    public bool hor { get { return gridState.curPage[cell.row, cell.column + offsetLeft] != null; } }
    public bool vert { get { return gridState.curPage[cell.row + offsetTop, cell.column] != null; } }
    public bool diag { get { return gridState.curPage[cell.row + offsetTop, cell.column + offsetLeft] != null; } }

    
    void Awake()
    {
      cell = transform.parent.GetComponent<EmptyCell>();
      gridState = FindObjectOfType<GridState>();
    }

    public void Configure()
    {
      foreach (var s in sprites)
        if (s.horNeighbor.Match(hor) && s.verNeighbor.Match(vert) && s.diagNeighbor.Match(diag))
        {
          if (s.sprite != null)
            s.sprite.gameObject.SetActive(true);
        }
        else if (s.sprite != null)
        {
          s.sprite.gameObject.SetActive(false);
        }
    }
  }
  
  [Serializable]
  public class AngleSprite
  {
    public GameObject sprite;
    public NeigborState verNeighbor;
    public NeigborState horNeighbor;
    public NeigborState diagNeighbor;
  }
}
