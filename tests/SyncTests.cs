/*
 * Tests sync between local prefs and the server: registration of a new install, pushing local
 * changes through the operation log, pulls that wait for pushes, switching to another account,
 * level patches, email accounts, and the prefs log on disk. Install resets the harness plus two
 * private statics, then starts the game. Registered waits until the client is connected and the
 * server knows its id; Synced also waits for the room with nothing left unsent. CreateAccount and
 * LogIn drive the profile window with taps and typed text.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Net;
using UnityEngine;
using Pointer = UnityEngine.EventSystems.Pointer;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class SyncTests
    {
        /// <summary>
        /// Level text that the patch tests serve and store; after it is applied, level.turns must
        /// read 9.
        /// </summary>
        const string Patch = "turns,9\ntarget\n,[2],8\nspawn\n,[1],,,10\n,[2],,,10\n,[3],,,10\n#\n#,S,S,S,S,S,S,S\n#,,,,,,,\n#,,,,,,,\n#,,,,,,,\n#,,,,,,,\n#,,,,,,,\n";

        /// <summary>A new install (empty prefs, the statics a new process starts with) started by the example;
        /// prefs = what the install has before the game starts.</summary>
        static void Install(uint lastLevel = 1, System.Action prefs = null)
        {
            Harness.Fresh();
            // Both statics are reset by reflection, so a second Install in the same test starts
            // unconnected with an empty _cid, like a new process.
            typeof(ProfileConnector).GetField("_connected", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            typeof(OpLogConnector).GetField("_cid", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "");
            // Only values above 1 are written; otherwise the install keeps its default.
            if (lastLevel > 1) UserPrefs.lastLevel = lastLevel;
            prefs?.Invoke();
            Example.Game.Setup();
        }

        static GameServer.Server.Account Registered()
        {
            // Connected alone is not enough; the server must also hold an account under the id the
            // client stored.
            Harness.RunUntil(() => ProfileConnector.connected && Harness.Server.Find(AbstractConnector.id) != null);
            return Harness.Server.Find(AbstractConnector.id);
        }

        /// <summary>The room with its profile synced: nothing left to push or to acknowledge.</summary>
        static GameServer.Server.Account Synced()
        {
            var account = Registered();
            // A false modified flag together with CanSync(PROFILE) means every local change has
            // been sent and acknowledged.
            Harness.RunUntil(() => SceneManager.GetActiveScene().name == "room" && !UserPrefs.modified
                && OpLogConnector.CanSync(OpLogConnector.ModGroup.PROFILE));
            return account;
        }

        /// <summary>
        /// Retries until the object exists and Pointer.Tap reports that the tap was taken, so
        /// tapping a window that is still opening waits instead of failing.
        /// </summary>
        static void Tap(string path) => Harness.RunUntil(() => GameObject.Find(path) is GameObject go && Pointer.Tap(go));
        /// <summary>
        /// Sets the text without waiting, so the field must already exist; the preceding Tap opened
        /// its window.
        /// </summary>
        static void Type(string path, string text) => GameObject.Find(path).GetComponent<InputField>().text = text;

        /// <summary>
        /// Null when no Confirmation exists.
        /// </summary>
        static string Message() => Object.FindObjectOfType<Confirmation>()?.transform.Find("Message").GetComponent<Text>().text;

        static void CreateAccount(string email, string password)
        {
            Tap("Canvas/ProfileButton");
            Tap("Canvas/LorvinoProfile/Login/CreateAccount");
            Type("Canvas/LorvinoProfile/Create/Nickname", "Anna");
            Type("Canvas/LorvinoProfile/Create/Email", email);
            Type("Canvas/LorvinoProfile/Create/Password", password);
            Type("Canvas/LorvinoProfile/Create/Confirm", password);
            Tap("Canvas/LorvinoProfile/Create/Registration");
        }

        static void LogIn(string email, string password)
        {
            Tap("Canvas/ProfileButton");
            Type("Canvas/LorvinoProfile/Login/Email", email);
            Type("Canvas/LorvinoProfile/Login/Password", password);
            Tap("Canvas/LorvinoProfile/Login/SignIn");
        }

        [Fact]
        public void NewPlayerIsRegisteredAndLocalChangesArePushed()
        {
            // A name set before the first start must reach the new server account, and the stored
            // remotePassword must match the server's password.
            Install(2, () => UserPrefs.name = "Anna");
            var account = Registered();
            Assert.Equal(account.password, ExtPlayerPrefs.GetString("remotePassword"));
            Harness.RunUntil(() => account.name == "Anna" && !UserPrefs.modified);
        }

        [Fact]
        public void UnregisterAskedBeforeRegistrationRunsOnceRegistered()
        {
            Install();
            Harness.RunUntil(() => Object.FindObjectOfType<ProfileConnector>() != null);
            Assert.False(ProfileConnector.connected);
            // Unregister is asked for while not yet connected; once registration finishes, the
            // account must disappear from the server.
            Object.FindObjectOfType<ProfileConnector>().Unregister();
            var account = Registered();
            Harness.RunUntil(() => Harness.Server.Find(account.id) == null);
        }

        [Fact]
        public void WonCrystalsReachTheServerAndComeBackToANewInstallOfTheAccount()
        {
            Install();
            var account = Registered();
            // Four won crystals reach the server count and appear in its opLog as a CrystalOpLog
            // entry.
            UserPrefs.IncCrystals(4, "LEVEL_REWARD", "1");
            Harness.RunUntil(() => account.crystalCount == 4 && OpLogConnector.CanSync(OpLogConnector.ModGroup.PROFILE));
            Assert.Contains(account.opLog, r => r.Contains("\"cls\":\".CrystalOpLog\""));

            // The second install reuses the account's id and password and must pull back the 4
            // crystals without registering again.
            Install(2, () =>
            {
                ExtPlayerPrefs.SetString("id", account.id.ToString());
                ExtPlayerPrefs.SetString("remotePassword", account.password);
            });
            Harness.RunUntil(() => UserPrefs.crystals == 4 && SceneManager.GetActiveScene().name == "room");
            Assert.Equal(account.id, AbstractConnector.id);
        }

        [Fact]
        public void ProfilePullWaitsUntilTheServerHasEveryLocalChange()
        {
            Install(2);
            var account = Synced();
            // The server now holds 100 while a local +5 is pending, so CanSync reports false right
            // away.
            account.crystalCount = 100;
            UserPrefs.IncCrystals(5, "LEVEL_REWARD", "1");
            Assert.False(OpLogConnector.CanSync(OpLogConnector.ModGroup.PROFILE));
            Harness.RunUntil(() =>
            {
                // Fails if the server's 100 is ever pulled before the push. The final 105 (100 +
                // 5) shows the push was applied on the server first and then pulled back.
                Assert.NotEqual(100u, UserPrefs.crystals);
                return UserPrefs.crystals == 105;
            });
            // Afterwards the local and remote op numbers are equal, and Read at that number
            // returns "".
            Assert.Equal(ExtPlayerPrefs.GetInt("oplog.num.local"), ExtPlayerPrefs.GetInt("oplog.num.remote"));
            Assert.Equal("", OpLogConnector.Read(ExtPlayerPrefs.GetInt("oplog.num.local")));
        }

        [Fact]
        public void AnotherAccountFromTheServerWipesLocalPrefsAndReloadsTheSplash()
        {
            Install(2);
            Synced();
            ExtPlayerPrefs.SetInt("tutorial.match.finished", 1);
            var other = Harness.Server.Register();
            other.lastLevel = 3;
            other.crystalCount = 7;
            // Feeds the client another account's profile, converted from the server object through
            // JSON.
            ProfileConnector.SyncPrefs(JsonUtility.FromJson<ProfileConnector.ProfileResponse>(Newtonsoft.Json.JsonConvert.SerializeObject(other)));
            // Local keys such as the tutorial flag are wiped, and the id and the 7 crystals come
            // from the other account; the game then reloads through splash back to the room.
            Assert.False(ExtPlayerPrefs.HasKey("tutorial.match.finished"));
            Assert.Equal(other.id, AbstractConnector.id);
            Assert.Equal(7u, UserPrefs.crystals);
            Harness.RunUntil(() => SceneManager.GetActiveScene().name == "splash");
            Harness.RunUntil(() => SceneManager.GetActiveScene().name == "room");
        }

        [Fact]
        public void NewerServerPatchChangesLevelsOneAndFourAndAnOlderOneIsNotSent()
        {
            // Levels 1 and 4 get patches dated later than the shipped levels, and level 2 gets an
            // earlier one that must not reach the client.
            Harness.Server.AddPatch(1, 0, "2099-01-01", Patch);
            Harness.Server.AddPatch(2, 0, "2000-01-01", Patch);
            Harness.Server.AddPatch(4, 0, "2099-01-01", Patch);
            try
            {
                Install();
                Harness.RunUntil(() => PatchConnector.GetLevelPatch(1) != null && PatchConnector.GetLevelPatch(4) != null);
                Assert.Null(PatchConnector.GetLevelPatch(2));
                var level = LevelDescriptor.Get(1);
                Assert.Equal(9, level.turns);
                Assert.Equal("2099-01-01", level.version);
                Assert.Equal(9, LevelDescriptor.Get(4).turns);
                Assert.Empty(Host.Errors);
            }
            finally
            {
                // Server patches, stored prefs and the level cache are cleared so that other tests
                // read the shipped levels.
                Harness.Server.ClearPatches();
                CustomPrefs.RmAll();
                LevelDescriptor.CleanCache();
            }
        }

        [Fact]
        public void StoredPatchOlderThanTheShippedLevelIsIgnored()
        {
            Harness.Fresh();
            try
            {
                LevelDescriptor.CleanCache();
                var shipped = LevelDescriptor.Get(1).turns;
                // Stored value = date followed by the level text. A 2000 date is older than the
                // shipped level, so Get keeps the shipped turns; CleanCache before the Get forces
                // a fresh read.
                ExtPlayerPrefs.SetString("patch3.level.1", "2000-01-01" + Patch);
                LevelDescriptor.CleanCache();
                Assert.Equal(shipped, LevelDescriptor.Get(1).turns);
                Assert.NotEqual(9, shipped);
            }
            finally
            {
                CustomPrefs.RmAll();
                LevelDescriptor.CleanCache();
            }
        }

        [Fact]
        public void EmailAccountIsCreatedAndASecondInstallLogsIntoItAndGetsItsProgress()
        {
            Install(2);
            var account = Synced();
            CreateAccount("Anna@Example.com", "secret1");
            // The email is stored in lower case, the profile is saved, and the window closes.
            Harness.RunUntil(() => account.email == "anna@example.com" && account.password == "secret1" && !UserPrefs.modified
                && GameObject.Find("Canvas/LorvinoProfile") == null);
            UserPrefs.IncCrystals(12, "LEVEL_REWARD", "1");
            Harness.RunUntil(() => account.crystalCount == 12);

            Install(2);
            var second = Synced();
            // The second install loses a life and the server account moves to level 3 before the
            // login.
            HealthPrefs.death();
            account.lastLevel = 3;
            var room = Object.FindObjectOfType<TopPanel>();
            LogIn("anna@example.com", "secret1");
            Harness.RunUntil(() => AbstractConnector.id == account.id && UserPrefs.crystals == 12 && GameObject.Find("Canvas/LorvinoProfile") == null);
            // The room reloads with the account's values.
            Harness.RunUntil(() => Object.FindObjectOfType<TopPanel>() is TopPanel top && top != room && top.LabelHealth.GetComponent<Text>().text == "5");
            Assert.Equal("anna@example.com", UserPrefs.email);
            Assert.NotEqual(second.id, account.id);
        }

        [Fact]
        public void WrongEmailIsRefusedWithItsMessage()
        {
            Install(2);
            var taken = Harness.Server.Register();
            taken.email = "taken@example.com";
            var account = Synced();
            CreateAccount("taken@example.com", "secret1");
            // A taken email shows its message and leaves the local email empty; the dialog is
            // dismissed and the window closed.
            Harness.RunUntil(() => Message() == "Email in use");
            Assert.Equal("", UserPrefs.email);
            Harness.RunUntil(() => Pointer.Tap(Object.FindObjectOfType<Confirmation>().transform.Find("Ok").gameObject));
            Tap("Canvas/LorvinoProfile/Close");

            LogIn("nobody@example.com", "secret1");
            // An unknown email is refused: the id stays the same and the profile window stays
            // open.
            Harness.RunUntil(() => Message() == "Wrong e-mail or password.");
            Assert.Equal(account.id, AbstractConnector.id);
            Assert.NotNull(GameObject.Find("Canvas/LorvinoProfile"));
        }

        [Fact]
        public void CompactionKeepsOneLineForEachLiveKey()
        {
            Harness.Fresh();
            ExtPlayerPrefs.SetString("a", "1");
            ExtPlayerPrefs.SetString("a", "tab\there");
            ExtPlayerPrefs.SetInt("b", 2);
            ExtPlayerPrefs.DeleteKey("b");
            // Compaction keeps only a's last value and drops b, which was deleted; c is appended
            // after it.
            CustomPrefs.Compact();
            ExtPlayerPrefs.SetInt("c", 3);
            CustomPrefs.Flush();
            var dir = Application.persistentDataPath;
            string[] lines;
            // Opened with FileShare.ReadWrite because the prefs still hold the log open.
            using (var f = new FileStream(dir + "/customPrefsLog.txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                lines = new StreamReader(f).ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l != "").ToArray();
            // Each line is "+", key and value separated by tabs; the tab inside a's value is
            // written escaped as backslash-t.
            Assert.Equal(new[] { "+\ta\ttab\\there", "+\tc\t3" }, lines);
        }

        [Fact]
        public void ABoolIsReadBackAfterARestart()
        {
            Harness.Fresh();
            CustomPrefs.Set("flag", true);
            // The process starts again: the log is closed, and the game, loaded anew, reads the prefs back from it.
            ((TextWriter)typeof(CustomPrefs).GetField("log", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Dispose();
            // A collectible load context loads the assembly a second time, giving CustomPrefs
            // fresh statics that must read "flag" back from the closed log; that copy's log is
            // closed afterwards.
            var prefs = new System.Runtime.Loader.AssemblyLoadContext("restart", true).LoadFromAssemblyPath(typeof(CustomPrefs).Assembly.Location).GetType("CustomPrefs");
            Assert.Equal(true, prefs.GetMethod("Get").MakeGenericMethod(typeof(bool)).Invoke(null, new object[] { "flag", false }));
            ((TextWriter)prefs.GetField("log", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Dispose();
        }
    }
}
