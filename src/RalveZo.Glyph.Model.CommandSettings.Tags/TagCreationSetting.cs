/*
 * Holds per-category tag settings, and TagCreationSettings collects them, one per category.
 * Json.NET uses the parameterless constructor, which keeps the property defaults. The long
 * constructor chains to the short one, which sets category, symbol, flags and both offsets, then
 * adds the leader, elbow and grouping choices. Distances passed to either constructor go through
 * UnitUtil with RevitState.DisplayUnitSystem, so that state must be set before construction.
 */
using RalveZo.Common.Math;
using RalveZo.Glyph.Core.State;
using RalveZo.Revit;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalveZo.Glyph.Model.Enums;

namespace RalveZo.Glyph.Model.CommandSettings.Tags
{
    public class TagCreationSetting
    {
        public int CategoryId { get; set; }

        public string TagSymbolSelected { get; set; }

        public bool TagLeaderSelected { get; set; }

        public bool AutoCollisionSelected { get; set; }

        /// <summary>
        /// Default from Math.InToFt(12); it is kept when JSON omits the value and overwritten by
        /// both constructors.
        /// </summary>
        public double OffsetFromTag { get; set; } = Math.InToFt(12);

        /// <summary>
        /// Raw default of 4, not unit-converted; the constructors replace it with the converted
        /// argument.
        /// </summary>
        public double MaxOffsetFromElement { get; set; } = 4;
        public TagLeaderCondition TagEndCondition { get; set; }
        public TagOrientation TagOrientation { get; set; }
        public bool UseCustomElbowCondition { get; set; }
        public ElbowOrientation ElbowOrientation { get; set; }
        public double ElbowOffset { get; set; }
        public TagGroupingStrategy GroupingStrategy { get; set; }
        public double GroupingProximity { get; set; }

        [JsonConstructor]
        public TagCreationSetting()
        {
        }

        /// <summary>
        /// Runs the six-argument constructor first, so the shared fields are set before the leader,
        /// elbow and grouping fields below.
        /// </summary>
        public TagCreationSetting(int categoryId, string symbolSelected, bool leaderSelected, bool autoCollisionSelected, double offset,
            double maxOffsetFromElementCollisionOffsetFromTag, TagLeaderCondition tagEndCondition, TagOrientation tagOrientation,
            bool useCustomElbowCondition, ElbowOrientation elbowOrientation, double elbowOffset, TagGroupingStrategy groupingStrategy, double groupingProximity)
            : this(categoryId, symbolSelected, leaderSelected, autoCollisionSelected, offset, maxOffsetFromElementCollisionOffsetFromTag)
        {
            TagEndCondition = tagEndCondition;
            TagOrientation = tagOrientation;
            UseCustomElbowCondition = useCustomElbowCondition;
            ElbowOrientation = elbowOrientation;
            // ElbowOffset and GroupingProximity are unit-converted like the offsets; the enums and
            // the flag are stored as passed.
            ElbowOffset = UnitUtil.GetCorrectUnitsBasedOnProjectUnits(RevitState.DisplayUnitSystem, elbowOffset);
            GroupingStrategy = groupingStrategy;
            GroupingProximity = UnitUtil.GetCorrectUnitsBasedOnProjectUnits(RevitState.DisplayUnitSystem, groupingProximity);
        }
        /// <summary>
        /// The leader, elbow and grouping properties keep their defaults here: enums at zero value,
        /// 0 for distances and false for the flag.
        /// </summary>
        public TagCreationSetting(int categoryId, string symbolSelected, bool leaderSelected, bool autoCollisionSelected, double offset, double maxOffsetFromElementCollisionOffsetFromTag)
        {
            CategoryId = categoryId;
            TagLeaderSelected = leaderSelected;
            AutoCollisionSelected = autoCollisionSelected;
            OffsetFromTag = UnitUtil.GetCorrectUnitsBasedOnProjectUnits(RevitState.DisplayUnitSystem, offset);
            TagSymbolSelected = symbolSelected;
            MaxOffsetFromElement = UnitUtil.GetCorrectUnitsBasedOnProjectUnits(RevitState.DisplayUnitSystem, maxOffsetFromElementCollisionOffsetFromTag);
        }
    }

    /// <summary>
    /// The settings of a tag task: one per category to tag.
    /// </summary>
    [JsonObject]
    public class TagCreationSettings : IGlyphTaskSettings
    {
        /// <summary>
        /// Starts empty so categories can be added at once.
        /// </summary>
        public List<TagCreationSetting> TagCategorySettings { get; set; } = new List<TagCreationSetting>();
    }
}
