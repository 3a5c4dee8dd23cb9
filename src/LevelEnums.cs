// Level enums. Each value is the glyph that a level file writes for it (LevelDescriptor reads a cell
// one char at a time: container, item, cell, item cover, cell cover, direction; then 'n', 0-9, a-z
// are flags and states, so those chars are never glyphs; 'C' is rewritten to 'D' before parsing).
// A glyph is unique across the five enums (EnumsType checks four of them).
//
//   token in file      glyph  value
//   [1]..[6]           ①..⑥  ItemType.BASE1..BASE6
//                      ❶..❻  ItemType.DIRTY_BASE1..DIRTY_BASE6
//   [d1..3] ([c1..3])  D ╝ ╗  ItemType.CONTAINER1..CONTAINER3 (container slot: "D①" = BASE1 in a box)
//                      ╚ ╔    ItemType.CONTAINER4, CONTAINER5
//   [p1..3] (f = p1)   } { [  ItemType.POP_CORN_1..POP_CORN_3;  P = POP_CORN
//   [kw1..3]           ❤ ✓ ☀  ItemType.KINDER_WHOLE_1..3
//   [ko1..3]           ★ ☂ ♞  ItemType.KINDER_OPEN_1..3
//   [kt1..3]           $ & *  ItemType.KINDER_TOY_1..3;  ♣ = KINDER_OLD
//   [pi]               π      ItemType.PIGNATA
//   [bs1..5]           ੦..੪   ItemType.STATIC_BLOCKER1..5
//   [bm1..5]           ੫..੯   ItemType.MOVEABLE_BLOCKER1..5
//   B BOMB, X CROSS, F FLAPPER, Y FLYER, T THREE_BALL, J JELLY, Q JELLY2_1, R JELLY2_2, V DROPDOWN,
//   H HIDDEN1, M JAM, K COOKIE, W DOUBLE_COOKIE (the last three are goals: target lines),
//   E EGG, Ë BROKEN_EGG, Ê CHICK, A AL_DIRTY_EGG, Á AL_CLEAN_EGG, Ä AL_CRACKED_EGG, Â ALLIGATOR,
//   O OYSTER, Ó OYSTER_OPEN, Ö PEARL, ⓪ ZERO (holds the cell empty while the board is generated),
//   ☆ STAR_TARGET, ∅ NONE (nothing to spawn); ANY = '\0' (no item given: random fill).
//   CellType:          # NONE (no cell; padding), □ SIMPLE (default), S SOURCE, U HOLE (drops land here)
//   ItemCoverType:     [ci] œ ICE, ◇ NONE
//   CellCoverType:     [cc] Ð COOKIE, ▩ DOUBLE_COOKIE, ▨ DOUBLE_COOKIE_BROKEN, ▓ JAM, ▢ NONE
//   CellMoveDirection: > ▶ RIGHT, < ◀ LEFT, /\ ▲ UP, \/ ▼ DOWN (= BOTTOM), ○ NONE
// [s1..5] (Ⅰ..Ⅴ) names no value here.

public enum ItemType
{
    // 0, so fields never assigned (BirdBoostItem.bonusType, serialized prefab fields) read as ANY.
    ANY = '\0',
    NONE = '∅',
    ZERO = '⓪',
    BASE1 = '①', BASE2 = '②', BASE3 = '③', BASE4 = '④', BASE5 = '⑤', BASE6 = '⑥',
    DIRTY_BASE1 = '❶', DIRTY_BASE2 = '❷', DIRTY_BASE3 = '❸', DIRTY_BASE4 = '❹', DIRTY_BASE5 = '❺', DIRTY_BASE6 = '❻',
    BOMB = 'B', CROSS = 'X', FLAPPER = 'F', FLYER = 'Y', THREE_BALL = 'T', STAR_TARGET = '☆',
    PIGNATA = 'π',
    JELLY = 'J', JELLY2_1 = 'Q', JELLY2_2 = 'R',
    JAM = 'M', COOKIE = 'K', DOUBLE_COOKIE = 'W',
    HIDDEN1 = 'H',
    DROPDOWN = 'V',
    EGG = 'E', BROKEN_EGG = 'Ë', CHICK = 'Ê',
    AL_DIRTY_EGG = 'A', AL_CLEAN_EGG = 'Á', AL_CRACKED_EGG = 'Ä', ALLIGATOR = 'Â',
    POP_CORN = 'P', POP_CORN_1 = '}', POP_CORN_2 = '{', POP_CORN_3 = '[',
    KINDER_OLD = '♣',
    KINDER_WHOLE_1 = '❤', KINDER_WHOLE_2 = '✓', KINDER_WHOLE_3 = '☀',
    KINDER_OPEN_1 = '★', KINDER_OPEN_2 = '☂', KINDER_OPEN_3 = '♞',
    KINDER_TOY_1 = '$', KINDER_TOY_2 = '&', KINDER_TOY_3 = '*',
    CONTAINER1 = 'D', CONTAINER2 = '╝', CONTAINER3 = '╗', CONTAINER4 = '╚', CONTAINER5 = '╔',
    STATIC_BLOCKER1 = '੦', STATIC_BLOCKER2 = '੧', STATIC_BLOCKER3 = '੨', STATIC_BLOCKER4 = '੩', STATIC_BLOCKER5 = '੪',
    MOVEABLE_BLOCKER1 = '੫', MOVEABLE_BLOCKER2 = '੬', MOVEABLE_BLOCKER3 = '੭', MOVEABLE_BLOCKER4 = '੮', MOVEABLE_BLOCKER5 = '੯',
    OYSTER = 'O', OYSTER_OPEN = 'Ó', PEARL = 'Ö'
}

public enum CellType
{
    NONE = '#',
    SIMPLE = '□',
    SOURCE = 'S',
    HOLE = 'U'
}

public enum ItemCoverType
{
    NONE = '◇',
    ICE = 'œ'
}

public enum CellCoverType
{
    NONE = '▢',
    COOKIE = 'Ð',
    DOUBLE_COOKIE = '▩',
    DOUBLE_COOKIE_BROKEN = '▨',
    JAM = '▓'
}

public enum CellMoveDirection
{
    NONE = '○',
    UP = '▲',
    DOWN = '▼',
    // Portals below are written as BOTTOM by LevelDescriptor and looked up as DOWN by the board.
    BOTTOM = DOWN,
    LEFT = '◀',
    RIGHT = '▶'
}
