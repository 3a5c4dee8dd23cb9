/*
 * Holds an icon sprite for other code to read; it has no behavior of its own.
 */
using UnityEngine;

public class SidePanelItem : MonoBehaviour
{
    public Sprite icon;
}
