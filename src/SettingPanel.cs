/*
 * Settings window built on ShadeWindow. Each enable and each ProfileSync broadcast reload the
 * notification, music and sound toggles and the social button label from stored state. Here the
 * toggles match the active flags directly, unlike the main menu. Toggle changes are written back:
 * music and sound set the components' flags, and a changed notification preference is stored and
 * logged. FB asks for either the connect or the disconnect dialog and closes the window.
 */
using UnityEngine.UI;
using UnityEngine;
using static Net.OpLogConnector;
using UnityEngine.SceneManagement;
using LocalizationEditor;

public class SettingPanel : ShadeWindow
{
    private BackgroundMusic BG;

    private EffectSound ES;

    [SerializeField]
    private Toggle music;

    [SerializeField]
    private Toggle sound;

    [SerializeField]
    private Text fbButtonText;

    [SerializeField]
    private Toggle notification;

    protected override void Awake()
    {
        base.Awake();

        BG = GlobalCacheFinder.FindObjectOfType<BackgroundMusic>();
        ES = GlobalCacheFinder.FindObjectOfType<EffectSound>();
        // Subscribes to the ProfileSync broadcast so the panel resyncs when profile data changes.
        Broadcaster.Subscribe(gameObject, "ProfileSync");
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        SyncOptions();
    }

    /// <summary>
    /// Runs on every enable and each ProfileSync; the listeners added last time are removed first,
    /// so one toggle change invokes its handler once.
    /// </summary>
    private void SyncOptions()
    {
        notification.onValueChanged.RemoveAllListeners();
        // isOn is set while no listeners are attached, so syncing does not trigger the handlers,
        // the click sound or the save.
        notification.isOn = UserPrefs.notifications;
        notification.onValueChanged.AddListener((_) => NotificationChanged());

        music.onValueChanged.RemoveAllListeners();
        sound.onValueChanged.RemoveAllListeners();
        music.isOn = BG.active;
        sound.isOn = ES.active;
        music.onValueChanged.AddListener((b) => changeActiveMusic());
        sound.onValueChanged.AddListener((b) => changeActiveSound());

        fbButtonText.text = UserPrefs.socialConnected
            ? LEManager.GetLocString("Settings/Logout")
            : LEManager.GetLocString("Settings/Login");
    }

    public void ProfileSync()
    {
        SyncOptions();
    }

    public void changeActiveMusic()
    {
        Broadcaster.Broadcast("PlayOneShot", "btnClick");
        BG.active = music.isOn;
    }

    public void changeActiveSound()
    {
        Broadcaster.Broadcast("PlayOneShot", "btnClick");
        ES.active = sound.isOn;
    }

    public void NotificationChanged()
    {
        // Skips the save and the log when the toggle already matches the stored preference.
        if (notification.isOn != UserPrefs.notifications)
        {
            UserPrefs.notifications = notification.isOn;
            // Records the new value under the PUSH key.
            new ConfigOpLog("PUSH", UserPrefs.notifications).Save(true, true);
        }
    }

    public void FB()
    {
        // Both branches close the window after broadcasting; only the requested dialog differs.
        if (UserPrefs.socialConnected)
        {
            Broadcaster.Broadcast("OpenDisconnect");
            Close();
        }            
        else
        {
            Broadcaster.Broadcast("OpenFBConnect");
            Close();
        }            
    }

    public void RateUs()
    {
        UIManager.UI<RateApp>().Show();
    }
}
