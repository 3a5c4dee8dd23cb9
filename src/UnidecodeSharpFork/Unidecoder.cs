/*
 * Transliterates text to ASCII by table lookup. Each UTF-16 unit is split into a high byte, which
 * selects a string array in characters, and a low byte, which indexes that array. Chars is an
 * allow-list: CheckAndTransliteration returns the input unchanged when every character is in
 * Chars, and converts it otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnidecodeSharpFork
{
    public static partial class Unidecoder
    {
        public static Dictionary<int, bool> Chars;

        static readonly Dictionary<int, string[]> characters;

        public static string CheckAndTransliteration(this string input)
        {
            if (input.All((char i) => Chars.ContainsKey(i)))
                return input;
            else
                return Unidecode(input);
        }

        public static string Unidecode(this string input, System.Nullable<int> tempStringBuilderCapacity = null)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            // For pure ASCII input, the same string instance is returned without building a new
            // one.
            if (input.All((x) => (x < 0x80)))
                return input;

            // By default, the builder's capacity is twice the input length.
            var sb = new StringBuilder(tempStringBuilderCapacity ?? input.Length * 2);
            foreach (var c in input)
            {
                if (c < 0x80)
                {
                    sb.Append(c);
                }
                else
                {
                    int highCode = c >> 8;
                    int lowCode = c & 0xff;
                    string[] highCharCodes;
                    // A character whose high byte has no table is dropped from the output. For
                    // U+00E9, the high byte is 0 and the low byte is 0xE9 (233). A surrogate pair
                    // is looked up as two separate units.
                    if (characters.TryGetValue(highCode, out highCharCodes))
                    {
                        sb.Append(highCharCodes[lowCode]);
                    }
                }
            }
            return sb.ToString();
        }

        public static string Unidecode(this char c)
        {
            string result;
            if (c < 0x80)
            {
                result = new string(c, 1);
            }
            else
            {
                int highCode = c >> 8;
                int lowCode = c & 0xff;
                string[] highCharCodes;
                if (characters.TryGetValue(highCode, out highCharCodes))
                {
                    result = highCharCodes[lowCode];
                }
                else
                {
                    result = string.Empty;
                }
            }
            return result;
        }
    }
}
