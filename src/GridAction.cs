/*
 * Base grid step: a Process coroutine plus a processAvailable flag, with Awake caching the sibling
 * GridState.
 */
using UnityEngine;
using System.Collections;

public abstract class GridAction : MonoBehaviour
{
		protected GridState gridState;
	
		public abstract IEnumerator Process();

		public abstract bool processAvailable{ get; }

		/// <summary>
		/// Subclasses that override Awake must call this base version, or gridState stays null;
		/// HeroMode does call it.
		/// </summary>
		protected virtual void Awake ()
		{
				gridState = GetComponent<GridState> ();
		}
}
