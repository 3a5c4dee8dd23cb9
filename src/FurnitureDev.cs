/*
 * Debug helper that grants and places the furniture named in the input field.
 */
using UnityEngine;
using UnityEngine.UI;

public class FurnitureDev : MonoBehaviour {
  public InputField furnitureName;
  public void Give() {
    // SetFurniture throws on a name missing from FurnitureConf.Configs, so an invalid entry never
    // reaches Save.
    FurniturePrefs.SetFurniture(furnitureName.text, "ON");
    ExtPlayerPrefs.Save();
  }
}
