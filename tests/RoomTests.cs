// The room: furniture chosen by a long press on a slot, the inventory (active cat, outfits), the main gift track
// and the developer panels; and the rules under them (ownership and prices, gift levels, the saved arrays).
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Pointer = UnityEngine.EventSystems.Pointer;

namespace Tests
{
    /// <summary>
    /// Each test drives the loaded room with simulated taps and long presses on objects found by
    /// their path under Canvas, then checks what the furniture, cat and dress prefs saved and what
    /// the UI shows.
    /// </summary>
    public class RoomTests
    {
        /// <summary>A returning player (last level, gifts claimed up to a level) in the loaded room.</summary>
        static void Room(uint lastLevel, int claimedTo, Action prefs = null)
        {
            // The player's last level is set before Example.Game.Setup runs. The gift claims come
            // after setup, and the prefs callback comes after the claims, so anything the callback
            // sets is not overwritten by a claimed gift.
            Harness.Fresh();
            UserPrefs.lastLevel = lastLevel;
            Example.Game.Setup();
            // Claimed as the game records it, so the server's copy of the profile agrees.
            while (MainGiftService.NextGift != null && MainGiftService.NextGift.lvl <= claimedTo) MainGiftService.GiftClaimed();
            prefs?.Invoke();
            // A scene count of 1 means any other scene has been unloaded, not just that the room
            // has become the active scene.
            Harness.RunUntil(() => SceneManager.GetActiveScene().name == "room" && SceneManager.sceneCount == 1);
            // Runs one more unit of time after loading, the same unit that Hold uses for its 1.5
            // press, before the test starts tapping.
            Host.Run(1);
        }

        static GameObject Find(string path) => GameObject.Find("Canvas/" + path);
        static void Tap(string path)
        {
            // A missing object fails with its path, not with a null reference inside Pointer.Tap.
            // The path is also the message if the tap reports false.
            Assert.True(Pointer.Tap(Find(path) ?? throw new Exception("no " + path)), path);
            Host.Run(1);
        }

        static void Hold(string slot)
        {
            // The button stays down while 1.5 units of time run, which makes this a long press.
            // The 0.5 after release lets the selector open. A slot that takes no long press opens
            // nothing (see the level-2 test).
            var press = Pointer.Down(Find("RoomView/Room/" + slot));
            Host.Run(1.5f);
            Pointer.Up(press);
            Host.Run(0.5f);
        }

        /// <summary>The picture of what a room slot shows (sprite "Prefab-skin").</summary>
        static string Shown(string slot) =>
            string.Join(",", Find("RoomView/Room/" + slot).transform.Cast<Transform>().Select(t => t.GetComponent<Image>().sprite.name).Distinct());

        /// <summary>
        /// Sorted by name so assertions do not depend on the saved array's order. For example, the
        /// lamp and the sofa come back as lampGold, sofaRed.
        /// </summary>
        static string[] Placed() => FurniturePrefs.Furniture.Where(f => f.Placed).Select(f => f.FurnitureName).OrderBy(n => n).ToArray();

        // The tests' server has no store, so the shop shows its wait for the store.
        static void AssertShopAsked() => Assert.True(UIManager.Active<ShopWindow>() || UIManager.Active<Waiting>());

        [Fact]
        public void LongPressAndClaimBuysFurnitureThatStaysAfterReload()
        {
            Room(4, 3);
            // 100 crystals cover the 30 shown on the blue sofa, so the claim is a purchase and not
            // a trip to the shop.
            UserPrefs.IncCrystals(100, "OFFER");
            Hold("sofa");
            Tap("RegularFurnitureSelector(Clone)/Variant1");
            Assert.Equal("Sofa-blue", Shown("sofa"));
            Assert.Equal("30", Find("RegularFurnitureSelector(Clone)/Variant1/Bubble/Buy/Price").GetComponent<Text>().text);
            Tap("RegularFurnitureSelector(Clone)/Claim");
            Assert.False(UIManager.Active<RegularFurnitureSelector>());
            // 70 is the 100 granted minus the price of 30. The wait is needed because the payment
            // lands a few frames after the tap.
            Harness.RunUntil(() => UserPrefs.crystals == 70u);
            Assert.Equal(new[] { "sofaBlue" }, Placed());
            // Reloading the room checks that the slot is redrawn from the saved furniture prefs,
            // not from the selector's state.
            SceneManager.LoadScene("room");
            Host.Run(1);
            Assert.Equal("Sofa-blue", Shown("sofa"));
        }

