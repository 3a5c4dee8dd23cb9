/*
 * Checks where startup lands: with fresh prefs the game ends in the level scene, and with
 * lastLevel 4 it ends in the room, both times with that scene as the only one loaded.
 */
using System.Linq;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        /// <summary>
        /// Names of all loaded scenes, in load-index order.
        /// </summary>
        static string[] Scenes() => Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name).ToArray();

        [Fact]
        public void NewPlayerGoesFromSplashToLevel()
        {
            Harness.Start();
            // The wait also requires sceneCount to be 1, so the splash scene must already be
            // unloaded.
            Harness.RunUntil(() => SceneManager.GetActiveScene().name == "level" && SceneManager.sceneCount == 1);
            Assert.Equal(new[] { "level" }, Scenes());
        }

        [Fact]
        public void ReturningPlayerLandsInRoom()
        {
            Harness.Fresh();
            UserPrefs.lastLevel = 4;
            Example.Game.Setup();
            Harness.RunUntil(() => SceneManager.GetActiveScene().name == "room" && SceneManager.sceneCount == 1);
            Assert.Equal(new[] { "room" }, Scenes());
        }
    }
}
