using System;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Glyph.Revit.Commands.Views.Helpers
{
    /// <summary>
    /// Orders values split into (text, number) parts: part by part, the text ignoring case, then the number as a number (so "A2" before "A10").
    /// </summary>
    public class AlphaNumericComparer : IComparer<IEnumerable<(string nonDigits, int value)>>
    {
        public int Compare(IEnumerable<(string nonDigits, int value)> x, IEnumerable<(string nonDigits, int value)> y)
        {
            var left = (x ?? Enumerable.Empty<(string, int)>()).ToList();
            var right = (y ?? Enumerable.Empty<(string, int)>()).ToList();
            for (var i = 0; i < Math.Min(left.Count, right.Count); i++)
            {
                var text = string.Compare(left[i].Item1, right[i].Item1, StringComparison.OrdinalIgnoreCase);
                if (text != 0) return text;
                var number = left[i].Item2.CompareTo(right[i].Item2);
                if (number != 0) return number;
            }
            return left.Count.CompareTo(right.Count);
        }
    }
}
