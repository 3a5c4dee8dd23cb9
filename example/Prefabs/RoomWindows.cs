// The room's prefabs: the cats, outfits and furniture that the catalogues (Resources meta/) name, with their skins,
// and the windows the room opens: the furniture selector, the inventory and the main gift windows.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Example.Make;

namespace Example
{
    /// <summary>
    /// RegisterAssets registers every prefab. The private helpers build the shared pieces: skinned
    /// pictures, cats, hidden windows, the three-variant selectors and the gift icon.
    /// </summary>
    public static class RoomWindows
    {
        public static void RegisterAssets()
        {
            // Only the dressable cat gets hat and collar slots, plus four skins. The box cat has
            // neither.
            Make.Prefab("room/cat", () => Cat("Cat", true, "grey", "ginger", "black", "white"));
            Make.Prefab("room/boxCat", () => Cat("BoxCat", false));
            Make.Prefab("room/hat", () => Skinned("Hat", "red", "blue"));
            // The collar passes no skins, so its SkinConf ends up with an empty skins array.
            Make.Prefab("room/collar", () => Skinned("Collar"));
            Make.Prefab("room/sofa", () => Skinned("Sofa", "red", "blue", "green"));
            Make.Prefab("room/lamp", () => Skinned("Lamp", "gold", "silver", "wood"));
            Make.Prefab("windows/RegularFurnitureSelector", () =>
            {
                // The three button names double as the method names they call on the selector.
                var s = Selector<RegularFurnitureSelector>("RegularFurnitureSelector", "Claim", "Cancel", "OpenShop");
                // Each of the selector's three toggles gets its own bubble under it. The bubbles
                // array therefore lines up with toggles by index.
                var bubbles = s.toggles.Select(t =>
                {
                    var root = Make.Obj("Bubble", t.transform, typeof(RectTransform));
                    var buy = Make.Obj("Buy", root.transform, typeof(RectTransform));
                    return new RegularFurnitureSelector.BubbleConf
                    {
                        root = root, earned = Make.Text("Owned", root.transform, "owned").gameObject, buy = buy,
                        price = Make.Text("Price", buy.transform),
                    };
                }).ToArray();
                Make.Set(s, ("bubbles", bubbles), ("coins", Make.Text("Crystals", s.transform)));
                return s.gameObject;
            });
            // This is the same selector with only a Claim button, and with no bubbles or crystals
            // text.
            Make.Prefab("windows/GetFurnitureMainGift", () => Selector<GetFurnitureMainGift>("GetFurnitureMainGift", "Claim").gameObject);
            Make.Prefab("windows/GetCatMainGift", () =>
            {
                // Window and Variants are used directly here instead of Selector, because Selector
                // only accepts AbstractFurnitureSelector types. This window therefore gets no
                // lightMaterial.
                var w = Window<GetCatMainGift>("GetCatMainGift", "window", SelectorAnimator());
                Variants(w.transform, out var images, out var toggles);
                Make.Set(w, ("imageSlots", images), ("toggles", toggles));
                Make.Button("Claim", w.transform, w, "Claim");
                return w.gameObject;
            });
            // The gift icon is built once, before the GetMainGift lambda, and every GetMainGift
            // copy refers to it as defaultIcon.
            var icon = Host.BuildAsset(GiftIcon);
            Make.Prefab("windows/GetMainGift", () =>
            {
                var w = Window<GetMainGift>("GetMainGift", "window", Make.WindowAnimator());
                Make.Set(w, ("iconSlot", Make.Obj("Icon", w.transform, typeof(RectTransform)).transform),
                    ("info", Make.Text("Info", w.transform)), ("defaultIcon", icon));
                // The Claim button here just calls "Close".
                Make.Button("Claim", w.transform, w, "Close");
                return w.gameObject;
            });
            // Inventory entries are buttons with icon, "in use", "new" and price children.
            // InventoryUI receives the asset as itemPrefab.
            var item = Host.BuildAsset(() =>
            {
                var b = Make.Button("Item", null);
                Make.Image("icon", b.transform);
                Make.Text("used", b.transform, "in use");
                Make.Text("new", b.transform, "new");
                Make.Text("price", b.transform);
                return b;
            });
            Make.Prefab("windows/InventoryUI", () =>
            {
                // InventoryUI uses the "hideUI" tag where the other windows use "window".
                var w = Window<InventoryUI>("InventoryUI", "hideUI", Make.WindowAnimator());
                var buyPanel = Make.Obj("BuyPanel", w.transform, typeof(RectTransform));
                Make.Set(w, ("cats", Make.Obj("Cats", w.transform, typeof(RectTransform)).transform),
                    ("dresses", Make.Obj("Dresses", w.transform, typeof(RectTransform)).transform), ("itemPrefab", item),
                    ("buyPanel", buyPanel), ("price", Make.Text("Price", buyPanel.transform)),
                    ("buy", Make.Button("Buy", buyPanel.transform, w, "Buy")), ("coins", Make.Text("Crystals", w.transform)));
                Make.Button("Close", w.transform, w, "Close");
                return w.gameObject;
            });
        }

