// Windows, lives, settings, sound and texts: Play from the room, the pause menu and leaving a level, buying lives,
// settings, the side panel, Waiting and Confirmation; the lives rules and the window rules.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Pointer = UnityEngine.EventSystems.Pointer;

namespace Tests
{
    public class UiTests
    {
        /// <summary>
        /// Seconds one life takes to come back.
        /// </summary>
        const int Period = HealthPrefs.PERIOD_HEALTH_RECOVERY;

        /// <summary>A player offline (no server answers, so the saved prefs stay as set) starting the game in the
        /// room, or in the level when no level was passed yet.</summary>
        static void Launch(uint lastLevel = 2, Action prefs = null)
        {
            Harness.Fresh();
            // Points requests at a local port where no server answers, so the saved prefs stay as
            // set.
            WWW.ServerOverride = "http://127.0.0.1:9";
            UserPrefs.lastLevel = lastLevel;
            UserPrefs.lastMainGiftLvl = 1;
            prefs?.Invoke();
            Example.Game.Setup();
            // Startup goes to the room when a level above 1 has been reached, otherwise to the
            // level.
            InScene(lastLevel > 1 ? "room" : "level");
        }

        static void InScene(string name) =>
            Harness.RunUntil(() => SceneManager.GetActiveScene().name == name && SceneManager.sceneCount == 1);

        static void Tap(string path)
        {
            // Fails with the path when the tap isn't taken; the extra frame lets the tap's
            // handlers run.
            Assert.True(Pointer.Tap(Example.Commands.Find(path)), path + " takes no tap");
            Host.Frame();
        }

        static void Key()
        {
            Input.PressKey(KeyCode.Escape);
            Host.Frame();
        }

        static T Opened<T>() where T : Component
        {
            // A window counts as open when it is active and not marked non-interactable; a window
            // with no CanvasGroup gives null, which also passes.
            Harness.RunUntil(() => UIManager.Active<T>() && UIManager.UI<T>().GetComponent<CanvasGroup>()?.interactable != false);
            return UIManager.UI<T>();
        }

        static void Closed<T>() where T : Component => Harness.RunUntil(() => !UIManager.Active<T>());

        static string Label(string path) => Example.Commands.Find(path).GetComponent<Text>().text;

        [Fact]
        public void PlayInTheRoomOpensMenuPlayAndEntersTheLevel()
        {
            Launch();
            Tap("Level1");
            // Tapping Level1 opens the menu for level 1.
            var menu = Opened<MenuPlay>();
            Assert.Equal("Level 1", menu.transform.Find("Title").GetComponent<Text>().text);
            Tap("Close");
            Closed<MenuPlay>();
            // PlayButton reopens the same menu for the current level, 2, since lastLevel is 2.
            Tap("PlayButton");
            Opened<MenuPlay>();
            Assert.Equal("Level 2", menu.transform.Find("Title").GetComponent<Text>().text);
            Assert.Equal(2, menu.transform.Find("Goals").childCount);
            Tap("Play");
            InScene("level");
        }

        [Fact]
        public void WithNoLivesBuyHealthRefusesWhenShortThenSellsARefill()
        {
            // One crystal short of the refill price, with no lives.
            Launch(prefs: () => { HealthPrefs.count = 0; UserPrefs.crystals = BuyHealth.PRICE_HEALTH - 1; });
            Tap("PlayButton");
            Opened<MenuPlay>();
            Tap("Play");
            Opened<BuyHealth>();
            Tap("Refill");
            // The refill is refused: lives and crystals are unchanged.
            Assert.Equal(0u, HealthPrefs.count);
            Assert.Equal(BuyHealth.PRICE_HEALTH - 1u, UserPrefs.crystals);
            // The shop opens instead; offline it waits for the store.
            Opened<Waiting>();
            Tap("Cancel");
            Closed<Waiting>();
            // Once the player can pay, the window returns; 1000 crystals less the refill leaves
            // 100, and the lives reach the maximum.
            UserPrefs.crystals = 1000;
            Opened<BuyHealth>();
            Tap("Refill");
            Assert.Equal(HealthPrefs.maxLives, HealthPrefs.count);
            Assert.Equal(100u, UserPrefs.crystals);
            // Full again: no reminder that the lives are full.
            Assert.DoesNotContain(LocalNotifier.Scheduled, n => n.id == "health_full");
            Closed<BuyHealth>();
            Tap("Play");
            InScene("level");
        }

