/*
 * Converts text containing Arabic-script characters for a left-to-right renderer. FaConvert leaves
 * numeric strings alone and processes the input one line at a time. ConvertLine leaves lines
 * without such characters as they are; otherwise it replaces each character IsFarsi accepts with
 * the contextual form ConvertChar picks from its neighbours, and reverses the line while keeping
 * each run of other characters in its own order. The static constructor fills the lookup tables
 * that ConvertChar and IsFarsi read.
 */
using System.Collections.Generic;
using System.IO;

namespace System.Collections
{
    public static class Persian
    {
        /// <summary>
        /// Maps a character code to its four forms, indexed by p + n * 2 in ConvertChar.
        /// </summary>
        private static Dictionary<int, int[]> charStorage;
        /// <summary>
        /// Two flags per code: ConvertChar reads [0] from the previous character and [1] from the
        /// next.
        /// </summary>
        private static Dictionary<int, int[]> boolStorage;
        /// <summary>
        /// Extra codes IsFarsi accepts outside the Arabic ranges.
        /// </summary>
        private static List<int> exps;

        /// <summary>
        /// Extension method; returns input unchanged when it parses as a float, else converts each
        /// line and joins them with '\n'.
        /// </summary>
        public static string FaConvert(this string input)
        {
            float res;
            if (float.TryParse(input, out res)) return input;

            string output = string.Empty;

            using (StringReader reader = new StringReader(input))
            {
                string line;
                // Set after the first line so every later line is preceded by '\n'; breaks of any
                // style (\r\n, \n, \r) come out as '\n', a trailing break is dropped, and empty
                // input gives an empty string.
                bool isFirst = false;
                while ((line = reader.ReadLine()) != null)
                {
                    if (isFirst) output += '\n';
                    output += ConvertLine(line);
                    isFirst = true;
                }
            }

            return output;
        }

        /// <summary>
        /// Non-accepted characters collect in buffer; each accepted character flushes the buffer
        /// reversed ahead of the converted character, and the finished list is reversed as a whole,
        /// so accepted characters end in reverse order while each buffered run is reversed twice
        /// and reads as before.
        /// </summary>
        private static string ConvertLine(string input)
        {
            if (!HasFarsi(input)) return input;

            List<char> buffer = new List<char>();
            List<char> result = new List<char>();
            char[] chars = input.ToCharArray();
            char current, prev, next;

            for (int i = 0; i < chars.Length; i++)
            {
                current = chars[i];
                // The neighbours are the raw input characters, '\0' at the ends, not the converted
                // ones.
                prev = (i != 0 ? chars[i - 1] : '\0');
                next = (i != chars.Length - 1 ? chars[i + 1] : '\0');

                if (IsFarsi(current, prev, next))
                {
                    current = ConvertChar(
                        i != 0 ? Convert.ToInt32(prev) : 0,
                        Convert.ToInt32(current),
                        i != chars.Length - 1 ? Convert.ToInt32(next) : 0
                    );
                    // Example: for "ab" followed by accepted X and Y, X flushes [b, a] then X', Y
                    // adds Y', and the final reverse gives Y', X', a, b.
                    buffer.Reverse();
                    result.AddRange(buffer);
                    result.Add(current);
                    buffer.Clear();
                }
                else
                {
                    buffer.Add(chars[i]);
                }
            }

            // Flushes a trailing run of other characters the same way before the whole line is
            // reversed.
            buffer.Reverse();
            result.AddRange(buffer);
            result.Reverse();

            return new string(result.ToArray());
        }

        private static char ConvertChar(int prev, int curr, int next)
        {
            // Parentheses are swapped because the line gets reversed, so each keeps facing its
            // content.
            if (curr == 40) return ')';
            if (curr == 41) return '(';

            int[] pb;
            // p is the previous character's [0] flag and n the next character's [1] flag; codes
            // absent from boolStorage, and 0 at the line ends, count as 0.
            int p = (!boolStorage.TryGetValue(prev, out pb)) ? 0 : pb[0];
            int n = (!boolStorage.TryGetValue(next, out pb)) ? 0 : pb[1];

            int[] chb;
            if (charStorage.TryGetValue(curr, out chb))
            {
                // Example: 0x0627 after 0x0628 at the end of a line gives p = 1, n = 0, so slot 1,
                // 0xFE8E, is returned.
                return char.ConvertFromUtf32(chb[p + n * 2])[0];
            }
            else
            {
                // Codes without an entry, such as space and punctuation, are returned unchanged.
                return char.ConvertFromUtf32(curr)[0];
            }
        }