        /// <summary>A prefab whose picture changes with its skins.</summary>
        static GameObject Skinned(string name, params string[] skins)
        {
            var go = Make.Obj(name, null, typeof(RectTransform));
            var picture = go.AddComponent<Image>();
            // Each skin replaces the root Image's sprite with Art(name + "-" + skin, 64). For
            // example, Sofa with "red" loads "Sofa-red". Passing no skins gives an empty array.
            go.AddComponent<SkinConf>().skins = skins.Select(s => new SkinConf.Skin
            {
                name = s,
                spriteReplacement = new[] { new SkinConf.SkinSpriteReplacement { renderer = picture, sprite = Art(name + "-" + s, 64) } },
            }).ToArray();
            return go;
        }

        static GameObject Cat(string name, bool dressable, params string[] skins)
        {
            var go = Skinned(name, skins);
            // Each slot's transform is a child named after the slot, so a dressable cat gets "hat"
            // and "collar" children.
            if (dressable)
                go.AddComponent<SlotConf>().slots = new[] { "hat", "collar" }
                    .Select(s => new SlotConf.Slot { name = s, transform = Make.Obj(s, go.transform, typeof(RectTransform)).transform }).ToArray();
            // Idle is the first state. Happy is entered on the "happy" parameter and is followed
            // by Then("Idle"). Each state lasts 1.
            Make.Animator(go, new AnimatorController().State("Idle", 1f).State("Happy", 1f, "happy").Then("Idle"));
            // The Cat component is added after SkinConf, SlotConf and the Animator already exist
            // on the object.
            go.AddComponent<Cat>();
            return go;
        }

        static T Window<T>(string name, string tag, AnimatorController animator) where T : Component
        {
            // The window is deactivated before the tag, animator and component are added, so the
            // component is added to an inactive object.
            var go = Make.Obj(name, null, typeof(RectTransform), typeof(CanvasGroup));
            go.SetActive(false);
            go.tag = tag;
            Make.Animator(go, animator);
            return go.AddComponent<T>();
        }

        /// <summary>The furniture windows: three variant toggles with pictures, a pulsing material and buttons.</summary>
        static T Selector<T>(string name, params string[] buttons) where T : AbstractFurnitureSelector
        {
            var w = Window<T>(name, "window", SelectorAnimator());
            Variants(w.transform, out var images, out var toggles);
            // Selector fills the same imageSlots and toggles fields as the cat gift window, plus a
            // Material named "additive".
            Make.Set(w, ("imageSlots", images), ("toggles", toggles), ("lightMaterial", new Material { name = "additive" }));
            // Each name becomes both the button's name and the method it targets on the window,
            // for example "OpenShop".
            foreach (var b in buttons) Make.Button(b, w.transform, w, b);
            return w;
        }

        static void Variants(Transform window, out Image[] images, out Toggle[] toggles)
        {
            // The three variant toggles share one ToggleGroup on the window, so at most one of
            // them is on at a time.
            var group = window.gameObject.AddComponent<ToggleGroup>();
            toggles = Enumerable.Range(0, 3).Select(i => Make.Toggle("Variant" + i, window)).ToArray();
            foreach (var t in toggles) t.group = group;
            // Picture i is a child of toggle i, so imageSlots and toggles match by index.
            images = toggles.Select(t => Make.Image("Picture", t.transform)).ToArray();
        }

        /// <summary>
        /// The window opens in Open, goes to Close on the "close" parameter, then moves to the
        /// "closed" state.
        /// </summary>
        static AnimatorController SelectorAnimator() =>
            new AnimatorController().State("Open", 0.3f).State("Close", 0.3f, "close").Then("closed").State("closed", 0.1f);

        static GetMainGiftDefaultIcon GiftIcon()
        {
            var icon = Make.Add<GetMainGiftDefaultIcon>("GiftIcon", null);
            var duration = Make.Obj("Duration", icon.transform, typeof(RectTransform));
            var count = Make.Obj("Count", icon.transform, typeof(RectTransform));
            // The heart and coin pictures and their shadows are all loaded at size 64, the same
            // size as the skin sprites.
            Make.Set(icon, ("slotBg", Make.Image("Bg", icon.transform).gameObject), ("shadow", Make.Image("Shadow", icon.transform)),
                ("icon", Make.Image("Icon", icon.transform)), ("durationGroup", duration), ("durationLabel", Make.Text("Label", duration.transform)),
                ("countGroup", count), ("countLabel", Make.Text("Label", count.transform)), ("heartIcon", Art("heart", 64)),
                ("heartShadow", Art("heartShadow", 64)), ("coinIcon", Art("coin", 64)), ("coinShadow", Art("coinShadow", 64)));
            return icon;
        }

    }
}
