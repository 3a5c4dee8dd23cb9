/*
 * Maps item types to related types: the sequence a layered or hatching item passes through, and
 * the switch between plain and dirty base items. The static constructor builds the sequence table
 * once. Every enum value it does not list gets a one-element array holding just itself, so
 * ThisWithNext finds a key for every defined value. Container detection is a plain membership
 * test.
 */
using System;
using System.Collections.Generic;
using System.Collections;

public static class ItemTypeExtension
{
    /// <summary>
    /// Each array starts with its key, followed by the types that come after it in the chain.
    /// Shorter entries repeat the tail of longer ones, so CONTAINER3 maps to CONTAINER3,
    /// CONTAINER2, CONTAINER1.
    /// </summary>
    static Dictionary<ItemType, ItemType[]> thisWithNextDict;

    static ItemTypeExtension()
    {
        // Chains for popcorn, eggs, alligator eggs, kinder items, the pignata, jelly, containers,
        // both blocker kinds and oysters. DROPDOWN is listed with only itself, the same result the
        // default pass would give.
        thisWithNextDict = new Dictionary<ItemType, ItemType[]>()
        {
            [ItemType.POP_CORN_3] = new ItemType[] { ItemType.POP_CORN_3, ItemType.POP_CORN_2, ItemType.POP_CORN_1, ItemType.POP_CORN },
            [ItemType.POP_CORN_2] = new ItemType[] { ItemType.POP_CORN_2, ItemType.POP_CORN_1, ItemType.POP_CORN },
            [ItemType.POP_CORN_1] = new ItemType[] { ItemType.POP_CORN_1, ItemType.POP_CORN },

            [ItemType.EGG]        = new ItemType[] { ItemType.EGG, ItemType.BROKEN_EGG, ItemType.CHICK },
            [ItemType.BROKEN_EGG] = new ItemType[] { ItemType.BROKEN_EGG, ItemType.CHICK },

            [ItemType.AL_DIRTY_EGG]   = new ItemType[] { ItemType.AL_DIRTY_EGG, ItemType.AL_CLEAN_EGG, ItemType.AL_CRACKED_EGG, ItemType.ALLIGATOR },
            [ItemType.AL_CLEAN_EGG]   = new ItemType[] { ItemType.AL_CLEAN_EGG, ItemType.AL_CRACKED_EGG, ItemType.ALLIGATOR },
            [ItemType.AL_CRACKED_EGG] = new ItemType[] { ItemType.AL_CRACKED_EGG, ItemType.ALLIGATOR },

            [ItemType.DROPDOWN] = new ItemType[] { ItemType.DROPDOWN },

            [ItemType.KINDER_OLD]     = new ItemType[] { ItemType.KINDER_OLD, ItemType.KINDER_TOY_1, ItemType.KINDER_TOY_2, ItemType.KINDER_TOY_3 },
            [ItemType.KINDER_WHOLE_1] = new ItemType[] { ItemType.KINDER_WHOLE_1, ItemType.KINDER_OPEN_1, ItemType.KINDER_TOY_1 },
            [ItemType.KINDER_WHOLE_2] = new ItemType[] { ItemType.KINDER_WHOLE_2, ItemType.KINDER_OPEN_2, ItemType.KINDER_TOY_2 },
            [ItemType.KINDER_WHOLE_3] = new ItemType[] { ItemType.KINDER_WHOLE_3, ItemType.KINDER_OPEN_3, ItemType.KINDER_TOY_3 },

            [ItemType.PIGNATA] = new ItemType[] { ItemType.PIGNATA, ItemType.FLAPPER, ItemType.CROSS, ItemType.FLYER },

            [ItemType.JELLY2_2] = new ItemType[] { ItemType.JELLY2_2, ItemType.JELLY2_1 },

            [ItemType.CONTAINER5] = new ItemType[] { ItemType.CONTAINER5, ItemType.CONTAINER4, ItemType.CONTAINER3, ItemType.CONTAINER2, ItemType.CONTAINER1 },
            [ItemType.CONTAINER4] = new ItemType[] { ItemType.CONTAINER4, ItemType.CONTAINER3, ItemType.CONTAINER2, ItemType.CONTAINER1 },
            [ItemType.CONTAINER3] = new ItemType[] { ItemType.CONTAINER3, ItemType.CONTAINER2, ItemType.CONTAINER1 },
            [ItemType.CONTAINER2] = new ItemType[] { ItemType.CONTAINER2, ItemType.CONTAINER1 },

            [ItemType.STATIC_BLOCKER5] = new ItemType[] { ItemType.STATIC_BLOCKER5, ItemType.STATIC_BLOCKER4, ItemType.STATIC_BLOCKER3, ItemType.STATIC_BLOCKER2, ItemType.STATIC_BLOCKER1 },
            [ItemType.STATIC_BLOCKER4] = new ItemType[] { ItemType.STATIC_BLOCKER4, ItemType.STATIC_BLOCKER3, ItemType.STATIC_BLOCKER2, ItemType.STATIC_BLOCKER1 },
            [ItemType.STATIC_BLOCKER3] = new ItemType[] { ItemType.STATIC_BLOCKER3, ItemType.STATIC_BLOCKER2, ItemType.STATIC_BLOCKER1 },
            [ItemType.STATIC_BLOCKER2] = new ItemType[] { ItemType.STATIC_BLOCKER2, ItemType.STATIC_BLOCKER1 },

            [ItemType.MOVEABLE_BLOCKER5] = new ItemType[] { ItemType.MOVEABLE_BLOCKER5, ItemType.MOVEABLE_BLOCKER4, ItemType.MOVEABLE_BLOCKER3, ItemType.MOVEABLE_BLOCKER2, ItemType.MOVEABLE_BLOCKER1 },
            [ItemType.MOVEABLE_BLOCKER4] = new ItemType[] { ItemType.MOVEABLE_BLOCKER4, ItemType.MOVEABLE_BLOCKER3, ItemType.MOVEABLE_BLOCKER2, ItemType.MOVEABLE_BLOCKER1 },
            [ItemType.MOVEABLE_BLOCKER3] = new ItemType[] { ItemType.MOVEABLE_BLOCKER3, ItemType.MOVEABLE_BLOCKER2, ItemType.MOVEABLE_BLOCKER1 },
            [ItemType.MOVEABLE_BLOCKER2] = new ItemType[] { ItemType.MOVEABLE_BLOCKER2, ItemType.MOVEABLE_BLOCKER1 },

            [ItemType.OYSTER]      = new ItemType[] { ItemType.OYSTER, ItemType.OYSTER_OPEN, ItemType.PEARL },
            [ItemType.OYSTER_OPEN] = new ItemType[] { ItemType.OYSTER_OPEN, ItemType.PEARL },
        };

        // Default pass: any enum value without an explicit chain, such as CONTAINER1 or BASE1,
        // maps to an array holding only itself. Explicit entries are kept because ContainsKey
        // skips them.
        foreach (ItemType t in Enum.GetValues(typeof(ItemType)))
        {
            if (!thisWithNextDict.ContainsKey(t))
            {
                thisWithNextDict[t] = new ItemType[] { t };
            }
        }
    }