        [Fact]
        public void InventorySwitchesTheActiveCatAndDressesIt()
        {
            // Two owned cats: grey in the cat bed and ginger with no slot. After the tap the grey
            // one must become active, and the red hat (20) bought next goes to it, leaving 80 of
            // the 100 crystals.
            Room(4, 1, () => { CatPrefs.SetCat("greyCat", "catBed"); CatPrefs.SetCat("gingerCat", ""); });
            UserPrefs.IncCrystals(100, "OFFER");
            Tap("InventoryBtn/Open");
            Tap("InventoryUI(Clone)/Cats/greyCat");
            Assert.Equal("greyCat", CatPrefs.ActiveCatName);
            Tap("InventoryUI(Clone)/Dresses/redHat");
            Assert.Equal("20", Find("InventoryUI(Clone)/BuyPanel/Price").GetComponent<Text>().text);
            Tap("InventoryUI(Clone)/BuyPanel/Buy");
            Harness.RunUntil(() => UserPrefs.crystals == 80u);
            Assert.Equal("greyCat", DressPrefs.Dresses.Single(d => d.DressName == "redHat").CatName);
            Tap("InventoryUI(Clone)/Close");
            // The cat is drawn as the first child of CatPlace, and its hat as the first child of
            // that cat's "hat" object.
            var cat = Find("MainCat/CatPlace").transform.GetChild(0);
            Assert.Equal("Cat-grey", cat.GetComponent<Image>().sprite.name);
            Assert.Equal("Hat-red", cat.Find("hat").GetChild(0).GetComponent<Image>().sprite.name);
        }

        [Fact]
        public void MainGiftPanelGrantsCatFurnitureAndLivesAtTheirLevels()
        {
            // Gifts up to level 8 are all due and none is claimed, so the panel hands them out one
            // by one: cat, red sofa, two hours of lives, gold lamp.
            Room(9, 0);
            // The cat gift claims itself on entering the room.
            Tap("GetCatMainGift(Clone)/Variant1");
            Tap("GetCatMainGift(Clone)/Claim");
            Assert.Equal("gingerCat", CatPrefs.ActiveCatName);
            Assert.Equal("catBed", CatPrefs.Cats.Single().RoomSlotName);
            Tap("MainGiftPanel/Claim");
            Tap("GetFurnitureMainGift(Clone)/Claim");
            Assert.Equal(new[] { "sofaRed" }, Placed());
            Tap("MainGiftPanel/Claim");
            Assert.Equal("2h", Find("GetMainGift(Clone)/Icon/GiftIcon(Clone)/Duration/Label").GetComponent<Text>().text);
            Tap("GetMainGift(Clone)/Claim");
            // The range from 1.9 to 2 hours leaves room for the time that passes between the grant
            // and this check.
            Assert.InRange((HealthPrefs.infinite - DateTime.Now).TotalHours, 1.9, 2);
            Tap("MainGiftPanel/Claim");
            Tap("GetFurnitureMainGift(Clone)/Claim");
            Assert.Equal(new[] { "lampGold", "sofaRed" }, Placed());
            // The last main gift recorded is level 8, and no gift follows it, so the gold lamp
            // ends the track.
            Assert.Equal(8, UserPrefs.lastMainGiftLvl);
            Assert.Null(MainGiftService.NextGift);
        }

        [Fact]
        public void DevPanelsGrantItemsByName()
        {
            Room(4, 3);
            // The dress panel has two fields, the dress name and the cat to put it on. Each field
            // is filled before any Give is tapped.
            foreach (var (field, text) in new[] { ("FurnitureDev/Name", "lampWood"), ("CatsDev/Name", "whiteCat"), ("DressDev/Name", "bell"), ("DressDev/Cat", "whiteCat") })
                Find("Dev/" + field).GetComponent<InputField>().text = text;
            foreach (var panel in new[] { "FurnitureDev", "CatsDev", "DressDev" }) Tap("Dev/" + panel + "/Give");
            Assert.Equal(new[] { "lampWood" }, Placed());
            Assert.Equal("Lamp-wood", Shown("lamp"));
            Assert.Equal("whiteCat", CatPrefs.ActiveCatName);
            Assert.Equal("whiteCat", DressPrefs.Dresses.Single().CatName);
        }

        [Fact]
        public void OwnedFurnitureIsFreeAndShortCrystalsOpenTheShop()
        {
            // sofaGreen is owned from the prefs callback. sofaRed is set after loading and, as the
            // saved-arrays test shows, becomes the placed sofa, which is why Variant0 is on.
            Room(4, 3, () => FurniturePrefs.SetFurniture("sofaGreen"));
            FurniturePrefs.SetFurniture("sofaRed");
            Hold("sofa");
            Assert.True(Find("RegularFurnitureSelector(Clone)/Variant0").GetComponent<Toggle>().isOn);
            // Claiming an owned variant costs nothing, and no crystals were granted here, so the
            // green sofa is simply placed.
            Tap("RegularFurnitureSelector(Clone)/Variant2");
            Tap("RegularFurnitureSelector(Clone)/Claim");
            Assert.Equal(new[] { "sofaGreen" }, Placed());
            Hold("sofa");
            // The blue sofa costs crystals the player lacks, so the claim sends the player to the
            // shop, and the placed sofa and the two owned entries stay as they were.
            Tap("RegularFurnitureSelector(Clone)/Variant1");
            Tap("RegularFurnitureSelector(Clone)/Claim");
            AssertShopAsked();
            Assert.Equal(new[] { "sofaGreen" }, Placed());
            Assert.Equal(2, FurniturePrefs.Furniture.Length);
        }

