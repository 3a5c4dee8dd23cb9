/*
 * Fills the room's slots with placed furniture and owned cats, and lets a long press on a slot
 * with an earned gift open the furniture selector for it. Awake puts a pooled arrow under the
 * parent canvas and hooks pointer events to each slot. Start does the first fill and subscribes to
 * furniture and cat updates, whose handlers rebuild every slot through Sync. CentrifySlot scrolls
 * the enclosing ScrollRect to bring a slot into view.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Room : MonoBehaviour
{
    const string FILL_PARAM = "fill";
    const string FILLED_STATE = "Filled";

    SlotConf slotConf;
    public Animator arrow;
    Animator arrowInstance;

    Canvas canvas;

    public bool syncEnabled;

    void Awake()
    {
        slotConf = GetComponent<SlotConf>();

        arrowInstance = arrow.PoolGetOrCreate<Animator>();
        canvas = GetComponentInParent<Canvas>();
        // The arrow lives under the canvas rather than the room, so Clicking can place it in
        // canvas coordinates.
        arrowInstance.transform.SetParent(canvas.transform, false);

        SetupEventTrigger();
    }

    void Start()
    {
        SetupFurniture();
        SetupCats();

        Broadcaster.Subscribe(gameObject, new[] { "FurnitureUpdated", "CatsUpdated" });
    }

    void OnEnable()
    {
        arrowInstance.gameObject.SetActive(true);
        syncEnabled = true;
    }

    void OnDisable()
    {
        arrowInstance.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        if (arrowInstance != null) Destroy(arrowInstance.gameObject);
    }

    void SetupEventTrigger()
    {
        foreach (var s in slotConf.slots)
        {
            var trigger = s.transform.gameObject.AddComponent<EventTrigger>();
            var e = new EventTrigger.TriggerEvent();
            e.AddListener(ev => OnPointerDown(ev, s));
            trigger.triggers.Add(new EventTrigger.Entry { eventID = EventTriggerType.PointerDown, callback = e });

            e = new EventTrigger.TriggerEvent();
            // One handler is shared by pointer up, exit and drag, so lifting, leaving or dragging
            // all cancel the fill.
            e.AddListener(OnPointerUp);
            trigger.triggers.Add(new EventTrigger.Entry { eventID = EventTriggerType.PointerUp, callback = e });
            trigger.triggers.Add(new EventTrigger.Entry { eventID = EventTriggerType.PointerExit, callback = e });
            trigger.triggers.Add(new EventTrigger.Entry { eventID = EventTriggerType.PointerExit, callback = e });
            trigger.triggers.Add(new EventTrigger.Entry { eventID = EventTriggerType.Drag, callback = e });
        }
    }

    void OnPointerDown(BaseEventData e, SlotConf.Slot s)
    {
        // A new press cancels any fill still running from an earlier one.
        StopAllCoroutines();
        if (RegularFurnitureSelector.GetEarnedGift(s.name) != null)
        {
            StartCoroutine(Clicking((PointerEventData)e, s));
        }
    }

    void OnPointerUp(BaseEventData e)
    {
        arrowInstance.SetBool(FILL_PARAM, false);
    }

    IEnumerator Clicking(PointerEventData e, SlotConf.Slot s)
    {
        var r = canvas.GetComponent<RectTransform>().rect;
        // Scales screen pixels to canvas units: on a 1080-wide screen with a 720-wide canvas rect,
        // a touch at x 540 lands at 360.
        arrowInstance.GetComponentCached<RectTransform>().anchoredPosition = new Vector2(e.position.x * r.width / Screen.width, e.position.y * r.height / Screen.height);

        arrowInstance.SetBool(FILL_PARAM, true);
        // Waits until the press is cancelled or the fill animation reaches Filled; only the latter
        // opens the selector.
        yield return new WaitUntil(() => !arrowInstance.GetBool(FILL_PARAM) || arrowInstance.GetCurrentAnimatorStateInfo(0).IsName(FILLED_STATE));
        if (arrowInstance.GetCurrentAnimatorStateInfo(0).IsName(FILLED_STATE))
        {
            UIManager.UI<RegularFurnitureSelector>().Show(s.name);
        }
        arrowInstance.SetBool(FILL_PARAM, false);
    }

    void SetupFurniture()
    {
        foreach (var conf in FurniturePrefs.Furniture.Where(i => i.Placed))
        {
            var obj = conf.Conf.CreateFurniture();
            slotConf.SetupSlot(conf.Conf.RoomSlotName, obj.transform);
        }
    }

    public void SetupCats()
    {
        foreach (var conf in CatPrefs.Cats)
        {
            var cat = conf.Conf.CreateCat();
            slotConf.SetupSlot(conf.RoomSlotName, cat.transform);
        }
    }

    public void FurnitureUpdated()
    {
        Sync();
    }

    void CatsUpdated()
    {
        Sync();
    }

    public void Sync()
    {
        // Sync runs only once OnEnable has set the flag.
        if (syncEnabled)
        {
            // Slots are reset to their defaults first, so items that are no longer placed or owned
            // disappear.
            slotConf.SetupDefaults();
            SetupFurniture();
            SetupCats();
        }        
    }

    public void CentrifySlot(string slotName)
    {
        var slot = slotConf.slots.FirstOrDefault(i => i.name == slotName);
        if (slot == null) return;

        var rt = slot.transform.GetComponentCached<RectTransform>();
        var scrollRect = this.GetComponentInParent<ScrollRect>();
        var position = rt.anchoredPosition.x;
        var vpWidth = scrollRect.GetComponentCached<RectTransform>().rect.width;
        // Maps the slot's x to a scroll fraction: x 900, viewport width 400 and parent width 2000
        // give (900 − 200) / (2000 − 400) = 0.4375, clamped to the 0–1 range.
        position -= vpWidth/2f;
        position /= rt.parent.GetComponentCached<RectTransform>().rect.width - vpWidth;
        position = Mathf.Clamp01(position);
        scrollRect.horizontalNormalizedPosition = position;
    }
}
