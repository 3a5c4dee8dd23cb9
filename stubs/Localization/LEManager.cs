// Stand-in for the LocalizationEditor plug-in: looks keys up in one text table per language, shipped with the game
// as Resources "localization/<lang>" (a JSON object of key → text). The language comes from the setting
// GAME_LANGUAGE (default "en"); changing CurrentLocSet reloads the table and sends "LangChanged" to the scenes.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LocalizationEditor
{
    public static class LEManager
    {
        static string current;
        static Dictionary<string, string> table;

        public static string CurrentLocSet
        {
            get { return current ?? (current = Environment.GetEnvironmentVariable("GAME_LANGUAGE") is string l && l != "" ? l : "en"); }
            set
            {
                if (value == CurrentLocSet) return;
                current = value;
                table = null;
                for (int i = 0; i < SceneManager.sceneCount; i++)
                    foreach (var root in SceneManager.GetSceneAt(i).GetRootGameObjects())
                        root.BroadcastMessage("LangChanged", null, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>The text for a key in the current language; a key with no text gives an empty string.</summary>
        public static string GetLocString(string key)
        {
            if (table == null)
            {
                var asset = Resources.Load<TextAsset>("localization/" + CurrentLocSet) ?? Resources.Load<TextAsset>("localization/en");
                table = asset != null ? JsonConvert.DeserializeObject<Dictionary<string, string>>(asset.text) : new Dictionary<string, string>();
            }
            string text;
            return key != null && table.TryGetValue(key, out text) ? text : string.Empty;
        }

        public static string Get(string key) => GetLocString(key);
    }
}
