/*
 * Runs the client side of the operation log. Records are stored in ExtPlayerPrefs by number:
 * localNum counts the records written, and remoteNum is the highest number the server has
 * acknowledged. Sync saves a START session record and then loops. When needUpload holds and
 * ProfileConnector is connected, it posts up to MAX_BATCH stored records as one JSON array and
 * sets remoteNum from the reply, which deletes the sent records. Otherwise, every
 * SESSION_LOG_PERIOD, it extends the current session record or starts a new one. CanSync lets
 * callers check whether the server has acknowledged the latest record of a ModGroup.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.iOS;

namespace Net
{
    public partial class OpLogConnector : AbstractConnector
    {
        public const string TARGET_PLATFORM = "ANDROID";

        public const string PLATFORM = "ANDROID";
        private static readonly TimeSpan SESSION_LOG_PERIOD = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan UPLOAD_PERIOD = TimeSpan.FromSeconds(60);
        /// <summary>
        /// Pause before a forced upload, so that records saved just after the trigger go in the
        /// same batch.
        /// </summary>
        private static readonly TimeSpan FORCE_UPLOAD_DELAY = TimeSpan.FromSeconds(3);

        private const string OPLOG_UID_KEY = "oplog.uid";
        private const string COUNTRY_KEY = "oplog.country";
        private const string CITY_KEY = "oplog.city";
        private const string IP_KEY = "oplog.ip";
        private const string OPLOG_LOCAL_NUM_KEY = "oplog.num.local";
        private const string OPLOG_REMOTE_NUM_KEY = "oplog.num.remote";
        private const string OPLOG_RECORD_PREFIX = "oplog.record.";

        private const string MODIFYING_RECORDS_PREFIX = "oplog.records.modifying.";

        private const string MOD_MAP = MODIFYING_RECORDS_PREFIX + "map";
        private const string MOD_PROFILE = MODIFYING_RECORDS_PREFIX + "profile";
        private const string MOD_NONE = MODIFYING_RECORDS_PREFIX + "none";

        private const string UPLOAD_URL = "https://server.example/oplog/upload/ANDROID/";

        private static DateTime lastSessionCheck;
        private static DateTime lastUpload;

        public static bool needForceUpload = false;
        private const int MAX_BATCH = 100;

        private static string _version = null;
        /// <summary>
        /// Read once from the "version" text resource and cached; an empty result is read again on
        /// the next access.
        /// </summary>
        public static string version
        {
            get
            {
                if (string.IsNullOrEmpty(_version))
                {
                    _version = Resources.Load<TextAsset>("version").text;
                }
                return _version;
            }
        }

        [Serializable]
        public class CountryResponce
        {
            public string countryCode;
            public string city;
            public string query;
            public string status;
        }

        private static string _cid = string.Empty;
        /// <summary>
        /// Client id: a GUID created on first use and stored persistently, so it lasts across
        /// sessions and becomes part of the upload URL.
        /// </summary>
        public static string cid
        {
            get
            {
                if (!string.IsNullOrEmpty(_cid))
                    return _cid;
                _cid = ExtPlayerPrefs.GetString(OPLOG_UID_KEY, string.Empty);
                if (string.IsNullOrEmpty(_cid))
                {
                    _cid = Guid.NewGuid().ToString();
                    ExtPlayerPrefs.SetString(OPLOG_UID_KEY, _cid, true);
                }
                return _cid;
            }
        }
        public static string country
        {
            get
            {
                return ExtPlayerPrefs.GetString(COUNTRY_KEY, string.Empty);
            }
            private set
            {
                ExtPlayerPrefs.SetString(COUNTRY_KEY, value, true);
            }
        }
        public static string city
        {
            get
            {
                return ExtPlayerPrefs.GetString(CITY_KEY, string.Empty);
            }
            private set
            {
                ExtPlayerPrefs.SetString(CITY_KEY, value, true);
            }
        }
        public static string ip
        {
            get
            {
                return ExtPlayerPrefs.GetString(IP_KEY, string.Empty);
            }
            private set
            {
                ExtPlayerPrefs.SetString(IP_KEY, value, true);
            }
        }
        private static string _sid;
        public static long lastSyncId = 0;
        /// <summary>
        /// Session id: a GUID kept in memory only, so each app start gets a new one; Sync also
        /// replaces it after a pause longer than ten minutes.
        /// </summary>
        public static string sid
        {
            get
            {
                if (string.IsNullOrEmpty(_sid))
                {
                    _sid = Guid.NewGuid().ToString();
                }
                return _sid;
            }
        }
        private static int localNum
        {
            get
            {
                return ExtPlayerPrefs.GetInt(OPLOG_LOCAL_NUM_KEY, 0);
            }

            set
            {
                ExtPlayerPrefs.SetInt(OPLOG_LOCAL_NUM_KEY, value);
            }
        }
        private static int remoteNum
        {
            get
            {
                return ExtPlayerPrefs.GetInt(OPLOG_REMOTE_NUM_KEY, 0);
            }
            // Deletes every stored record from the old acknowledged number plus one up to the new
            // value before saving it, so acknowledged records do not stay in prefs; a lower value
            // deletes nothing.
            set
            {
                for (int i = remoteNum + 1; i <= value; i++)
                {
                    Delete(i);
                }
                ExtPlayerPrefs.SetInt(OPLOG_REMOTE_NUM_KEY, value);
            }
        }

        private static bool needUpload
        {
            get
            {
                // Uploads when records are pending, no level is being played, and either
                // UPLOAD_PERIOD has passed since the last full upload or at least MAX_BATCH
                // records are waiting; needForceUpload overrides all of these.
                return (remoteNum < localNum
                    && !SceneManager.GetActiveScene().name.Equals("level")
                    && ((DateTime.Now - lastUpload) > UPLOAD_PERIOD
                        || (localNum - remoteNum) >= MAX_BATCH))
                    || needForceUpload;
            }
        }

        public static string idfa = null;

        private static DateTime pauseTime;
        public static string Read(int recordNum)
        {
            return ExtPlayerPrefs.GetString(OPLOG_RECORD_PREFIX + recordNum, string.Empty);
        }

        private static void Delete(int recordNum)
        {
            ExtPlayerPrefs.DeleteKey(OPLOG_RECORD_PREFIX + recordNum);
        }

        private IEnumerator FetchCountry()
        {
            // Looks up the country, city and IP of the device from a public lookup service.
            WWW www = new WWW("http://ip-api.com/json/");
            yield return www;
            if (www.GetStatusCode() != 200)
                yield break;
            CountryResponce r = JsonUtility.FromJson<CountryResponce>(www.text);
            // Values are stored only on a successful lookup; on failure they stay empty, and Sync
            // tries again the next time it starts.
            if (r.status == "success")
            {
                country = r.countryCode;
                city = r.city;
                ip = r.query;
            }
        }

        protected override IEnumerator Sync()
        {
            if (string.IsNullOrEmpty(country))
            {
                StartCoroutine(FetchCountry());
            }
            if (idfa == null)
            {
                // Asks for the advertising id once per process while idfa is null; the value
                // arrives later through the callback, so records made before then carry null.
                Application.RequestAdvertisingIdentifierAsync(
                    delegate (string advertisingId, bool trackingEnabled, string errorMsg)
                    {
                        idfa = advertisingId;
                    }
                );
            }
            // The first session record is saved with forced upload and persistence, so each start
            // is reported.
            SessionOpLog lastSessionRecord = new SessionOpLog("START", (int)SESSION_LOG_PERIOD.TotalSeconds);
            lastSessionRecord.Save(true, true);
            lastSessionCheck = DateTime.Now;
            while (true)
            {
                yield return new WaitForSeconds(CHECK_LOCAL_MODIFICATION_PERIOD);
                if (needUpload && ProfileConnector.connected)
                {
                    if (needForceUpload)
                    {
                        yield return new WaitForSeconds((float)FORCE_UPLOAD_DELAY.TotalSeconds);
                        needForceUpload = false;
                    }
                    var batch = new StringBuilder();
                    batch.Append("[");
                    // i walks the record numbers after remoteNum and j counts the records added;
                    // empty or missing records are skipped without counting, so a batch holds at
                    // most MAX_BATCH records and may be "[]".
                    for (int i = remoteNum + 1, j = 0; i <= localNum && j < MAX_BATCH; i++)
                    {
                        var jsonStr = Read(i);
                        if (string.IsNullOrEmpty(jsonStr))
                            continue;
                        if (j > 0)
                            batch.Append(",");
                        batch.Append(jsonStr);
                        j++;
                    }
                    batch.Append("]");
                    var batchStr = batch.ToString();
                    // The URL ends with the client id and the current time in Unix milliseconds.
                    string url = UPLOAD_URL + cid + "/" + UnixTimeHelper.ToUnixMillis(DateTime.Now);
                    var request = new WWW(url, Encoding.UTF8.GetBytes(batchStr), headers);
                    yield return request;

                    var status = request.GetStatusCode();

                    long id = UserPrefs.id;
                    if (status != 200)
                    {
                        // On failure nothing is deleted; the loop waits CONNECTION_CHECK_PERIOD
                        // and tries again later.
                        yield return new WaitForSeconds(CONNECTION_CHECK_PERIOD);
                    }
                    else
                    {
                        // The reply body is the highest record number the server has stored;
                        // setting remoteNum deletes the records up to it.
                        remoteNum = Int32.Parse(request.text);
                        lastSyncId = id;
                    }
                    if (localNum == remoteNum)
                    {
                        lastUpload = DateTime.Now;
                    }
                    else
                    {
                        // A partial upload, such as a batch cut at MAX_BATCH, forces another round
                        // straight away.
                        needForceUpload = true;
                    }
                }
                else if ((DateTime.Now - lastSessionCheck) > SESSION_LOG_PERIOD)
                {
                    // Seconds since the session record was created, rounded up, e.g. 12.3 s gives
                    // 13.
                    var delta = Mathf.CeilToInt((float)(DateTime.Now - UnixTimeHelper.FromUnixMillis(lastSessionRecord.created)).TotalSeconds);
                    var lvlId = actualLvlId;
                    bool mapStateChanged = (lastSessionRecord.onMap != onMap || lastSessionRecord.evt != lvlId.eventNumber || lastSessionRecord.lvl != lvlId.levelNumber);
                    // If the current session record has not been uploaded yet and nothing changed,
                    // its duration is updated and it is saved again under the same number without
                    // persisting or forcing an upload.
                    if (remoteNum < lastSessionRecord.num && !pauseOccured && !mapStateChanged)
                    {
                        lastSessionRecord.delta = delta;
                        lastSessionRecord.Save(false, false);
                    }
                    else
                    {
                        // Only a pause longer than ten minutes starts a new session id.
                        var newSid = pauseOccured && (DateTime.Now - pauseTime).TotalMinutes > 10;
                        if (newSid)
                        {
                            _sid = Guid.NewGuid().ToString();
                        }
                        // The reason is START after a long pause, RESUME after a short one, SWITCH
                        // when the scene or level changed, and CONTINUE when the previous record
                        // was already uploaded. A new session starts at SESSION_LOG_PERIOD
                        // seconds; the others cover the time since the last check.
                        lastSessionRecord = new SessionOpLog(newSid ? "START" : (pauseOccured ? "RESUME" : (mapStateChanged ? "SWITCH" : "CONTINUE")), newSid ? Mathf.CeilToInt((float)SESSION_LOG_PERIOD.TotalSeconds) : Mathf.CeilToInt((float)(DateTime.Now - lastSessionCheck).TotalSeconds));
                        lastSessionRecord.Save();
                        pauseOccured = false;
                    }
                    lastSessionCheck = DateTime.Now;
                }
            }
        }

        private static bool pauseOccured = false;
        private void OnApplicationPause(bool stat)
        {
            // OR-ed so that a pause stays recorded until the session loop handles it and clears
            // the flag.
            pauseOccured |= stat;
            if (stat)
            {
                pauseTime = DateTime.Now;
            }
        }

        private static LevelDescriptor.LevelID actualLvlId
        {
            get
            {
                if (SceneManager.GetActiveScene().name.Equals("level"))
                    return UserPrefs.currentLevelId;
                return new LevelDescriptor.LevelID(UserPrefs.lastLevel, 0);
            }
        }

        private static bool onMap
        {
            get
            {
                return !SceneManager.GetActiveScene().name.Equals("level");
            }
        }

        private static string GetModGroupKey(ModGroup g)
        {
            switch (g)
            {
                case ModGroup.PROFILE:
                    return MOD_PROFILE;
                case ModGroup.NONE:
                // QUEST falls through to here as well, so it shares the NONE key.
                default:
                    return MOD_NONE;
            }
        }

        public static int getLastModifyingRecord(ModGroup g)
        {
            return ExtPlayerPrefs.GetInt(GetModGroupKey(g), 0);
        }

        private static void setLastModifyingRecord(ModGroup g, int val)
        {
            ExtPlayerPrefs.SetInt(GetModGroupKey(g), val);
        }

        /// <summary>
        /// True once the server has acknowledged the group's latest modifying record, e.g. last
        /// record 42 with remoteNum 40 gives false; a group with no record stored reads as 0, which
        /// gives true.
        /// </summary>
        public static bool CanSync(ModGroup g)
        {
                int pivot = getLastModifyingRecord(g);
                return remoteNum >= pivot;
        }

    }
}
