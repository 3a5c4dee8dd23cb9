/*
 * Downloads per-level patch text from the backend and keeps it in local prefs, keyed by level and
 * event number, so that GetLevelPatch can read it back later. Sync waits for a reachable network
 * and for a scene other than "level", then posts the bundled level version. It retries every
 * CONNECTION_CHECK_PERIOD until it gets a 200. On success it wipes the stored patches, writes the
 * returned list and clears the LevelDescriptor cache. Each stored value is the 10-character
 * version followed by the patch, and GetLevelPatch splits it on that width.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

namespace Net
{
    public class PatchConnector : AbstractConnector
    {
        private const string URL = "https://game-backend.example/patch3/list";
        private const string PATCH_LEVEL_PREFIX = "patch3.level.";

        [Serializable]
        public class LevelPatchTransfer
        {
            public int lvl;
            public int evt;
            public string version;
            public string patch;
        }

        /// <summary>
        /// Cached level version, filled on first read of patchVersion and kept for the rest of the
        /// session.
        /// </summary>
        private static string _v;

        private static string patchVersion
        {
            get
            {
                // If the resource is missing, reading .text throws, and the catch supplies a
                // 10-character default, the same width GetLevelPatch strips as the version.
                if (string.IsNullOrEmpty(_v))
                {
                    try
                    {
                        _v = Resources.Load<TextAsset>("levelVersion").text;
                    }
                    catch
                    {
                        _v = "0001-01-01";
                    }
                }
                return _v;
            }
        }

        /// <summary>
        /// An empty or null patch deletes the key instead of storing a bare version, so
        /// GetLevelPatch returns null for that level.
        /// </summary>
        private static void SetLevelPatch(int number, int evt, string version, string content)
        {
            // The suffix is added only for nonzero events: level 12 with event 0 gives
            // "patch3.level.12", and level 3 with event 4 gives "patch3.level.3_4".
            var key = PATCH_LEVEL_PREFIX + number + (evt == 0 ? string.Empty : "_" + evt);
            if (string.IsNullOrEmpty(content))
            {
                ExtPlayerPrefs.DeleteKey(key);
                return;
            }
            ExtPlayerPrefs.SetString(key, version + content, true);
        }

        /// <summary>
        /// Returns null when no patch is stored. Otherwise the first 10 characters are the version
        /// and the rest is the patch; a stored "abcdefghij" + "xyz" yields version "abcdefghij" and
        /// patch "xyz".
        /// </summary>
        public static LevelPatchTransfer GetLevelPatch(int number, int evt = 0)
        {
            var key = PATCH_LEVEL_PREFIX + number + (evt == 0 ? string.Empty : "_" + evt);
            var s = ExtPlayerPrefs.GetString(key, string.Empty);
            if (string.IsNullOrEmpty(s)) return null;

            return new LevelPatchTransfer
            {
                lvl = number,
                evt = evt,
                version = s.Substring(0, 10),
                patch = s.Substring(10)
            };
        }

        protected override IEnumerator Sync()
        {
            while (true)
            {
                yield return new WaitUntil(() => 
                    Application.internetReachability != NetworkReachability.NotReachable
                 && !SceneManager.GetActiveScene().name.Equals("level"));

                // The body is the local level version, so the server can answer relative to the
                // levels bundled with the build.
                var req = new WWW(URL, Encoding.UTF8.GetBytes(patchVersion), headers);
                yield return req;

                if (req.GetStatusCode() != 200)
                {
                    req.Dispose();
                    yield return new WaitForSeconds(CONNECTION_CHECK_PERIOD);
                    continue;
                }

                var resp = JsonArrayUtility.FromJson<LevelPatchTransfer>(req.text);
                // Clean runs before the new entries are written, so patches missing from the
                // response are dropped rather than kept from an earlier sync.
                Clean();
                if (resp != null && resp.Length > 0)
                {
                    foreach (var p in resp)
                    {
                        SetLevelPatch(p.lvl, p.evt, p.version, p.patch);
                    }
                }
                LevelDescriptor.CleanCache();
                // Ends the coroutine after one successful sync; the loop repeats only after a
                // failed request.
                yield break;
            }
        }

        /// <summary>
        /// Deletes main-level keys 1 through LevelDescriptor.MAX_LEVEL, and event keys for levels
        /// 1–5 of events 1–19; keys outside those ranges stay.
        /// </summary>
        private void Clean()
        {
            for (var i = 1; i <= LevelDescriptor.MAX_LEVEL; i++)
            {
                var key = PATCH_LEVEL_PREFIX + i;
                if (ExtPlayerPrefs.HasKey(key))
                    ExtPlayerPrefs.DeleteKey(key);
            }
            for (var e = 1; e < 20; e++)
            {
                for (var i = 1; i <= 5; i++)
                {
                    var key = PATCH_LEVEL_PREFIX + i + "_" + e;
                    if (ExtPlayerPrefs.HasKey(key))
                        ExtPlayerPrefs.DeleteKey(key);
                }
            }
        }
    }
}
