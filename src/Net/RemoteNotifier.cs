/*
 * Sets up push notifications through the OneSignal SDK once per app run and forwards
 * notification-open events to callbacks added with RegisterOpenCallback. The latest opened result
 * is kept, so a callback registered later still receives it. The device is tagged with the player
 * id, and the tag is updated when a ProfileIdChanged broadcast arrives. Shown notifications are
 * cleared one second after a notification is opened or the app resumes.
 */
using UnityEngine;
using System.Collections;
using System;
using Net;

namespace Net
{
    public class RemoteNotifier : MonoBehaviour
    {
        /// <summary>
        /// Static, so another instance skips SDK setup.
        /// </summary>
        private static bool initialized = false;

        private static OSNotificationOpenedResult lastResult;

        private static event OneSignal.NotificationOpened onOpen;

        

        /// <summary>
        /// A callback added after a notification was opened receives the stored result immediately,
        /// as well as later opens.
        /// </summary>
        public static void RegisterOpenCallback(OneSignal.NotificationOpened cb)
        {
            onOpen += cb;
            if (lastResult != null)
            {
                cb(lastResult);
            }
        }

        private void Start()
        {
            Broadcaster.Subscribe(gameObject, "ProfileIdChanged");
            // The device schedules local notifications only while the player's setting allows them.
            LocalNotifier.Allowed = () => UserPrefs.notifications;

            if (!initialized)
            {
                var oneSignalAppId = "{{value_here}}";
                var googleProjectNumber = "{{google_project_number}}";
                // Notifications are not displayed while the app is in focus, and the SDK's
                // automatic permission prompt is turned off.
                OneSignal.StartInit(oneSignalAppId, googleProjectNumber)
                    .InFocusDisplaying(OneSignal.OSInFocusDisplayOption.None)
                    .Settings(new System.Collections.Generic.Dictionary<string, bool>() { { "kOSSettingsAutoPrompt", false} })
                    .HandleNotificationOpened((r) => {
                        Clear();
                        if (onOpen != null)
                        {
                            onOpen(r);
                        }
                        // Stored after the callbacks run, so current subscribers are not called
                        // twice.
                        lastResult = r;
                    }).EndInit();
                OneSignal.SendTag("prod", "prod");       
                OneSignal.SendTag("id", AbstractConnector.id + string.Empty);
                initialized = true;
            }
        }

        private void Clear()
        {
            // Restarting the delay means several triggers close together lead to a single clear.
            StopAllCoroutines();
            StartCoroutine(Clearing());
        }

        private IEnumerator Clearing()
        {
            yield return new WaitForSeconds(1f);
            OneSignal.ClearOneSignalNotifications();
        }

        /// <summary>
        /// Invoked through the Broadcaster subscription. Before setup the change is not sent,
        /// because Start sends the current id at setup.
        /// </summary>
        private void ProfileIdChanged(long id)
        {
            if (initialized)
            {
                OneSignal.SendTag("id", id + string.Empty);
            }
        }

        void OnApplicationPause(bool pause)
        {
            if (!pause)
            {
                Clear();
            }
        }
    }
}
