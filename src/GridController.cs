/*
 * Base for grid input controllers. Awake caches the scene's GridController instances and the
 * shared grid, loop and sound objects. ActivateController keeps only the chosen controller's game
 * object active. GetMouseCell maps a world point to the cell whose centre lies within half a unit
 * on both axes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class GridController : MonoBehaviour 
{
	public string[] allowedCell = new string[] {};

	GridController[] controllers;
	MoveController defaultController;
	protected GridState gridState;
	protected GridLoop gridLoop;
	protected EffectSound ES;
	List<int> fingers = new List<int>();
    List<int> fingersNext = new List<int>();
    
    protected bool isAllowedCell(Cell cell) {
		return true;
    }

    protected Cell GetMouseCell(Vector3 position)
    {
        Cell retval = null;

        var pos = position;
        pos.z = 0;
        
        foreach (var cell in gridState)
        {
            var diff = cell.transform.position - pos;
			// When squares overlap, the last matching cell in enumeration order wins. With no
			// match the result stays null.
			if(Mathf.Abs(diff.x) < 0.5 && Mathf.Abs(diff.y) < 0.5) {
				retval = cell;
			}
        }
        
		if(!isAllowedCell(retval)) {
			retval = null;
		}
		
        return retval;
    }

	public virtual void Awake()
	{
		// The list is filled once here, so ActivateController only ever switches the controllers
		// found at this moment.
		controllers = FindObjectsOfType<GridController>();
		defaultController = GlobalCacheFinder.FindObjectOfType<MoveController>();
		gridState = GlobalCacheFinder.FindObjectOfType<GridState>();
		gridLoop = GlobalCacheFinder.FindObjectOfType<GridLoop>();
		ES = GlobalCacheFinder.FindObjectOfType<EffectSound>();
	}

	public void ActivateController(GridController target)
	{
		foreach(var controller in controllers) 
		{
			controller.gameObject.SetActive(controller == target);
		}
	}

	public virtual void Activate()
	{
		// An already active controller returns early, so the other controllers are not switched
		// again.
		if (this.gameObject.activeSelf)
			return;
		ActivateController(this);
	}

	public void activateDefault()
	{
		ActivateController(defaultController);
	}

	public void Toggle()
	{
		if(gameObject.activeSelf)
			activateDefault();
		else
			Activate();
	}

	public virtual void OnPointerDown(PointerEventData data) { }
	public virtual void OnPointerUp(PointerEventData data) { }
	public virtual void OnBeginDrag(PointerEventData data) { }
	public virtual void OnDrag(PointerEventData data) { }
	public virtual void OnEndDrag(PointerEventData data) { }
}
