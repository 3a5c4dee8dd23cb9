/*
 * Base class for boosts. It tracks whether the user activated the boost and which item it was
 * paired with, whether jam should spread, and the appear animation. Activate either marks the
 * boost collected at once or records the pair; subclasses run their effect in Collecting, can call
 * consumePair to slide the pair in, and finish with SilentCollect, which raises onCollect and
 * tries to create a target star.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class BoostItem : ItemWithCover
{
  protected ItemFactory factory;

  protected Animator animator { get; private set; }

  protected bool needJam { private get; set; }

  /// <summary>
  /// A boost is not idle while its appear effect runs.
  /// </summary>
  public override bool idle {
    get {
      return base.idle && !appearing;
    }
  }

  /// <summary>
  /// True when jam was requested, when its own or its pair's cell is jam-covered, or when a jam
  /// cell lies within 0.5 units and holds no item or an unblocked matchable or boost.
  /// </summary>
  public bool jammed
  {
    get
    {
      return needJam || cell != null && cell.cover == CellCoverType.JAM
        || pairCell != null && pairCell.cover == CellCoverType.JAM
        || gridState
          .Any(i => {
            if (i.cover == CellCoverType.JAM && (i.transform.position - transform.position).magnitude < 0.5F) {
              return i.item == null || (i.item is MatchableItem || i.item is BoostItem) && !((ItemWithCover)i.item).blocked;
            }
            return false;
          });
    }
  }

  public bool appearing
  {
    get;
    private set;
  }

  bool _byUser;

  protected AbstractItem curPair;

  public AppearEffectBehaviour appearEffect;

  /// <summary>
  /// Stops running coroutines and starts MainProgram only after the pooled appear effect calls
  /// back.
  /// </summary>
  public void Appear ()
  {
    StopAllCoroutines();
    appearing = true;
    var effect = appearEffect.gameObject.PoolGetOrCreate().GetComponentCached<AppearEffectBehaviour>();
    effect.transform.position = transform.position;
    effect.Run(this, () => {
      appearing = false;
      StartCoroutine(MainProgram());
    });
  }

  public virtual bool canActivateByClick => true;

  public bool byUser => _byUser;

  public static Action<BoostItem> onCollect;

  /// <summary>
  /// A denied boost ignores impacts entirely; otherwise the jam request is ORed in and kept until
  /// Reused.
  /// </summary>
  protected override void BoostImpactWithoutCover (bool needJam)
  {
    if (activationDenied) {
      return;
    }
    this.needJam = this.needJam || needJam;
    Activate();
  }

  public bool activationDenied;

  public virtual bool IsAccept (ItemType type)
  {
    return true;
  }

  public virtual bool IsActiveType (ItemType type)
  {
    return IsAccept(type);
  }

  /// <summary>
  /// Both flags are sticky. An impact that is not a user's (Activate(false)) sets collected at
  /// once; a user activation only records the current pair and leaves collected unchanged.
  /// </summary>
  public void Activate (bool byUser = false)
  {
    _byUser = _byUser || byUser;
    collected = collected || !_byUser;
    if (_byUser) {
      curPair = pairItem;
    }
  }

  protected override void Awake ()
  {
    base.Awake();
    factory = GlobalCacheFinder.FindObjectOfType<ItemFactory>();
    animator = gameObject.GetComponent<Animator>();
  }

  public override void Reused ()
  {
    _byUser = false;
    curPair = null;
    needJam = false;
    appearing = false;
    activationDenied = false;
    base.Reused();
  }

  public Cell pairCell
  {
    get {
      // Of the last two touched cells, the one that is not this boost's cell; null unless the user
      // activated it.
      return !_byUser ? null : (gridState.lastTouched != cell ? gridState.lastTouched : gridState.prevLastTouched);
    }
  }

  AbstractItem pairItem
  {
    // Non-null only when both touched cells hold items and one of them is this boost's cell.
    get {
      return !_byUser || cell == null || gridState.lastTouched == null || gridState.prevLastTouched == null
        || gridState.lastTouched.item == null || gridState.prevLastTouched.item == null
        || gridState.lastTouched != cell && gridState.prevLastTouched != cell ? null : pairCell.item;
    }
  }

  protected IEnumerator consumePair ()
  {
    AbstractItem pair = curPair;
    if (pair == null) {
      yield break;
    }
    // A combo sound plays only when both items share a type, and only for these four types.
    if (pair.type == type) {
      switch (type) {
        case ItemType.BOMB:
          Broadcaster.Broadcast("PlayOneShot", "bombXbomb");
          break;
        case ItemType.FLAPPER:
          Broadcaster.Broadcast("PlayOneShot", "kiteXkite");
          break;
        case ItemType.CROSS:
          Broadcaster.Broadcast("PlayOneShot", "rocketXrocket");
          break;
        case ItemType.FLYER:
          Broadcaster.Broadcast("PlayOneShot", "flowerXflower");
          break;
      }
    }
    pair.cell = null;
    // This boost's sprites move to a low sorting order before the pair slides onto it.
    selfSprite.sortingOrder = -1;
    shadowSprite.sortingOrder = -2;
    var start = pair.transform.position;
    // Bot mode skips the slide but still fades the pair out.
    if (!AbstractItem.botMode)
    {
      float t = 0F;
      while (t < 1F) {
        pair.transform.position = Vector3.Lerp(start, transform.position, t);
        yield return null;
        // t grows by 5 per second, so the slide takes about 0.2 s.
        t += 5F * Time.deltaTime;
      }
    }
    yield return pair.fadeOut(t: 0.1F);
    pair.SilentCollect();
  }

  protected override IEnumerator Collecting ()
  {
    yield break;
  }

  public override void SilentCollect (bool ignoreCnt = false, int multiplier = 1)
  {
    // An inactive object raises no onCollect and creates no star.
    if (!isActiveAndEnabled) {
      return;
    }
    if (onCollect != null) {
      onCollect(this);
    }
    // When a star is created, the base call is told to ignore the count.
    if (!ignoreCnt) {
      ignoreCnt = CreateTargetStar(multiplier);
    }

    base.SilentCollect (ignoreCnt, multiplier);
  }

  public override void Warm (int cnt)
  {
    base.Warm (cnt);
    appearEffect.gameObject.PoolWarm(cnt);
  }
}
