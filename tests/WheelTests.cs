// The fortune wheel from the room: a free spin lands on a sector and its boost is claimed; the same day a spin costs
// crystals (too few open the shop); a day after the last free spin it is free again.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class WheelTests
    {
        /// <summary>A returning player at level 30 in the room, the wheel opened from its button.</summary>
        static Wheel Open(uint crystals, DateTime lastFreeSpin)
        {
            Harness.Fresh();
            UserPrefs.lastLevel = 30;
            // Granted through the op-log, so the server's profile (which the game syncs crystals from) agrees.
            if (crystals > 0) UserPrefs.IncCrystals(crystals, "OFFER");
            WheelPref.lastWheel = lastFreeSpin;
            Example.Game.Setup();
            Harness.RunUntil(() => SceneManager.GetActiveScene().name == "room" && GameObject.Find("Canvas/Wheelbutton") != null);
            Assert.True(Pointer.Tap(GameObject.Find("Canvas/Wheelbutton")));
            var wheel = UnityEngine.Object.FindObjectOfType<Wheel>();
            Harness.RunUntil(() => wheel.GetComponent<CanvasGroup>().interactable);
            return wheel;
        }

        static GameObject FreeBadge => UnityEngine.Object.FindObjectOfType<Wheelbutton>().freeImage.gameObject;

        static void Tap(UnityEngine.UI.Button b) => Assert.True(Pointer.Tap(b.gameObject));

        [Fact]
        public void FreeSpinLandsOnASectorAndClaimAddsItsBoost()
        {
            var wheel = Open(0, DateTime.Now.AddDays(-2));
            Assert.True(wheel.freeSpin.activeSelf);
            Tap(wheel.spin);
            Harness.RunUntil(() => wheel.stop.gameObject.activeSelf);
            Tap(wheel.stop);
            Harness.RunUntil(() => wheel.claim.gameObject.activeSelf);
            var sector = wheel.sectors.GetComponentsInChildren<WheelSector>()
                .Single(s => Boosts.BoostsConfig.Instance[s.boost].name == wheel.boosterCaption.text);
            Assert.True(wheel.capitisAngle >= 125f && Mathf.Abs(sector.angle - wheel.capitisAngle) <= 22.5f);
            Assert.Same(sector.transform.Find("ico").GetComponent<SpriteRenderer>().sprite, wheel.resultIco.sprite);
            Tap(wheel.claim);
            Harness.RunUntil(() => wheel.spin.gameObject.activeSelf);
            Assert.Equal(1u, new BoostPrefs(sector.boost).count);
            Assert.Equal(1, wheel.sectors.GetComponentsInChildren<WheelSector>().Sum(s => (int)new BoostPrefs(s.boost).count));
            Assert.True(wheel.paidSpin.activeSelf);
            Assert.Equal("1500", wheel.spinPrice.text);
            Assert.DoesNotContain(Host.Errors, e => e.Contains("Wheel"));
        }

        [Fact]
        public void SpinTheSameDayCostsCrystalsAndShortCrystalsOpenTheShop()
        {
            var wheel = Open(1499, DateTime.Now.AddHours(-23));
            Assert.False(FreeBadge.activeSelf);
            Tap(wheel.spin);
            // The shop opens (behind its waiting dialog while the store is not ready yet).
            Harness.RunUntil(() => UIManager.Active<ShopWindow>() || UIManager.Active<Waiting>());
            Assert.Equal(1499u, UserPrefs.crystals);
            Assert.True(wheel.spin.interactable);
            // The refused spin is not saved as the last spin.
            Harness.RunUntil(() => Harness.Server.Find(Net.AbstractConnector.id) != null && Net.OpLogConnector.CanSync(Net.OpLogConnector.ModGroup.PROFILE));
            Assert.Equal(0, Harness.Server.Find(Net.AbstractConnector.id).lastSpin);

            UserPrefs.IncCrystals(501, "OFFER");
            Tap(wheel.spin);
            Harness.RunUntil(() => wheel.stop.gameObject.activeSelf);
            Assert.Equal(500u, UserPrefs.crystals);
        }

        [Fact]
        public void NextDayTheSpinIsFreeAgain()
        {
            var wheel = Open(0, DateTime.Now.AddHours(-25));
            Assert.True(FreeBadge.activeSelf);
            Tap(wheel.spin);
            Harness.RunUntil(() => wheel.stop.gameObject.activeSelf);
            Assert.Equal(0u, UserPrefs.crystals);
            Assert.False(WheelPref.regenerated);
            Assert.True(WheelPref.lastWheel > DateTime.Now.AddMinutes(-1));
        }
    }
}
