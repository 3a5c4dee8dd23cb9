/*
 * Debug control that grants a cat from text fields, forcing the room slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class CatsDev : MonoBehaviour
{
    public InputField catName;
    public InputField roomSlotName;

    public void Give()
    {
        CatPrefs.SetCat(catName.text, roomSlotName.text, true);
    }
}
