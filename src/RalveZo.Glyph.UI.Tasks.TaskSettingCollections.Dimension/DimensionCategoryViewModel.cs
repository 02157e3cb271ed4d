/*
 * Builds the editable dimension settings for one element category. The constructor works out the
 * category's reference choices, tie conditions and wall options, then restores a stored selection
 * or applies defaults. For walls the steps chain through shared state: the wall option wrappers
 * are built first, and their IsSelected flags decide which location references appear in
 * References. A selection is held either as a single ReferenceSelected or, when
 * MultipleReferenceSelectionAllow is true, as IsSelected flags on the items, with
 * ReferencesSelectedCount holding the tally. Each property setter raises a change notification
 * only when the value actually differs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalveZo.Glyph.Core.Enums;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Revit.Convert.UI;
using RalveZo.Glyph.UI.ViewModels.Base;
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;
using RalveZo.Common.Extensions;
using RalveZo.Common.Utils;
using RalveZo.Revit;

namespace RalveZo.Glyph.UI.Tasks.TaskSettingCollections.Dimension
{
    public class DimensionCategoryViewModel : BaseViewModel
    {
        private ObservableCollection<ReferenceViewModel> _references;
        private ReferenceViewModel _referenceSelected;
        /// <summary>
        /// Number of references flagged IsSelected. This class sets it only during construction,
        /// either by counting or as a fixed value from the default rules, and does not refresh it
        /// when flags change later.
        /// </summary>
        private int _referencesSelectedCount;
        private bool _multipleReferenceSelectionAllow;
        private bool _areSettingsVisible;
        /// <summary>
        /// The starting value of 1.0 is always replaced in the constructor by the converted stored
        /// offset.
        /// </summary>
        private double _offset = 1.0;
        private DimStringTieCondition _dimStringTieCondition;
        private IList<DimStringTieCondition> _dimStringConditions;
        private WallLocationReference _wallLocationReferenceSelected;
        private ObservableCollection<WallLocationReference> _wallLocationReferences;
        private ObservableCollection<WallDimensionOptionWrapperViewModel> _dimensionWallOptions;
        /// <summary>
        /// Stays at 1 when no stored wall options are supplied or the category is not walls;
        /// otherwise it becomes the stored option count.
        /// </summary>
        private int _dimensionWallOptionsCount = 1;

        public string CategoryName { get; }

        public int CategoryElementId { get; }

        /// <summary>
        /// object.Equals on an ObservableCollection compares references, so assigning the same
        /// instance notifies nothing. Adding or removing items raises only the collection's own
        /// events, not a change of this property.
        /// </summary>
        public ObservableCollection<ReferenceViewModel> References
        {
            get
            {
                return this._references;
            }
            set
            {
                var obj = this;
                if (object.Equals(this.References, value))
                    return;
                this._references = value;
                obj.OnPropertyChanged(nameof (References));
            }
        }

        public ReferenceViewModel ReferenceSelected
        {
            get
            {
                return this._referenceSelected;
            }
            set
            {
                var obj = this;
                if (object.Equals(this._referenceSelected, value))
                    return;
                this._referenceSelected = value;
                obj.OnPropertyChanged(nameof (ReferenceSelected));
            }
        }

        public int ReferencesSelectedCount
        {
            get
            {
                return this._referencesSelectedCount;
            }
            set
            {
                var obj = this;
                if (this._referencesSelectedCount == value)
                    return;
                this._referencesSelectedCount = value;
                obj.OnPropertyChanged(nameof (ReferencesSelectedCount));
            }
        }

        public bool MultipleReferenceSelectionAllow
        {
            get
            {
                return this._multipleReferenceSelectionAllow;
            }
            set
            {
                var obj = this;
                if (this._multipleReferenceSelectionAllow == value)
                    return;
                this._multipleReferenceSelectionAllow = value;
                obj.OnPropertyChanged(nameof (MultipleReferenceSelectionAllow));
            }
        }

        public bool AreSettingsVisible
        {
            get
            {
                return this._areSettingsVisible;
            }
            set
            {
                var obj = this;
                if (this._areSettingsVisible == value)
                    return;
                this._areSettingsVisible = value;
                obj.OnPropertyChanged(nameof (AreSettingsVisible));
            }
        }

        public double Offset
        {
            get
            {
                return this._offset;
            }
            set
            {
                var obj = this;
                if (this._offset == value)
                    return;
                this._offset = value;
                obj.OnPropertyChanged(nameof (Offset));
            }
        }

        public DimStringTieCondition DimStringTieCondition
        {
            get
            {
                return this._dimStringTieCondition;
            }
            set
            {
                var obj = this;
                if (this._dimStringTieCondition == value)
                    return;
                this._dimStringTieCondition = value;
                obj.OnPropertyChanged(nameof (DimStringTieCondition));
            }
        }

        public IList<DimStringTieCondition> DimStringConditions
        {
            get
            {
                return this._dimStringConditions;
            }
            set
            {
                var obj = this;
                if (object.Equals(this.DimStringConditions, value))
                    return;
                this._dimStringConditions = value;
                obj.OnPropertyChanged(nameof (DimStringConditions));
            }
        }

        public WallLocationReference WallLocationReferenceSelected
        {
            get
            {
                return this._wallLocationReferenceSelected;
            }
            set
            {
                var obj = this;
                if (this._wallLocationReferenceSelected == value)
                    return;
                this._wallLocationReferenceSelected = value;
                obj.OnPropertyChanged(nameof (WallLocationReferenceSelected));
            }
        }

        public ObservableCollection<WallLocationReference> WallLocationReferences
        {
            get
            {
                return this._wallLocationReferences;
            }
            set
            {
                var obj = this;
                if (object.Equals(this.WallLocationReferences, value))
                    return;
                this._wallLocationReferences = value;
                obj.OnPropertyChanged(nameof (WallLocationReferences));
            }
        }

        public ObservableCollection<WallDimensionOptionWrapperViewModel> DimensionWallOptions
        {
            get
            {
                return this._dimensionWallOptions;
            }
            set
            {
                var obj = this;
                if (object.Equals(this.DimensionWallOptions, value))
                    return;
                this._dimensionWallOptions = value;
                obj.OnPropertyChanged(nameof (DimensionWallOptions));
            }
        }

        public int DimensionWallOptionsCount
        {
            get
            {
                return this._dimensionWallOptionsCount;
            }
            set
            {
                var obj = this;
                if (this._dimensionWallOptionsCount == value)
                    return;
                this._dimensionWallOptionsCount = value;
                obj.OnPropertyChanged(nameof (DimensionWallOptionsCount));
            }
        }

        /// <summary>
        /// Order matters. DimensionWallOptions must exist before References, because the wall
        /// branch of FindReferencesByCategoryInt reads it. References and
        /// MultipleReferenceSelectionAllow must be set before either selection helper runs, since
        /// both read them. A null referenceSelected means nothing was stored and defaults apply,
        /// while an empty list counts as stored.
        /// </summary>
        public DimensionCategoryViewModel(string categoryName, int categoryElementId, List<int> referenceSelected, DimStringTieCondition dimStringTieCondition, WallLocationReference wallLocationReference, IList<DimensionWallOption> dimensionWallOptions, double offset)
        {
            this.CategoryName = categoryName;
            this.CategoryElementId = categoryElementId;
            this.DimensionWallOptions = this.CreateWallDimensionOptions(categoryElementId, dimensionWallOptions);
            bool multipleSelectionAllow;
            this.References = this.FindReferencesByCategoryInt(categoryElementId, out multipleSelectionAllow);
            this.MultipleReferenceSelectionAllow = multipleSelectionAllow;
            this.ReferenceSelected = referenceSelected == null ? this.SelectDefaultReferences(categoryElementId) : this.SelectReferenceStored(categoryElementId, referenceSelected);
            this.DimStringConditions = this.GetDimensionTieConditionsByCategory(categoryElementId);
            this.DimStringTieCondition = dimStringTieCondition;
            this.WallLocationReferenceSelected = wallLocationReference;
            this.WallLocationReferences = DimensionCategoryViewModel.GetWallLocationReferences();
            // The stored offset is passed through the conversion for the current display unit
            // system before it is shown and edited.
            this.Offset = UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(RevitState.DisplayUnitSystem, offset);
            // Single-select categories and default selections stop here; in the default case
            // SelectDefaultReferences has already set the count.
            if (!this.MultipleReferenceSelectionAllow || referenceSelected == null)
                return;
            this.SetMultipleReferenceSelected(referenceSelected);
            // Counts after marking, so stored values with no matching reference are not counted:
            // references valued {0,1,2} with stored [2,5] give a count of 1.
            this.ReferencesSelectedCount = this.References.Count<ReferenceViewModel>(r =>
            {
                return r.IsSelected;
            });
        }

        /// <summary>
        /// Picks the reference list by category id and reports through multipleSelectionAllow
        /// whether several may be ticked at once; only the wall and fallback branches can set it to
        /// true.
        /// </summary>
        private ObservableCollection<ReferenceViewModel> FindReferencesByCategoryInt(
          int categoryId,
          out bool multipleSelectionAllow)
        {
            var viewModelList = new ObservableCollection<ReferenceViewModel>();
            multipleSelectionAllow = false;
            if (categoryId.Equals(EnumToIntConverter.LevelCategoryEnum) || categoryId.Equals(EnumToIntConverter.GridsCategoryEnum) || (categoryId.Equals(EnumToIntConverter.DuctsCategoryEnum) || categoryId.Equals(EnumToIntConverter.RailingCategoryEnum)))
            {
                // Level, grid, duct and railing categories get one fixed entry with value 0 and
                // single selection.
                viewModelList.Add(new ReferenceViewModel("Curve References", 0));
                return viewModelList;
            }
            if (categoryId.Equals(EnumToIntConverter.FloorsCategoryEnum) || categoryId.Equals(EnumToIntConverter.CeilingsCategoryEnum) || categoryId.Equals(EnumToIntConverter.StructuralFoundationCategoryEnum))
            {
                viewModelList.Add(new ReferenceViewModel("Perimeter References", 0));
                return viewModelList;
            }
            // Doors and windows get two entries, value 0 at index 0 for the centre and value 1 at
            // index 1 for rough openings; SelectReferenceStored indexes into this order.
            if (categoryId.Equals(EnumToIntConverter.DoorsCategoryEnum) || categoryId.Equals(EnumToIntConverter.WindowCategoryEnum))
            {
                string str = categoryId.Equals(EnumToIntConverter.DoorsCategoryEnum) ? "Door" : "Window";
                viewModelList.Add(new ReferenceViewModel("Center of " + str, 0));
                viewModelList.Add(new ReferenceViewModel("Rough Openings", 1));
                return viewModelList;
            }
            if (categoryId.Equals(EnumToIntConverter.WallsCategoryEnum))
            {
                // Wall references come from the currently ticked wall options, which is why the
                // constructor must build DimensionWallOptions before calling this.
                ObservableCollection<WallLocationReference> locationReferences = this.GetWallLocationReferencesBasedOnSelectedOptions(this.DimensionWallOptions);
                // With no option ticked, for example when an empty option list was stored, walls
                // get no references and stay single-select.
                if (!locationReferences.Any<WallLocationReference>())
                {
                    return new ObservableCollection<ReferenceViewModel>();
                }
                multipleSelectionAllow = true;
                return locationReferences.Select<WallLocationReference, ReferenceViewModel>(r =>
                {
                    // Each reference's value is the WallLocationReference cast to int, and
                    // SetMultipleReferenceSelected matches stored ints against that value.
                    return new ReferenceViewModel(r.GetDescription<WallLocationReference>(), (int) r);
                }).ToObservableCollection<ReferenceViewModel>();
            }
            // Other categories take the generic reference list, and multiple selection turns on
            // only if the builder yields at least one item.
            foreach (ReferenceViewModel databaseViewModel in RevitViewModelBuilder.BuildReferenceViewModels())
            {
                viewModelList.Add(databaseViewModel);
                multipleSelectionAllow = true;
            }
            return viewModelList;
        }

        private ObservableCollection<WallLocationReference> GetWallLocationReferencesBasedOnSelectedOptions(
          ObservableCollection<WallDimensionOptionWrapperViewModel> dimensionWallOptions)
        {
            // Passes on only the wrappers whose IsSelected flag is set.
            return DimensionCategoryViewModel.GetWallLocationReferences(dimensionWallOptions.Where<WallDimensionOptionWrapperViewModel>(x => x.IsSelected).ToList<WallDimensionOptionWrapperViewModel>());
        }

        /// <summary>
        /// Maps chosen wall options to location references as a union of fixed groups, in plan,
        /// elevation, section order. Each group is added at most once, so no duplicates arise,
        /// options outside these tests add nothing, and an empty input gives an empty result.
        /// Example: interior dimensions plus curtain wall gives the six plan references followed by
        /// the two mullion references.
        /// </summary>
        public static ObservableCollection<WallLocationReference> GetWallLocationReferences(
          List<WallDimensionOptionWrapperViewModel> selectedDimensionWallOptions)
        {
            var locationReferenceList = new List<WallLocationReference>();
            List<DimensionWallOption> list = selectedDimensionWallOptions.Select<WallDimensionOptionWrapperViewModel, DimensionWallOption>(x => x.DimensionWallOption).ToList<DimensionWallOption>();
            if (list.Contains(DimensionWallOption.InteriorDimensions) || list.Contains(DimensionWallOption.ExteriorRoughOpeningsDimensions) || (list.Contains(DimensionWallOption.OverallExteriorWallDimension) || list.Contains(DimensionWallOption.OverallBuildingDimension)))
            {
                locationReferenceList.Add(WallLocationReference.PlanCenterline);
                locationReferenceList.Add(WallLocationReference.PlanCoreCenterline);
                locationReferenceList.Add(WallLocationReference.PlanFinishFaceExterior);
                locationReferenceList.Add(WallLocationReference.PlanFinishFaceInterior);
                locationReferenceList.Add(WallLocationReference.PlanCoreExterior);
                locationReferenceList.Add(WallLocationReference.PlanCoreInterior);
            }
            if (list.Contains(DimensionWallOption.CurtainWallDimension))
            {
                locationReferenceList.Add(WallLocationReference.ElevationMullionWidths);
                locationReferenceList.Add(WallLocationReference.ElevationCenterMullion);
            }
            if (list.Contains(DimensionWallOption.SectionWallOpenings))
                locationReferenceList.Add(WallLocationReference.SectionHeightAndOpenings);
            return locationReferenceList.ToObservableCollection<WallLocationReference>();
        }

        /// <summary>
        /// Returns just the six plan references whatever wall options are chosen; the constructor
        /// uses it to fill WallLocationReferences.
        /// </summary>
        public static ObservableCollection<WallLocationReference> GetWallLocationReferences()
        {
            return new List<WallLocationReference>()
            {
                WallLocationReference.PlanCenterline,
                WallLocationReference.PlanCoreCenterline,
                WallLocationReference.PlanFinishFaceExterior,
                WallLocationReference.PlanFinishFaceInterior,
                WallLocationReference.PlanCoreExterior,
                WallLocationReference.PlanCoreInterior
            }.ToObservableCollection<WallLocationReference>();
        }

        /// <summary>
        /// Restores the single selection from stored values. For walls it also assigns
        /// ReferenceSelected directly; the constructor then assigns the same value, which raises no
        /// second notification.
        /// </summary>
        private ReferenceViewModel SelectReferenceStored(
          int categoryId,
          List<int> referenceSelected)
        {
            if (categoryId.Equals(EnumToIntConverter.LevelCategoryEnum) || categoryId.Equals(EnumToIntConverter.GridsCategoryEnum) || categoryId.Equals(EnumToIntConverter.DuctsCategoryEnum))
                return this.References.FirstOrDefault<ReferenceViewModel>();
            if (categoryId.Equals(EnumToIntConverter.FloorsCategoryEnum) || categoryId.Equals(EnumToIntConverter.CeilingsCategoryEnum) || categoryId.Equals(EnumToIntConverter.StructuralFoundationCategoryEnum))
                return this.References.FirstOrDefault<ReferenceViewModel>();
            if (categoryId.Equals(EnumToIntConverter.DoorsCategoryEnum) || categoryId.Equals(EnumToIntConverter.WindowCategoryEnum))
            {
                if (!referenceSelected.Any<int>())
                    return this.References.FirstOrDefault<ReferenceViewModel>();
                // The choice depends on how many values were stored, not which ones: a single
                // stored value picks the centre entry at index 0, and two or more pick rough
                // openings at index 1.
                return referenceSelected.Count != 1 ? this.References[1] : this.References[0];
            }
            // Any remaining category gets its first reference, or null when the list is empty.
            if (!categoryId.Equals(EnumToIntConverter.WallsCategoryEnum))
                return this.References.FirstOrDefault<ReferenceViewModel>();
            return this.ReferenceSelected = this.References.FirstOrDefault<ReferenceViewModel>();
        }

        /// <summary>
        /// Default selection when nothing was stored. Multi-select categories return null, so their
        /// choice lives in the IsSelected flags and the count. Single-select categories get the
        /// first reference, or null when the list is empty.
        /// </summary>
        private ReferenceViewModel SelectDefaultReferences(int categoryId)
        {
            // Casework is tested before the multi-select flag, so it gets its own preset whatever
            // that flag says.
            if (categoryId.Equals(EnumToIntConverter.CaseworkCategoryEnum))
            {
                foreach (ReferenceViewModel reference in this.References)
                {
                    if (reference.ReferenceEnum == 0 || reference.ReferenceEnum == 2 || (reference.ReferenceEnum == 6 || reference.ReferenceEnum == 8))
                        reference.IsSelected = true;
                }
                // The count is fixed at 4 rather than counted. It will not match the number of
                // flags if any of the values 0, 2, 6 or 8 has no matching reference.
                this.ReferencesSelectedCount = 4;
                return null;
            }
            if (this.MultipleReferenceSelectionAllow)
            {
                foreach (ReferenceViewModel reference in this.References)
                {
                    // Other multi-select categories tick only the reference whose value is 1,
                    // again with a fixed count of 1.
                    if (reference.ReferenceEnum == 1)
                        reference.IsSelected = true;
                }
                this.ReferencesSelectedCount = 1;
                return null;
            }
            return this.References.FirstOrDefault<ReferenceViewModel>();
        }

        /// <summary>
        /// Ticks each reference whose value equals a stored int. Unmatched values and duplicates
        /// cause no error, and flags already set are never cleared.
        /// </summary>
        private void SetMultipleReferenceSelected(List<int> referenceSelected)
        {
            // When more values are stored than there are references, nothing is ticked at all.
            if (referenceSelected.Count > this.References.Count)
                return;
            using (List<int>.Enumerator enumerator = referenceSelected.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    int indexOfEnum = enumerator.Current;
                    ReferenceViewModel referenceViewModel = this.References.FirstOrDefault<ReferenceViewModel>(r =>
                    {
                        return r.ReferenceEnum.Equals(indexOfEnum);
                    });
                    if (referenceViewModel != null)
                        referenceViewModel.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Doors and windows get every tie condition; other categories lose the two wall-tie
        /// options.
        /// </summary>
        private IList<DimStringTieCondition> GetDimensionTieConditionsByCategory(
          int categoryId)
        {
            // Enum.GetValues returns the values sorted by their underlying numbers, and that order
            // is what the list and the UI show.
            List<DimStringTieCondition> list = Enum.GetValues(typeof (DimStringTieCondition)).Cast<DimStringTieCondition>().ToList<DimStringTieCondition>();
            if (categoryId.Equals(EnumToIntConverter.DoorsCategoryEnum) || categoryId.Equals(EnumToIntConverter.WindowCategoryEnum))
                return list;
            int index1 = list.IndexOf(DimStringTieCondition.TieToNearestWallAndGrid);
            int index2 = list.IndexOf(DimStringTieCondition.TieToNearestWall);
            // If either option is absent, the list is returned whole rather than with just one of
            // them removed.
            if (index1.Equals(-1) || index2.Equals(-1))
                return list;
            // Removing the higher index first keeps the lower index valid. With indices 3 and 5,
            // removing 5 and then 3 is correct, whereas removing 3 first would shift the item at 5
            // down to 4.
            list.RemoveAt(Math.Max(index1, index2));
            list.RemoveAt(Math.Min(index1, index2));
            return list;
        }

        /// <summary>
        /// Only walls get wall options; other categories get an empty collection, and
        /// DimensionWallOptionsCount keeps its default of 1.
        /// </summary>
        private ObservableCollection<WallDimensionOptionWrapperViewModel> CreateWallDimensionOptions(
          int categoryId,
          IList<DimensionWallOption> dimensionWallOptions)
        {
            if (!categoryId.Equals(EnumToIntConverter.WallsCategoryEnum))
                return new ObservableCollection<WallDimensionOptionWrapperViewModel>();
            // Creates one wrapper per DimensionWallOption value, all unticked at first.
            ObservableCollection<WallDimensionOptionWrapperViewModel> optionWrapperViewModels = Enum.GetValues(typeof (DimensionWallOption)).Cast<DimensionWallOption>().Select<DimensionWallOption, WallDimensionOptionWrapperViewModel>(x => new WallDimensionOptionWrapperViewModel(x)).ToObservableCollection<WallDimensionOptionWrapperViewModel>();
            if (dimensionWallOptions == null)
            {
                // With nothing stored, the first option is ticked as the default and the count
                // stays at 1.
                optionWrapperViewModels.FirstOrDefault<WallDimensionOptionWrapperViewModel>().IsSelected = true;
                return optionWrapperViewModels;
            }
            foreach (WallDimensionOptionWrapperViewModel optionWrapperViewModel in optionWrapperViewModels)
            {
                if (dimensionWallOptions.Contains(optionWrapperViewModel.DimensionWallOption))
                    optionWrapperViewModel.IsSelected = true;
            }
            // The count is the stored list's length, so a duplicate in it is counted twice, and an
            // empty list gives 0 with nothing ticked.
            this.DimensionWallOptionsCount = dimensionWallOptions.Count;
            return optionWrapperViewModels;
        }
    }
}
