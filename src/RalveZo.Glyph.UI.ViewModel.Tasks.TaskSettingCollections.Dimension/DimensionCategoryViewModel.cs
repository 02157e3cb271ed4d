/*
 * Builds the dimension settings of one category from stored values for editing: options,
 * references, tie condition, wall reference, grouping, distances, dimension style and grids. The
 * order inside the constructor matters. The full option list is created first, then options are
 * picked, and references are looked up from the picked options, so the references depend on what
 * SelectDimensionOptions chose. Stored distances pass through UnitUtil with the project unit held
 * by GlyphState before they are shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.State;

namespace RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Dimension
{
    /// <summary>
    /// How one category is dimensioned: its options, the references measured, the tie to grids and levels, the offset and grouping.
    /// </summary>
    public partial class DimensionCategoryViewModel
    {
        private List<ReferenceViewModel> _selectedReferences = new List<ReferenceViewModel>();
        private bool _useCustomDatumGrids;

        public DimensionCategoryViewModel(string categoryName, int categoryElementId, List<int> referenceSelected, DimStringTieCondition dimStringTieCondition,
            WallLocationReference wallLocationReference, IList<DimensionWallOption> dimensionWallOptions, DimensionGroupOption groupedDimensionOption,
            List<DimensionOption> dimensionOptions, double groupedProximityDistance, double groupedDirectionToleranceDistance, double offset,
            bool useAnnotationCollision, bool reuseExistingDimensions, string dimStyleTypeId, List<string> datumGridStringLabels, bool useCustomDatumGrids,
            bool groupDimensionsChecked, Action<DimensionCategoryViewModel> updateComposerReferences, List<string> customReferencePlaneNames, bool partOfDimensionGroup = false)
        {
            CategoryName = categoryName;
            CategoryElementId = categoryElementId;
            PartOfDimensionGroup = partOfDimensionGroup;
            UpdateComposerReferences = updateComposerReferences;
            // Created first because SelectedDimensionOptions, which is passed to the reference
            // lookup two lines below, reads this list and would fail on null.
            AllDimensionOptions = CreateDimensionOptions(categoryElementId);
            SelectDimensionOptions(categoryElementId, dimensionWallOptions, dimensionOptions);
            // SelectedDimensionOptions is a deferred query, so the lookup sees the options as
            // marked at this point. The lookup also reports, through the out value, whether
            // several references may be picked.
            References = FindReferencesByCategoryInt(categoryElementId, out var multipleSelectionAllow, SelectedDimensionOptions);
            MultipleReferenceSelectionAllow = multipleSelectionAllow;
            // Only a null list falls back to the category's defaults. An empty stored list is not
            // null, so it takes the stored path instead.
            ReferenceSelected = referenceSelected == null ? SelectDefaultReferences(categoryElementId) : SelectReferenceStored(categoryElementId, referenceSelected, References);
            // Only a category that allows several references, and that has stored ones, restores
            // the full multi-selection. ReferenceSelected itself still holds a single entry.
            if (MultipleReferenceSelectionAllow && referenceSelected != null) SetMultipleReferenceSelected(referenceSelected, References);
            DimStringTieCondition = dimStringTieCondition;
            WallLocationReferenceSelected = wallLocationReference;
            // A stored None counts as unset and is replaced by the category's default grouping, so
            // None cannot be kept as a deliberate choice.
            SelectedGroupedDimensionOption = groupedDimensionOption == DimensionGroupOption.None ? SetDefaultGroupingOptions(categoryElementId) : groupedDimensionOption;
            // All three distances use the same conversion and the same project unit, so the view
            // model holds display figures rather than the stored ones.
            GroupedProximityDistance = UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(GlyphState.Instance.RevitGlyphUnit, groupedProximityDistance);
            GroupedDirectionToleranceDistance = UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(GlyphState.Instance.RevitGlyphUnit, groupedDirectionToleranceDistance);
            Offset = UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(GlyphState.Instance.RevitGlyphUnit, offset);
            UseAnnotationCollision = useAnnotationCollision;
            ReuseExistingDimensions = reuseExistingDimensions;
            // Matches the stored unique id against the document's dimension types. A missing or
            // stale id falls back to the first type, and to null when the document lists no types.
            DimStyleType = RevitStateViewModel.Instance.DimensionTypes.FirstOrDefault(t => t.UniqueId == dimStyleTypeId) ?? RevitStateViewModel.Instance.DimensionTypes.FirstOrDefault();
            // Each label is wrapped in an ElementViewModel whose other arguments are empty strings
            // and -1, so only the label carries data. A null list yields an empty collection.
            DatumGridStringLabels = new ObservableCollection<ElementViewModel>((datumGridStringLabels ?? new List<string>()).Select(l => new ElementViewModel("", -1, "", l)));
            UseCustomDatumGrids = useCustomDatumGrids;
            GroupDimensionsChecked = groupDimensionsChecked;
            // A null list becomes empty, so code reading the names needs no null check.
            CustomReferencePlaneNames = customReferencePlaneNames ?? new List<string>();
        }

        public string CategoryName { get; set; }
        public int CategoryElementId { get; }
        /// <summary>The category sits in a dimension group, which sets some of its options.</summary>
        public bool PartOfDimensionGroup { get; }
        /// <summary>Called when the options picked change, so that a composer group lists them.</summary>
        public Action<DimensionCategoryViewModel> UpdateComposerReferences { get; }
        public List<SortableDimensionOptionWrapperViewModel> AllDimensionOptions { get; set; }
        /// <summary>
        /// Recomputed on each read from the IsSelected flags of AllDimensionOptions. Copy it with
        /// ToList when a fixed snapshot is needed.
        /// </summary>
        public IEnumerable<DimensionOption> SelectedDimensionOptions => AllDimensionOptions.Where(o => o.IsSelected).Select(o => o.DimensionOption);
        public ObservableCollection<ReferenceViewModel> References { get; set; }
        public bool MultipleReferenceSelectionAllow { get; set; }
        public ReferenceViewModel ReferenceSelected { get; set; }
        public DimStringTieCondition DimStringTieCondition { get; set; }
        public WallLocationReference WallLocationReferenceSelected { get; set; }
        public DimensionGroupOption SelectedGroupedDimensionOption { get; set; }
        public double GroupedProximityDistance { get; set; }
        public double GroupedDirectionToleranceDistance { get; set; }
        public double Offset { get; set; }
        public bool UseAnnotationCollision { get; set; }
        public bool ReuseExistingDimensions { get; set; }
        public ElementViewModel DimStyleType { get; set; }
        /// <summary>The names of the grids the category's elements are dimensioned to, when custom grids are used.</summary>
        public ObservableCollection<ElementViewModel> DatumGridStringLabels { get; set; }
        public bool GroupDimensionsChecked { get; set; }
        public List<string> CustomReferencePlaneNames { get; set; }
    }
}
