/*
 * Holds the inputs for one dimension string: the line it lies along, the elements being measured,
 * their settings, and a flag saying whether graphics-overridden references should be used. It also
 * copies a refinery onto a new element list with fresh settings lists.
 */
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Revit.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.Helpers 
{
    public class DimensionRefinery
    {
        public IList<DimElement> ElementsBeingDimensioned { get; set; }

        public ReferenceArray References { get; set; }
        public Line Line { get; set; }

        public ElementRefinerySettings Settings { get; set; }

        /// <summary>
        /// Used to tell whether the dimension reference should be the original reference or the overridden one.
        /// </summary>
        public bool OverrideReferenceForGraphics { get; set; }
        /// <summary>
        /// Both constructors create a default settings object, but Settings has a public setter and
        /// may still be null, which is why callers check it.
        /// </summary>
        public DimensionRefinery()
        {
            Settings = new ElementRefinerySettings();
        }

        public DimensionRefinery(Line l, IList<DimElement> dimElements)
        {
            Line = l;
            ElementsBeingDimensioned = dimElements;

            Settings = new ElementRefinerySettings();
        }

        /// <summary>
        /// Copies the line, the settings and the override flag onto a new element list. The
        /// settings lists are duplicated, so editing the copy leaves the source unchanged. When the
        /// source settings are null, CategoryId becomes -1, UseStoredFamilyReferences becomes false
        /// and AddGridLevelReference becomes true.
        /// </summary>
        public static DimensionRefinery DuplicateDimensionRefinery(DimensionRefinery dimensionRefinery, IList<DimElement> elements)
        {
            var dr = new DimensionRefinery(dimensionRefinery.Line, elements);

            dr.Settings = new ElementRefinerySettings()
            {
                CategoryId = dimensionRefinery.Settings?.CategoryId ?? -1,
                UseStoredFamilyReferences = dimensionRefinery.Settings?.UseStoredFamilyReferences ?? false,
                AddGridLevelReference = dimensionRefinery.Settings?.AddGridLevelReference ?? true,
                PointsToReviseWallReferences = dimensionRefinery.Settings?.PointsToReviseWallReferences?.ToList() ?? new List<XYZ>(),
                ReferencesSelectedIndexes = dimensionRefinery.Settings?.ReferencesSelectedIndexes?.ToList() ?? new List<int>(),
                CustomReferencePlaneNames = dimensionRefinery.Settings?.CustomReferencePlaneNames?.ToList() ?? new List<string>(),
            };

            
            // The override flag is carried over so the copy keeps choosing between original and
            // overridden references the same way as the source.
            dr.OverrideReferenceForGraphics = dimensionRefinery.OverrideReferenceForGraphics;

            return dr;
        }

    }
}
