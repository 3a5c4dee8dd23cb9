// The board's prefabs: the cell and the border tile, one piece per item type the levels use (the six colours, the
// drop-down piece, the four bonus boosters that matches and the end of a level make), the effects they play, and the
// ItemFactoryConfig naming them (Resources "itemFactoryConfig"); and the level's windows: BuyTurns, MenuRetry,
// TargetPreview, WOWSystem, SubscribeNotification.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Example.Make;

namespace Example
{
    public static class Items
    {
        static Animation Clip(GameObject go, float length)
        {
            var a = go.AddComponent<Animation>();
            // A clip with a length and no curves. Effects get 0.3 s, the cell arrow 0.5 s.
            a.clip = new AnimationClip { length = length };
            return a;
        }

        /// <summary>An effect that copies a piece's look: highlight, base and shadow layers and its clip.</summary>
        static GameObject Effect<T>(string name) where T : Component
        {
            var go = Make.Obj(name);
            var e = go.AddComponent<T>();
            Make.Set(e, ("highLight", Renderer("highLight", go.transform)), ("baseLayer", Renderer("base", go.transform)),
                ("shadow", Renderer("shadow", go.transform)), ("animation", Clip(go, 0.3f)));
            return go;
        }

        /// <summary>A piece: its sprite, its "Shadow" child and its type.</summary>
        static T Piece<T>(ItemType type, GameObject collectingEffect) where T : AbstractItem
        {
            // The piece is named after its type. Its sprite is "items/<type>" and its shadow
            // "items/<type>_shadow".
            var go = Make.Obj(type.ToString());
            go.AddComponent<SpriteRenderer>().sprite = Art("items/" + type);
            Renderer("Shadow", go.transform, "items/" + type + "_shadow");
            return Make.Set(go.AddComponent<T>(), ("_type", type), ("collectingEffectPrefab", collectingEffect),
                ("collectedSound", "collect"));
        }

        /// <summary>A bonus booster: a piece with its appear effect and the parts its kind names.</summary>
        static GameObject Booster<T>(ItemType type, GameObject appear, GameObject collecting, System.Func<T, (string, object)[]> parts = null) where T : BoostItem
        {
            var b = Piece<T>(type, collecting);
            // The appear effect must carry AppearEffectBehaviour, as the asset built by
            // Effect<AppearEffectBehaviour> does.
            Make.Set(b, ("appearEffect", appear.GetComponent<AppearEffectBehaviour>()));
            // Parts are made after the piece exists, so they can be parented under its transform.
            if (parts != null) Make.Set(b, parts(b));
            return b.gameObject;
        }

