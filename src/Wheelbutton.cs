/*
 * Wheel entry button. It is shown only once the player's last level is above unlockLevel, and it
 * checks the free spin marker every second while active.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Wheelbutton : MonoBehaviour
{
    public Graphic freeImage;

    public uint unlockLevel = 26;

    public void Click()
    {
        UIManager.UI<Wheel>().Show();
    }

    private IEnumerator Start()
    {
        // Strictly greater: with 26, level 27 is the first that shows it. When hidden,
        // isActiveAndEnabled is false, so the loop is skipped.
        gameObject.SetActive(unlockLevel < UserPrefs.lastLevel);
        while (isActiveAndEnabled)
        {
            freeImage.gameObject.SetActive(WheelPref.regenerated);
            yield return new WaitForSeconds(1);
        }
    }
}