        [Fact]
        public void PauseMenuSwitchesSoundsForGoodAndLeavingLosesTheLevel()
        {
            // With lastLevel 1 the game starts in the level; Escape opens the exit confirmation
            // and a second Escape closes it.
            Launch(1);
            Key();
            Opened<ConfirmExitLevel>();
            Key();
            Closed<ConfirmExitLevel>();
            Tap("MenuButton");
            Harness.RunUntil(() => UIManager.Active<MainMenu>());
            Tap("MusicOff");
            Tap("SoundOff");
            Assert.True(GameObject.Find("Music").GetComponent<AudioSource>().mute);
            Assert.False(UserPrefs.activeSound);

            // A restart keeps them off.
            Host.Reset();
            Example.Game.Setup();
            InScene("level");
            // After the restart the music is still muted and every toggle in the menu reads on.
            Assert.True(GameObject.Find("Music").GetComponent<AudioSource>().mute);
            Tap("MenuButton");
            var menu = UIManager.UI<MainMenu>();
            Assert.All(menu.GetComponentsInChildren<Toggle>(), t => Assert.True(t.isOn));
            Tap("Exit");
            Opened<ConfirmExitLevel>();
            Tap("Confirm");
            InScene("room");
            // Leaving the level through Exit and Confirm costs one life.
            Assert.Equal(HealthPrefs.maxLives - 1, HealthPrefs.count);
        }

        [Fact]
        public void SettingsSwitchMusicSoundAndNotificationsAtOnce()
        {
            Launch();
            var sounds = GameObject.Find("Sounds").GetComponent<AudioSource>();
            // Gives the button sound a clip so that isPlaying shows whether a click was played.
            Example.Make.Set(sounds.GetComponent<EffectSound>(), ("clips", new[] { AudioClip.Create("btnClick", 44100, 1, 44100, false) }));
            Tap("SettingsButton");
            Assert.Equal("Connect", Opened<SettingPanel>().transform.Find("FB/Text").GetComponent<Text>().text);
            // The first MusicOn mutes the music and plays a click. The waits let each click end
            // before the next tap, so sounds.isPlaying reflects only the latest tap.
            Tap("MusicOn");
            Assert.True(GameObject.Find("Music").GetComponent<AudioSource>().mute);
            Assert.True(sounds.isPlaying);
            Host.Run(1.5f);
            Tap("SoundOn");
            Host.Run(1.5f);
            Tap("MusicOn");
            // With sound turned off by SoundOn, unmuting the music plays no click.
            Assert.False(GameObject.Find("Music").GetComponent<AudioSource>().mute);
            Assert.False(sounds.isPlaying);
            Tap("Notifications");
            Assert.False(UserPrefs.activeSound || UserPrefs.notifications);

            // Opened again, one change runs its handler once: switching sound on plays no click.
            Tap("Close");
            Closed<SettingPanel>();
            Tap("SettingsButton");
            Opened<SettingPanel>();
            Tap("SoundOn");
            Assert.True(UserPrefs.activeSound);
            Assert.False(sounds.isPlaying);
        }

        [Fact]
        public void SidePanelOpensItsPanelAndClosesIt()
        {
            Launch();
            Tap("Events");
            var panel = GameObject.Find("Canvas/SidePanel/Panels/EventsPanel(Clone)");
            Assert.Equal(2, panel.GetComponentsInChildren<SidePanelItem>().Length);
            // The Events button stays disabled while its panel is open and is enabled again once
            // the panel closes.
            Assert.False(Example.Commands.Find("Events").GetComponent<Button>().enabled);
            Tap("CloseEvents");
            Harness.RunUntil(() => !panel.activeSelf);
            Assert.True(Example.Commands.Find("Events").GetComponent<Button>().enabled);
        }

        [Fact]
        public void WaitingAnswersWhenDoneOrCancelled()
        {
            Launch();
            bool? answer = null;
            var done = false;
            // The answer is true when the WaitUntil condition becomes true, and false after
            // Cancel, which answers before the window closes.
            UIManager.UI<Waiting>().Show("Waiting/Social", 0f, new WaitUntil(() => done), r => answer = r);
            Opened<Waiting>();
            done = true;
            Closed<Waiting>();
            Assert.True(answer);
            UIManager.UI<Waiting>().Show("Waiting/Social", 0f, new WaitUntil(() => false), r => answer = r);
            Opened<Waiting>();
            Tap("Cancel");
            Assert.False(answer);
            Closed<Waiting>();
        }

        [Fact]
        public void AQuestionReplacedByAMessageIsDeclinedAndOkAnswersOnce()
        {
            Launch();
            var answers = "";
            Confirmation.ShowConfirm("Q", "first?", r => answers += r);
            Opened<Confirmation>();
            // A second question replaces the first. The first callback gets false and Ok gives
            // true, so the string concatenation reads "FalseTrue".
            Confirmation.ShowConfirm("Q", "second?", r => answers += r);
            Opened<Confirmation>();
            Tap("Ok");
            Closed<Confirmation>();
            Assert.Equal("FalseTrue", answers);
        }

