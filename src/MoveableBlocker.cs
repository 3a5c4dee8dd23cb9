/*
 * Kinder item marked as a boost blocker, with no members of its own.
 */
using UnityEngine;

public class MoveableBlocker : KinderItem, IBoostBlocker
{

}
