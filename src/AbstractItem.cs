/*
 * Drives one grid item through its life. The item links itself to a Cell, and a looping coroutine,
 * MainProgram, checks each frame whether it must move, has been collected or should pulse. It then
 * runs Moving, Collecting or Highlighting to completion, in that order. Collecting flies the item
 * to the matching collector icon, using a shared static list to order the sprites of items in
 * flight, or hands it to a pooled effect. SilentCollect then counts it with the "ItemCollected"
 * broadcast and releases it to the pool. Reused clears per-life state and starts a fresh loop.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;


public abstract class AbstractItem : MonoBehaviour
{

    public const float missCollectTime = 0.3f;

    /// <summary>
    /// Flight speed to the collector is moveSpeed times this times targetSpeedFactor. With 12, 2.2
    /// and 1 that is 26.4 units per second, so a 13.2 unit trip takes 0.5 s.
    /// </summary>
    public const float targetCollectSpeedFactor = 2.2f;
    /// <summary>
    /// Absolute end scale at the collector. The init scale instead multiplies the current scale
    /// during the first targetInitScaleTime seconds, a pop before the flight.
    /// </summary>
    public const float targetCollectorScale = 0.8f;
    public const float targetCollectorInitScale = 1.2f;
    public const float targetInitScaleTime = 0.3f;
    public const float fadeReplaceDuration = 0.3f;


    /// <summary>
    /// Items flying to the collector, shared by every instance. Each flying item re-filters and
    /// re-sorts the list every frame by distance travelled, and twice its index becomes its sorting
    /// order. Items further along draw on top, and each shadow fits in the odd slot just below its
    /// sprite.
    /// </summary>
    private static List<AbstractItem> collectionToTarget = new List<AbstractItem>();
    private static Comparison<AbstractItem> collectionToTargetComparison = (AbstractItem x, AbstractItem y) => x.targetDistance.CompareTo(y.targetDistance);
    /// <summary>
    /// Drops entries that were destroyed or are no longer active and enabled, so an item taken out
    /// mid-flight stops holding an index.
    /// </summary>
    private static Predicate<AbstractItem> collectionToTargetFilter = (AbstractItem i) => i == null || !i.isActiveAndEnabled;



    public GameObject collectingEffectPrefab;

    /// <summary>
    /// Once set, this stays set until Reused, since SilentCollect only ORs new values in. While it
    /// is set, no "ItemCollected" broadcast is sent and CollectingAnimation skips the flight.
    /// </summary>
    protected bool ignoreCounting = false;
    [SerializeField]
    protected ItemType _type = ItemType.BASE1;

    /// <summary>
    /// In bot mode moveSpeed jumps to 1000000 and fades start at their end value, so moves and
    /// fades finish within about a frame.
    /// </summary>
    public static bool botMode { get { return GridState.botMode; } }

	[SerializeField]
	protected string collectedSound;
    [ReadOnly]
    [SerializeField]
    bool _collected;

    Cell _cell;
    protected Collector collector;
    CharacterInLevel character;
    protected GridState gridState;
    protected ItemFactory itemFactory;
    HeroMode heroMode;

    protected virtual Vector3 collectingOffset { get { return Vector3.zero; } }

    public int reusedCnt { get; private set; }

    public virtual bool collected { get { return _collected; } set { _collected = value; } }

    public virtual ItemType type { get { return _type; } }

    /// <summary>
    /// Keeps the item and cell links pointing at each other, and assigning the current cell does
    /// nothing. The old cell is cleared only if it still names this item, so detaching this item
    /// leaves a replacement that already claimed the cell in place. CellChanged runs after both
    /// sides are updated.
    /// </summary>
    public virtual Cell cell
    {
        get { return _cell; }
        set
        {
            if (this.cell == value)
                return;
            Cell oldCell = this.cell;
            _cell = value;
            if (oldCell != null && oldCell.item == this)
                oldCell.item = null;
            if (this.cell != null)
                this.cell.item = this;
            CellChanged();
        }
    }

    /// <summary>
    /// Distance covered since the flight to the collector began; this is the sort key for
    /// collectionToTarget.
    /// </summary>
    float targetDistance;

    /// <summary>
    /// Becomes true at the end of Awake. Before that, shadowSprite creates no Shadow child and can
    /// return null.
    /// </summary>
    protected bool created { get; private set; }

    [SerializeField]
    SpriteRenderer _shadowSprite;
    /// <summary>
    /// Looks first for the serialized renderer, then for a SpriteRenderer on a child named Shadow,
    /// and otherwise creates that child once Awake has run. Whatever it finds is cached.
    /// </summary>
    public SpriteRenderer shadowSprite
    {
        get
        {
            if (_shadowSprite == null)
            {
                Transform shadowTransform = transform.Find("Shadow");
                if (shadowTransform == null || null == shadowTransform.GetComponentCached<SpriteRenderer>())
                {
                    if (created)
                    {
                        shadowTransform = new GameObject("Shadow").transform;
                        shadowTransform.parent = transform;
                        _shadowSprite = shadowTransform.gameObject.AddComponent<SpriteRenderer>();
                    }
                }
                else
                {
                    _shadowSprite = shadowTransform.GetComponentCached<SpriteRenderer>();
                }
            }
            return _shadowSprite;
        }
    }

    [SerializeField]
    SpriteRenderer _selfSprite;
    public SpriteRenderer selfSprite
    {
        get
        {
            if (_selfSprite == null)
                _selfSprite = this.GetComponentCached<SpriteRenderer>();
            return _selfSprite;
        }
    }

    /// <summary>
    /// Finds the scene's Collector, GridState, CharacterInLevel, ItemFactory and HeroMode once per
    /// instance; most later methods reuse these references instead of searching again.
    /// </summary>
    protected virtual void Awake()
    {
        collector = FindObjectOfType<Collector>();
        gridState = FindObjectOfType<GridState>();
        character = FindObjectOfType<CharacterInLevel>();
        itemFactory = FindObjectOfType<ItemFactory>();
        heroMode = FindObjectOfType<HeroMode>();
        created = true;
    }

    protected virtual void CellChanged() { }

    public virtual void CollectingAbstractItem()
    {
        collected = true;
    }

    /// <summary>
    /// The ItemCollected broadcast is sent from the animation's callback, so SilentCollect gets
    /// ignoreCnt true and the item is not counted twice. With neither a collector target nor an
    /// effect prefab, the callback never runs and no broadcast is sent.
    /// </summary>
    protected virtual IEnumerator Collecting()
    {
        yield return CollectingAnimation(() => Broadcaster.Broadcast("ItemCollected", this.type));
        SilentCollect(true);
    }

    protected virtual IEnumerator CollectingAnimation(Action onCollect = null)
    {
        // Turns off mask clipping on every sprite, including inactive children, so no mask hides
        // the item while it travels. Reused restores VisibleInsideMask.
        foreach (SpriteRenderer r in GetComponentsInChildren<SpriteRenderer>(true))
            r.maskInteraction = SpriteMaskInteraction.None;

        Transform target = null;
        // The destination is the img child of the collector entry for this type. If there is none,
        // or counting is ignored, or hero mode is active, the effect branch runs instead.
        CollectorItem ci = collector.children.FirstOrDefault(c => c.item == type);
        if (ci != null)
            target = ci.transform.Find("img");

        if (target != null && !ignoreCounting && !heroMode.activated)
        {
            // Detaching at once frees the cell for other items while this one animates.
            this.cell = null;

            Vector3 startScale = transform.localScale;
            Vector3 initScale = transform.localScale * targetCollectorInitScale;
            Vector3 startPos = transform.position;
            Vector3 endPos = transform.position + collectingOffset;

            selfSprite.sortingLayerName = "TargetItem";
            shadowSprite.sortingLayerName = selfSprite.sortingLayerName;

            {
                float t = 0f;
                while (t < targetInitScaleTime)
                {
                    // Quarter-sine easing gives a fast start and a slow finish. The loop can stop
                    // just short of v = 1, so the scale is pinned afterwards.
                    float v = Mathf.Sin(Mathf.PI / 2f * t / targetInitScaleTime);
                    transform.localScale = Vector3.Lerp(startScale, initScale, v);
                    transform.position = Vector3.Lerp(startPos, endPos, v);
                    yield return null;
                    t += Time.deltaTime;
                }
            }
            transform.localScale = initScale;
            startPos = transform.position;

            // The duration is fixed once, from the straight-line distance. Each frame still lerps
            // toward the target's current position, so a moving icon is reached at the planned
            // time.
            float targetCollectTime = (startPos - target.position).magnitude / (moveSpeed * targetCollectSpeedFactor * targetSpeedFactor);
            Vector3 finishScale = Vector3.one * targetCollectorScale;
            collectionToTarget.Add(this);
            // Maps the angle into (-180, 180] so the lerp to 0 takes the short way: 350 degrees
            // becomes -10 and turns back by 10, not 350.
            float startRotation = transform.eulerAngles.z;
            if (startRotation > 180)
                startRotation -= 360;

            {
                float t = 0f;
                while (t <= targetCollectTime)
                {
                    float v = t / targetCollectTime;
                    // Ease-in: half of the time covers about 35 percent of the path, since 0.5^1.5
                    // = 0.354.
                    v = Mathf.Pow(v, 1.5f);
                    // After the first 0.3 s of flight, any cell assigned to this item is dropped
                    // again each frame.
                    if (t > targetInitScaleTime)
                        cell = null;
                    // Vector2.Lerp drops z, so the flying item sits at z = 0.
                    transform.position = Vector2.Lerp(startPos, target.position, v);
                    targetDistance = (transform.position - startPos).magnitude;
                    transform.localScale = Vector3.Lerp(initScale, finishScale, v);
                    transform.eulerAngles = new Vector3(0, 0, Mathf.Lerp(startRotation, 0, v));
                    collectionToTargetFilterAndSort();
                    int ord = collectionToTarget.IndexOf(this) * 2;
                    selfSprite.sortingOrder = ord;
                    if (shadowSprite != null)
                        shadowSprite.sortingOrder = ord - 1;
                    yield return null;
                    t += Time.deltaTime;
                }
            }
            collectionToTarget.Remove(this);
            if (onCollect != null)
                onCollect();
        }
        else if (collectingEffectPrefab != null)
        {
            // Effect branch: the coroutine suspends until the effect calls back, and that callback
            // also runs onCollect.
            var collectingEffect = collectingEffectPrefab.PoolGetOrCreate();

            bool completed = false;
            collectingEffect.GetComponentCached<CollectingEffectBehaviour>().Run(this, () =>
            {
                if (onCollect != null)
                    onCollect();
                completed = true;
            }, transform.position + collectingOffset);

            yield return new WaitUntil(() => completed);
        }
    }

    private static void collectionToTargetFilterAndSort()
    {
        collectionToTarget.RemoveAll(collectionToTargetFilter);
        collectionToTarget.Sort(collectionToTargetComparison);
    }

    protected void PlaySound(string name)
    {
        Broadcaster.SendEvent("PlayOneShotS10", name);
    }

    /// <summary>
    /// Counts the item multiplier times, then returns it to the pool; ignoreCnt can only switch
    /// counting off. A multiplier of 3 sends three broadcasts and 0 sends none. A negative value
    /// makes Enumerable.Range throw before the release.
    /// </summary>
    public virtual void SilentCollect(bool ignoreCnt = false, int multiplier = 1)
    {
        ignoreCounting |= ignoreCnt;
        this.cell = null;
        if (!ignoreCounting)
            foreach (var i in Enumerable.Range(0, multiplier))
                Broadcaster.Broadcast("ItemCollected", this.type);
        this.PoolRelease();
    }

    /// <summary>
    /// Swaps in the replacement where this item stands. The position, the cell and an unbroken
    /// cover (when both items are ItemWithCover) pass over, the switch effect gets both items, and
    /// this item leaves uncounted.
    /// </summary>
    public void FadeReplaceItem(AbstractItem replacement)
    {
        replacement.transform.position = transform.position;
        if (this is ItemWithCover && replacement is ItemWithCover && ((ItemWithCover)this).cover != null && !((ItemWithCover)this).cover.broken)
            ((ItemWithCover)replacement).cover = ((ItemWithCover)this).cover;
        // Must come before SilentCollect: once the cell names the replacement, the this.cell =
        // null inside SilentCollect leaves the cell's item untouched.
        replacement.cell = this.cell;
        if (switchEffect != null) {
            var switchEffectInstance = switchEffect.PoolGetOrCreate<SwitchEffectBehaviour>();
            switchEffectInstance.Switch(this, replacement);
        }
        SilentCollect(true);
    }

    /// <summary>
    /// Alpha falls by deltaTime / t each frame. With t = 0.1 at 60 fps that is about 0.167 per
    /// frame, so roughly six frames. In bot mode the loop is skipped and the colors are left as
    /// they were.
    /// </summary>
    public virtual IEnumerator fadeOut(float waitDelay = 0, float t = 0.1f)
    {
        yield return new WaitForSeconds(waitDelay);

        Color c = Color.white;
        var d = botMode ? 0 : 1f;
        while (d > 0f)
        {
            d -= Time.deltaTime / t;
            d = d < 0f ? 0f : d;
            c.a = d;
            selfSprite.color = c;
            shadowSprite.color = c;
            yield return null;
        }
    }

    /// <summary>
    /// Starts fully transparent, waits, then ramps alpha up at fadeOut's rate. The final assignment
    /// pins alpha to exactly 1, since the last step can overshoot; in bot mode only that assignment
    /// follows the wait.
    /// </summary>
    public virtual IEnumerator fadeIn(float waitDelay = 0, float t = 0.1f)
    {
        Color c = Color.white;
        c.a = 0;
        selfSprite.color = c;
        shadowSprite.color = c;
        yield return new WaitForSeconds(waitDelay);


        var d = botMode ? 1 : 0f;
        while (d < 1f)
        {
            d += Time.deltaTime / t;
            d = d < 0f ? 0f : d;
            c.a = d;
            selfSprite.color = c;
            shadowSprite.color = c;
            yield return null;
        }
        c.a = 1f;
        selfSprite.color = c;
        shadowSprite.color = c;
    }

    /// <summary>
    /// Creates the new item through a fresh ItemFactory lookup rather than the cached reference,
    /// then swaps it in.
    /// </summary>
    protected AbstractItem Replace(GameObject prefab)
    {
        AbstractItem item = FindObjectOfType<ItemFactory>().Create(prefab);
        Replace(item);
        return item;
    }

    /// <summary>
    /// Unlike FadeReplaceItem, this counts the outgoing item unless counting was already switched
    /// off. Handing over the cell before SilentCollect keeps the new item's claim, for the same
    /// reason.
    /// </summary>
    public void Replace(AbstractItem newItem)
    {
        newItem.transform.parent = transform.parent;
        newItem.transform.localPosition = transform.localPosition;
        newItem.cell = cell;
        SilentCollect(false);
    }

    /// <summary>
    /// Only when the collector tracks this type, spawns multiplier STAR_TARGET items at this item's
    /// spot, each reporting this type through effective. Otherwise it returns false and spawns
    /// nothing; a multiplier of 0 returns true and spawns none.
    /// </summary>
    public bool CreateTargetStar(int multiplier = 1)
    {
        if (collector.children.FirstOrDefault(c => c.item == type) != null)
        {
            foreach (var i in Enumerable.Range(0, multiplier))
            {
                var target = (AutoCollectItem)itemFactory.Create(ItemType.STAR_TARGET);
                target.transform.parent = transform.parent;
                target.transform.localPosition = transform.localPosition;
                target.effective = type;
            }
            return true;
        }
        return false;
    }


    public static float moveSpeed { get { return botMode ? 1000000 : 12; } }

    public virtual bool canMove { get { return false; } }

    public virtual bool idle { get { return !collected && !needMove && !jellyInProgress; } }

    /// <summary>
    /// Each pass waits for a whole move, collect or highlight before checking the next flag, then
    /// yields a frame. The loop does not end after Collecting.
    /// </summary>
    protected virtual IEnumerator MainProgram()
    {
        CellChanged();

        while (true)
        {
            if (needMove)
                yield return Moving();

            if (collected)
                yield return Collecting();

            if (needHighLight)
            {
                needHighLight = false;
                yield return Highlighting();
            }

            yield return null;
        }
    }

    bool needMoveToPortal = false;
    Vector3 portalPos;
    bool needMoveFromPortal = false;

    /// <summary>
    /// With exit true, the item travels into the portal at pos and is released on arrival. With
    /// exit false it comes out, hidden until it is within one unit of pos.
    /// </summary>
    public void MovePortal(bool exit, Vector3 pos)
    {
        portalPos = pos;
        needMoveToPortal = exit;
        needMoveFromPortal = !exit;
        if (needMoveFromPortal)
        {
            selfSprite.enabled = false;
            shadowSprite.enabled = false;
        }
    }

    /// <summary>
    /// True when the item is more than 0.001 off its cell, has a pending impulse, or has a portal
    /// move.
    /// </summary>
    public bool needMove { get { return (cell != null && ((cell.transform.position - transform.position).magnitude > 0.001f)) || impulse.magnitude > 0 || needMoveToPortal || needMoveFromPortal; } }

    [ReadOnly]
    public Vector3 impulse = Vector3.zero;

    /// <summary>
    /// Stops every running coroutine first, so a previous life's move or flight can't keep writing
    /// to the transform. It then restores defaults and starts a fresh MainProgram.
    /// </summary>
    public virtual void Reused()
    {
        StopAllCoroutines();
        jellyInProgress = false;
        needMoveToPortal = false;
        needMoveFromPortal = false;
        reusedCnt++;
        targetSpeedFactor = 1f;
        selfSprite.color = Color.white;
        selfSprite.sortingOrder = 0;
        selfSprite.sortingLayerName = "Items";
        shadowSprite.color = Color.white;
        shadowSprite.sortingOrder = -1;
        shadowSprite.sortingLayerName = "Items";
        transform.localScale = Vector3.one;
        transform.rotation = Quaternion.identity;
        collected = false;
        ignoreCounting = false;
        impulse = Vector3.zero;
        cell = null;
        foreach (SpriteRenderer r in GetComponentsInChildren<SpriteRenderer>(true))
            r.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
        StartCoroutine("MainProgram");
    }

    /// <summary>
    /// Restarts the loop, dropping any move, flight or pulse that was in progress.
    /// </summary>
    private void PageActivated()
    {
        StopAllCoroutines();
        StartCoroutine("MainProgram");
    }

    public virtual bool isSelectable { get { return true; } }

    /// <summary>
    /// Divides the flight time to the collector, so 2 halves it. Reused sets it back to 1.
    /// </summary>
    public float targetSpeedFactor = 1f;
    const float jellyScaleDelta = 0.15f;
    const float jellyTime = 0.2f;
    /// <summary>
    /// Runs up to three phases in order: a bounce for a pending impulse, a portal move, then a
    /// slide onto the cell.
    /// </summary>
    protected IEnumerator Moving()
    {
        if (!needMove)
            yield break;

        selfSprite.sortingLayerName = "MovingItem";
        shadowSprite.sortingLayerName = selfSprite.sortingLayerName;

        // The impulse is cleared even when the item can't bounce, so needMove stops reporting it.
        if(impulse != Vector3.zero)
        {
            if (canMove)
                yield return JellyProcess(impulse, 1.5f, cell);
            impulse = Vector3.zero;
        }

        if (needMoveToPortal || needMoveFromPortal)
        {
            // Keeps the item's own y, so the portal move only changes x and z.
            Vector3 target = portalPos;
            target.y = transform.position.y;

            Vector3 dir = target - transform.position;
            // Scales dir so its largest component is 1 in size, whichever way it points. A zero
            // distance gives n = 0.
            float n = Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
            n = Mathf.Max(n, Mathf.Abs(dir.z));
            dir *= 1f / n;

            Cell tc = cell;
            // The first leg stops within one unit of the target.
            while ((target - transform.position).magnitude > 1f)
            {
                transform.position += dir * Time.deltaTime * moveSpeed;
                yield return null;
            }

            int oldOrd = selfSprite.sortingOrder;
            selfSprite.sortingOrder = 4;
            shadowSprite.sortingOrder = selfSprite.sortingOrder - 1;
            SpriteMaskInteraction oldMI = selfSprite.maskInteraction;

            if (Mathf.Abs((target - gridState.transform.position).y) <= 26f)
            {
                selfSprite.sortingLayerName = "Portal";
                shadowSprite.sortingLayerName = selfSprite.sortingLayerName;
                selfSprite.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
                shadowSprite.maskInteraction = selfSprite.maskInteraction;
            }
            selfSprite.enabled = true;
            shadowSprite.enabled = true;
            while ((transform.position - target).magnitude > (transform.position + dir * Time.deltaTime * moveSpeed - target).magnitude)
            {
                transform.position += dir * Time.deltaTime * moveSpeed;
                yield return null;
            }
            transform.position = target;

            // Items entering a portal are released here, while arriving ones just clear their
            // flag.
            if (needMoveToPortal)
                SilentCollect(true);

            needMoveFromPortal = false;

            selfSprite.sortingOrder = oldOrd;
            shadowSprite.sortingOrder = selfSprite.sortingOrder - 1;
            selfSprite.maskInteraction = oldMI;
            shadowSprite.maskInteraction = selfSprite.maskInteraction;
            selfSprite.sortingLayerName = "MovingItem";
            shadowSprite.sortingLayerName = selfSprite.sortingLayerName;

            // tc is the cell held before the trip, so the bounce is cut short if the item is given
            // another cell.
            yield return JellyProcess(dir, 1f, tc);
        }

        if (cell != null)
        {
            if ((cell.transform.position - transform.position).magnitude > 0.001f)
            {
                Vector3 target = cell.transform.position;
                // Snaps z to the cell first, so direction and distances are measured in x and y
                // only.
                transform.position = new Vector3(transform.position.x, transform.position.y, cell.transform.position.z);
                Vector3 dir = (target - transform.position).normalized;

                Cell tc = cell;
                // Steps only while the next step lands closer, then snaps to the target. At
                // moveSpeed 12 and 60 fps a step is 0.2: from 0.45 away the item moves to 0.25 and
                // then 0.05. It stops there, because the next step would end 0.15 away, and the
                // snap covers the last 0.05.
                while ((transform.position - target).magnitude > (transform.position + dir * Time.deltaTime * moveSpeed - target).magnitude)
                {
                    // If the item gets a new cell mid-slide it re-aims at that cell; a null cell
                    // keeps the old target.
                    if(tc != cell && cell != null)
                    {
                        target = cell.transform.position;
                        dir = (target - transform.position).normalized;
                        tc = cell;
                    }
                    transform.position += dir * Time.deltaTime * moveSpeed;
                    yield return null;
                }
                transform.position = target;
                yield return JellyProcess(dir, 1f, tc);
            }
        }
        selfSprite.sortingLayerName = "Items";
        shadowSprite.sortingLayerName = selfSprite.sortingLayerName;
    }

    /// <summary>
    /// Squash-and-stretch bounce along a sine half-wave. The item moves up to 0.15 * m units along
    /// the impulse and back, shrinking on the motion axis and widening on the other. For a downward
    /// impulse with m = 1, scale peaks at x 1.15 and y 0.85 over 0.2 s. With m = 1.5 it lasts 0.3 s
    /// and the scale change drops to 0.1.
    /// </summary>
    protected IEnumerator JellyProcess(Vector3 jellyImpulse, float m = 1f, Cell cell = null)
    {
        float jellyTime = AbstractItem.jellyTime * m;
        if (jellyImpulse != Vector3.zero)
        {
            jellyImpulse.Normalize();
            Vector3 startPos = transform.position;
            Vector3 jellyMaxScale = jellyImpulse;
            jellyMaxScale.z = 0;
            jellyMaxScale.Normalize();
            jellyMaxScale.x = Mathf.Abs(jellyMaxScale.x);
            jellyMaxScale.y = Mathf.Abs(jellyMaxScale.y);
            jellyMaxScale = new Vector3(1 + (jellyMaxScale.y - jellyMaxScale.x) * jellyScaleDelta / m, 1 + (jellyMaxScale.x - jellyMaxScale.y) * jellyScaleDelta / m, 0);
            jellyInProgress = true;
            {
                float t = 0f;
                while (t < jellyTime)
                {
                    // The cell parameter hides the property. The bounce stops if the item was
                    // given a different cell, started a portal move or was collected, and the
                    // lines after the loop still restore position and scale.
                    if (this.cell != cell || needMoveToPortal || needMoveFromPortal || collected)
                        break;
                    float v = Mathf.Sin(Mathf.PI * t / jellyTime);
                    transform.position = startPos + jellyImpulse.normalized * 2f * m * Mathf.Lerp(0, 0.075f, v);
                    transform.localScale = Vector3.Lerp(Vector3.one, jellyMaxScale, v);
                    yield return null;
                    t += Time.deltaTime;
                }
            }
            jellyInProgress = false;
            transform.position = startPos;
            transform.localScale = Vector3.one;
        }
    }

    bool jellyInProgress;

    SpriteRenderer _highlight;
    /// <summary>
    /// Created on first use as a child overlay with the additive material; it copies the sprite
    /// only at that moment.
    /// </summary>
    SpriteRenderer highlight
    {
        get
        {
            if (_highlight == null)
            {
                var go = new GameObject("highlight");
                go.transform.SetParent(selfSprite.transform, false);
                _highlight = go.AddComponent<SpriteRenderer>();
                _highlight.enabled = false;
                _highlight.sprite = selfSprite.sprite;
                _highlight.sortingLayerName = "Items";
                _highlight.sortingOrder = selfSprite.sortingOrder + 1;
                _highlight.material = ItemFactoryConfig.Instance.simpleAdditiveMaterial;
            }
            return _highlight;
        }
    }

    /// <summary>
    /// Set by Highlight and consumed by MainProgram, which clears it before pulsing.
    /// </summary>
    bool needHighLight;
    public void Highlight()
    {
        needHighLight = true;
    }

    protected IEnumerator Highlighting()
    {
        // Up to three one-second pulses, each peaking at scale 1.15 and overlay alpha 0.15. It
        // stops early once the item is no longer idle.
        for (int i = 0; i < 3 && idle; ++i)
        {
            highlight.sortingOrder = selfSprite.sortingOrder + 1;
            highlight.enabled = true;
            float t = 0;
            while (t < 1 && idle)
            {
                float v = Mathf.Sin(Mathf.PI * t);
                transform.localScale = Vector3.one * (1f + jellyScaleDelta * v);
                highlight.color = new Color(1f, 1f, 1f, jellyScaleDelta * v);
                yield return null;
                t += Time.deltaTime;
            }
            highlight.enabled = false;
            transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Passes cnt to the pool warm-up for this object and for each effect prefab that is set.
    /// </summary>
    public virtual void Warm(int cnt)
    {
        gameObject.PoolWarm(cnt);
        if (switchEffect != null)
            switchEffect.PoolWarm(cnt);
        if (collectingEffectPrefab != null)
            collectingEffectPrefab.PoolWarm(cnt);
    }

    public SwitchEffectBehaviour switchEffect;
}
