/*
 * Holds the saved settings of a task that dimensions a view by category. The top-level settings
 * carry a style id, a collision flag, a selection mode and two lists of per-category settings.
 * BaseDimensionCategorySetting lets one list mix single categories (DimensionCategorySetting) with
 * groups (GroupDimensionCategorySetting) that carry their own category settings plus grouping
 * choices. Json.NET builds each class through its parameterless constructor, so values read from
 * JSON are kept as saved. The other constructors build settings in code and pass offsets through
 * UnitUtil.GetCorrectUnitsBasedOnProjectUnits with RevitState.DisplayUnitSystem, so that static
 * state must be set before they run.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using RalveZo.Glyph.Model.Enums;

namespace RalveZo.Glyph.Model.CommandSettings.Dimensions
{
    [JsonObject]
    public class DimensionViewByCategorySettings : IGlyphTaskSettings
    {
        public string DimStyleTypeId { get; set; }

        /// <summary>
        /// This list has no initializer, so it stays null unless it is set or deserialized, unlike
        /// DimensionCategoryOrGroupSettings below, which starts empty.
        /// </summary>
        public List<DimensionCategorySetting>  DimensionCategorySettings { get; set; }

        /// <summary>
        /// Defaults to true for new settings and for JSON that omits it; the per-category
        /// AutoCollisionSelected in DimensionCategorySetting defaults to false instead.
        /// </summary>
        public bool AutoCollisionSelected { get; set; } = true;

        public SelectionModeEnum SelectionMode { get; set; }
        /// <summary>
        /// Holds single categories and groups side by side through the abstract base type, and
        /// starts as an empty list.
        /// </summary>
        public List<BaseDimensionCategorySetting> DimensionCategoryOrGroupSettings { get; set; } = new List<BaseDimensionCategorySetting>();

        /// <summary>
        /// The property initializers above supply the defaults when Json.NET creates the object
        /// through this constructor.
        /// </summary>
        [JsonConstructor]
        public DimensionViewByCategorySettings()
        {
        }
    }

    /// <summary>
    /// A category to dimension on its own, or a group of categories dimensioned together.
    /// </summary>
    public abstract class BaseDimensionCategorySetting
    {
    }

    [JsonObject]
    public class GroupDimensionCategorySetting : BaseDimensionCategorySetting
    {
        [JsonConstructor]
        public GroupDimensionCategorySetting()
        {
        }

        /// <summary>
        /// Stores every argument as given, with no unit conversion of offsetBetweenLayers; a null
        /// list passed in replaces the empty initializer, so the property is then null.
        /// </summary>
        public GroupDimensionCategorySetting(string groupName, List<DimensionCategorySetting> dimensionCategorySettingsInsideGroup,
            DimensionGroupingStrategy combineStrategy, DimensionGroupOption globalDimensionGroupOption,
            List<(int, DimensionOption)> orderOfDimensionOptions, double offsetBetweenLayers)
        {
            GroupName = groupName;
            DimensionCategorySettingsInsideGroup = dimensionCategorySettingsInsideGroup;
            CombineStrategy = combineStrategy;
            GlobalDimensionGroupOption = globalDimensionGroupOption;
            OrderOfDimensionOptions = orderOfDimensionOptions;
            OffsetBetweenLayers = offsetBetweenLayers;
        }

        public string GroupName { get; set; }
        public List<DimensionCategorySetting> DimensionCategorySettingsInsideGroup { get; set; } = new List<DimensionCategorySetting>();
        public DimensionGroupingStrategy CombineStrategy { get; set; }
        public DimensionGroupOption GlobalDimensionGroupOption { get; set; }
        /// <summary>
        /// Ordered pairs of an int and a DimensionOption; the list starts empty so entries can be
        /// added without a null check.
        /// </summary>
        public List<(int, DimensionOption)> OrderOfDimensionOptions { get; set; } = new List<(int, DimensionOption)>();
        public double OffsetBetweenLayers { get; set; }
    }

    [JsonObject]
    public class DimensionCategorySetting : BaseDimensionCategorySetting
    {
        /// <summary>
        /// The category these dimension choices apply to.
        /// </summary>
        public int CategoryId { get;set;}

        public DimStringTieCondition DimStringTieConditionSelected { get; set; }

        public WallLocationReference WallLocationReferenceSelected { get; set; }

        public List<DimensionWallOption> DimensionWallOptionsSelected { get; set; }

        /// <summary>
        /// This list has no initializer, so it is null unless a constructor or JSON supplies it.
        /// </summary>
        public List<int> ReferencesSelectedIndexes { get; set; }

        public double DimensionOffset { get; set; }
        public DimensionGroupOption GroupedDimensionOption { get; set; }
        /// <summary>
        /// Starts empty; the full constructor also turns a null argument into an empty list.
        /// </summary>
        public List<DimensionOption> DimensionOptions { get; set; } = new List<DimensionOption>();
        public double GroupedProximityDistance { get; set; }
        public double GroupedDirectionToleranceDistance { get; set; }
        public string DimStyleTypeId { get; set; }
        public bool AutoCollisionSelected { get; set; }
        public bool ReuseExistingDimensions { get; set; }
        public bool GroupDimensionsChecked { get; set; }
        public List<string> DatumGridStringLabelsSelected { get; set; } = new List<string>();
        public bool UseCustomDatumGrids { get; set; }
        public List<string> CustomReferencePlaneNames { get; set; } = new List<string>();

        /// <summary>
        /// Json.NET path, where offsets are read as saved and are not passed through the unit
        /// conversion the other constructors apply.
        /// </summary>
        [JsonConstructor]
        public DimensionCategorySetting()
        {
        }

        /// <summary>
        /// Sets the category, references, tie condition, wall reference, wall options and offset.
        /// Every other property keeps its default: enums at their zero value, DimStyleTypeId null,
        /// and the option and label lists empty.
        /// </summary>
        public DimensionCategorySetting(int categoryId, List<int> referencesSelectedIndexes, DimStringTieCondition dimStringTieConditionSelected, WallLocationReference wallLocationReference, List<DimensionWallOption> dimensionWallOptionsSelected, double offset)
        {
            CategoryId = categoryId;
            ReferencesSelectedIndexes = referencesSelectedIndexes;
            DimStringTieConditionSelected = dimStringTieConditionSelected;
            WallLocationReferenceSelected = wallLocationReference;
            // The conversion reads the static RevitState.DisplayUnitSystem at construction time,
            // so the stored offset depends on the unit system in force at that moment.
            DimensionOffset = RalveZo.Revit.UnitUtil.GetCorrectUnitsBasedOnProjectUnits(RalveZo.Glyph.Core.State.RevitState.DisplayUnitSystem, offset);
            DimensionWallOptionsSelected = dimensionWallOptionsSelected;
        }

        /// <summary>
        /// Only dimensionOffset goes through unit conversion here; groupedProximityDistance and
        /// groupedDirectionToleranceDistance are stored exactly as passed.
        /// </summary>
        public DimensionCategorySetting(int categoryId, List<int> referencesSelectedIndexes, DimStringTieCondition dimStringTieConditionSelected,
            WallLocationReference wallLocationReferenceSelected, DimensionGroupOption groupedDimensionOption, List<DimensionOption> dimensionOptions,
            double groupedProximityDistance, double groupedDirectionToleranceDistance, double dimensionOffset, string dimStyleTypeId,
            bool autoCollisionSelected, bool reuseExistingDimensions, bool groupDimensionsChecked, List<string> datumGridStringLabelsSelected,
            bool useCustomDatumGrids, List<string> customReferencePlaneNames)
        {
            CategoryId = categoryId;
            ReferencesSelectedIndexes = referencesSelectedIndexes;
            DimStringTieConditionSelected = dimStringTieConditionSelected;
            WallLocationReferenceSelected = wallLocationReferenceSelected;
            GroupedDimensionOption = groupedDimensionOption;
            // Null lists become empty lists so later code can enumerate DimensionOptions,
            // DatumGridStringLabelsSelected and CustomReferencePlaneNames without null checks.
            DimensionOptions = dimensionOptions ?? new List<DimensionOption>();
            GroupedProximityDistance = groupedProximityDistance;
            GroupedDirectionToleranceDistance = groupedDirectionToleranceDistance;
            DimensionOffset = RalveZo.Revit.UnitUtil.GetCorrectUnitsBasedOnProjectUnits(RalveZo.Glyph.Core.State.RevitState.DisplayUnitSystem, dimensionOffset);
            DimStyleTypeId = dimStyleTypeId;
            AutoCollisionSelected = autoCollisionSelected;
            ReuseExistingDimensions = reuseExistingDimensions;
            GroupDimensionsChecked = groupDimensionsChecked;
            DatumGridStringLabelsSelected = datumGridStringLabelsSelected ?? new List<string>();
            UseCustomDatumGrids = useCustomDatumGrids;
            CustomReferencePlaneNames = customReferencePlaneNames ?? new List<string>();
        }
        /// <summary>
        /// Minimal form: WallLocationReferenceSelected keeps its default value, and
        /// DimensionWallOptionsSelected stays null because it has no initializer.
        /// </summary>
        public DimensionCategorySetting(int categoryId, List<int> referencesSelectedIndexes, DimStringTieCondition dimStringTieConditionSelected, double offset)
        {
            CategoryId = categoryId;
            ReferencesSelectedIndexes = referencesSelectedIndexes;
            DimStringTieConditionSelected = dimStringTieConditionSelected;
            DimensionOffset = RalveZo.Revit.UnitUtil.GetCorrectUnitsBasedOnProjectUnits(RalveZo.Glyph.Core.State.RevitState.DisplayUnitSystem, offset);
        }
    }
}
