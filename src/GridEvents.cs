/*
 * Receives pointer and drag events on this UI object and forwards each one to a GridController.
 * Awake collects the controllers once, from the direct children of the GridState object, so
 * children added later are not seen. On every event, the first active and enabled controller among
 * them is chosen afresh.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class GridEvents : EventTrigger
{
    private GridController[] controllers;

    void Awake()
    {
        controllers = GlobalCacheFinder
            .FindObjectOfType<GridState>().gameObject.transform
            .OfType<Transform>()
            .Select(i => i.GetComponent<GridController>())
            .Where(i => i != null)
            .ToArray();
    }

    private GridController cur { get { return controllers.FirstOrDefault(i => i.isActiveAndEnabled); } }
    
    public override void OnPointerDown(PointerEventData data)
    {
        cur.OnPointerDown(data);
    }
    public override void OnPointerUp(PointerEventData data)
    {
        cur.OnPointerUp(data);
    }
    public override void OnBeginDrag(PointerEventData data)
    {
        cur.OnBeginDrag(data);
    }
    public override void OnDrag(PointerEventData data)
    {
        cur.OnDrag(data);
    }

    public override void OnEndDrag(PointerEventData data)
    {
        cur.OnEndDrag(data);
    }
}
