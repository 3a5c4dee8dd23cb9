/*
 * Builds and caches level descriptions parsed from comma-separated text. A level's text comes from
 * a given body or a Resources asset, its version from an update asset, and a server patch from
 * PatchConnector replaces both when its version is not older. Token substitutions are applied,
 * then rows are read by their first column into turns, suggested boost, spawn and target lists,
 * theft settings and grid pages of cells. Get caches by the level ID string, WarmingUp preloads
 * regular levels and CleanCache refills the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boosts;
using Net;
using UnityEngine;

[Serializable]
public class LevelDescriptor {

    /// <summary>
    /// Identifies a level; with eventNumber 0 the descriptor's path points at the regular levels
    /// folder.
    /// </summary>
    public struct LevelID {
        public readonly uint levelNumber;
        public readonly int eventNumber;

        public LevelID(uint l, int e) {
            levelNumber = l;
            eventNumber = e;
        }

        /// <summary>
        /// Gives the cache key, event first: level 12 of event 3 gives "3.12" and regular level 12
        /// gives "0.12".
        /// </summary>
        public override string ToString() {
            return eventNumber + "." + levelNumber;
        }
    }

    /// <summary>
    /// 0 for regular levels; any larger value switches path to the events folder.
    /// </summary>
    public uint eventNumber;
    public uint number;
    public Boosts.BoostType suggested;
    public int turns;
    /// <summary>
    /// Stays null when the theft row says "rabbit" or when the text has no theft row.
    /// </summary>
    public int[] theftStartPos;
    public ItemType[] theftItems;
    public SpawnDescriptor[] spawn;
    public TargetDescriptor[] target;
    public PageDescriptor[] pages;
    /// <summary>
    /// Text of the update asset or of the applied server patch version, compared as a string
    /// against later patches.
    /// </summary>
    public string version;
    private const string LEVEL_PATH = "levels/";
    public const int MIN_GRID_SIZE_WIDTH = 8;
    public const int MIN_GRID_SIZE_HEIGHT = 9;
    /// <summary>
    /// Used both as the minimum number of rows per page and as the number of cells in every row.
    /// </summary>
    public const int GRID_SIZE_HEIGHT = 10;
    public const int GRID_SIZE_WIDTH = 9;
    /// <summary>
    /// WarmingUp loads levels 1 through this value inclusive.
    /// </summary>
    public const uint MAX_LEVEL = 306;
    public const int MAX_HEIGHT = 50;
    /// <summary>
    /// Resource path without extension: level 7 gives "levels/7" with eventNumber 0 and
    /// "events/2/7" with eventNumber 2.
    /// </summary>
    private string path {
        get {
            return ((eventNumber > 0) ? ("events/" + eventNumber + "/") : LEVEL_PATH) + number;
        }
    }

    /// <summary>
    /// Each key is replaced everywhere in the whole level text, in the dictionary's enumeration
    /// order, before the text is split. A tag such as "[1]" therefore reaches the cell parser as a
    /// single character that it matches against the enum codes.
    /// </summary>
    private static readonly Dictionary<string, string> REPLACEMENTS = new Dictionary<string, string> {
        // fix for numbers
        {"[1]","①"},
        {"[2]","②"},
        {"[3]","③"},
        {"[4]","④"},
        {"[5]","⑤"},
        {"[6]","⑥"},

		// fix for arrows
        { ">", "▶" },
        { "<", "◀" },
        { "/\\", "▲" },
        { "\\/", "▼" },

        // fix for minions
        { "[p1]", "}" },
        { "[p2]", "{" },
        { "[p3]", "[" },

        // fix for containers
        { "[d1]", "D" },
        { "[d2]", "╝" },
        { "[d3]", "╗" },
        
        // fix for cells
        { "[c1]", "D" },
        { "[c2]", "╝" },
        { "[c3]", "╗" },
        { "C", "D" },

        // fix for obstacles
        { "[ci]", "œ" },
        { "[cc]", "Ð" },
        
        { "[kw1]", "❤" },
        { "[kw2]", "✓" },
        { "[kw3]", "☀" },
        { "[ko1]", "★" },
        { "[ko2]", "☂" },
        { "[ko3]", "♞" },
        { "[kt1]", "$" },
        { "[kt2]", "&" },
        { "[kt3]", "*" },

        { "[pi]", "π" },

        { "[s5]", "Ⅴ" },
        { "[s4]", "Ⅳ" },
        { "[s3]", "Ⅲ" },
        { "[s2]", "Ⅱ" },
        { "[s1]", "Ⅰ" },

        { "[bs1]", "੦" },
        { "[bs2]", "੧" },
        { "[bs3]", "੨" },
        { "[bs4]", "੩" },
        { "[bs5]", "੪" },

        { "[bm1]", "੫" },
        { "[bm2]", "੬" },
        { "[bm3]", "੭" },
        { "[bm4]", "੮" },
        { "[bm5]", "੯" },
        };

    /// <summary>
    /// Static and shared by all callers, so a parsed level stays until CleanCache clears it.
    /// </summary>
    private static Dictionary<string, LevelDescriptor> CacheLevelDescriptor = new Dictionary<string, LevelDescriptor>();

    /// <summary>
    /// Overload taking the parts separately; a null eventNumber becomes 0, the regular level.
    /// </summary>
    public static LevelDescriptor Get(uint number, int? eventNumber = null, string body = null, string upd = null) {
        return Get(new LevelID(number, eventNumber.GetValueOrDefault()), body, upd);
    }

    /// <summary>
    /// After clearing, only regular levels 1 to MAX_LEVEL are parsed again at once; event levels
    /// are rebuilt on their next Get.
    /// </summary>
    public static void CleanCache() {
        CacheLevelDescriptor.Clear();
        WarmingUp();
    }
    /// <summary>
    /// Gets and caches descriptor for given level.
    /// </summary>
    public static LevelDescriptor Get(LevelID id, string body = null, string upd = null) {
        // A descriptor is built only on the first request for an ID, so body and upd matter only
        // then and later calls get the cached object.
        if(!CacheLevelDescriptor.ContainsKey(id.ToString())) {
            CacheLevelDescriptor.Add(id.ToString(), new LevelDescriptor(id, body, upd));
        }
        return CacheLevelDescriptor[id.ToString()];
    }

    public static void WarmingUp() {
        // Loads every level body and update text in one pass each, then matches them to level
        // numbers by asset name instead of loading each level separately.
        TextAsset[] bodyAssets = Resources.LoadAll<TextAsset>(LEVEL_PATH);
        TextAsset[] updateAssets = Resources.LoadAll<TextAsset>("updates/"+LEVEL_PATH);

        // Levels already cached are skipped; a number without a matching asset gets null texts,
        // and the constructor then tries to load them itself from path.
        for(uint i = 1; i <= MAX_LEVEL; i++) {
            LevelID id = new LevelID(i, 0);
            if(!CacheLevelDescriptor.ContainsKey(id.ToString())) {
                string bodyTxt = bodyAssets.Where(j=>j.name == i.ToString()).Select(j => j.text).FirstOrDefault();
                string updateTxt = updateAssets.Where(j => j.name == i.ToString()).Select(j => j.text).FirstOrDefault();
                Get(id, bodyTxt, updateTxt);
            }
        }
    }

    private LevelDescriptor(LevelID l, string bodyTxt = null, string updateTxt = null) : this(l.levelNumber, l.eventNumber, bodyTxt, updateTxt) {
    }

    private LevelDescriptor(uint number, int? eventNumber = null, string bodyTxt = null, string updateTxt = null) {
        this.number = number;
        this.eventNumber = (uint)eventNumber.GetValueOrDefault();

        string text;
        // A given body skips the Resources lookup entirely, and the server patch check below still
        // applies.
        if(bodyTxt != null) {
            text = bodyTxt;
        } else {
            try {
                // A missing asset gives null and reading its text throws, so the catch falls back
                // to the text of level 1. The asset is unloaded once its text string is held.
                TextAsset txt = Resources.Load<TextAsset> (path);
                text = txt.text;
                Resources.UnloadAsset(txt);
            }
            catch {
                TextAsset txt = Resources.Load<TextAsset>(LEVEL_PATH + 1);
                text = txt.text;
            }
        }
        if(updateTxt != null) {
            version = updateTxt;
        } else {
            try {
                // A missing update asset throws here and is ignored, leaving version null.
                TextAsset upd = Resources.Load<TextAsset>("updates/" + path);
                version = upd.text;
                Resources.UnloadAsset(upd);
            }
            catch {
            }
        }

        // A null result keeps the local text and version unchanged.
        PatchConnector.LevelPatchTransfer patchInfo = PatchConnector.GetLevelPatch((int)number, (int)this.eventNumber);
        if(patchInfo != null) {
            string upd = patchInfo.version;
            // A server patch wins when the local version sorts before it or equals it, by
            // ordinal-culture string compare, not numeric. If no update text or asset was found,
            // version is null and sorts first, so the patch wins.
            if(string.Compare(version, upd) <= 0) {
                text = patchInfo.patch;
                version = upd;
            }
        }

        foreach(KeyValuePair<string, string> replacement in REPLACEMENTS) {
            text = text.Replace(replacement.Key, replacement.Value);
        }
        // Rows split on '\n' only; a trailing '\r' is removed by the Trim applied to every column.
        string[] rows = text.Split(new char[] { '\n' });
        string[][] tokens = new string[rows.Length][];
        for(int i = 0; i < rows.Length; i++) {
            string[] cols = rows[i].Split(new char[] { ',' });
            for (int j = 0;j < cols.Length;j++){
                cols[j] = cols[j].Trim();
            }
            tokens[i] = cols;
        }
        List<PageDescriptor> pages = new List<PageDescriptor>();
        List<int> hiddnes = new List<int>();
        List<PortalDescriptor> descPortals = new List<PortalDescriptor>();
        // Rows are dispatched by their first column; unknown or empty first columns fall through
        // and are ignored.
        for(int r = 0; r < rows.Length; r++) {
            string[] t = tokens[r];
            switch(t[0]) {
                case "suggested": {
                        try {
                            // An unknown boost name, or a row without a second column, throws and
                            // leaves the level with NONE.
                            suggested = (BoostType)Enum.Parse(typeof(BoostType), t[1]);
                        }
                        catch {
                            suggested = BoostType.NONE;
                        }
                        break;
                    }
                case "turns": {
                        turns = int.Parse(t[1]);
                        break;
                    }
                case "spawn": {
                        int j;
                        // Counts the continuation rows: lines with an empty first column and a
                        // non-empty second one. A row with only one column, such as a blank
                        // line, ends the block.
                        for(j = 0; r + j < tokens.Length - 1 &&
                            tokens[r + j + 1][0].Equals(string.Empty) && tokens[r + j + 1].Length > 1 &&
                            !tokens[r + j + 1][1].Equals(string.Empty); j++)
                            ;
                        SpawnDescriptor[] spawns = new SpawnDescriptor[j];
                        for(int k = 0; k < j; k++) {
                            r++;
                            t = tokens[r];
                            // Column 1 gives the item type by its first character, 2 the minimum
                            // (empty means 0), 3 the maximum (empty means uint.MaxValue) and 4 the
                            // weight. An optional column 5 holds flags: '!' sets hardLimit, '+'
                            // softLimit, '*' deepCheck. For example min "2", max empty, weight
                            // "5", no flags gives 2, uint.MaxValue, 5, all flags false.
                            spawns[k] = new SpawnDescriptor(
                                (ItemType)t[1][0],
                                t[2].Equals(string.Empty) ? 0 : uint.Parse(t[2]),
                                t[3].Equals(string.Empty) ? uint.MaxValue : uint.Parse(t[3]),
                                uint.Parse(t[4]),
                                t.Length > 5 && t[5].Contains("!"),
                                t.Length > 5 && t[5].Contains("+"),
                                t.Length > 5 && t[5].Contains("*")
                            );
                        }
                        spawn = spawns;
                        break;
                    }
                case "target": {
                        int j;
                        // Counts continuation rows by the same rule as the spawn block.
                        for(j = 0; r + j < tokens.Length - 1 &&
                            tokens[r + j + 1][0].Equals(string.Empty) && tokens[r + j + 1].Length > 1 &&
                            !tokens[r + j + 1][1].Equals(string.Empty); j++)
                            ;
                        TargetDescriptor[] targets = new TargetDescriptor[j];
                        for(int k = 0; k < j; k++) {
                            r++;
                            t = tokens[r];
                            // Column 1 gives the item type by its first character and column 2 its
                            // count.
                            targets[k] = new TargetDescriptor(
                                (ItemType)t[1][0],
                                uint.Parse(t[2])
                            );
                        }
                        target = targets;
                        break;
                    }
                case "#": {
                        // Counts this row and the consecutive "#" rows after it, then subtracts
                        // one, because the grid is read from the rows after this one. Five "#"
                        // rows give w = 4, which is then raised to GRID_SIZE_HEIGHT, 10; a header
                        // plus 12 rows keeps 12.
                        int w = 1;
                        for(; r + w < tokens.Length && tokens[r + w][0] == "#"; w++)
                            ;
                        w--;
                        if(w < GRID_SIZE_HEIGHT) {
                            w = GRID_SIZE_HEIGHT;
                        }
                        RowDescriptor[] items = new RowDescriptor[w];
                        bool isLastCell = false;
                        for(int ii = 0; ii < w; ii++) {
                            // Every row gets GRID_SIZE_HEIGHT cells, taken from columns 1 onward
                            // since column 0 holds the "#" marker.
                            items[ii] = new RowDescriptor(new CellDescriptor[GRID_SIZE_HEIGHT]);
                            // Once a row past the page is met, isLastCell stays true and all
                            // remaining cells, padded rows included, are read as "#"; rows beyond
                            // the end of the text get "#" through the bounds check below.
                            if(!isLastCell && r + 1 + ii < tokens.Length) {
                                isLastCell = tokens[r + 1 + ii].Length < 1 || tokens[r + 1 + ii][0] != "#";
                            }
                            for(int jj = 0; jj < GRID_SIZE_HEIGHT; jj++) {
                                string s = "#";
                                if(!isLastCell && r + 1 + ii < tokens.Length && jj + 1 < tokens[r + 1 + ii].Length) {
                                    s = tokens[r + 1 + ii][jj + 1];
                                }
                                // The list is reused for every cell, so it is cleared here and
                                // copied with ToArray when the cell is built.
                                descPortals.Clear();
                                // Each "[@xyz]" tag is cut out and read: x 'o' marks an exit, y
                                // 'l' or 'r' gives LEFT or RIGHT and anything else BOTTOM, z is a
                                // digit giving the number. "[@ol3]" gives an exit to the left
                                // numbered 3. Replace removes every identical copy, so a repeated
                                // tag yields one portal.
                                while(s.Contains("[@")) {
                                    string outPort = s.Split(new string[] { "[@" }, StringSplitOptions.None)[1];
                                    outPort = outPort.Split(new string[] { "]" }, StringSplitOptions.None)[0];
                                    s = s.Replace("[@" + outPort + "]", string.Empty);
                                    PortalDescriptor p = new PortalDescriptor(outPort[1] == 'l' ? CellMoveDirection.LEFT : outPort[1] == 'r' ? CellMoveDirection.RIGHT : CellMoveDirection.BOTTOM, outPort[0] == 'o', outPort[2]-48);
                                    descPortals.Add(p);
                                }
                                bool rightWall = false;
                                bool bottomWall = false;
                                // Only the first wall tag is read: its first character '1' sets
                                // the right wall and its second the bottom wall, so "[w01]" gives
                                // only a bottom wall.
                                if(s.Contains("[w")) {
                                    string wall = s.Split(new string[] { "[w" }, StringSplitOptions.None)[1];
                                    wall = wall.Split(new string[] { "]" }, StringSplitOptions.None)[0];
                                    s = s.Replace("[w" + wall + "]", string.Empty);
                                    rightWall = wall[0] == '1';
                                    bottomWall = wall[1] == '1';
                                }
                                CellType cell = CellType.SIMPLE;
                                ItemType item = ItemType.ANY;
                                ItemType cItem = ItemType.ANY;
                                ItemCoverType coverI = ItemCoverType.NONE;
                                CellCoverType coverC = CellCoverType.NONE;
                                CellMoveDirection direction = CellMoveDirection.NONE;
                                int? state = null;
                                bool canPlaceHidden = false;
                                // Each remaining character, with 'f' read as '}', is tried in
                                // order and the first matching branch wins: the first container
                                // item, the first other item, then cell type, item cover, cell
                                // cover and move direction, which later characters overwrite. 'n'
                                // sets canPlaceHidden; an otherwise unmatched digit gives state 0
                                // to 9 and a lowercase letter 10 onward, so 'a' gives 10 and 'c'
                                // gives 12.
                                foreach(char t2 in s) {
                                    char t2a = t2.Equals('f')?'}':t2;
                                    if(Enum.IsDefined(typeof(ItemType), (int)t2a) && cItem == ItemType.ANY && ((ItemType)t2a).IsContainer()) {
                                        cItem = (ItemType)t2a;
                                    }
                                    else if(Enum.IsDefined(typeof(ItemType), (int)t2a) && item == ItemType.ANY) {
                                        item = (ItemType)t2a;
                                    }
                                    else if(Enum.IsDefined(typeof(CellType), (int)t2a)) {
                                        cell = (CellType)t2a;
                                    }
                                    else if(Enum.IsDefined(typeof(ItemCoverType), (int)t2a)) {
                                        coverI = (ItemCoverType)t2a;
                                    }
                                    else if(Enum.IsDefined(typeof(CellCoverType), (int)t2a)) {
                                        coverC = (CellCoverType)t2a;
                                    }
                                    else if(Enum.IsDefined(typeof(CellMoveDirection), (int)t2a)) {
                                        direction = (CellMoveDirection)t2a;
                                    }
                                    else if(t2a == 'n') {
                                        canPlaceHidden = true;
                                    }
                                    else {
                                        if(t2a >= '0' && t2a <= '9') {
                                            state = t2a - '0';
                                        }
                                        if(t2a >= 'a' && t2a <= 'z') {
                                            state = t2a - 'a' + GRID_SIZE_HEIGHT;
                                        }
                                    }
                                }
                                // Cells without portals share the static empty array instead of a
                                // new one.
                                items[ii].cells[jj] = new CellDescriptor(cell, item, cItem, coverI, coverC, direction, canPlaceHidden, state, descPortals.Count == 0 ? PortalDescriptor.EMPTY_ARRAY : descPortals.ToArray(), rightWall, bottomWall);
                            }
                        }
                        // Skips to the page's last row, so the outer loop continues with the line
                        // after it.
                        for(; r + 1 < tokens.Length && tokens[r + 1][0] == "#"; r++)
                            ;
                        // Hidden-object numbers from "hidden" rows read since the previous page
                        // belong to this page; the list is emptied for the next one.
                        pages.Add(new PageDescriptor(items, hiddnes.ToArray()));
                        hiddnes.Clear();
                        break;
                    }
                case "theft": {
                        // "rabbit" gives no start position; otherwise the column is split on '-'
                        // into integers, so "3-4" gives {3, 4}. Each later non-empty column names
                        // a theft item by its first character.
                        if("rabbit".Equals(t[1])) {
                            theftStartPos = null;
                        } else {
                            theftStartPos = t[1].Split(new char[] { '-' }).Select(int.Parse).ToArray();
                        }
                        theftItems = t.Skip(2).Where(i => !string.IsNullOrEmpty(i)).Select(token => (ItemType)token.Trim()[0]).ToArray();
                        break;
                    }
                case "hidden": {
                        // Columns that are not integers are skipped; the numbers wait in the list
                        // until the next grid page takes them.
                        for(int i = 1; i < t.Length; i++) {
                            int h = 0;
                            if(int.TryParse(t[i], out h))
                                hiddnes.Add(h);
                        }
                        break;
                    }
            }
        }
        // Pages keep the order in which their grids appear in the text.
        this.pages = pages.ToArray();
    }

    /// <summary>
    /// Gets a specific cell or null if no such a cell exists.
    /// </summary>
    public CellDescriptor this[int p, int r, int c] {
        get {
            // Each index is checked against its own level in turn, pages, then rows, then cells; a
            // constructor-built page has at least GRID_SIZE_HEIGHT rows of exactly
            // GRID_SIZE_HEIGHT cells.
            if(p < 0 || p >= pages.Length) {
                return null;
            }
            PageDescriptor page = pages[p];
            if(r < 0 || r >= page.rows.Length) {
                return null;
            }
            RowDescriptor row = page.rows[r];
            if(c < 0 || c >= row.cells.Length) {
                return null;
            }
            return pages[p].rows[r].cells[c];
        }
    }

    /// <summary>
    /// Checks if a specific level exists.
    /// </summary>
    public static bool ExistLevel(uint number) {
        // Looks only under the regular levels folder, without the cache, event folders or server
        // patches.
        return Resources.Load(LEVEL_PATH + number) != null;
    }

    /// <summary>
    /// Returns all cover types that shows up in this level, discarding duplicates.
    /// </summary>
    public List<CellCoverType> GetAllCovers() {
        List<CellCoverType> result = new List<CellCoverType>();
        foreach(PageDescriptor page in pages) {
            foreach(RowDescriptor row in page.rows) {
                foreach(CellDescriptor desc in row.cells) {
                    if(desc.cellCover != CellCoverType.NONE) {
                        result.Add(desc.cellCover);
                    }
                }
            }
        }
        return result.Distinct().ToList();
    }

    public List<CellType> GetAllCellType() {
        List<CellType> result = new List<CellType>();
        foreach(PageDescriptor page in pages) {
            foreach(RowDescriptor row in page.rows) {
                foreach(CellDescriptor desc in row.cells) {
                    // Unlike GetAllCovers, which drops NONE covers, this keeps SIMPLE cells and
                    // leaves out only NONE.
                    if(desc.cell != CellType.NONE) {
                        result.Add(desc.cell);
                    }
                }
            }
        }
        return result.Distinct().ToList();
    }

    public List<string> GetAllTypesWithCover() {
        List<string> result = new List<string>();
        foreach(PageDescriptor page in pages) {
            foreach(RowDescriptor row in page.rows) {
                foreach(CellDescriptor desc in row.cells) {
                    // Cells are listed as their item name, or "item+cover" when they have an item
                    // cover, including cells whose item stayed ANY; duplicates are dropped at the
                    // end.
                    string r = desc.item.ToString();
                    if(desc.itemCover != ItemCoverType.NONE) {
                        r += "+" + desc.itemCover;
                    }
                    result.Add(r);
                }
            }
        }
        return result.Distinct().ToList();
    }

    public override string ToString() {
        return JsonUtility.ToJson(this);
    }

    [Serializable]
    public class SpawnDescriptor {
        public ItemType itemType;
        public uint min;
        public uint max;
        public uint weight;
        public bool hardLimit;
        public bool softLimit;
        public bool deepCheck;

        public SpawnDescriptor(ItemType itemType, uint min, uint max, uint weight, bool hardLimit, bool softLimit, bool deepCheck) {
            this.itemType = itemType;
            this.min = min;
            this.max = max;
            this.weight = weight;
            this.hardLimit = hardLimit;
            this.softLimit = softLimit;
            this.deepCheck = deepCheck;
        }
    }

    [Serializable]
    public class TargetDescriptor {
        public ItemType itemType;
        public uint count;

        public TargetDescriptor(ItemType itemType, uint count) {
            this.itemType = itemType;
            this.count = count;
        }
    }
    [Serializable]
    public class PageDescriptor {
        public RowDescriptor[] rows;
        public int[] hiddenObjects;

        public PageDescriptor(RowDescriptor[] rows, int[] hiddenObjects) {
            this.rows = rows;
            this.hiddenObjects = hiddenObjects;
        }
    }

    [Serializable]
    public class RowDescriptor {
        public CellDescriptor[] cells;

        public RowDescriptor(CellDescriptor[] cells) {
            this.cells = cells;
        }
    }

    [Serializable]
    public class CellDescriptor {
        public CellType cell;
        public ItemType item;
        public ItemType containerItem;
        public ItemCoverType itemCover;
        public CellCoverType cellCover;
        public CellMoveDirection cellMoveDirection;
        public bool canPlaceHidden;
        public int? state;
        public PortalDescriptor[] portals;
        public bool rightWall;
        public bool downWall;

        public CellDescriptor(CellType cell, ItemType item, ItemType containerItem, ItemCoverType cover, CellCoverType cellCover, CellMoveDirection cellMoveDirection, bool canPlaceHidden, int? state, PortalDescriptor[] portals, bool rightWall, bool downWall) {
            this.cell = cell;
            this.item = item;
            this.containerItem = containerItem;
            this.itemCover = cover;
            this.cellCover = cellCover;
            this.cellMoveDirection = cellMoveDirection;
            this.state = state;
            this.canPlaceHidden = canPlaceHidden;
            this.portals = portals;
            this.rightWall = rightWall;
            this.downWall = downWall;
        }
    }


    [Serializable]
    public class PortalDescriptor {
        public CellMoveDirection direction;
        public bool exit;
        public int number;
        public PortalDescriptor(CellMoveDirection direction, bool exit, int number) {
            this.direction = direction;
            this.exit = exit;
            this.number = number;
        }
        /// <summary>
        /// Shared by every cell without portals, so no empty array is allocated per cell.
        /// </summary>
        public static readonly PortalDescriptor[] EMPTY_ARRAY = new PortalDescriptor[0];
    }
}
