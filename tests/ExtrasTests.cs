// Daily bonus, notifications, rating, the level tutorial and the level log as a player meets them,
// then the rules they rest on (bonus days and missed days, rate thresholds, SKIP).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LocalizationEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Pointer = UnityEngine.EventSystems.Pointer;

namespace Tests
{
    public class ExtrasTests
    {
        // The server answers in real time while frames run back to back: each frame lets a millisecond pass.
        static void Until(Func<bool> condition) => Harness.RunUntil(() => { System.Threading.Thread.Sleep(1); return condition(); }, 60f);

        /// <summary>
        /// True only when the named scene is active, is the only scene loaded, and an EventSystem
        /// exists, so the scene has finished loading and can take taps.
        /// </summary>
        static bool Alone(string scene) =>
            SceneManager.GetActiveScene().name == scene && SceneManager.sceneCount == 1 && UnityEngine.EventSystems.EventSystem.current != null;

        /// <summary>A player who has played a few levels (and taken every main gift) starts the game: the room.</summary>
        static void InRoom(Action prefs = null)
        {
            Harness.Fresh();
            UserPrefs.lastLevel = 4;
            UserPrefs.lastMainGiftLvl = 8;
            // The test's prefs run after the defaults above and before Setup, so they override
            // them and are in place when the game starts.
            prefs?.Invoke();
            Example.Game.Setup();
            Until(() => Alone("room"));
        }

