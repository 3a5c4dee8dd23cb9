// The daily bonus: the room's BonusListUI window with one entry (SingleBonusUI) a day, and the room button that opens
// it. An entry holds the day number (complete or not), the arrow to the next day, the rewards, the restore offer for
// missed days and the gift box that opens when the day is claimed.
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class Bonus
    {
        static SingleBonusUI entry;

        /// <summary>
        /// BuildRoomPart puts this entry into entryPrefab, so RegisterAssets must run first.
        /// </summary>
        public static void RegisterAssets() => entry = Host.BuildAsset(Entry);

        public static void BuildRoomPart(Transform canvas)
        {
            var go = Make.Obj("BonusListUI", canvas, typeof(RectTransform), typeof(CanvasGroup));
            // Starts hidden; the DailyBonusButton opens it through Show.
            go.SetActive(false);
            Make.Animator(go, Make.WindowAnimator());
            var list = go.AddComponent<BonusListUI>();
            Make.Set(list, ("entryPrefab", entry), ("body", Make.Obj("Days", go.transform, typeof(RectTransform)).transform));
            Make.Button("Close", go.transform, list, "Close");
            // The opening button sits on the canvas, outside the window, so it stays visible while
            // the window is inactive.
            Make.Text("Label", Make.Button("DailyBonusButton", canvas, list, "Show").transform, "Daily bonus");
        }

        static SingleBonusUI Entry()
        {
            var e = Make.Obj("Day", null, typeof(RectTransform)).AddComponent<SingleBonusUI>();
            var t = e.transform;
            // Parts shown only in some states of a day start inactive.
            GameObject Hidden(string name, Transform parent, params System.Type[] components)
            {
                var go = Make.Obj(name, parent, components);
                go.SetActive(false);
                return go;
            }
            var reward = Make.Obj("Reward", t, typeof(RectTransform));
            var boosts = new Image[6];
            // Six boost slots, Boost0 to Boost5, under Reward, all hidden until used.
            for (int i = 0; i < boosts.Length; i++) boosts[i] = Hidden("Boost" + i, reward.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            var paid = Hidden("Restore", t, typeof(RectTransform), typeof(CanvasGroup)).transform;
            // The restore price is a text on this button, and Reset sits beside it in the same
            // hidden Restore panel.
            var claim = Make.Button("ClaimPaid", paid, e, "ClaimPaid");
            Make.Text("Label", Make.Button("Reset", paid, e, "Reset").transform, "Start over");
            var box = Hidden("BoxPanel", t, typeof(RectTransform), typeof(CanvasGroup));
            var boxes = new Sprite[3];
            // Three 2x2 sprites on blank textures fill the boxes array.
            for (int i = 0; i < boxes.Length; i++) boxes[i] = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
            Make.Set(e,
                ("numberComplete", Make.Text("Number", Hidden("Complete", t, typeof(RectTransform)).transform)),
                ("numberIncomplete", Make.Text("Number", Hidden("Incomplete", t, typeof(RectTransform)).transform)),
                ("arrow", Make.Obj("Arrow", t, typeof(RectTransform))),
                ("rewardPanel", reward), ("boostRewards", boosts),
                ("crystalReward", Make.Text("Count", Hidden("Crystals", reward.transform, typeof(RectTransform)).transform)),
                ("paidPanel", paid.GetComponent<CanvasGroup>()), ("missText", Make.Text("Missed", paid)),
                ("restorePrice", Make.Text("Price", claim.transform)),
                ("boxPanel", box.GetComponent<CanvasGroup>()), ("box", Make.Image("Box", box.transform)), ("boxes", boxes),
                ("bang", Hidden("Bang", t, typeof(RectTransform))), ("light", Hidden("Light", t, typeof(RectTransform))));
            return e;
        }
    }
}
