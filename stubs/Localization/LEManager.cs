// Stand-in for the LocalizationEditor plug-in: looks keys up in one text table per language, shipped with the game
// as the JSON files (objects of key → text) under Resources "localization/<lang>/". The language comes from the setting
// GAME_LANGUAGE (default "en"); changing CurrentLocSet reloads the table and sends "LangChanged" to every object.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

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
                foreach (var go in UnityEngine.Object.FindObjectsOfType<GameObject>())
                    if (go.transform.parent == null) go.BroadcastMessage("LangChanged", null, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>The text for a key in the current language; a key with no text gives an empty string.</summary>
        public static string GetLocString(string key)
        {
            if (table == null)
            {
                table = new Dictionary<string, string>();
                var files = Resources.LoadAll<TextAsset>("localization/" + CurrentLocSet);
                foreach (var file in files.Length > 0 ? files : Resources.LoadAll<TextAsset>("localization/en"))
                    foreach (var pair in JsonConvert.DeserializeObject<Dictionary<string, string>>(file.text))
                        table[pair.Key] = pair.Value;
            }
            string text;
            return key != null && table.TryGetValue(key, out text) ? text : string.Empty;
        }

        public static string Get(string key) => GetLocString(key);
    }
}