        public static void RegisterAssets()
        {
            Make.Prefab("level/cell", Cell);
            Make.Prefab("level/emptyCell", () =>
            {
                var go = Make.Obj("EmptyCell", null, typeof(CellEmpty.EmptyCell));
                Make.Obj("sparks", go.transform, typeof(ParticleSystem));
                // A corner tile per quarter: the border's inner corner, its two edges and its outer corner.
                foreach (var (left, top) in new[] { (true, true), (false, true), (true, false), (false, false) })
                {
                    var angle = Make.Add<CellEmpty.Angle>("Angle" + (top ? "Top" : "Bottom") + (left ? "Left" : "Right"), go.transform);
                    angle.left = left;
                    angle.top = top;
                    // A corner picks its sprite from the vertical, horizontal and diagonal
                    // neighbour states. ANY ignores the diagonal, which only the outer corner
                    // checks.
                    angle.sprites = new[]
                    {
                        ("inner", NeigborState.FILLED, NeigborState.FILLED, NeigborState.ANY),
                        ("edgeHor", NeigborState.EMPTY, NeigborState.FILLED, NeigborState.ANY),
                        ("edgeVer", NeigborState.FILLED, NeigborState.EMPTY, NeigborState.ANY),
                        ("outer", NeigborState.EMPTY, NeigborState.EMPTY, NeigborState.FILLED),
                    }.Select(a => new CellEmpty.AngleSprite { sprite = Renderer(a.Item1, angle.transform, "border/" + a.Item1).gameObject,
                        verNeighbor = a.Item2, horNeighbor = a.Item3, diagNeighbor = a.Item4 }).ToArray();
                }
                return go;
            });
            Make.Prefab("level/coin", () => Renderer("coin", null, "level/coin").gameObject);

            // Both effects are built once and shared by every piece.
            var collecting = Host.BuildAsset(() => Effect<CollectingEffectBehaviour>("CollectingEffect"));
            var appear = Host.BuildAsset(() => Effect<AppearEffectBehaviour>("AppearEffect"));
            // The prefab order is six colours, the drop-down piece, the four boosters, then the
            // obstacle pieces.
            var pieces = Host.BuildAsset(() => new[]
                {
                    ItemType.BASE1, ItemType.BASE2, ItemType.BASE3, ItemType.BASE4, ItemType.BASE5, ItemType.BASE6,
                }.Select(t => Piece<CollectableItem>(t, collecting).gameObject)
                .Append(Piece<DropdownItem>(ItemType.DROPDOWN, collecting).gameObject)
                .Append(Booster<FlapperItem>(ItemType.CROSS, appear, collecting))
                .Append(Booster<ThreeBallItem>(ItemType.THREE_BALL, appear, collecting))
                .Append(Booster<BombItem>(ItemType.BOMB, appear, collecting, b => new[] { F("explosion", Make.Obj("explosion", b.transform)) }))
                .Append(Booster<BirdBoostItem>(ItemType.FLYER, appear, collecting, b => new[] { F("colours", new[] { Color.red, Color.green, Color.blue }), F("bublePrefab", Bubble()) }))
                .Append(Booster<MissleItem>(ItemType.FLAPPER, appear, collecting, m =>
                {
                    m.gameObject.AddComponent<mygame.AircraftMachine>();
                    return new[]
                    {
                        F("misslesPrefab", Rocket()), F("lighting", Renderer("lighting", m.transform)),
                        F("startParticle", OneShot("startParticle", m.transform)),
                    };
                }))
                .Concat(Obstacles.Pieces(collecting))
                .ToArray());
            // Registered under the same name the config carries.
            var config = ScriptableObject.CreateInstance<ItemFactoryConfig>();
            config.name = "itemFactoryConfig";
            config.prefabs = pieces;
            config.simpleAdditiveMaterial = new Material();
            config.hiddenObjects = Obstacles.HiddenObjects();
            Resources.Register("itemFactoryConfig", config);

            RegisterWindows();
        }

        /// <summary>A cell: its checkered sprites, the source and hole marks, the conveyor line and arrow, the portal
        /// mouths, the walls and the cover layers.</summary>
        static GameObject Cell()
        {
            var go = Make.Obj("Cell");
            go.AddComponent<SpriteRenderer>();
            var cell = go.AddComponent<Cell>();
            var arrow = Renderer("arrow", go.transform, "cell/arrow");
            // The conveyor arrow gets a 0.5 s clip.
            Clip(arrow.gameObject, 0.5f);
            var cover = Make.Add<CellCover>("cover", go.transform);
            Make.Set(cover, ("cell", cell), ("coverBase", Renderer("base", cover.transform)), ("shadow", Renderer("shadow", cover.transform)),
                ("oldCoverBase", Renderer("oldBase", cover.transform)), ("oldShadow", Renderer("oldShadow", cover.transform)),
                ("highlight", Renderer("highlight", cover.transform)), ("jamAngles", new SpriteAngle[0]),
                ("sprites", new[] { CellCoverType.JAM, CellCoverType.COOKIE, CellCoverType.DOUBLE_COOKIE, CellCoverType.DOUBLE_COOKIE_BROKEN }
                    .Select(t => new CellCover.CoverSprite { type = t, sprite = Art("cover/" + t), shadow = Art("cover/" + t + "_shadow") }).ToArray()));
            var fields = new (string, object)[]
            {
                ("sprites", new[] { Art("cell/dark"), Art("cell/light") }), ("cellCover", cover),
                ("directionSprites", Enumerable.Range(0, 7).Select(i => Art("cell/line" + i)).ToArray()),
                ("LineSprite", Renderer("line", go.transform)), ("moveArrow", arrow),
            };
            Make.Set(cell, fields);
            // Each part is a child renderer with art "cell/<part>", set as its GameObject.
            foreach (var part in new[] { "sourceCell", "hole", "toLeftPortal", "toRightPortal", "toDownPortal", "fromLeftPortal",
                "fromRightPortal", "fromDownPortal", "rightWall", "downWall" })
                Make.Set(cell, (part, Renderer(part, go.transform, "cell/" + part).gameObject));
            return go;
        }

