using System.Collections.Generic;
using AnyAscii;

namespace UnidecodeSharpFork
{
    public static partial class Unidecoder
    {
        /// <summary>
        /// The table rows come from the AnyAscii package, one row of 256 strings per upper byte of a UTF-16 unit.
        /// Chars stays empty until LoaderCmap loads the font's characters.
        /// </summary>
        static Unidecoder()
        {
            Chars = new Dictionary<int, bool>();
            characters = new Dictionary<int, string[]>();
            for (int high = 0; high < 256; high++)
            {
                var row = new string[256];
                for (int low = 0; low < 256; low++)
                {
                    var c = (char)(high << 8 | low);
                    row[low] = char.IsSurrogate(c) ? string.Empty : c.ToString().Transliterate();
                }
                characters[high] = row;
            }
        }
    }
}