        [Fact]
        public void LivesComeBackByWholePeriodsAcrossARestartAndTopPanelCountsDown()
        {
            DateTime saved = default;
            Launch(prefs: () =>
            {
                HealthPrefs.count = 1;
                // The last recovery was two periods plus 600 s ago, with 1 life.
                HealthPrefs.recovery = saved = DateTime.Now.AddSeconds(-(2 * Period + 600));
            });
            Harness.RunUntil(() => HealthPrefs.count == 3);
            // Two whole periods give back two lives (1 to 3). Recovery moves forward by exactly 2
            // × Period, keeping the 600 s of progress toward the next life, and the timer counts
            // down what is left of it.
            Assert.Equal(saved.AddSeconds(2 * Period), HealthPrefs.recovery, TimeSpan.FromMilliseconds(1));
            Host.Run(1.1f);
            Assert.Equal("3", Label("Canvas/TopPanel/Lives"));
            Assert.Matches("^(19:5\\d|20:00)$", Label("Canvas/TopPanel/LifeTimer"));
            Assert.True(Example.Commands.Find("AddLives").activeSelf);
        }

        [Fact]
        public void InfiniteHoursAddUpAndSpareLives()
        {
            // Enough crystals for two infinite purchases.
            Launch(prefs: () => { HealthPrefs.count = 2; UserPrefs.crystals = 2 * BuyHealth.PRICE_INFINITE; });
            Tap("Canvas/TopPanel/AddLives");
            Opened<BuyHealth>();
            Tap("Infinite");
            Closed<BuyHealth>();
            HealthPrefs.IncInfiniteHours(BuyHealth.INFINITE_HOURS);
            // One bought grant plus one direct grant add up to about 4 hours from now.
            Assert.Equal(DateTime.Now.AddHours(4), HealthPrefs.infinite, TimeSpan.FromSeconds(5));
            Assert.Equal(HealthPrefs.maxLives, HealthPrefs.count);
            // While infinite time lasts, a death leaves the count at the maximum and the timer
            // shows the remaining infinite time; AddLives is hidden.
            HealthPrefs.death();
            Host.Run(1.1f);
            Assert.Matches("^3:59:5\\d$", Label("Canvas/TopPanel/LifeTimer"));
            Assert.Null(GameObject.Find("Canvas/TopPanel/AddLives"));
            // Once infinite time has passed, the count reads 2 again, so the death during it cost
            // nothing.
            HealthPrefs.infinite = DateTime.Now.AddSeconds(-1);
            Assert.Equal(2u, HealthPrefs.count);
        }

        [Fact]
        public void LivesStayWithinTheMaximum()
        {
            Launch();
            // Setting 9 is clamped to the maximum of 5.
            HealthPrefs.count = 9;
            Assert.Equal(5u, HealthPrefs.count);
            HealthPrefs.recovery = DateTime.Now.AddSeconds(-3 * Period);
            // Recovery with full lives adds nothing, even three periods later.
            HealthPrefs.CheckRecovery();
            Assert.Equal(5u, HealthPrefs.count);
            HealthPrefs.death();
            // A death restarts the recovery clock at the current time.
            Assert.Equal(DateTime.Now, HealthPrefs.recovery, TimeSpan.FromSeconds(1));
            HealthPrefs.IncMax();
            // IncMax raises the maximum to 6 but leaves the count at 5.
            Assert.Equal((6u, 5u), (HealthPrefs.maxLives, HealthPrefs.count));
            Host.Run(1.1f);
            Assert.Equal("5", Label("Canvas/TopPanel/Lives"));
        }

        [Fact]
        public void UIRecreatesADestroyedWindowAndEscapeClosesTheTopmostFirst()
        {
            Launch();
            var first = UIManager.UI<Confirmation>();
            // UI returns the same cached window until it is destroyed; then it builds a new one
            // under Canvas.
            Assert.Same(first, UIManager.UI<Confirmation>());
            UnityEngine.Object.Destroy(first.gameObject);
            Host.Frame();
            var again = UIManager.UI<Confirmation>();
            Assert.NotSame(first, again);
            Assert.Same(GameObject.Find("Canvas").transform, again.transform.parent);

            Tap("SettingsButton");
            Opened<SettingPanel>();
            Confirmation.ShowMessage("Hello");
            Opened<Confirmation>();
            // Escape closes the topmost window first: the message, then the settings. With nothing
            // open, Escape asks whether to quit.
            Key();
            Closed<Confirmation>();
            Assert.True(UIManager.Active<SettingPanel>());
            Key();
            Closed<SettingPanel>();
            Key();
            Assert.Equal("Do you want to quit the game?", Opened<Confirmation>().transform.Find("Message").GetComponent<Text>().text);
        }
    }
}
