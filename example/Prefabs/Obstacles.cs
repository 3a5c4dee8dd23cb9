// The board's obstacles and special pieces: static blockers and boxes (BreakableItem, ContainerItem, the piñata
// holding a booster), the stage chains (kinder eggs, eggs, alligator eggs, popcorn, moveable blockers, oysters) with
// the prizes that fly to their goals (AutoCollectItem), the old kinder egg, jelly (FoamItem), the popcorn producer
// (ProducerItem), the goal star, the hidden object and its target; the ice cover for ItemCoverFactory; and in the
// level scene the shuffle notice and the praise.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Example.Make;

namespace Example
{
    public static class Obstacles
    {
        static GameObject collecting;
        static List<GameObject> built;

        /// <summary>A piece: sprite, "Shadow" child, type, the collecting effect, and the fields its kind names.</summary>
        static T Piece<T>(ItemType type, params (string, object)[] fields) where T : AbstractItem
        {
            var go = Make.Obj(type.ToString());
            go.AddComponent<SpriteRenderer>().sprite = Art("items/" + type);
            Renderer("Shadow", go.transform, "items/" + type + "_shadow");
            var item = Make.Set(go.AddComponent<T>(), ("_type", type), ("collectingEffectPrefab", collecting), ("collectedSound", "collect"));
            Make.Set(item, fields);
            built.Add(go);
            return item;
        }

        /// <summary>A chain of stages, last first: each stage's next is the one built before it (null for the first).</summary>
        static GameObject Chain<T>(GameObject last, params ItemType[] types) where T : AbstractItem
        {
            foreach (var t in types) last = Piece<T>(t, ("next", last)).gameObject;
            return last;
        }

        /// <summary>The pieces for the item config (built inside the config's asset build, after the colours and
        /// boosters, which the piñata takes one of).</summary>
        public static IEnumerable<GameObject> Pieces(GameObject collectingEffect)
        {
            collecting = collectingEffect;
            built = new List<GameObject>();
            Chain<BreakableItem>(null, ItemType.STATIC_BLOCKER1, ItemType.STATIC_BLOCKER2, ItemType.STATIC_BLOCKER3, ItemType.STATIC_BLOCKER4, ItemType.STATIC_BLOCKER5);
            Chain<ContainerItem>(null, ItemType.CONTAINER1, ItemType.CONTAINER2, ItemType.CONTAINER3, ItemType.CONTAINER4, ItemType.CONTAINER5);
            Piece<ContainerItem>(ItemType.PIGNATA, ("containedType", ItemType.FLAPPER));
            Chain<MoveableBlocker>(null, ItemType.MOVEABLE_BLOCKER1, ItemType.MOVEABLE_BLOCKER2, ItemType.MOVEABLE_BLOCKER3, ItemType.MOVEABLE_BLOCKER4, ItemType.MOVEABLE_BLOCKER5);
            var toys = new[] { ItemType.KINDER_TOY_1, ItemType.KINDER_TOY_2, ItemType.KINDER_TOY_3 };
            var open = new[] { ItemType.KINDER_OPEN_1, ItemType.KINDER_OPEN_2, ItemType.KINDER_OPEN_3 };
            var whole = new[] { ItemType.KINDER_WHOLE_1, ItemType.KINDER_WHOLE_2, ItemType.KINDER_WHOLE_3 };
            for (int i = 0; i < 3; i++)
            {
                var o = Piece<KinderOpenItem>(open[i], ("next", Prize(toys[i])));
                Make.Set(o, ("left", Renderer("left", o.transform)), ("right", Renderer("right", o.transform)));
                Chain<KinderItem>(o.gameObject, whole[i]);
            }
            var old = Piece<KinderItemOLD>(ItemType.KINDER_OLD);
            Make.Animator(old.gameObject, new AnimatorController().State("whole", 0.3f, "state=0")
                .State("cracked", 0.3f, "state=1").State("broken", 0.3f, "state=2"));
            Chain<KinderItem>(Prize(ItemType.CHICK), ItemType.BROKEN_EGG, ItemType.EGG);
            Chain<KinderItem>(Prize(ItemType.ALLIGATOR), ItemType.AL_CRACKED_EGG, ItemType.AL_CLEAN_EGG, ItemType.AL_DIRTY_EGG);
            // Popcorn pops stage by stage into the machine, which makes pieces once it has taken enough hits.
            var machine = Piece<ProducerItem>(ItemType.POP_CORN, ("stages", Enumerable.Range(0, 4).Select(i => Art("items/POP_CORN" + i)).ToArray()));
            Renderer("Front", machine.transform);
            Chain<KinderItem>(machine.gameObject, ItemType.POP_CORN_1, ItemType.POP_CORN_2, ItemType.POP_CORN_3);
            var pearl = Prize(ItemType.PEARL);
            var shell = Piece<OysterItem>(ItemType.OYSTER);
            Make.Set(shell, ("next", Piece<OysterItem>(ItemType.OYSTER_OPEN, ("next", pearl), ("prev", shell.gameObject)).gameObject));
            Piece<FoamItem>(ItemType.JELLY);
            // The goal star; and the cover goals, which need an entry for their goal icons.
            foreach (var t in new[] { ItemType.STAR_TARGET, ItemType.COOKIE, ItemType.DOUBLE_COOKIE, ItemType.JAM })
                Prize(t);
            var hidden = Piece<HiddenTarget>(ItemType.HIDDEN1);
            Make.Set(hidden, ("targetImage", Renderer("image", hidden.transform, "hidden/bone")), ("highlight", Renderer("highlight", hidden.transform)));
            return built;
        }

        /// <summary>A prize that flies to its goal as soon as it lands on the board.</summary>
        static GameObject Prize(ItemType type) => Piece<AutoCollectItem>(type).gameObject;

        /// <summary>The hidden objects a level's "hidden" line counts: a bone over two cells in a row.</summary>
        public static HiddenObject[] HiddenObjects() => new[]
        {
            Host.BuildAsset(() =>
            {
                var go = Make.Obj("Bone");
                go.AddComponent<SpriteRenderer>().sprite = Art("hidden/bone");
                return Make.Set(go.AddComponent<HiddenObject>(), ("itemType", ItemType.HIDDEN1), ("cellOffset", new Vector2(0.5f, 0)),
                    ("cellOffsets", new[] { new HiddenObject.CellOffset(), new HiddenObject.CellOffset { dColumn = 1 } }));
            }),
        };

        /// <summary>The ice over a piece.</summary>
        public static void RegisterAssets() => Make.Prefab("level/ice", () =>
        {
            var go = Make.Obj("Ice");
            Renderer("ice", go.transform, "cover/ICE");
            Make.Set(go.AddComponent<ItemCover>(), ("type", ItemCoverType.ICE));
            return go;
        });

        /// <summary>The item covers for the level's cover factory.</summary>
        public static ItemCover[] Covers() => new[] { Resources.Load<GameObject>("level/ice").GetComponent<ItemCover>() };

        /// <summary>The notice shown while the board shuffles.</summary>
        public static void BuildLevelPart(Transform canvas)
        {
            var go = Make.Obj("ShuffleMessage", canvas, typeof(RectTransform));
            Make.Animator(go, new AnimatorController().State("hidden", 0.1f, "!show").State("shown", 0.5f, "show").Shows("Notice"));
            go.AddComponent<ShuffleMessage>();
            var panel = Make.Obj("Notice", go.transform, typeof(RectTransform));
            panel.tag = "window";
            panel.SetActive(false);
            Make.Text("Text", panel.transform, "No moves left: shuffling!");
        }
    }
}
