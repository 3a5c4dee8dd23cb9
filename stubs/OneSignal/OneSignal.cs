// Stand-in for the OneSignal v2 push service: registers the app and prints what is registered (tags too). No remote
// notification ever arrives.
using System;
using System.Collections.Generic;
using System.Linq;

public class OSNotificationOpenedResult { }

public static class OneSignal
{
    public delegate void NotificationOpened(OSNotificationOpenedResult result);
    public enum OSInFocusDisplayOption { None }

    public static UnityBuilder StartInit(string appID, string googleProjectNumber = null) =>
        new UnityBuilder { appID = appID, googleProjectNumber = googleProjectNumber };

    /// <summary>
    /// OneSignal sends the tag to its server. This only prints the tag and does not keep it, so
    /// nothing set here can be read back.
    /// </summary>
    public static void SendTag(string tagName, string tagValue) => Console.WriteLine("push: tag " + tagName + " = " + tagValue);

    public static void ClearOneSignalNotifications() => Console.WriteLine("push: notifications cleared");

    public class UnityBuilder
    {
        internal string appID, googleProjectNumber;
        internal OSInFocusDisplayOption display;
        internal Dictionary<string, bool> settings = new Dictionary<string, bool>();
        internal NotificationOpened opened;

        public UnityBuilder InFocusDisplaying(OSInFocusDisplayOption display) { this.display = display; return this; }
        public UnityBuilder Settings(Dictionary<string, bool> settings) { this.settings = settings; return this; }
        public UnityBuilder HandleNotificationOpened(NotificationOpened handler) { opened = handler; return this; }
        public void EndInit() => Console.WriteLine("push: registered app " + appID + " (sender " + googleProjectNumber + "), in focus "
            + display + ", settings " + string.Join(", ", settings.Select(s => s.Key + "=" + s.Value)) + (opened != null ? ", open handler" : ""));
    }
}
