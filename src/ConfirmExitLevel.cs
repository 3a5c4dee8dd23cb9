using LocalizationEditor;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks before leaving a level. Confirm ends the level as lost through LevelManager (a life spent, the
/// failure logged) and goes back to the room; Cancel, Close or Back just hide the window and play goes on.
/// </summary>
public class ConfirmExitLevel : ShadeWindow
{
    [SerializeField]
    private Text title;

    [SerializeField]
    private Text message;

    protected override void OnEnable()
    {
        base.OnEnable();
        title.text = LEManager.GetLocString("ExitLevel/title");
        message.text = LEManager.GetLocString("ExitLevel/message");
    }

    public void Confirm()
    {
        base.Close();
        var level = GlobalCacheFinder.FindObjectOfType<LevelManager>();
        // A level whose goals are already met is finishing as won; leaving then adds no loss.
        if (!level.targetReached)
        {
            level.FinishLevel();
        }
        SceneSwitch.SwitchWithSplashAndUnload(SceneSwitch.LEVEL_SPLASH, SceneSwitch.ROOM_SCENE);
    }
}
