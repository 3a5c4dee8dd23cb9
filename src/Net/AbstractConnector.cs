/*
 * Base for network connectors that share a stored player id and password. These build a Basic
 * Authorization header and a JSON content type for requests. Start runs the Sync coroutine, and a
 * ProfileReset event stops Sync and starts it again one frame later. Subclasses supply the Sync
 * body.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Net
{
    public abstract class AbstractConnector : MonoBehaviour
    {
        public const string SERVER_URL = "https://game-server.example/";
        private const string PASSWORD_KEY = "remotePassword";
        protected const float CHECK_LOCAL_MODIFICATION_PERIOD = 0.5f;
        protected const float CHECK_REMOTE_MODIFICATION_PERIOD = 60f;
        
        public const float CONNECTION_CHECK_PERIOD = 10f;

        private const string ID_KEY = "id";

        /// <summary>
        /// Stored as a string. A missing value reads as "0", so id is 0. Setting it also broadcasts
        /// ProfileIdChanged with the new value.
        /// </summary>
        public static long id
        {
            get
            {
                return long.Parse(ExtPlayerPrefs.GetString(ID_KEY, "0"));
            }
            set
            {
                ExtPlayerPrefs.SetString(ID_KEY, value + string.Empty);
                Broadcaster.SendEvent("ProfileIdChanged", value);
            }
        }

        /// <summary>
        /// A fresh dictionary on each read, so it always carries the current id and password. With
        /// id 42 and password "pw", the header is "Basic " plus the Base64 of the UTF-8 bytes of
        /// "42:pw".
        /// </summary>
        public static Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string>
                {
                    {"Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(id + ":" + password))},
                    {"Content-Type", "application/json;charset=utf-8"},
                };
            }
        }

        protected static string password
        {
            get { return ExtPlayerPrefs.GetString(PASSWORD_KEY, string.Empty); }
            set { ExtPlayerPrefs.SetString(PASSWORD_KEY, value); }
        }

        public void Start()
        {
            Broadcaster.Subscribe(gameObject, "ProfileReset");
            // Started by name, because StopCoroutine with a string only stops coroutines started
            // through the string overload.
            StartCoroutine("Sync");
        }

        public virtual IEnumerator ProfileReset()
        {
            StopCoroutine("Sync");
            // Waits one frame between stopping and restarting Sync.
            yield return null;
            StartCoroutine("Sync");
        }

        /// <summary>
        /// Ends at once here; derived connectors override it with their own sync loop.
        /// </summary>
        protected virtual IEnumerator Sync()
        {
            yield break;
        }
    }
}
