/*
 * Scores candidate moves in place. A boost move takes a fixed weight per boost type. Any other
 * move is replayed on a view of the board with src and dst exchanged and matched against shape
 * masks from the heaviest group down. The first hit sets the weight and narrows line to the
 * matched items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class CombinationWeigher {
    private static readonly Dictionary<ItemType, int> boostWeight = new Dictionary<ItemType, int> {
        {ItemType.FLAPPER, 10},
        {ItemType.CROSS, 20},
        {ItemType.BOMB, 30},
        {ItemType.FLYER, 40}
    };
    
    
    private struct CellOffset {
        public readonly int row;
        public readonly int column;
    
        public CellOffset(int row, int column) {
            this.row = row;
            this.column = column;
        }
    }

    
    
    /// <summary>
    /// A view of the grid after the move: reads at src return the dst cell and the reverse, so only
    /// .item of a returned cell is meaningful.
    /// </summary>
    private struct CellSource {
        private readonly GridState state;
        private readonly Cell src;
        private readonly Cell dst;
        
        public CellSource(GridState state, Cell src, Cell dst) {
            this.state = state;
            this.src = src;
            this.dst = dst;
        }
        
        /// <summary>
        /// A base at src or dst is first shifted to where its item lands. E.g. with src (3, 3) and
        /// dst (3, 4), base src becomes (3, 4), and offset (0, -1) reads (3, 3), which maps to dst.
        /// </summary>
        public Cell this[Cell b, CombinationWeigher.CellOffset o] {
            get {
                if (b == src) {
                    b = dst;
                } else if (b == dst) {
                    b = src;
                }
                return this[b.row + o.row, b.column + o.column];
            }
        }

        public Cell this[int row, int column] {
            get {
                if (src != dst) {
                    if (src.row == row && src.column == column) {
                        return dst;
                    } else if (dst.row == row && dst.column == column) {
                        return src;
                    }
                }
                return state[row, column];
            }
        }

        /// <summary>
        /// Compares exact item types, not clean types, of every mask cell with the item in the base
        /// cell.
        /// </summary>
        public bool IsMatch(Cell src, CellOffset[] mask) {
            foreach (var offset in mask) {
                var b = this[src, offset];
                if (b == null || b.item == null || src.item.type != b.item.type) {
                    return false;
                }
            }
            return true;
        }
    }
    

    
    /// <summary>
    /// Groups in descending weight: five in a line (4), crossing shapes of five (3), four in a line
    /// (2), 2x2 block (1); a plain line of three scores 0.
    /// </summary>
    private static readonly KeyValuePair<CellOffset[][], int>[] boostMasksToWeight = new[] {
        new KeyValuePair<CellOffset[][], int>(new[] {
            new [] {new CellOffset(0, 1), new CellOffset(0, -1), new CellOffset(0, 2), new CellOffset(0, -2)},
            new [] {new CellOffset(1, 0), new CellOffset(-1, 0), new CellOffset(2, 0), new CellOffset(-2, 0)}
        }, 4)
        , new KeyValuePair<CellOffset[][], int>(new[] {
            new [] {new CellOffset(0, 1), new CellOffset(0, -1), new CellOffset(1, 0), new CellOffset(-1, 0)},
            new [] {new CellOffset(0, 1), new CellOffset(0, 2), new CellOffset(1, 0), new CellOffset(-1, 0)},
            new [] {new CellOffset(0, -2), new CellOffset(0, -1), new CellOffset(1, 0), new CellOffset(-1, 0)},
            new [] {new CellOffset(0, 1), new CellOffset(0, -1), new CellOffset(1, 0), new CellOffset(2, 0)},
            new [] {new CellOffset(0, 1), new CellOffset(0, -1), new CellOffset(-2, 0), new CellOffset(-1, 0)},
            new [] {new CellOffset(0, 1), new CellOffset(0, 2), new CellOffset(1, 0), new CellOffset(2, 0)},
            new [] {new CellOffset(0, 1), new CellOffset(0, 2), new CellOffset(-1, 0), new CellOffset(-2, 0)},
            new [] {new CellOffset(0, -1), new CellOffset(0, -2), new CellOffset(1, 0), new CellOffset(2, 0)},
            new [] {new CellOffset(0, -1), new CellOffset(0, -2), new CellOffset(-1, 0), new CellOffset(-2, 0)},
        }, 3)
        , new KeyValuePair<CellOffset[][], int>(new[] {
            new [] {new CellOffset(0, 1), new CellOffset(0, -1), new CellOffset(0, 2)},
            new [] {new CellOffset(0, 1), new CellOffset(0, -1), new CellOffset(0, -2)},
            new [] {new CellOffset(1, 0), new CellOffset(-1, 0), new CellOffset(2, 0)},
            new [] {new CellOffset(1, 0), new CellOffset(-1, 0), new CellOffset(-2, 0)}
        }, 2)
        , new KeyValuePair<CellOffset[][], int>(new[] {
            new [] {new CellOffset(0, 1), new CellOffset(1, 0), new CellOffset(1, 1)}
        }, 1)
    };

    public static CombinationAnalyzer.MoveCombination CalcWeight(this CombinationAnalyzer.MoveCombination combination) {
        combination.weight = 0;
        // Any exception, such as a boost type missing from the table, is swallowed and the
        // combination keeps the weight set so far.
        try {
            if (combination.src.item is BoostItem) {
                combination.weight = boostWeight[combination.src.item.type];
                if (combination.src != combination.dst) {
                    if (combination.dst.item != null && combination.dst.item is BoostItem) {
                        // The source weight is applied twice, e.g. a BOMB swapped onto any boost
                        // scores 30 * 30 = 900.
                        combination.weight *= boostWeight[combination.src.item.type];
                    }
                }
            } else {
                var src = new CellSource(GlobalCacheFinder.FindObjectOfType<GridState>(), combination.src, combination.dst);
                foreach (var pair in boostMasksToWeight) {
                    // Shuffling randomises which equal-weight shape and anchor item wins, and it
                    // reorders the static mask arrays and the combination's line in place.
                    Shuffle(pair.Key);
                    foreach (var mask in pair.Key) {
                        Shuffle(combination.line);
                        foreach (var item in combination.line) {
                            if (src.IsMatch(item.cell, mask)) {
                                combination.weight = pair.Value;
                                // The line becomes the anchor item plus the mask cells' items on
                                // the swapped view, without duplicates.
                                combination.line = new[] {item}.Concat(mask.Select(i => src[item.cell, i].item)).Distinct().ToArray();
                                return combination;
                            }
                        }
                    }
                }
            }
        } catch (Exception) {
        }
        return combination;
    }

    /// <summary>
    /// In-place Fisher-Yates shuffle; integer Range excludes its upper bound, so j runs from i to
    /// Length - 1.
    /// </summary>
    private static void Shuffle<T>(T[] arr) {
        for (var i = 0; i < arr.Length - 1; i++) {
            var j = UnityEngine.Random.Range(i, arr.Length);
            if (i != j) {
                var tmp = arr[i];
                arr[i] = arr[j];
                arr[j] = tmp;
            }
        }
    }
}
