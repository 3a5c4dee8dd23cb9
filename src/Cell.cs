/*
 * A grid cell that holds its position, type, item, cover, walls and portal links. Init draws the
 * checkerboard tile, the source and hole markers, the move-direction line and arrow, and the
 * walls, all from the current fields and the level descriptor. SetupPortals stores destination
 * cells, and ActivatePortal later uses them to hand an item over to another cell. Every cover
 * change goes through SetCover, which tells the CellCover to redraw and broadcasts "ItemCollected"
 * for new jam; BreakCover broadcasts it when a cookie cover is removed. IsTarget asks the
 * Collector and HiddenSystem whether this cell can still help an unfinished goal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class Cell : MonoBehaviour
{
  public CellType type;
  public int row;
  public int column;
  public CellMoveDirection moveDirection = CellMoveDirection.NONE;

  public Sprite[] sprites;
  public GameObject hole; 

  [SerializeField] private GameObject sourceCell;

  public bool source { get { return type == CellType.SOURCE; } }

  [SerializeField] private Sprite[] directionSprites;
  
  [SerializeField] private SpriteRenderer LineSprite;

  private Animator anim;
  
  private Vector3 mirrorScale = new Vector3(-1f, 1f, 1f); 

  [SerializeField] private AbstractItem _item;
  public AbstractItem item
  {
    // An item whose component is disabled or whose object is inactive reads as null, so a
    // switched-off item no longer occupies the cell.
    get { return _item != null && !_item.isActiveAndEnabled ? null : _item; }
    set
    {
      // Assigning the item already held does nothing.
      if (item == value || (item != null && !item.isActiveAndEnabled))
        return;
      var old = item;
      _item = value;
      // The old item's back-link is cleared only if it still points here, so an item already
      // claimed by another cell keeps its new link.
      if (old != null && old.cell == this)
        old.cell = null;
      if (item != null)
        item.cell = this;
    }
  }

  [SerializeField] private SpriteRenderer moveArrow;

  public CellCoverType cover { get; private set; }

  public CellCover cellCover;

  public void SetCover(CellCoverType newCover, bool init = false)
  {
    // A cover never changes to itself, and outside init jam cannot replace an existing cover: a
    // COOKIE cell given jam stays COOKIE.
    if (cover == newCover || (!init && cover != CellCoverType.NONE && newCover == CellCoverType.JAM))
      return;
    cover = newCover;
    // CoverChanged reads cell.cover, so the field must be assigned before this call.
    cellCover.CoverChanged();
    // Jam placed during level setup is not broadcast, so only jam spread in play counts toward the
    // jam goal.
    if (cover == CellCoverType.JAM && !init)
      Broadcaster.Broadcast("ItemCollected", ItemType.JAM);
  }

  public void GiveJam()
  {
    SetCover(CellCoverType.JAM);
  }

  /// <summary>
  /// Each hit removes one cookie layer: DOUBLE_COOKIE becomes DOUBLE_COOKIE_BROKEN, and COOKIE or
  /// DOUBLE_COOKIE_BROKEN becomes NONE. Jam and other covers are left alone.
  /// </summary>
  private void BreakCover()
  {
    if (cover == CellCoverType.DOUBLE_COOKIE_BROKEN ||
        cover == CellCoverType.DOUBLE_COOKIE ||
        cover == CellCoverType.COOKIE)
    {
      if (cover == CellCoverType.DOUBLE_COOKIE)
        SetCover(CellCoverType.DOUBLE_COOKIE_BROKEN);
      else
      {
        // The cookie goals count a cover once it is gone.
        Broadcaster.Broadcast("ItemCollected", cover == CellCoverType.COOKIE ? ItemType.COOKIE : ItemType.DOUBLE_COOKIE);
        SetCover(CellCoverType.NONE);
      }
    }
  }
  
  public void CakeAnimate()
  {
   anim.SetTrigger("cakeReady");
  }

  /// <summary>
  /// Destination cells set by SetupPortals; null means there is no portal on that side.
  /// </summary>
  [SerializeField][ReadOnly] private Cell toRightPortalLink;
  [SerializeField][ReadOnly] private Cell toLeftPortalLink;
  [SerializeField][ReadOnly] public Cell toDownPortalLink;

  [SerializeField] private GameObject toLeftPortal;
  [SerializeField] private GameObject toRightPortal;
  [SerializeField] private GameObject toDownPortal;
  [SerializeField] private GameObject fromLeftPortal;
  [SerializeField] private GameObject fromRightPortal;
  [SerializeField] private GameObject fromDownPortal;

  [SerializeField] private GameObject rightWall;
  [SerializeField] private GameObject downWall;
  
  [SerializeField] private GameObject wallDestructionEffectPrefab;

  /// <summary>
  /// Chebyshev distance, the larger of the row and column gaps: cells 2 rows and 3 columns apart
  /// give 3.
  /// </summary>
  public int MaxDistance(Cell other)
  {
    return Mathf.Max(Mathf.Abs(row - other.row), Mathf.Abs(column - other.column));
  }

  /// <summary>
  /// Manhattan distance: the same two cells give 2 + 3 = 5.
  /// </summary>
  public int Distance(Cell other)
  {
    return Mathf.Abs(row - other.row) + Mathf.Abs(column - other.column);
  }

  void Awake()
  {
    anim = GetComponent<Animator>();
    // Includes inactive children, so every sprite under the cell, shown now or later, draws only
    // inside a sprite mask.
    foreach (var sr in GetComponentsInChildren<SpriteRenderer>(true))
      sr.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
  }

  public void PlayAnim(float s, float t)
  {
    StartCoroutine(StartIndecator(s, t));
  }

  /// <summary>
  /// Waits s seconds, then replays the arrow animation every t seconds. The loop has no exit, so it
  /// runs until the coroutine is stopped or the object is deactivated.
  /// </summary>
  private IEnumerator StartIndecator(float s, float t)
  {
    yield return new WaitForSeconds(s);
    while (true)
    {
      moveArrow.GetComponent<Animation>().Play();
      yield return new WaitForSeconds(t);
    }
  }

  /// <summary>
  /// type, row, column and moveDirection must be set before this call, because the name, sprites
  /// and arrow are built from them.
  /// </summary>
  public void Init(LevelDescriptor.CellDescriptor cellDesc)
  {
    moveArrow.transform.eulerAngles = Vector3.zero;
    name = "cell " + (source ? "source" : "normal") + "(" + row + "," + column + ")";
    // Checkerboard: an odd row + column sum picks sprites[0], so (2,3) uses sprites[0] and (2,2)
    // uses sprites[1].
    GetComponent<SpriteRenderer>().sprite = (row + column) % 2 == 1 ? sprites[0] : sprites[1];
    sourceCell.SetActive(type == CellType.SOURCE);
    if (hole != null)
      hole.SetActive(type == CellType.HOLE);

    if (moveDirection != CellMoveDirection.NONE)
    {
      LineSprite.gameObject.SetActive(true);
      moveArrow.gameObject.SetActive(true);
      // Scale and rotation are reset first because a pooled cell may still carry the mirrored line
      // or rotated arrow from its last use.
      LineSprite.transform.localScale = Vector3.one;
      
      // moveDirection sets the arrow rotation. A descriptor direction at right angles to it picks
      // a corner line sprite, and mirrorScale flips that sprite to the other side; otherwise a
      // straight sprite is used. For example, UP with descriptor RIGHT uses directionSprites[3]
      // mirrored, UP with LEFT uses [3] unmirrored, and any other UP uses [2].
      switch (moveDirection)
      {
         case CellMoveDirection.UP:
           moveArrow.transform.eulerAngles = new Vector3(0,0,90);
           
           if( cellDesc!= null && cellDesc.cellMoveDirection == CellMoveDirection.RIGHT)
           {
             LineSprite.sprite = directionSprites[3];
             LineSprite.transform.localScale = mirrorScale;
           }
           else if( cellDesc!= null && cellDesc.cellMoveDirection == CellMoveDirection.LEFT)
           {
             LineSprite.sprite = directionSprites[3];
           } else 
             LineSprite.sprite = directionSprites[2];
           break;
         
         case CellMoveDirection.DOWN:
           moveArrow.transform.eulerAngles = new Vector3(0,0,270);
           
           if( cellDesc!= null && cellDesc.cellMoveDirection == CellMoveDirection.RIGHT)
           {
             LineSprite.sprite = directionSprites[1];
           } else
           {
             if (cellDesc != null&& cellDesc.cellMoveDirection == CellMoveDirection.LEFT)
             {
               LineSprite.sprite = directionSprites[1];
               LineSprite.transform.localScale = mirrorScale;
               
             } else
               LineSprite.sprite = directionSprites[0];
           }
           break;

         case CellMoveDirection.LEFT:
           moveArrow.transform.eulerAngles = new Vector3(0,0,180);
           if (cellDesc != null && cellDesc.cellMoveDirection == CellMoveDirection.DOWN)
           {
             LineSprite.sprite = directionSprites[5];
             LineSprite.transform.localScale = mirrorScale;
             
           } else
           {
             if (cellDesc != null && cellDesc.cellMoveDirection == CellMoveDirection.UP)
             {
               LineSprite.sprite = directionSprites[6];
             } else
             {
               LineSprite.sprite = directionSprites[4];
               LineSprite.transform.localScale = mirrorScale;
             }
           }
           break;
         
        // Handles RIGHT and any other value not listed above, with the arrow at 0 degrees.
        default:
        {
          moveArrow.transform.eulerAngles = new Vector3(0,0,0);
          if (cellDesc!= null && cellDesc.cellMoveDirection == CellMoveDirection.DOWN)
          { LineSprite.sprite = directionSprites[5];
          } else
          {
            if( cellDesc!= null &&cellDesc.cellMoveDirection == CellMoveDirection.UP)
            {
              LineSprite.sprite = directionSprites[6];
              LineSprite.transform.localScale = mirrorScale;
            }
            else
              LineSprite.sprite = directionSprites[4];
          }
          break;
        }
      }
    }
    else
    {
      LineSprite.gameObject.SetActive(false);
      moveArrow.gameObject.SetActive(false);
    }
    // Walls come only from the descriptor; a null descriptor removes both.
    rightWall.SetActive(cellDesc != null && cellDesc.rightWall);
    downWall.SetActive(cellDesc != null && cellDesc.downWall);
  }

  private void Reused()
  {
    // Runs on pool reuse through the "Reused" broadcast. It writes the field directly instead of
    // calling SetCover, so no event fires and no sprite change happens.
    cover = CellCoverType.NONE;
  }

  /// <summary>
  /// Each to* cell both stores a destination and shows the entry portal. The from* flags only show
  /// the exit visuals.
  /// </summary>
  public void SetupPortals(Cell toLeft, Cell toRight, Cell toDown, bool fromLeft, bool fromRight, bool fromDown)
  {
    toLeftPortalLink = toLeft;
    toRightPortalLink = toRight;
    toDownPortalLink = toDown;
    toLeftPortal.SetActive(toLeft != null);
    toRightPortal.SetActive(toRight != null);
    toDownPortal.SetActive(toDown != null);
    fromLeftPortal.SetActive(fromLeft);
    fromRightPortal.SetActive(fromRight);
    fromDownPortal.SetActive(fromDown);
  }

  /// <summary>
  /// Moves the given item, or this cell's own, through the portal on side p. It creates a new item
  /// of the same type at the destination, copies the state of an ItemWithState, and sends the
  /// original out through MovePortal. It returns the new item, or null when there is no item, no
  /// portal on that side (UP has no case), or the destination is occupied.
  /// </summary>
  public AbstractItem ActivatePortal(CellMoveDirection p, AbstractItem item = null)
  {
    if (item == null)
      item = this.item;
    if (item == null)
      return null;
    Cell portalToCell = null;
    Vector3 offset = Vector3.zero;
    switch (p)
    {
      case CellMoveDirection.DOWN:
        portalToCell = toDownPortalLink;
        offset = Vector3.down;
        break;
      case CellMoveDirection.LEFT:
        portalToCell = toLeftPortalLink;
        offset = Vector3.left;
        break;
      case CellMoveDirection.RIGHT:
        portalToCell = toRightPortalLink;
        offset = Vector3.right;
        break;
    }
    
    if (portalToCell == null || portalToCell.item != null)
      return null;
    var newItem = FindObjectOfType<ItemFactory>().Create(item.type);
    if (item is ItemWithState)
      ((ItemWithState)newItem).state = ((ItemWithState)item).state;
    item.MovePortal(true, transform.position + offset);
    item.cell = null;
    // The new item is placed at the same spot relative to the destination that the old one has
    // relative to this portal's mouth. For example, an old item at this cell's centre going DOWN
    // puts the new one one unit above the destination, and MovePortal(false, ...) then carries it
    // in.
    newItem.transform.position = portalToCell.transform.position + (item.transform.position - transform.position - offset);
    newItem.cell = portalToCell;
    newItem.MovePortal(false, portalToCell.transform.position);
    return newItem;
  }

  /// <summary>
  /// A wall exists while its object is active, so breaking a wall only deactivates it.
  /// </summary>
  public bool hasRightWall { get { return rightWall.activeSelf; } }
  public bool hasDownWall { get { return downWall.activeSelf; } }

  /// <summary>
  /// A wall between two cells is stored as the right or down wall of the left or upper cell, so
  /// both cells are checked both ways. The cells are assumed to be neighbours: for (3,4) and (3,5),
  /// the result is true only if (3,4) has a right wall.
  /// </summary>
  public static bool HasWallBetween(Cell src, Cell dst)
  {
    return (src.hasRightWall && src.column + 1 == dst.column) ||
           (dst.hasRightWall && dst.column + 1 == src.column) ||
           (src.hasDownWall && src.row + 1 == dst.row) ||
           (dst.hasDownWall && dst.row + 1 == src.row);
  }
  
  /// <summary>
  /// On an empty cell, or when ignoreItem is set, the hit breaks a cookie layer and may add jam.
  /// Otherwise it goes to the item, and an item that is not IBoostImpact absorbs it without
  /// touching the cover.
  /// </summary>
  public void BoostImpact(bool needJam, bool ignoreItem = false)
  {
    if (item == null || ignoreItem)
    {
      BreakCover();
      if (needJam)
        GiveJam();
    }
    else if (item is IBoostImpact)
      ((IBoostImpact)item).BoostImpact(needJam);
  }
  
  public void BreakRightWall()
  {
    rightWall.SetActive(false);
    CreateWallDestructionEffect(WallDestructionEffectBehaviour.Type.Right);
  }
  
  public void BreakDownWall()
  {
    downWall.SetActive(false);
    CreateWallDestructionEffect(WallDestructionEffectBehaviour.Type.Down);
  }

  private void CreateWallDestructionEffect(WallDestructionEffectBehaviour.Type type)
  {
    // With no effect prefab the wall is still removed, just without a visual.
    if (wallDestructionEffectPrefab == null)
      return;
    var effect = wallDestructionEffectPrefab.PoolGetOrCreate();
    effect.transform.position = transform.position;
    effect.GetComponent<WallDestructionEffectBehaviour>().Run(type);
  }
  
  /// <summary>
  /// A right or down wall breaks only when the cell and the neighbour behind that wall are both in
  /// the set. With (2,2) and (2,3) affected, (2,2)'s right wall breaks, but (2,3)'s breaks only if
  /// (2,4) is also in the set. affected is enumerated many times, so a one-shot sequence will not
  /// work here.
  /// </summary>
  public static void BreakAffectedWalls(IEnumerable<Cell> affected)
  {
    foreach (var c in affected.Where(
      c => c.hasRightWall && affected.Where(     
        e => e.row == c.row && e.column == c.column + 1).Any()))
        c.BreakRightWall();
    
    foreach (var c in affected.Where(
      c => c.hasDownWall && affected.Where(
        e => e.row == c.row + 1 && e.column == c.column).Any()))
      c.BreakDownWall();
  }

  public bool IsTarget
  {
    get
    {
      // Runs a scene search for the Collector and HiddenSystem on every read.
      var collector = FindObjectOfType<Collector>();
      if (item != null)
      {
        ItemType t;

        // A container item counts by the type it holds, and ThisWithNext widens that to the goals
        // listed for the type.
        if (item is ContainerItem)
          t = ((ContainerItem)item).containedType;
        else
          t = item.type;

        if (collector.children.Where(
          c => t.ThisWithNext().Contains(c.item) && c.collected < c.target).Any())
          return true;
      }
      if (cover == CellCoverType.COOKIE)
      {
        if (collector.children.Where(
          j => j.item == ItemType.COOKIE && j.collected < j.target).Any())
          return true;
      }

      if (cover == CellCoverType.DOUBLE_COOKIE ||
          cover == CellCoverType.DOUBLE_COOKIE_BROKEN)
      {
        if (collector.children.Where(
	    j =>  j.item == ItemType.DOUBLE_COOKIE && j.collected < j.target).Any())
          return true;
      }

      // While the jam goal is open, any cell without jam counts, because jam can still be spread
      // onto it.
      if (cover != CellCoverType.JAM)
      {
        if(collector.children.Where(
          j => j.item == ItemType.JAM && j.collected < j.target).Any())
          return true;
      }
	  
      // A cell covered by any hidden object counts as a target whatever its item or cover.
      if (FindObjectOfType<HiddenSystem>().objects.Where(i => i.affectedCells.Contains(this)).Any())
        return true;
      
      return false;
    }
  }
}
