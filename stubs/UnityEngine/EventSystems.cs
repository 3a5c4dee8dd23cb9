// Stand-in for UnityEngine.EventSystems: the event system, pointer event data, the handler interfaces,
// ExecuteEvents (sends an event to the active, enabled handlers of an object or its nearest parent),
// EventTrigger, and a host-side Pointer that plays what Unity's input module sends for one finger.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is ignored, while Unity's BaseEventData keeps it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position, pressPosition;
        public GameObject pointerEnter, pointerPress, pointerDrag;
        public bool dragging;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour, IEnableHook
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        static EventSystem() { Host.OnReset(systems.Clear); }

        /// <summary>The last enabled event system.</summary>
        public static EventSystem current => systems.LastOrDefault(s => s != null && s.isActiveAndEnabled);
        public GameObject currentSelectedGameObject { get; private set; }
        /// <summary>
        /// Only the property changes here, while Unity's SetSelectedGameObject also sends deselect
        /// to the old object and select to the new one.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        void IEnableHook.Enabled(bool on)
        {
            // Enabling moves a system to the end of the list and current takes the last enabled
            // one, while Unity's current returns the first system in its list.
            systems.Remove(this);
            if (on) systems.Add(this);
        }

        /// <summary>Host: whether a tap on this object reaches it, as the input module's raycast decides: the object
        /// is active; an event system is enabled (when the scenes have any); a Graphic on it, if any, is enabled and a
        /// raycast target; no enabled CanvasGroup on it or above has interactable or blocksRaycasts off.</summary>
        public static bool CanReceive(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            // When the scenes hold no EventSystem at all, taps still get through here, while Unity
            // delivers no UI input without one.
            if (current == null && Host.LiveObjects(typeof(EventSystem), true).Any()) return false;
            var graphics = go.GetComponents<UI.Graphic>();
            // An object with no Graphic counts as hit, and nothing checks whether another object
            // covers it; Unity's raycaster hits only Graphics and sends to the topmost one.
            if (graphics.Length > 0 && !graphics.Any(g => g.isActiveAndEnabled && g.raycastTarget)) return false;
            return CanvasGroup.Allows(go, true, true);
        }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        static PointerEventData P(BaseEventData d) =>
            d as PointerEventData ?? throw new ArgumentException("Invalid type: " + d?.GetType().Name + " passed to event expecting PointerEventData");
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(P(d));
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(P(d));
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(P(d));
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(P(d));
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(P(d));
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(P(d));
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(P(d));
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag(P(d));

        static List<T> Handlers<T>(GameObject go) =>
            go == null ? new List<T>() : go.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();

        /// <summary>Calls the functor on every active, enabled T of the target; returns whether there was one.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            foreach (var h in handlers)
            {
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        /// <summary>Executes on the root or its nearest parent that handles T; returns that object or null.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }
    }

    /// <summary>
    /// The numbers match Unity's, which also has drop, scroll, selection, move, submit and cancel
    /// types in the gaps and after.
    /// </summary>
    public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, BeginDrag = 13, EndDrag = 14 }

    /// <summary>Passes each pointer event to the callbacks of its entries with that event type.</summary>
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
        IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }
        public List<Entry> triggers = new List<Entry>();

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var e in triggers.ToArray())
                if (e.eventID == id && e.callback != null) e.callback.Invoke(eventData);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
        public virtual void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);
        public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
        public virtual void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);
    }

    /// <summary>Host: one finger on an object, sending what Unity's input module sends (enter, down, drag after
    /// 10 pixels, up, click when released on the pressed object, end drag, exit). Blocked taps
    /// (EventSystem.CanReceive false) send nothing.</summary>
    public static class Pointer
    {
        const float DragThreshold = 10f;

        /// <summary>Presses the object; screen defaults to its position mapped as for an overlay canvas.</summary>
        public static PointerEventData Down(GameObject target, Vector2? screen = null)
        {
            var p = screen ?? RectTransformUtility.WorldToScreenPoint(null, target.transform.position);
            var d = new PointerEventData(EventSystem.current) { position = p, pressPosition = p };
            if (!EventSystem.CanReceive(target)) return d;
            d.pointerEnter = target;
            for (var t = target.transform; t != null; t = t.parent) ExecuteEvents.Execute(t.gameObject, d, ExecuteEvents.pointerEnterHandler);
            d.pointerPress = ExecuteEvents.ExecuteHierarchy(target, d, ExecuteEvents.pointerDownHandler)
                ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            d.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
            return d;
        }

        public static void Move(PointerEventData d, Vector2 screen)
        {
            d.position = screen;
            if (d.pointerEnter == null || d.pointerDrag == null) return;
            if (!d.dragging)
            {
                if ((screen - d.pressPosition).sqrMagnitude < DragThreshold * DragThreshold) return;
                ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.beginDragHandler);
                d.dragging = true;
                if (d.pointerPress != d.pointerDrag)
                {
                    ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerUpHandler);
                    d.pointerPress = null;
                }
            }
            ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.dragHandler);
        }

        public static void Up(PointerEventData d)
        {
            if (d.pointerEnter == null) return;
            ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerUpHandler);
            // Because Move never changes pointerEnter, the click is judged against the object
            // first pressed, so releasing elsewhere still clicks it; Unity checks the object under
            // the finger at release.
            if (d.pointerPress != null && d.pointerPress == ExecuteEvents.GetEventHandler<IPointerClickHandler>(d.pointerEnter))
                ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerClickHandler);
            if (d.dragging) ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.endDragHandler);
            for (var t = d.pointerEnter != null ? d.pointerEnter.transform : null; t != null; t = t.parent)
                ExecuteEvents.Execute(t.gameObject, d, ExecuteEvents.pointerExitHandler);
            d.pointerEnter = d.pointerPress = d.pointerDrag = null;
            d.dragging = false;
        }

        /// <summary>Down then Up; returns whether the object could be tapped.</summary>
        public static bool Tap(GameObject target, Vector2? screen = null)
        {
            var d = Down(target, screen);
            bool hit = d.pointerEnter != null;
            Up(d);
            return hit;
        }
    }
}
