/*
 * Base for boost controllers. Setting target records the cell as the grid's last touched cell and
 * clears the previous one. It also moves the child cursor onto the cell, or hides the cursor when
 * the target is null, and broadcasts the change.
 */
using UnityEngine;

namespace Boosts
{
	public abstract class BoostController : GridController 
	{
		public abstract void Use();
		
		Transform cursor;
		Cell _target;

		public Cell target 
		{
			get 
			{
				return _target;
			}
			set 
			{
				_target = value;
				if(_target != null) 
				{
					if(cursor) 
					{
						cursor.gameObject.SetActive(true);
						cursor.position = value.transform.position;
					}
					gridState.lastTouched = value;
					gridState.prevLastTouched = null;
				} 
				else if(cursor) {
					cursor.gameObject.SetActive(false);
				}
				
				Broadcaster.Broadcast("ChangedTargetCell");
			}
		}

		public override void Awake()
		{
			base.Awake();
			cursor = transform.Find("cursor");
		}

		protected virtual void OnEnable()
		{
			// On each enable, every child sprite tint is reset to white, including the tints of
			// inactive children.
			foreach(var r in GetComponentsInChildren<SpriteRenderer>(true))
				r.color = Color.white;
		}
	}
}
