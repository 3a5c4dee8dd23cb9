/*
 * Opens the shared settings panel through the UI manager when clicked.
 */
using UnityEngine;

public class SettingsButton : MonoBehaviour
{
    public void Click()
    {
        UIManager.UI<SettingPanel>().Show();
    }
}
