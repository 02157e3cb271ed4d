using System.Collections.Generic;
using RalveZo.Glyph.Model.Enums;

namespace RalveZo.Glyph.Model.Models
{
    /// <summary>
    /// Parameter filters on one category; all must hold (TrueForAll) or any one.
    /// </summary>
    public class GlyphFilterSet
    {
        public bool TrueForAll { get; set; } = true;
        public int Category { get; set; } = -1;
        public List<GlyphFilter> Filters { get; set; } = new List<GlyphFilter>();
    }

    public class GlyphFilter
    {
        public int CategoryId { get; set; }
        public string ParameterName { get; set; }
        public FilterEvaluator Evaluator { get; set; }
        public string Input { get; set; }
    }
}
