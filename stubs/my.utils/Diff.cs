// Stand-in for the my.utils diff library, which NuGet does not serve here: the two calls that
// PageDiff makes, handing the comparison on to DiffPlex.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DiffPlex;
using DiffPlex.Chunkers;

namespace my.utils
{
    public class Diff
    {
        public struct Item
        {
            public int StartA;
            public int StartB;
            public int deletedA;
            public int insertedB;
        }

        // Compares the texts line by line (lines end with '\n').
        public static Item[] DiffText(string textA, string textB, bool trimSpace, bool ignoreSpace, bool ignoreCase)
        {
            var codes = new Dictionary<string, int>();
            return DiffInt(LineCodes(textA, codes, trimSpace, ignoreSpace, ignoreCase),
                LineCodes(textB, codes, trimSpace, ignoreSpace, ignoreCase));
        }

        public static Item[] DiffInt(int[] arrayA, int[] arrayB)
        {
            var symbols = new Dictionary<int, char>();
            var result = new Differ().CreateDiffs(Symbols(arrayA, symbols), Symbols(arrayB, symbols), false, false, new CharacterChunker());
            return result.DiffBlocks.Select(block => new Item
            {
                StartA = block.DeleteStartA,
                deletedA = block.DeleteCountA,
                StartB = block.InsertStartB,
                insertedB = block.InsertCountB
            }).ToArray();
        }

        static int[] LineCodes(string text, Dictionary<string, int> codes, bool trimSpace, bool ignoreSpace, bool ignoreCase)
        {
            return text.Split('\n').Select(line =>
            {
                if (trimSpace) line = line.Trim();
                if (ignoreSpace) line = Regex.Replace(line, "\\s+", " ");
                if (ignoreCase) line = line.ToLowerInvariant();
                int code;
                if (!codes.TryGetValue(line, out code))
                    codes[line] = code = codes.Count;
                return code;
            }).ToArray();
        }

        // One character a distinct value, so that DiffPlex compares the values one by one.
        static string Symbols(int[] values, Dictionary<int, char> symbols)
        {
            return new string(values.Select(value =>
            {
                char symbol;
                if (!symbols.TryGetValue(value, out symbol))
                    symbols[value] = symbol = (char)symbols.Count;
                return symbol;
            }).ToArray());
        }
    }
}
