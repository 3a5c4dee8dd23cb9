/*
 * Every derived item reports that it can move.
 */
using UnityEngine;

public abstract class MoveableItem : AbstractItem
{
	public override bool canMove { get {return true;} }
}
