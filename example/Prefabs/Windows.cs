// The generic window prefabs (Resources "windows/<TypeName>"), each of the plainest form: the objects its fields
// and lookups name, buttons wired to its methods, the show/hide animator. Built inactive; Show activates them.
using System;
using UnityEngine;
using UnityEngine.UI;
using static Example.Make;

namespace Example
{
    /// <summary>
    /// Registers the window prefabs. Every window except MainMenu is built through the
    /// Window&lt;T&gt; helper.
    /// </summary>
    public static class Windows
    {
        /// <summary>
        /// Each lambda gets the new window component w and the transform t to build under. It adds
        /// its children there and returns (field, value) pairs, built with F, for the window's
        /// fields.
        /// </summary>
        public static void RegisterAssets()
        {
            Window<Confirmation>((w, t) =>
            {
                // Ok calls the window's Ok. Close and Cancel both call Close, and only the Cancel
                // object is handed to the window, as cancel.
                Make.Button("Ok", t, w, "Ok");
                Make.Button("Close", t, w, "Close");
                var cancel = Make.Button("Cancel", t, w, "Close").gameObject;
                return new[] { F("title", Make.Text("Title", t)), F("message", Make.Text("Message", t)), F("cancel", cancel) };
            });
            Window<Waiting>((w, t) =>
                new[] { F("title", Make.Text("Title", t)), F("cancel", Make.Button("Cancel", t, w, "Cancel").gameObject) });
            // The goal template is built once, here, before MenuPlay and passed to it as
            // prefabItem, so MenuPlay's goal list uses this one template.
            var targetItem = TargetItem();
            Window<MenuPlay>((w, t) =>
            {
                BoostTools.MenuPlayPart(t); // the start boosters' toggles and their info window (the boosts' part)
                Make.Button("Play", t, w, "Play");
                Make.Button("Close", t, w, "Close");
                // This is an empty container whose transform goes to the window as
                // requiresContainer, next to prefabItem.
                var goals = Make.Obj("Goals", t, typeof(RectTransform)).transform;
                return new[] { F("levelCaption", Make.Text("Title", t)), F("requiresContainer", goals), F("prefabItem", targetItem) };
            });
            Window<ConfirmExitLevel>((w, t) =>
            {
                Make.Button("Confirm", t, w, "Confirm");
                Make.Button("Cancel", t, w, "Close");
                return new[] { F("title", Make.Text("Title", t)), F("message", Make.Text("Message", t)) };
            });
            Window<BuyHealth>((w, t) =>
            {
                // The Refill button itself becomes a field, while the Infinite button is reached
                // only through its Price and Info texts.
                var refill = Make.Button("Refill", t, w, "BuyRefill");
                var infinite = Make.Button("Infinite", t, w, "BuyInfinite");
                Make.Button("Close", t, w, "Close");
                return new[]
                {
                    F("refill", refill), F("refillPrice", Make.Text("Price", refill.transform)),
                    F("infinitePrice", Make.Text("Price", infinite.transform)), F("infiniteInfo", Make.Text("Info", infinite.transform)),
                };
            });
            Window<SettingPanel>((w, t) =>
            {
                // The FB button calls FB, and its Text child is handed over as fbButtonText.
                var fb = Make.Button("FB", t, w, "FB");
                Make.Button("RateUs", t, w, "RateUs");
                Make.Button("Close", t, w, "Close");
                return new[]
                {
                    F("music", Make.Toggle("MusicOn", t)), F("sound", Make.Toggle("SoundOn", t)),
                    F("notification", Make.Toggle("Notifications", t)), F("fbButtonText", Make.Text("Text", fb.transform)),
                };
            });
            // MainMenu is built by hand rather than through Window<T>: it uses its own animator
            // state names, is tagged window here, and wires its toggles to value-changed handlers.
            Make.Prefab("windows/MainMenu", () =>
            {
                var go = Make.Obj("MainMenu", null, typeof(RectTransform));
                go.SetActive(false);
                go.tag = "window";
                // The states run in a cycle: mainMenuHidden, then mainMenuShow on show into
                // mainMenuShown, then mainMenuHide on hide back to mainMenuHidden.
                Make.Animator(go, new AnimatorController().State("mainMenuHidden", 0.1f)
                    .State("mainMenuShow", 0.3f, "show").Then("mainMenuShown").State("mainMenuShown", 0.1f)
                    .State("mainMenuHide", 0.3f, "hide").Then("mainMenuHidden"));
                var menu = go.AddComponent<MainMenu>();
                var music = Make.Toggle("MusicOff", go.transform);
                // The handler is named by string, so it has to match MainMenu's method name
                // exactly. The toggles themselves are also stored below as music and sound.
                music.onValueChanged.AddPersistentListener(menu, "changeActiveMusic");
                var sound = Make.Toggle("SoundOff", go.transform);
                sound.onValueChanged.AddPersistentListener(menu, "changeActiveSound");
                // Continue only calls Close; Exit calls ExitLevel.
                Make.Button("Continue", go.transform, menu, "Close");
                Make.Button("Exit", go.transform, menu, "ExitLevel");
                Make.Set(menu, ("music", music), ("sound", sound));
                return go;
            });
        }

        /// <summary>
        /// Pairs a field name with its value so the window lambdas read as field lists.
        /// </summary>
        static (string, object) F(string field, object value) => (field, value);

        /// <summary>A goal of a level as the goal lists show it (ItemInfo).</summary>
        public static GameObject TargetItem() => Host.BuildAsset(() =>
        {
            var go = Make.Obj("Target", null, typeof(RectTransform));
            var info = go.AddComponent<ItemInfo>();
            // The goal template holds an icon, a shadow, a count text and two plain objects, Done
            // and NotDone, handed over as checkboxOn and checkboxOff.
            Make.Set(info, ("icon", Make.Image("Icon", go.transform)), ("shadow", Make.Image("Shadow", go.transform)),
                ("count", Make.Text("Count", go.transform)), ("checkboxOn", Make.Obj("Done", go.transform)),
                ("checkboxOff", Make.Obj("NotDone", go.transform)));
            return go;
        });
    }
}
