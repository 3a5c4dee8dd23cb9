// The mailbox: the Mailer window prefab (Resources "windows/Mailer") with its message row and friend row, and in the
// room the mailbox button with its unread badge, opening the Mailer placed in the scene.
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// RegisterAssets has to run before BuildRoomPart. BuildRoomPart loads the Mailer through
    /// Resources under "windows/Mailer", which is the same path RegisterAssets hands to
    /// Make.Prefab, so the two strings must stay identical.
    /// </summary>
    public static class Mailbox
    {
        public static void RegisterAssets()
        {
            // Both row assets are built before the Mailer prefab. The Mailer lambda captures them
            // and stores their MessageInMailer and Toggle components in its fields.
            var row = Host.BuildAsset(MessageRow);
            var friend = Host.BuildAsset(() =>
            {
                var t = Make.Toggle("Friend", null);
                // Each friend row is a 600 by 100 Toggle with a "name" text and an "avatar" image
                // as children.
                t.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 100);
                Make.Text("name", t.transform);
                Make.Image("avatar", t.transform);
                return t.gameObject;
            });
            Make.Prefab("windows/Mailer", () =>
            {
                var go = Make.Obj("Mailer", null, typeof(RectTransform));
                // The prefab root starts inactive, so every copy made from it starts hidden too.
                go.SetActive(false);
                Make.Animator(go, Make.WindowAnimator());
                var w = go.AddComponent<Mailer>();
                // The method names are passed as strings and must match Mailer's members by name.
                // A rename on either side leaves the button calling nothing.
                Make.Button("Messages", go.transform, w, "OpenMessages");
                Make.Button("Friends", go.transform, w, "OpenFriends");
                Make.Button("Close", go.transform, w, "Close");
                var messages = Make.Obj("MessagesPage", go.transform, typeof(RectTransform));
                var friends = Make.Obj("FriendsPage", go.transform, typeof(RectTransform));
                // Both pages get a child called "Content". They are told apart only by the field
                // each one is set into: "messages" or "friends". The SendLives button sits on the
                // friends page.
                Make.Set(w, ("messagesPage", messages), ("messages", Make.Obj("Content", messages.transform, typeof(RectTransform)).GetComponent<RectTransform>()),
                    ("messagePrefab", row.GetComponent<MessageInMailer>()), ("friendsPage", friends),
                    ("friends", Make.Obj("Content", friends.transform, typeof(RectTransform)).GetComponent<RectTransform>()),
                    ("friendPrefab", friend.GetComponent<Toggle>()), ("send", Make.Button("SendLives", friends.transform, w, "SendLives")),
                    ("status", Make.Text("Status", go.transform)));
                return go;
            });
        }

        /// <summary>One message: a view per kind (each with its button starting the row's Accept), the sender and a refuse button.</summary>
        static GameObject MessageRow()
        {
            // The row is 600 by 120, a little taller than a friend row.
            var go = Make.Obj("Message", null, typeof(RectTransform));
            go.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 120);
            var row = go.AddComponent<MessageInMailer>();
            (string, object) View(string field, string name, string button)
            {
                var view = Make.Obj(name, go.transform, typeof(RectTransform));
                // All six kind views start inactive. None of them shows until something on the
                // MessageInMailer turns it on.
                view.SetActive(false);
                // Every view's button calls StartCoroutine on the row with "Accept". All six kinds
                // share one coroutine, and only the button label differs: Accept, SendLife, Help
                // or Claim.
                Make.Button(button, view.transform, row, "StartCoroutine", "Accept");
                return (field, view);
            }
            // Each pair puts a view into the field of the same name, for example "helpLive" gets
            // the LifeRequest view.
            Make.Set(row, View("acceptLife", "LifeGift", "Accept"), View("helpLive", "LifeRequest", "SendLife"),
                View("acceptRoadBlock", "RoadBlockGift", "Accept"), View("helpRoadBlock", "RoadBlockRequest", "Help"),
                View("coinsForInvite", "InviteCrystals", "Claim"), View("boostForInvite", "InviteBoost", "Claim"),
                ("nickname", Make.Text("Name", go.transform)), ("avatar", Make.Image("Avatar", go.transform)));
            // Refuse runs "Remove" through StartCoroutine as well, so accepting and refusing both
            // run as coroutines on the same row component.
            Make.Button("Refuse", go.transform, row, "StartCoroutine", "Remove");
            return go;
        }

        public static void BuildRoomPart(Transform canvas)
        {
            // Instantiate gives the copy a "(Clone)" suffix, so the next line sets the name back
            // to plain "Mailer".
            var mailer = Object.Instantiate(Resources.Load<Mailer>("windows/Mailer"), canvas);
            mailer.name = "Mailer";
            // The mailbox button targets the scene instance, not the prefab, so "Show" acts on the
            // window that was just placed.
            var button = Make.Button("Mailbox", canvas, mailer, "Show");
            var badge = Make.Image("Badge", button.transform);
            // MessageCount sits on the Count text inside the badge image, which is a child of the
            // mailbox button.
            Make.Text("Count", badge.transform).gameObject.AddComponent<MessageCount>();
        }
    }
}
