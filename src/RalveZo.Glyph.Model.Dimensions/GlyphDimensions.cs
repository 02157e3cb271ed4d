using System;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Glyph.Model.Dimensions
{
    /// <summary>
    /// The categories the dimension task dimensions, and which of them can share a dimension group.
    /// </summary>
    public static class GlyphDimensions
    {
        /// <summary>The categories whose elements are family instances, dimensioned on their reference planes.</summary>
        public static readonly List<int> FamilyInstanceCategoryInts = new List<int>
        {
            -2000023, // doors
            -2000014, // windows
            -2001000, // casework
            -2000100, // columns
            -2001330, // structural columns
            -2001300, // structural foundation
            -2000151, // generic models
            -2000080, // furniture
            -2001350, // specialty equipment
            -2001140, // mechanical equipment
            -2001060, // electrical fixtures
            -2001040, // electrical equipment
            -2001120, // lighting fixtures
            -2001160, // plumbing fixtures
            -2008013, // duct terminals
        };

        /// <summary>The categories dimensioned by their lines or faces.</summary>
        private static readonly List<int> LinearCategoryInts = new List<int>
        {
            -2000011, // walls
            -2001320, // structural framing
            -2008044, // pipes
            -2008000, // ducts
            -2008130, // cable trays
            -2000032, // floors
            -2000038, // ceilings
            -2000126, // stairs railings
            -2000160, // rooms
        };

        private const int Grids = -2000220;
        private const int Levels = -2000240;

        /// <summary>Every category the dimension task supports, by name.</summary>
        public static readonly List<(string, int)> SupportedCategoriesIntegers = new List<(string, int)>
        {
            ("Walls", -2000011), ("Grids", Grids), ("Levels", Levels), ("Doors", -2000023), ("Windows", -2000014), ("Rooms", -2000160),
            ("Floors", -2000032), ("Ceilings", -2000038), ("Casework", -2001000), ("Columns", -2000100), ("Structural Columns", -2001330),
            ("Structural Framing", -2001320), ("Structural Foundations", -2001300), ("Generic Models", -2000151), ("Furniture", -2000080),
            ("Specialty Equipment", -2001350), ("Mechanical Equipment", -2001140), ("Electrical Fixtures", -2001060),
            ("Electrical Equipment", -2001040), ("Lighting Fixtures", -2001120), ("Plumbing Fixtures", -2001160), ("Duct Terminals", -2008013),
            ("Pipes", -2008044), ("Ducts", -2008000), ("Cable Trays", -2008130), ("Railings", -2000126),
            ("MEP Fabrication Hangers", -2008193), ("MEP Fabrication Pipework", -2008208)
        };

        /// <summary>
        /// For a category that opens a dimension group, which categories may join it: grids join any group and any category joins grids;
        /// otherwise family-instance categories go with family-instance categories and line categories with line categories.
        /// </summary>
        public static readonly Dictionary<int, Func<int, bool>> CategoryRulesInt = SupportedCategoriesIntegers
            .Where(c => c.Item2 != Levels)
            .ToDictionary(c => c.Item2, c => (Func<int, bool>)(other =>
                other == Grids || c.Item2 == Grids || FamilyInstanceCategoryInts.Contains(other) == FamilyInstanceCategoryInts.Contains(c.Item2)));
    }
}