    /// <summary>
    /// True for all five container levels, including CONTAINER1, which has no chain of its own.
    /// </summary>
    public static bool IsContainer( this ItemType t )
    {
        return t == ItemType.CONTAINER1 ||
               t == ItemType.CONTAINER2 ||
               t == ItemType.CONTAINER3 ||
               t == ItemType.CONTAINER4 ||
               t == ItemType.CONTAINER5;
    }

    //returns types of itemType and it's following types using included values
    public static IEnumerable<ItemType> ThisWithNext( this ItemType t )
    {
        // Returns the stored array as is, so the key always comes first. A value not defined in
        // the enum has no entry and throws KeyNotFoundException.
        return thisWithNextDict[t];
    }

    /// <summary>
    /// Maps each of the six dirty base types to its clean counterpart and returns any other type,
    /// clean bases included, unchanged.
    /// </summary>
    public static ItemType CleanType(this ItemType t)
    {
        switch (t)
        {
            case ItemType.DIRTY_BASE1: return ItemType.BASE1;
            case ItemType.DIRTY_BASE2: return ItemType.BASE2;
            case ItemType.DIRTY_BASE3: return ItemType.BASE3;
            case ItemType.DIRTY_BASE4: return ItemType.BASE4;
            case ItemType.DIRTY_BASE5: return ItemType.BASE5;
            case ItemType.DIRTY_BASE6: return ItemType.BASE6;

            default: return t;
        }
    }

    /// <summary>
    /// Inverse of CleanType for BASE1 to BASE6: BASE3 becomes DIRTY_BASE3, while DIRTY_BASE3 and
    /// non-base types come back unchanged. So CleanType(DirtyType(x)) returns x for each of the six
    /// bases.
    /// </summary>
    public static ItemType DirtyType(this ItemType t)
    {
        switch (t)
        {
            case ItemType.BASE1: return ItemType.DIRTY_BASE1;
            case ItemType.BASE2: return ItemType.DIRTY_BASE2;
            case ItemType.BASE3: return ItemType.DIRTY_BASE3;
            case ItemType.BASE4: return ItemType.DIRTY_BASE4;
            case ItemType.BASE5: return ItemType.DIRTY_BASE5;
            case ItemType.BASE6: return ItemType.DIRTY_BASE6;

            default: return t;
        }
    }
}