        /// <summary>The process is killed and started again: the saves stay, everything else starts over.</summary>
        static void Relaunch()
        {
            // The saves are copied out of CustomPrefs' private cache before Fresh swaps in an
            // empty one and a new save folder.
            var saves = new Dictionary<string, object>((Dictionary<string, object>)typeof(CustomPrefs)
                .GetField("cache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
            Harness.Fresh();
            // Each saved key is written back through CustomPrefs.Set, so the relaunched game reads
            // it as if it had been kept on disk.
            foreach (var p in saves) CustomPrefs.Set(p.Key, p.Value);
            Example.Game.Setup();
        }

        /// <summary>Waits until the window is open and takes input.</summary>
        static T Opened<T>() where T : Component
        {
            // Waiting for the CanvasGroup to become interactable, not just for the window to be
            // active, keeps a test from tapping while the window still ignores input.
            Until(() => UIManager.Active<T>() && UIManager.UI<T>().GetComponent<CanvasGroup>().interactable);
            return UIManager.UI<T>();
        }

        /// <summary>
        /// Fails with the object's path as the message when the tap does not land.
        /// </summary>
        static void Tap(string path) => Assert.True(Pointer.Tap(GameObject.Find(path)), path);

        /// <summary>
        /// Matches by substring on the JSON fields: Records("DailyOpLog", "FREE") keeps records
        /// holding "cls":".DailyOpLog" and "reason":"FREE". With an empty reason, only records
        /// whose reason is empty match. The result is empty when the server has no log for this
        /// player's id.
        /// </summary>
        static string[] Records(string cls, string reason) =>
            Harness.Server.Find(Net.AbstractConnector.id)?.opLog.Where(r => r.Contains("\"cls\":\"." + cls + "\"") && r.Contains("\"reason\":\"" + reason + "\"")).ToArray() ?? new string[0];

        static SingleBonusUI[] Days() => UnityEngine.Object.FindObjectOfType<BonusListUI>().GetComponentsInChildren<SingleBonusUI>();

        [Fact]
        public void FirstDayBonusIsGrantedOnceADay()
        {
            InRoom();
            var crystals = UserPrefs.crystals;
            Tap("Canvas/DailyBonusButton");
            // The first claim gives 5 crystals and writes one FREE record.
            Until(() => EveryBonusPrefs.number == 1 && Records("DailyOpLog", "FREE").Length == 1);
            Assert.Equal(crystals + 5, UserPrefs.crystals);
            Assert.Equal(7, Days().Length);

            Tap("Canvas/BonusListUI/Close");
            Until(() => !UIManager.Active<BonusListUI>());
            Tap("Canvas/DailyBonusButton");
            // The second tap gets three seconds to act; the asserts below check that it changed
            // nothing and wrote no second record.
            Host.Run(3);
            Assert.Equal(1, EveryBonusPrefs.number);
            Assert.Equal(crystals + 5, UserPrefs.crystals);
            Assert.Single(Records("DailyOpLog", "FREE"));
        }

        [Fact]
        public void MissedDaysAskTheirPriceBeforeTheStreakGoesOn()
        {
            InRoom(() =>
            {
                // Day 1 was claimed three days ago, so day 2 and day 3 were missed: two days at 10
                // crystals each, 20 in all.
                EveryBonusPrefs.number = 1;
                EveryBonusPrefs.lastClaim = DateTime.Now.AddDays(-3);
                UserPrefs.crystals = 30;
            });
            Tap("Canvas/DailyBonusButton");
            Opened<BonusListUI>();
            var day2 = Days()[1];
            Assert.Equal("20", day2.restorePrice.text);
            Assert.Equal(string.Format(LEManager.GetLocString("bonus/miss"), 2), day2.missText.text);
            Assert.Equal(1, EveryBonusPrefs.number);

            var bombs = new BoostPrefs(Boosts.BoostType.BOMB).count;
            Assert.True(Pointer.Tap(day2.transform.Find("Restore/ClaimPaid").gameObject));
            Until(() => EveryBonusPrefs.number == 2);
            // Paying the 20 crystals leaves 30 − 20 = 10, and the day's reward adds one bomb.
            Assert.Equal(10u, UserPrefs.crystals);
            Assert.Equal(bombs + 1, new BoostPrefs(Boosts.BoostType.BOMB).count);
        }

        [Theory]
        [InlineData(1, 0, false, 0, 7)]
        [InlineData(1, 1, true, 0, 7)]
        [InlineData(1, 3, true, 2, 7)]
        [InlineData(0, 5, true, 0, 7)]
        [InlineData(7, 0, false, 0, 7)]
        [InlineData(7, 1, true, 0, 14)]
        public void BonusDaysAndMissedDays(int number, int daysAgo, bool due, int missed, int lastShown)
        {
            Harness.Fresh();
            // Fresh does not reset PricingConnector's private loaded flag, so it is set back to
            // false here.
            typeof(PricingConnector).GetField("loaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            EveryBonusPrefs.number = number;
            // Rows: day 1 claimed today is not due. Claimed one day ago, it is due with nothing
            // missed. Claimed three days ago, two days are missed at price 20. After day 7,
            // needShow moves from 7 to 14 once the next claim is due.
            EveryBonusPrefs.lastClaim = DateTime.Now.AddDays(-daysAgo);
            Assert.Equal(due, EveryBonusService.needClaim);
            Assert.Equal(missed, EveryBonusService.missDays);
            Assert.Equal(missed * 10, EveryBonusService.price);
            Assert.Equal(lastShown, EveryBonusService.needShow);
        }

        [Fact]
        public void ResetStartsOverAndASecondClaimADayIsRefused()
        {
            Harness.Fresh();
            EveryBonusPrefs.number = 6;
            EveryBonusPrefs.lastClaim = DateTime.Now.AddDays(-4);
            // After Reset, the streak of 6 with a four-day gap asks no price. Of the two claims
            // that follow, only the first counts: day 1 and 5 crystals.
            EveryBonusService.Reset();
            Assert.True(EveryBonusService.needClaim);
            Assert.Equal(0, EveryBonusService.price);
            EveryBonusService.Claim();
            EveryBonusService.Claim();
            Assert.Equal(1, EveryBonusPrefs.number);
            Assert.Equal(5u, UserPrefs.crystals);
            // Reward numbers wrap around after count days.
            Assert.Same(EveryBonusRegistry.GetReward(1), EveryBonusRegistry.GetReward(1 + EveryBonusRegistry.count));
        }

        [Fact]
        public void NotificationsAreScheduledUnlessTheSettingIsOff()
        {
            InRoom();
            // The ids are sorted, so health_full comes before the pushReturnIds reminders.
            string[] Scheduled() => LocalNotifier.Scheduled.Select(n => n.id).OrderBy(i => i).ToArray();
            var reminders = new[] { "pushReturnIds.pushIDs.1", "pushReturnIds.pushIDs.5", "pushReturnIds.pushIDs.7" };
            Assert.Equal(reminders, Scheduled());

            Tap("Canvas/SettingsButton");
            Opened<SettingPanel>();
            Tap("Canvas/SettingPanel(Clone)/Notifications");
            Assert.False(UserPrefs.notifications);
            Assert.Empty(Scheduled());
            // Two lost lives while notifications are off schedule nothing. Turning them back on
            // adds the health_full notice with the reminders.
            HealthPrefs.death();
            HealthPrefs.death();
            Assert.Empty(Scheduled());

            Tap("Canvas/SettingPanel(Clone)/Notifications");
            Assert.Equal(new[] { "health_full" }.Concat(reminders), Scheduled());
            Assert.Equal(LEManager.GetLocString("Health_rechange_Notifier_full"), LocalNotifier.Scheduled.First(n => n.id == "health_full").text);
        }

        [Fact]
        public void AWinAfterALossAsksForARatingAndFourStarsOpenTheStore()
        {
            InRoom(() =>
            {
                // A win on its own does not ask for a rating; a win after a loss does, and
                // needShow is cleared once the window is shown.
                RateApp.WinLevel();
                Assert.False(RateApp.needShow);
                RateApp.FailLevel();
                RateApp.WinLevel();
            });
            Opened<RateApp>();
            Assert.False(RateApp.needShow);
            Tap("Canvas/RateApp(Clone)/Star4");
            Tap("Canvas/RateApp(Clone)/Rate");
            Assert.Equal("market://details?id=" + Application.identifier, Application.openedUrls.Single());
            // A four-star rating is logged with delta 4 and an empty reason.
            Until(() => Records("RateOpLog", "").Any(r => r.Contains("\"delta\":4")) && !UIManager.Active<RateApp>());
        }

        [Fact]
        public void ThreeStarsAskForFeedbackInstead()
        {
            InRoom();
            UIManager.UI<RateApp>().Show();
            var form = Opened<RateApp>().transform.Find("Form/Panel").gameObject;
            Assert.False(form.activeSelf);
            Tap("Canvas/RateApp(Clone)/Star3");
            Tap("Canvas/RateApp(Clone)/Rate");
            // The first Rate tap at three stars only opens the feedback form; the second sends the
            // text as the record's reason and opens no store link.
            Host.Run(0.2f);
            Assert.True(form.activeSelf);
            form.GetComponentInChildren<UnityEngine.UI.InputField>().text = "more cats";
            Tap("Canvas/RateApp(Clone)/Rate");
            Until(() => Records("RateOpLog", "more cats").Any(r => r.Contains("\"delta\":3")) && !UIManager.Active<RateApp>());
            Assert.Empty(Application.openedUrls);
        }

        [Fact]
        public void LevelOneTutorialShowsItsStepOnce()
        {
            Harness.Start();
            var window = Opened<TutorialWindow>();
            Assert.Equal(LEManager.GetLocString("tutorial/1/0"), window.text.text);
            // The close button is only tapped once the player is playing and the button takes
            // input.
            Until(() => window.player.isPlaying && window.close.interactable);
            Tap("Canvas/TutorialWindow(Clone)/Frame/Close");
            Until(() => !UIManager.Active<TutorialWindow>() && UnityEngine.Object.FindObjectOfType<BaseUIInit>().completed);

            // The level is finished before the relaunch, and the restarted level then opens
            // without the tutorial.
            UnityEngine.Object.FindObjectOfType<LevelManager>().FinishLevel();
            Relaunch();
            Until(() => Alone("level") && UnityEngine.Object.FindObjectOfType<BaseUIInit>().completed);
            Assert.False(UIManager.Active<TutorialWindow>());
        }

        /// <summary>A device that reports no screen dpi still gets the tutorial's shade with its hole.</summary>
        [Fact]
        public void TutorialShadeIsBuiltWhenTheScreenReportsNoDpi()
        {
            Harness.Fresh();
            // Screen.dpi is forced to 0 through reflection before the game starts.
            typeof(Screen).GetProperty("dpi").SetValue(null, 0f);
            Example.Game.Setup();
            var mask = Opened<TutorialWindow>().GetComponentInChildren<DynamicMaskTexture>().GetComponent<UnityEngine.UI.Image>();
            // The wait also ends on the first error, so a failure shows up as errors in the assert
            // below instead of a timeout.
            Until(() => mask.sprite != null || Host.Errors.Count > 0);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void AKilledLevelIsReportedAsSkippedOnceAndAFinishedOneIsNot()
        {
            Harness.Start();
            Until(() => Alone("level") && Records("LevelOpLog", "START").Length == 1);
            Host.Run(1);
            // Relaunching mid-level starts the level again and adds exactly one SKIP record for
            // the level that was cut off.
            Relaunch();
            Until(() => Records("LevelOpLog", "START").Length == 2);
            Assert.Single(Records("LevelOpLog", "SKIP"));

            // Finishing without meeting the goal logs FAIL, and the next relaunch adds no further
            // SKIP.
            UnityEngine.Object.FindObjectOfType<LevelManager>().FinishLevel();
            Until(() => Records("LevelOpLog", "FAIL").Length == 1);
            Relaunch();
            Until(() => Records("LevelOpLog", "START").Length == 3);
            Assert.Single(Records("LevelOpLog", "SKIP"));
        }
    }
}