        [Fact]
        public void InventoryPricesFollowTheCatalogue()
        {
            // Only the level-1 gift is claimed, which gives the grey cat, and no crystals are
            // granted.
            Room(4, 1);
            Tap("InventoryBtn/Open");
            Tap("InventoryUI(Clone)/Cats/blackCat");
            // The black cat's buy panel shows the level it needs instead of a price, and its Buy
            // button cannot be pressed.
            Assert.Equal("Level 10", Find("InventoryUI(Clone)/BuyPanel/Price").GetComponent<Text>().text);
            Assert.False(Find("InventoryUI(Clone)/BuyPanel/Buy").GetComponent<Button>().interactable);
            Tap("InventoryUI(Clone)/Dresses/blueHat");
            // The blue hat's purchase goes through with no crystals granted, and the hat goes to
            // the active grey cat. The white cat's purchase opens the shop instead and leaves it
            // unowned.
            Tap("InventoryUI(Clone)/BuyPanel/Buy");
            Assert.Equal("greyCat", DressPrefs.Dresses.Single(d => d.DressName == "blueHat").CatName);
            Tap("InventoryUI(Clone)/Cats/whiteCat");
            Tap("InventoryUI(Clone)/BuyPanel/Buy");
            AssertShopAsked();
            Assert.False(CatConf.Configs["whiteCat"].owned);
        }

        [Fact]
        public void TheBoxCatWaitsForTheFirstGiftAndGiftsForTheLevelAfterTheirs()
        {
            // At level 2 with nothing claimed, the player has only the default cat, no saved cats,
            // and a hidden inventory button (alpha 0) until the first gift gives the grey cat.
            Room(2, 0);
            Assert.Equal(CatPrefs.DEFAULT_CAT, CatPrefs.ActiveCatName);
            Assert.Empty(CatPrefs.Cats);
            Assert.Equal(0f, Find("InventoryBtn").GetComponent<CanvasGroup>().alpha);
            Tap("GetCatMainGift(Clone)/Claim");
            Assert.Equal("greyCat", CatPrefs.ActiveCatName);
            Assert.Equal(1f, Find("InventoryBtn").GetComponent<CanvasGroup>().alpha);
            // The sofa gift (level 3) is due from level 4 on; until it is claimed its slot takes no long press.
            Assert.Equal("3", Find("MainGiftPanel/Level").GetComponent<Text>().text);
            // The panel shows level 3 while the player is at 2, so Claim opens no furniture gift.
            Tap("MainGiftPanel/Claim");
            Assert.False(UIManager.Active<GetFurnitureMainGift>());
            Hold("sofa");
            Assert.False(UIManager.Active<RegularFurnitureSelector>());
        }

        [Fact]
        public void SavedArraysKeepOneEntryPerNameAndOneItemPerSlot()
        {
            // The prefs are exercised directly, with no room scene loaded.
            Harness.Start();
            FurniturePrefs.SetFurniture("sofaRed");
            FurniturePrefs.SetFurniture("lampGold");
            FurniturePrefs.SetFurniture("sofaBlue");
            FurniturePrefs.SetFurniture("sofaRed");
            // The expected order puts the most recently set entry first. Setting a sofa leaves
            // only that sofa placed, so blue ends unplaced once red is set again, while the lamp
            // in its own slot stays placed.
            Assert.Equal(new[] { "sofaRed:True", "sofaBlue:False", "lampGold:True" }, FurniturePrefs.Furniture.Select(f => f.FurnitureName + ":" + f.Placed));
            // Only lampWood comes back from the raw array written here, so the other entry is
            // dropped when the array is read.
            ExtPlayerPrefs.SetString("furnitureArray", "[{\"FurnitureName\":\"gone\",\"Placed\":true},{\"FurnitureName\":\"lampWood\",\"Placed\":true}]");
            Assert.Equal(new[] { "lampWood" }, Placed());
            CatPrefs.SetCat("greyCat", "catBed");
            // Putting a second cat in an occupied slot throws. Passing true as the third argument
            // moves the slot to the new cat and leaves greyCat with none.
            Assert.Throws<ArgumentException>(() => CatPrefs.SetCat("whiteCat", "catBed"));
            CatPrefs.SetCat("whiteCat", "catBed", true);
            Assert.Equal(new[] { "whiteCat:catBed", "greyCat:" }, CatPrefs.Cats.Select(c => c.CatName + ":" + c.RoomSlotName));
            DressPrefs.SetDress("redHat", "whiteCat");
            DressPrefs.SetDress("blueHat", "whiteCat");
            // The red hat is left with no cat once the blue one is put on whiteCat, so each cat
            // wears one dress.
            Assert.Equal(new[] { "blueHat:whiteCat", "redHat:" }, DressPrefs.Dresses.Select(d => d.DressName + ":" + d.CatName));
            // Dressing the default cat throws.
            Assert.Throws<Exception>(() => DressPrefs.SetDress("bell", CatPrefs.DEFAULT_CAT));
        }
    }
}
