/*
 * Displays the player's last level and, on click, opens the play menu for it. A level past 51
 * whose version parses to a date before a fixed cutoff gets an ended message instead.
 */
using System;
using UnityEngine.UI;
using UnityEngine;

public class PlayButton : MonoBehaviour
{
    public Text levelTxt;
    private uint lastLevel;

    public void Click()
    {
        UserPrefs.currentLevel = UserPrefs.lastLevel;
        DateTime date = DateTime.Now;
        string sdate = LevelDescriptor.Get(UserPrefs.currentLevelId, null).version;
        DateTime cutoff = DateTime.Parse("2018-02-03");
        try
        {
            // A version that fails to parse leaves date at the current time, which is past the
            // cutoff, so the level is allowed.
            date = DateTime.Parse(sdate);
        }
        catch (Exception) { }

        if (UserPrefs.currentLevel > 51 && date < cutoff)
        {
            Confirmation.ShowMessage(LocalizationEditor.LEManager.Get($"Levels/ended"), string.Empty);
            return;
        }
        
        UIManager.UI<MenuPlay>().Show();
    }

    void Update()
    {
        // The label is polled every frame but rewritten only when the stored level changes; the
        // cached value starts at 0.
        if (UserPrefs.lastLevel != lastLevel)
        {
            lastLevel = UserPrefs.lastLevel;
            levelTxt.text = lastLevel.ToString();
        }
    }
}
