// The fortune wheel: the Wheel window prefab (eight sectors, each with its boost, icon and the pin on its edge; the
// arrow hanging from its hinge with its head among the pins; the spin, stop, claim and close buttons; the result
// panel) and the room's wheel button.
using Boosts;
using UnityEngine;
using UnityEngine.UI;
using static Example.Make;

namespace Example
{
    public static class WheelPart
    {
        const float Radius = 2f;
        static readonly BoostType[] SectorBoosts =
            { BoostType.PLUS5, BoostType.BOMB, BoostType.BALL3, BoostType.BOMB_FLAPPER, BoostType.COLOR, BoostType.KITE2, BoostType.BIRD, BoostType.BALL };

        public static void RegisterAssets()
        {
            Make.Prefab("windows/Wheel", () =>
            {
                var go = Make.Obj("Wheel", null, typeof(RectTransform));
                go.SetActive(false);
                Make.Animator(go, Make.WindowAnimator());
                var wheel = go.AddComponent<Wheel>();
                var main = Make.Obj("main", go.transform, typeof(RectTransform)).transform;
                var content = Make.Obj("content", main, typeof(RectTransform));
                Make.Animator(content, new AnimatorController().State("idle", 0.1f)
                    .State("show", 0.3f, "show").Then("shown").State("shown", 0.1f).State("hide", 0.3f, "hide").Then("idle"));

                var spinRoot = Make.Add<SpriteGroupColor>("spinRoot", main);
                var sectors = Make.Obj("sectors", spinRoot.transform).transform;
                for (int i = 0; i < SectorBoosts.Length; i++)
                {
                    // A sector spans 90..135 degrees from its rotation: the icon in the middle, the pin on the 90 degree edge.
                    var sector = Make.Add<WheelSector>("sector" + i, sectors, ("boost", SectorBoosts[i]));
                    sector.transform.localEulerAngles = new Vector3(0, 0, 45 * i);
                    sector.gameObject.AddComponent<SpriteRenderer>();
                    var ico = Make.Obj("ico", sector.transform).AddComponent<SpriteRenderer>();
                    ico.sprite = Art("wheel/" + SectorBoosts[i]);
                    ico.transform.localPosition = Quaternion.Euler(0, 0, 112.5f) * Vector3.right * Radius * 0.7f;
                    Make.Add<CircleCollider2D>("pin", sector.transform, ("radius", 0.08f)).transform.localPosition = new Vector3(0, Radius);
                }
                // The arrow's head (its origin, the centre of mass WheelArrow sets) hangs 1 below the hinge, resting
                // among the pins at 130 degrees; the pins flick it and it swings back.
                var arrow = Make.Obj("arrow", spinRoot.transform);
                arrow.transform.localPosition = Quaternion.Euler(0, 0, 130) * Vector3.right * (Radius - 0.05f);
                Make.Set(arrow.AddComponent<Rigidbody2D>(), ("angularDrag", 2f));
                Make.Set(arrow.AddComponent<HingeJoint2D>(), ("anchor", new Vector2(0, 1)));
                Make.Set(arrow.AddComponent<BoxCollider2D>(), ("size", new Vector2(0.1f, 0.4f)), ("offset", new Vector2(0, 0.2f)));
                arrow.AddComponent<WheelArrow>();
                var capitis = Make.Obj("capitis", arrow.transform).transform;

                var spin = Make.Button("spin", main);
                Make.Text("label", spin.transform, "Spin");
                var free = Make.Text("free", spin.transform, "Free spin!").gameObject;
                var paid = Make.Obj("paid", spin.transform, typeof(RectTransform));
                var stop = Make.Button("stop", main);
                Make.Text("label", stop.transform, "Stop");
                var claim = Make.Button("claim", content.transform);
                Make.Text("label", claim.transform, "Claim");
                var close = Make.Button("close", main, wheel, "Close");

                Make.Set(wheel, ("sectors", sectors), ("activeSector", Art("wheel/sectorActive")), ("inactiveSector", Art("wheel/sector")),
                    ("arrowCapitis", capitis), ("resultIco", Make.Obj("ico", content.transform).AddComponent<SpriteRenderer>()),
                    ("spin", spin), ("stop", stop), ("claim", claim), ("freeSpin", free), ("paidSpin", paid),
                    ("spinPrice", Make.Text("price", paid.transform)), ("closeButton", close), ("spinRoot", spinRoot),
                    ("boosterCaption", Make.Text("caption", content.transform)), ("boosterInfo", Make.Text("info", content.transform)));
                return go;
            });
        }

        public static void BuildRoomPart(Transform canvas)
        {
            var button = Make.Button("Wheelbutton", canvas);
            var wheelButton = button.gameObject.AddComponent<Wheelbutton>();
            button.onClick.AddPersistentListener(wheelButton, "Click");
            wheelButton.freeImage = Make.Image("free", button.transform);
            Make.Text("label", button.transform, "Wheel");
        }
    }
}
