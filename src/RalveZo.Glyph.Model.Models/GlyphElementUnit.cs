using System.Collections.Generic;

namespace RalveZo.Glyph.Model.Models
{
    /// <summary>
    /// One unit of work for a command: the unique ids it takes in and, once it has run, the ids it made.
    /// </summary>
    public class GlyphElementUnit
    {
        public List<string> InputUniqueIds { get; set; } = new List<string>();
        public List<string> OutputUniqueIds { get; set; } = new List<string>();
    }

    /// <summary>
    /// Element units that a command processes together, by the name of the group of selection lists they came from.
    /// </summary>
    public class GlyphGroupElementUnits
    {
        public Dictionary<string, List<GlyphElementUnit>> GroupElementUnits { get; set; } = new Dictionary<string, List<GlyphElementUnit>>();
    }
}