        /// <summary>
        /// True when the single character parses as a float, as ASCII digits do.
        /// </summary>
        private static bool IsNumeric(char ch)
        {
            float res;
            return float.TryParse(ch.ToString(), out res);
        }

        /// <summary>
        /// True if any character lies in 0x0600–0x06FF or 0xFE70–0xFEFF; exps characters alone
        /// don't count.
        /// </summary>
        private static bool HasFarsi(string input)
        {
            char[] chars = input.ToCharArray();
            foreach (char ch in chars)
            {
                int c = Convert.ToInt32(ch);
                if ((c >= 0x0600 && c <= 0x06FF) || (c >= 0xFE70 && c <= 0xFEFF)) return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts exps codes and the two Arabic ranges, but space, '!' and '.' only depending on
        /// their neighbours, each neighbour judged by an IsFarsi call without neighbours.
        /// </summary>
        private static bool IsFarsi(char ch, char pre = '\0', char nxt = '\0')
        {
            int c = Convert.ToInt32(ch);
            if (c == 32 || c == 33 || c == 46)
            {
                bool preN = pre == '\0';
                bool preP = !preN && IsFarsi(pre);
                bool preNum = !preN && IsNumeric(pre);
                bool nxtN = nxt == '\0';
                bool nxtP = !nxtN && IsFarsi(nxt);
                bool nxtNum = !nxtN && IsNumeric(nxt);

                if (c == 32 || c == 33)
                {
                    // A space or '!' is rejected when neither neighbour is accepted, a line start
                    // or end counting as not accepted; between two Latin letters the space is
                    // rejected and stays inside their buffered run.
                    if (preN || !preP)
                        if (nxtN || !nxtP)
                            return false;
                }

                // A '.' with a character on both sides is rejected when each side is a digit or
                // not accepted, so the '.' in "3.5" keeps its place among the digits; at either
                // end of the line it is accepted.
                if (c == 46 && !preN)
                {
                    if (preNum || !preP)
                        if (!nxtN)
                            if (nxtNum || !nxtP)
                                return false;
                }
            }
            return exps.Contains(c) || (c >= 0x600 && c <= 0x6FF) || (c >= 0xFE70 && c <= 0xFEFF);
        }

        /// <summary>
        /// Runs once before the class is first used, so the tables are ready for every call.
        /// </summary>
        static Persian()
        {
            // Slot p + n * 2 is 0 when neither flag is set, 1 for p only, 2 for n only and 3 for
            // both; some entries repeat two forms across slots, and keys include presentation-form
            // codes as well as 0x06xx codes.
            charStorage = new Dictionary<int, int[]>()
            {
                { 0xFE8D, new int[4] { 0xFE8D, 0xFE8E, 0xFE8D, 0xFE8E } },
                { 0xFE8F, new int[4] { 0xFE8F, 0xFE90, 0xFE91, 0xFE92 } },
                { 0xFB56, new int[4] { 0xFB56, 0xFB57, 0xFB58, 0xFB59 } },
                { 0xFE95, new int[4] { 0xFE95, 0xFE96, 0xFE97, 0xFE98 } },
                { 0xFE99, new int[4] { 0xFE99, 0xFE9A, 0xFE9B, 0xFE9C } },
                { 0xFE9D, new int[4] { 0xFE9D, 0xFE9E, 0xFE9F, 0xFEA0 } },
                { 0xFB7A, new int[4] { 0xFB7A, 0xFB7B, 0xFB7C, 0xFB7D } },
                { 0xFEA1, new int[4] { 0xFEA1, 0xFEA2, 0xFEA3, 0xFEA4 } },
                { 0xFEA5, new int[4] { 0xFEA5, 0xFEA6, 0xFEA7, 0xFEA8 } },
                { 0xFEA9, new int[4] { 0xFEA9, 0xFEAA, 0xFEA9, 0xFEAA } },
                { 0xFEAB, new int[4] { 0xFEAB, 0xFEAC, 0xFEAB, 0xFEAC } },
                { 0xFEAD, new int[4] { 0xFEAD, 0xFEAE, 0xFEAD, 0xFEAE } },
                { 0xFEAF, new int[4] { 0xFEAF, 0xFEB0, 0xFEAF, 0xFEB0 } },
                { 0xFB8A, new int[4] { 0xFB8A, 0xFB8B, 0xFB8A, 0xFB8B } },
                { 0xFEB1, new int[4] { 0xFEB1, 0xFEB2, 0xFEB3, 0xFEB4 } },
                { 0xFEB5, new int[4] { 0xFEB5, 0xFEB6, 0xFEB7, 0xFEB8 } },
                { 0xFEB9, new int[4] { 0xFEB9, 0xFEBA, 0xFEBB, 0xFEBC } },
                { 0xFEBD, new int[4] { 0xFEBD, 0xFEBE, 0xFEBF, 0xFEC0 } },
                { 0xFEC1, new int[4] { 0xFEC1, 0xFEC2, 0xFEC3, 0xFEC4 } },
                { 0xFEC5, new int[4] { 0xFEC5, 0xFEC6, 0xFEC7, 0xFEC8 } },
                { 0xFEC9, new int[4] { 0xFEC9, 0xFECA, 0xFECB, 0xFECC } },
                { 0xFECD, new int[4] { 0xFECD, 0xFECE, 0xFECF, 0xFED0 } },
                { 0xFED1, new int[4] { 0xFED1, 0xFED2, 0xFED3, 0xFED4 } },
                { 0xFED5, new int[4] { 0xFED5, 0xFED6, 0xFED7, 0xFED8 } },
                { 0xFB8E, new int[4] { 0xFB8E, 0xFB8F, 0xFB90, 0xFB91 } },
                { 0xFB92, new int[4] { 0xFB92, 0xFB93, 0xFB94, 0xFB95 } },
                { 0xFEDD, new int[4] { 0xFEDD, 0xFEDE, 0xFEDF, 0xFEE0 } },
                { 0xFEE1, new int[4] { 0xFEE1, 0xFEE2, 0xFEE3, 0xFEE4 } },
                { 0xFEE5, new int[4] { 0xFEE5, 0xFEE6, 0xFEE7, 0xFEE8 } },
                { 0xFEED, new int[4] { 0xFEED, 0xFEEE, 0xFEED, 0xFEEE } },
                { 0xFEE9, new int[4] { 0xFEE9, 0xFEEA, 0xFEEB, 0xFEEC } },
                { 0xFBFC, new int[4] { 0xFBFC, 0xFBFD, 0xFBFE, 0xFBFF } },
                { 0xFE81, new int[4] { 0xFE81, 0xFE82, 0xFE81, 0xFE82 } },
                { 0x0627, new int[4] { 0x0627, 0xFE8E, 0xFE8D, 0xFE8E } },
                { 0x0628, new int[4] { 0x0628, 0xFE90, 0xFE91, 0xFE92 } },
                { 0x067E, new int[4] { 0x067E, 0xFB57, 0xFB58, 0xFB59 } },
                { 0x062A, new int[4] { 0x062A, 0xFE96, 0xFE97, 0xFE98 } },
                { 0x062B, new int[4] { 0x062B, 0xFE9A, 0xFE9B, 0xFE9C } },
                { 0x062C, new int[4] { 0x062C, 0xFE9E, 0xFE9F, 0xFEA0 } },
                { 0x0686, new int[4] { 0x0686, 0xFB7B, 0xFB7C, 0xFB7D } },
                { 0x062D, new int[4] { 0x062D, 0xFEA2, 0xFEA3, 0xFEA4 } },
                { 0x062E, new int[4] { 0x062E, 0xFEA6, 0xFEA7, 0xFEA8 } },
                { 0x062F, new int[4] { 0x062F, 0xFEAA, 0xFEA9, 0xFEAA } },
                { 0x0630, new int[4] { 0x0630, 0xFEAC, 0xFEAB, 0xFEAC } },
                { 0x0631, new int[4] { 0x0631, 0xFEAE, 0xFEAD, 0xFEAE } },
                { 0x0632, new int[4] { 0x0632, 0xFEB0, 0xFEAF, 0xFEB0 } },
                { 0x0698, new int[4] { 0x0698, 0xFB8B, 0xFB8A, 0xFB8B } },
                { 0x0633, new int[4] { 0x0633, 0xFEB2, 0xFEB3, 0xFEB4 } },
                { 0x0634, new int[4] { 0x0634, 0xFEB6, 0xFEB7, 0xFEB8 } },
                { 0x0635, new int[4] { 0x0635, 0xFEBA, 0xFEBB, 0xFEBC } },
                { 0x0636, new int[4] { 0x0636, 0xFEBE, 0xFEBF, 0xFEC0 } },
                { 0x0637, new int[4] { 0x0637, 0xFEC2, 0xFEC3, 0xFEC4 } },
                { 0x0638, new int[4] { 0x0638, 0xFEC6, 0xFEC7, 0xFEC8 } },
                { 0x0639, new int[4] { 0x0639, 0xFECA, 0xFECB, 0xFECC } },
                { 0x063A, new int[4] { 0x063A, 0xFECE, 0xFECF, 0xFED0 } },
                { 0x0640, new int[4] { 0x0640, 0x0640, 0x0640, 0x0640 } },
                { 0x0641, new int[4] { 0x0641, 0xFED2, 0xFED3, 0xFED4 } },
                { 0x0642, new int[4] { 0x0642, 0xFED6, 0xFED7, 0xFED8 } },
                { 0x06A9, new int[4] { 0x06A9, 0xFB8F, 0xFB90, 0xFB91 } },
                { 0x06AF, new int[4] { 0x06AF, 0xFB93, 0xFB94, 0xFB95 } },
                { 0x0644, new int[4] { 0x0644, 0xFEDE, 0xFEDF, 0xFEE0 } },
                { 0x0645, new int[4] { 0x0645, 0xFEE2, 0xFEE3, 0xFEE4 } },
                { 0x0646, new int[4] { 0x0646, 0xFEE6, 0xFEE7, 0xFEE8 } },
                { 0x0648, new int[4] { 0x0648, 0xFEEE, 0xFEED, 0xFEEE } },
                { 0x0647, new int[4] { 0x0647, 0xFEEA, 0xFEEB, 0xFEEC } },
                { 0x06CC, new int[4] { 0x06CC, 0xFBFD, 0xFBFE, 0xFBFF } },
                { 0x0622, new int[4] { 0x0622, 0xFE82, 0xFE81, 0xFE82 } },
                { 0xFEF1, new int[4] { 0xFEF1, 0xFEF2, 0xFEF3, 0xFEF4 } },
                { 0xFE93, new int[4] { 0xFE93, 0xFE94, 0xFE93, 0xFE94 } },
                { 0xFEEF, new int[4] { 0xFEEF, 0xFEF0, 0xFEEF, 0xFEF0 } },
                { 0xFE85, new int[4] { 0xFE85, 0xFE86, 0xFE85, 0xFE86 } },
                { 0xFE83, new int[4] { 0xFE83, 0xFE84, 0xFE83, 0xFE84 } },
                { 0xFE87, new int[4] { 0xFE87, 0xFE88, 0xFE87, 0xFE88 } },
                { 0xFED9, new int[4] { 0xFED9, 0xFEDA, 0xFEDB, 0xFEDC } },
                { 0xFE89, new int[4] { 0xFE89, 0xFE8A, 0xFE8B, 0xFE8C } },
                { 0x064A, new int[4] { 0xFEF1, 0xFEF2, 0xFEF3, 0xFEF4 } },
                { 0x0629, new int[4] { 0xFE93, 0xFE94, 0xFE93, 0xFE94 } },
                { 0x0649, new int[4] { 0xFEEF, 0xFEF0, 0xFEEF, 0xFEF0 } },
                { 0x0624, new int[4] { 0xFE85, 0xFE86, 0xFE85, 0xFE86 } },
                { 0x0623, new int[4] { 0xFE83, 0xFE84, 0xFE83, 0xFE84 } },
                { 0x0625, new int[4] { 0xFE87, 0xFE88, 0xFE87, 0xFE88 } },
                { 0x0643, new int[4] { 0xFED9, 0xFEDA, 0xFEDB, 0xFEDC } },
                { 0x0626, new int[4] { 0xFE89, 0xFE8A, 0xFE8B, 0xFE8C } },
            };

            // [1] is 1 for every listed code and [0] is 0 for some, such as 0x0627, so a character
            // after one of those gets p = 0; unlisted neighbours give 0 for both.
            boolStorage = new Dictionary<int, int[]>
            {
                { 0xFE8D,new int[2]{0,1} },
                { 0xFE8F,new int[2]{1,1} },
                { 0xFB56,new int[2]{1,1} },
                { 0xFE95,new int[2]{1,1} },
                { 0xFE99,new int[2]{1,1} },
                { 0xFE9D,new int[2]{1,1} },
                { 0xFB7A,new int[2]{1,1} },
                { 0xFEA1,new int[2]{1,1} },
                { 0xFEA5,new int[2]{1,1} },
                { 0xFEA9,new int[2]{0,1} },
                { 0xFEAB,new int[2]{0,1} },
                { 0xFEAD,new int[2]{0,1} },
                { 0xFEAF,new int[2]{0,1} },
                { 0xFB8A,new int[2]{0,1} },
                { 0xFEB1,new int[2]{1,1} },
                { 0xFEB5,new int[2]{1,1} },
                { 0xFEB9,new int[2]{1,1} },
                { 0xFEBD,new int[2]{1,1} },
                { 0xFEC1,new int[2]{1,1} },
                { 0xFEC5,new int[2]{1,1} },
                { 0xFEC9,new int[2]{1,1} },
                { 0xFECD,new int[2]{1,1} },
                { 0xFED1,new int[2]{1,1} },
                { 0xFED5,new int[2]{1,1} },
                { 0xFB8E,new int[2]{1,1} },
                { 0xFB92,new int[2]{1,1} },
                { 0xFEDD,new int[2]{1,1} },
                { 0xFEE1,new int[2]{1,1} },
                { 0xFEE5,new int[2]{1,1} },
                { 0xFEED,new int[2]{0,1} },
                { 0xFEE9,new int[2]{1,1} },
                { 0xFBFC,new int[2]{1,1} },
                { 0xFE81,new int[2]{0,1} },
                { 0x0627,new int[2]{0,1} },
                { 0x0628,new int[2]{1,1} },
                { 0x067E,new int[2]{1,1} },
                { 0x062A,new int[2]{1,1} },
                { 0x062B,new int[2]{1,1} },
                { 0x062C,new int[2]{1,1} },
                { 0x0686,new int[2]{1,1} },
                { 0x062D,new int[2]{1,1} },
                { 0x062E,new int[2]{1,1} },
                { 0x062F,new int[2]{0,1} },
                { 0x0630,new int[2]{0,1} },
                { 0x0631,new int[2]{0,1} },
                { 0x0632,new int[2]{0,1} },
                { 0x0698,new int[2]{0,1} },
                { 0x0633,new int[2]{1,1} },
                { 0x0634,new int[2]{1,1} },
                { 0x0635,new int[2]{1,1} },
                { 0x0636,new int[2]{1,1} },
                { 0x0637,new int[2]{1,1} },
                { 0x0638,new int[2]{1,1} },
                { 0x0639,new int[2]{1,1} },
                { 0x063A,new int[2]{1,1} },
                { 0x0640,new int[2]{1,1} },
                { 0x0641,new int[2]{1,1} },
                { 0x0642,new int[2]{1,1} },
                { 0x06A9,new int[2]{1,1} },
                { 0x06AF,new int[2]{1,1} },
                { 0x0644,new int[2]{1,1} },
                { 0x0645,new int[2]{1,1} },
                { 0x0646,new int[2]{1,1} },
                { 0x0648,new int[2]{0,1} },
                { 0x0647,new int[2]{1,1} },
                { 0x06CC,new int[2]{1,1} },
                { 0x0622,new int[2]{0,1} },
                { 0xFEF1,new int[2]{1,1} },
                { 0xFE93,new int[2]{0,1} },
                { 0xFEEF,new int[2]{0,1} },
                { 0xFE85,new int[2]{0,1} },
                { 0xFE83,new int[2]{0,1} },
                { 0xFE87,new int[2]{0,1} },
                { 0xFED9,new int[2]{1,1} },
                { 0xFE89,new int[2]{1,1} },
                { 0x064A,new int[2]{1,1} },
                { 0x0629,new int[2]{0,1} },
                { 0x0649,new int[2]{0,1} },
                { 0x0624,new int[2]{0,1} },
                { 0x0623,new int[2]{0,1} },
                { 0x0625,new int[2]{0,1} },
                { 0x0643,new int[2]{1,1} },
                { 0x0626,new int[2]{1,1} },
            };

            // Space, '!', '(', ')', '.' and ':' as character codes; space, '!' and '.' are still
            // filtered by neighbour in IsFarsi.
            exps = new List<int>(new int[] { 32, 33, 40, 41, 46, 58 });
        }
    }
}