        /// <summary>A particle burst that plays once.</summary>
        static GameObject OneShot(string name, Transform parent)
        {
            var go = Make.Obj(name, parent);
            var ps = go.AddComponent<ParticleSystem>();
            // No loop and a 0.1 s duration: a single short burst.
            ps.loop = false;
            ps.duration = 0.1f;
            return go;
        }

        /// <summary>
        /// Each call builds a separate asset; here it is called once, for the FLYER booster.
        /// </summary>
        static BubbleBehavior Bubble() => Host.BuildAsset(() =>
        {
            var go = Make.Obj("Bubble", null, typeof(TrailRenderer));
            Make.Obj("particles", go.transform, typeof(ParticleSystem));
            return go.AddComponent<BubbleBehavior>();
        });

        static Missle Rocket() => Host.BuildAsset(() =>
        {
            var go = Make.Obj("Missle");
            return Make.Set(go.AddComponent<Missle>(), ("burst", Make.Obj("burst", go.transform)), ("basic", Renderer("basic", go.transform, "rocket")),
                ("highlight", Renderer("highlight", go.transform)), ("trail", Make.Obj("trail", go.transform).AddComponent<TrailRenderer>()));
        });

        static (string, object) F(string field, object value) => (field, value);

        static void RegisterWindows()
        {
            // One goal item prefab is shared by MenuRetry and TargetPreview.
            var target = Windows.TargetItem();
            Window<BuyTurns>((w, t) =>
            {
                var buy = Make.Button("Buy", t, w, "Buy");
                Make.Button("Close", t, w, "Close");
                return new[] { F("info", Make.Text("Info", t)), F("price", Make.Text("Price", buy.transform)) };
            });
            Window<MenuRetry>((w, t) =>
            {
                var retry = Make.Button("Retry", t, w, "Retry");
                Make.Button("Close", t, w, "Close");
                return new[]
                {
                    F("labelLevel", Make.Text("Title", t)), F("requiresContainer", Make.Obj("Goals", t, typeof(RectTransform)).transform),
                    F("prefabItem", target), F("btnRetry", retry),
                };
            });
            Window<SubscribeNotification>((w, t) =>
            {
                Make.Button("Ok", t, w, "Confirm");
                Make.Button("Close", t, w, "Close");
                return new[] { F("text", Make.Text("Text", t)) };
            });
            // The goals shown as the level opens: it slides in, stays and goes.
            Make.Prefab("windows/TargetPreview", () =>
            {
                var go = Make.Obj("TargetPreview", null, typeof(RectTransform));
                // Tagged "window" so "show" lists it while it is active.
                go.tag = "window";
                // Hidden for 0.1 s; "show" moves it to Showing for 2.5 s, after which it returns
                // to Hidden.
                Make.Animator(go, new AnimatorController().State("TargetPreviewHidden", 0.1f)
                    .State("TargetPreviewShowing", 2.5f, "show").Then("TargetPreviewHidden"));
                var items = Make.Obj("Goals", go.transform, typeof(RectTransform));
                Make.Set(go.AddComponent<TargetPreview>(), ("containerItems", items.GetComponent<RectTransform>()), ("prefabItem", target));
                return go;
            });
            // The praise over the board after a big move.
            Make.Prefab("windows/WOWSystem", () =>
            {
                var go = Make.Obj("WOWSystem", null, typeof(RectTransform), typeof(Outline));
                go.tag = "window";
                go.AddComponent<Text>();
                // A single 1.5 s "praise" state.
                Make.Animator(go, new AnimatorController().State("praise", 1.5f));
                return Make.Set(go.AddComponent<WOWSystem>(), ("colorSuper", Color.yellow), ("colorAmazing", Color.green),
                    ("colorFantastic", Color.cyan), ("colorAwesome", Color.magenta)).gameObject;
            });
        }
    }
}
