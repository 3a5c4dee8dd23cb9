// The room scene's furniture part: the scrolling room with its slots (long press = the furniture selector), the main
// cat, the inventory button, the main gift badge and the developer panels that grant items by name.
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Builds the room scene's furniture part under the window canvas.
    /// </summary>
    public static class RoomFurniture
    {
        public static void BuildRoomPart(Transform canvas)
        {
            // The viewport is 540 by 960 and the room content is 1200 by 960, so only the width
            // overflows: 1200 − 540 leaves 660 units of horizontal scroll and none vertical.
            var view = Make.Add<ScrollRect>("RoomView", canvas);
            ((RectTransform)view.transform).sizeDelta = new Vector2(540, 960);
            var roomGo = Make.Obj("Room", view.transform, typeof(RectTransform));
            var content = (RectTransform)roomGo.transform;
            content.sizeDelta = new Vector2(1200, 960);
            // ScrollRect moves only its content rect, so without this assignment the room would
            // not scroll.
            view.content = content;
            var slots = roomGo.AddComponent<SlotConf>();
            // Slot positions are anchored positions inside the room content, so the slots move
            // with it as it scrolls. Each slot's name is also its object's name.
            slots.slots = new[]
            {
                Slot("sofa", content, -300, -200),
                Slot("lamp", content, 200, -100),
                Slot("catBed", content, 400, -300),
            };
            // The arrow template idles while fill is off, plays Fill for one second once fill is
            // set, then stays in Filled. Room receives it as its arrow field.
            var arrow = Host.BuildAsset(() => Make.Animator(Make.Obj("Arrow", null, typeof(RectTransform)),
                new AnimatorController().State("Idle", 0.1f, "!fill").State("Fill", 1f, "fill").Then("Filled").State("Filled", 0.1f)));
            Make.Set(roomGo.AddComponent<Room>(), ("arrow", arrow));

            var mainCat = Make.Obj("MainCat", canvas, typeof(RectTransform));
            // The cat's states key on selector and hideUI, the same hideUI name the canvas
            // animator in RoomUI uses. Shown holds only while both are off.
            Make.Animator(mainCat, new AnimatorController().State("Shown", 1f, "!selector", "!hideUI").State("Hidden", 0.3f, "hideUI")
                .State("Selector", 0.3f, "selector"));
            Make.Set(mainCat.AddComponent<MainCat>(), ("catPlacement", Make.Obj("CatPlace", mainCat.transform, typeof(RectTransform)).transform),
                ("pillow", Make.Image("Pillow", mainCat.transform).gameObject));
            // The Cat button calls Click on the MainCat component added just above, so that
            // component must exist before this line.
            Make.Button("Cat", mainCat.transform, mainCat.GetComponent<MainCat>(), "Click");

            var inventory = Make.Add<InventoryBtn>("InventoryBtn", canvas);
            inventory.gameObject.AddComponent<CanvasGroup>();
            Make.Button("Open", inventory.transform, inventory, "Click");

            var gift = Make.Obj("MainGiftPanel", canvas, typeof(RectTransform));
            // The panel is Closed while open is off, Open while open is on and claiming is off,
            // and Claiming while claiming is on.
            Make.Animator(gift, new AnimatorController().State("Closed", 1f, "!open").State("Open", 1f, "open", "!claiming")
                .State("Claiming", 1f, "claiming"));
            Make.Set(gift.AddComponent<MainGiftPanel>(), ("lvl", Make.Text("Level", gift.transform)));
            Make.Button("Claim", gift.transform, gift.GetComponent<MainGiftPanel>(), "Claim");

            var dev = Make.Obj("Dev", canvas, typeof(RectTransform)).transform;
            // Each developer panel gets one button per listed name, calling its method of the same
            // name, plus input fields for the names it grants; DressDev alone also has GiveAll.
            var cats = Panel<CatsDev>("CatsDev", dev, "Give");
            Make.Set(cats, ("catName", Field("Name", cats)), ("roomSlotName", Field("Slot", cats)));
            var dresses = Panel<DressDev>("DressDev", dev, "Give", "GiveAll");
            Make.Set(dresses, ("dressName", Field("Name", dresses)), ("catName", Field("Cat", dresses)));
            var furniture = Panel<FurnitureDev>("FurnitureDev", dev, "Give");
            Make.Set(furniture, ("furnitureName", Field("Name", furniture)));
        }

        /// <summary>
        /// Button names double as the panel methods they call, so adding a name here adds a button
        /// wired to the method of that name.
        /// </summary>
        static T Panel<T>(string name, Transform parent, params string[] buttons) where T : MonoBehaviour
        {
            var panel = Make.Obj(name, parent, typeof(RectTransform)).AddComponent<T>();
            foreach (var b in buttons) Make.Button(b, panel.transform, panel, b);
            return panel;
        }

        /// <summary>
        /// The input field is a child of the panel, named after the value it collects.
        /// </summary>
        static InputField Field(string name, Component panel) =>
            Make.Obj(name, panel.transform, typeof(RectTransform)).AddComponent<InputField>();

        /// <summary>
        /// The cast to RectTransform holds because the object is created with a RectTransform
        /// component.
        /// </summary>
        static SlotConf.Slot Slot(string name, RectTransform room, float x, float y)
        {
            var t = (RectTransform)Make.Obj(name, room, typeof(RectTransform)).transform;
            t.anchoredPosition = new Vector2(x, y);
            return new SlotConf.Slot { name = name, transform = t };
        }
    }
}
