/*
 * Works out, for a dimensioning task, which reference choices, dimension options and grouping a
 * chosen Revit category offers, and which of them start selected. The static helpers map a
 * category id to reference lists, wall location references or fixed dimension options. The
 * instance methods then mark selections on the base class's AllDimensionOptions wrappers and fill
 * the private _selectedReferences list. For walls, every option wrapper gets UpdateReferences as
 * its callback, and that method rebuilds References from the ticked options. It then carries over
 * earlier picks, falls back to defaults, and notifies a group composer when the view model is part
 * of a dimension group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Utilities;
using RalveZo.Glyph.UI.ViewModel.Helpers;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.Revit.Convert.UI;
using RalveZo.Common.Extensions;

namespace RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Dimension
{
    public partial class DimensionCategoryViewModel : BaseDimensionCategoryViewModel
    {
        /// <summary>
        /// Reads return the backing list as it is. Writes copy the value into a new list with
        /// ToList, and a null write is ignored, so the old selection stays in place.
        /// </summary>
        public IEnumerable<ReferenceViewModel> SelectedReferences
        {
            get => _selectedReferences;
            set
            {
                if (value != null) _selectedReferences = value.ToList();
            }
        }
        
        public bool UseCustomDatumGrids
        {
            get => _useCustomDatumGrids;
            // Any write, true or false, runs the check below: if the label collection exists but
            // is empty, one placeholder entry built from an empty name, -1 and the text "1" is
            // added. A bound list therefore never starts empty.
            set
            {
                _useCustomDatumGrids = value;
                if (DatumGridStringLabels != null && !DatumGridStringLabels.Any())
                    DatumGridStringLabels.Add(new ElementViewModel("", -1, "", $"{1}", false, null));
            }
        }
        

        #region Static Methods


       

        /// <summary>
        /// Builds the reference choices for a category id, checking the branches in order and
        /// returning at the first match. Line categories such as levels, grids, railings, framing
        /// and fabrication give one "Curve References" entry with value 0. Floors, ceilings and
        /// rooms give one perimeter entry. Doors and windows give a centre entry (0) and a
        /// rough-opening entry (1). Ducts, pipes and cable trays give a centre line. The out flag
        /// starts false and is set true only on the wall path or the fallback path.
        /// </summary>
        public static ObservableCollection<ReferenceViewModel> FindReferencesByCategoryInt(int categoryId,
            out bool multipleSelectionAllow, IEnumerable<DimensionOption> dimensionWallOptions)
        {
            var references = new ObservableCollection<ReferenceViewModel>();
            multipleSelectionAllow = false;
            if (categoryId.Equals((int) BuiltInCategory.OST_Levels) || categoryId.Equals((int) BuiltInCategory.OST_Grids) || categoryId.Equals(EnumToIntConverter.RailingCategoryEnum) || categoryId.Equals((int) BuiltInCategory.OST_StructuralFraming) || categoryId.Equals((int) BuiltInCategory.OST_FabricationPipework) || categoryId.Equals((int) BuiltInCategory.OST_FabricationHangers))
            {
                references.Add(new ReferenceViewModel("Curve References", 0));
                return references;
            }

            if (categoryId.Equals(EnumToIntConverter.FloorsCategoryEnum)
                || categoryId.Equals(EnumToIntConverter.CeilingsCategoryEnum)
                || categoryId.Equals(EnumToIntConverter.RoomCategoryEnum))
            {
                references.Add(new ReferenceViewModel("Perimeter References", 0));
                return references;
            }

            if (categoryId.Equals((int) BuiltInCategory.OST_Doors)
                || categoryId.Equals((int) BuiltInCategory.OST_Windows))
            {
                var type = categoryId.Equals((int) BuiltInCategory.OST_Doors) ? "Door" : "Window";

                references.Add(new ReferenceViewModel($@"Plan: Center of {type}", 0));
                references.Add(new ReferenceViewModel($@"Plan/Elevation: Rough Openings", 1));
                return references;
            }
            // Walls are the only branch that reads dimensionWallOptions; the wall references
            // depend on which wall dimension options are passed in.
            if (categoryId.Equals((int) BuiltInCategory.OST_Walls))
            {
                multipleSelectionAllow = true;
                return GetWallReferences(dimensionWallOptions);
            }

            if (categoryId.Equals((int) BuiltInCategory.OST_DuctCurves) ||
                categoryId.Equals((int) BuiltInCategory.OST_PipeCurves) ||
                categoryId.Equals((int) BuiltInCategory.OST_CableTray))
            {
                references.Add(new ReferenceViewModel("Center Line", 0));
                return references;
            }
            

            // The fallback lists every value of FamilyInstanceReferenceTypeGlyph, labelled with
            // its description and numbered by its integer value. The flag is set inside the loop,
            // so multiple selection is allowed only if the enum has at least one value.
            foreach (FamilyInstanceReferenceTypeGlyph reference in Enum.GetValues(typeof(FamilyInstanceReferenceTypeGlyph)).OfType<FamilyInstanceReferenceTypeGlyph>())
            {
                references.Add(new ReferenceViewModel(reference.GetEnumDescription(), (int) reference));
                multipleSelectionAllow = true;
            }

            return references;
        }

        /// <summary>
        /// Marks wrappers in AllDimensionOptions as selected from stored options. It only ever sets
        /// IsSelected to true and never clears it, so wrappers that were already selected stay
        /// selected. Each category branch returns at its end, so only one branch runs per call.
        /// </summary>
        private void SelectDimensionOptions(int categoryId, IList<DimensionWallOption> selectedDimensionWallOptions,
            IEnumerable<DimensionOption> dimensionOptions)
        {
            // Copies the options into a local list; a null argument becomes an empty list, so the
            // wall branch can clear it and refill it.
            var dimens = dimensionOptions == null ? new List<DimensionOption>() : dimensionOptions.ToList();
            DebugLogger.Log($"SelectDimensionOptions -- {categoryId}");
            
            if (categoryId.Equals((int)BuiltInCategory.OST_Walls))
            {
                
                // For walls, a non-empty stored wall-option list replaces the passed options
                // completely. Each wall option is first converted to its DimensionOption.
                if (selectedDimensionWallOptions != null && selectedDimensionWallOptions.Any())
                {
                    dimens.Clear();
                    foreach (var wallOption in selectedDimensionWallOptions)
                        dimens.Add(wallOption.GetDimensionOptionFromWallOption());
                }

                if (dimens != null && dimens.Any())
                {
                    foreach (var wallOption in dimens)
                    {
                        var dimOption = AllDimensionOptions.FirstOrDefault(x => x.DimensionOption == wallOption);
                        if (dimOption != null)
                        {
                           // The interpolated log text below also assigns true, so the logged
                           // value always reads True.
                           var dimOptionWrapper = AllDimensionOptions.FirstOrDefault(x => x.DimensionOption == wallOption);
                          
                            dimOptionWrapper.IsSelected = true;
                            DebugLogger.Log(
                                $@" SelectDimensionOptions {dimOptionWrapper.DimensionOption.ToString()} -  {dimOptionWrapper.IsSelected = true}");

                        }
                    }
                }

                else if (AllDimensionOptions.Any())
                {
                    var dimensionOptionWrapperFirst = AllDimensionOptions.FirstOrDefault();
                    dimensionOptionWrapperFirst.IsSelected = true;
                    DebugLogger.Log(
                        $@" SelectDimensionOptions first {dimensionOptionWrapperFirst.DimensionOption.ToString()} -  {dimensionOptionWrapperFirst.IsSelected = true}");
                }
                
                return;
            }

            if (categoryId.Equals((int)BuiltInCategory.OST_Grids))
            {
                DebugLogger.Log($@"dimensionOptions != null === {dimensionOptions == null}");
                // Grids and levels select each stored option that has a wrapper and skip unknown
                // ones. With no stored options they select both the first and the last wrapper;
                // with a single wrapper that is the same one.
                if (dimensionOptions != null && dimensionOptions.Any())
                {
                    
                    DebugLogger.Log("dimensionOptions 1a");
                    foreach (var selectedDimensionOption in dimensionOptions)
                    {
                        if (AllDimensionOptions.FirstOrDefault(x=>x.DimensionOption == selectedDimensionOption) == null)
                        {
                           
                            DebugLogger.Log("dimensionOptions 1a - null");
                            continue;
                        }
                        var dimensionOptionWrapper = AllDimensionOptions
                            .FirstOrDefault(x => x.DimensionOption == selectedDimensionOption);
                        dimensionOptionWrapper.IsSelected = true;
                        DebugLogger.Log(
                            $@"dimensionOptions 1a - selected - {dimensionOptionWrapper.DimensionOption} - {dimensionOptionWrapper.IsSelected}");

                    }
                }
                else if (AllDimensionOptions.Any())
                {
                    DebugLogger.Log("dimensionOptions 2a");
                    AllDimensionOptions.FirstOrDefault().IsSelected = true;
                    AllDimensionOptions.LastOrDefault().IsSelected = true;
                }

                return;
            }

            if (categoryId.Equals((int)BuiltInCategory.OST_Levels))
            {
                DebugLogger.Log($@"dimensionOptions != null === {dimensionOptions == null}");
                if (dimensionOptions != null && dimensionOptions.Any())
                {
                    DebugLogger.Log("dimensionOptions 1a");
                    foreach (var selectedDimensionOption in dimensionOptions)
                    {
                        if (AllDimensionOptions.FirstOrDefault(x=>x.DimensionOption == selectedDimensionOption) == null)
                        {
                           
                            DebugLogger.Log("dimensionOptions 1a - null");
                            continue;
                        }
                        var dimensionOptionWrapper = AllDimensionOptions
                            .FirstOrDefault(x => x.DimensionOption == selectedDimensionOption);
                        dimensionOptionWrapper.IsSelected = true;
                        DebugLogger.Log(
                            $@"dimensionOptions 1a - selected - {dimensionOptionWrapper.DimensionOption} - {dimensionOptionWrapper.IsSelected}");

                    }
                }
                else if (AllDimensionOptions.Any())
                {
                    DebugLogger.Log("dimensionOptions 2a");
                    AllDimensionOptions.FirstOrDefault().IsSelected = true;
                    AllDimensionOptions.LastOrDefault().IsSelected = true;
                }

                return;
            }

            // Doors and windows select the matching stored options, or only the first wrapper when
            // none are stored.
            if (categoryId.Equals((int)BuiltInCategory.OST_Doors)) {

                if (dimensionOptions != null && dimensionOptions.Any())
                {
                    foreach (var selectedDimensionOption in dimensionOptions)
                        if (AllDimensionOptions.FirstOrDefault(x => x.DimensionOption == selectedDimensionOption) != null)
                            AllDimensionOptions.FirstOrDefault(x => x.DimensionOption == selectedDimensionOption).IsSelected
                                = true;
                }
                else if (AllDimensionOptions.Any()) AllDimensionOptions.FirstOrDefault().IsSelected = true;
                return;
            }
            
            if (categoryId.Equals((int)BuiltInCategory.OST_Windows)) {
            
                if (dimensionOptions != null && dimensionOptions.Any())
                {
                    foreach (var selectedDimensionOption in dimensionOptions)
                        if (AllDimensionOptions.FirstOrDefault(x => x.DimensionOption == selectedDimensionOption) != null)
                            AllDimensionOptions.FirstOrDefault(x => x.DimensionOption == selectedDimensionOption).IsSelected
                                = true;
                }
                else if (AllDimensionOptions.Any()) AllDimensionOptions.FirstOrDefault().IsSelected = true;
                return;
            }
            
            
            // Any other category ignores the stored options and selects the first wrapper, if
            // there is one.
            if (AllDimensionOptions.Any()) AllDimensionOptions.FirstOrDefault().IsSelected = true;
                
            
        }

        /// <summary>
        /// Maps each wall location reference to a ReferenceViewModel, using the enum description as
        /// the label and the enum's integer value as ReferenceEnum. With no matching options the
        /// result is a new empty collection.
        /// </summary>
        public static ObservableCollection<ReferenceViewModel> GetWallReferences(IEnumerable<DimensionOption> dimensionWallOptions)
        {
            var references = GetWallLocationReferences(dimensionWallOptions);
            return !references.Any() ? new ObservableCollection<ReferenceViewModel>() : references.Select(r => new ReferenceViewModel(r.GetEnumDescription(), (int) r)).ToObservableCollection();
        }

        /// <summary>
        /// Collects wall location references from the selected options, in a fixed order. Any
        /// plan-type option adds the six plan references, CurtainWallDimension adds the two
        /// elevation mullion references, and SectionWallOpenings adds the section reference. For
        /// example, {InteriorDimensions, SectionWallOpenings} gives the six plan entries followed
        /// by SectionHeightAndOpenings. Each group is added once however many of its options are
        /// present.
        /// </summary>
        public static ObservableCollection<WallLocationReference> GetWallLocationReferences(
            IEnumerable<DimensionOption> dimensionWallOptions)
        {
            var references = new List<WallLocationReference>();

            if (dimensionWallOptions.Contains(DimensionOption.InteriorDimensions) ||
                dimensionWallOptions.Contains(DimensionOption.ExteriorRoughOpeningsDimensions) ||
                dimensionWallOptions.Contains(DimensionOption.OverallExteriorWallDimension) ||
                dimensionWallOptions.Contains(DimensionOption.OverallBuildingDimension) ||
                dimensionWallOptions.Contains(DimensionOption.OverallExteriorWallAndCenterOpeningsDimension) ||
                dimensionWallOptions.Contains(DimensionOption.WallToDatumGrid))
            {
                references.Add(WallLocationReference.PlanCenterline);
                references.Add(WallLocationReference.PlanCoreCenterline);
                references.Add(WallLocationReference.PlanFinishFaceExterior);
                references.Add(WallLocationReference.PlanFinishFaceInterior);
                references.Add(WallLocationReference.PlanCoreExterior);
                references.Add(WallLocationReference.PlanCoreInterior);
            }

            if (dimensionWallOptions.Contains(DimensionOption.CurtainWallDimension))
            {
                references.Add(WallLocationReference.ElevationMullionWidths);
                references.Add(WallLocationReference.ElevationCenterMullion);
            }

            if (dimensionWallOptions.Contains(DimensionOption.SectionWallOpenings))
            {
                references.Add(WallLocationReference.SectionHeightAndOpenings);
            }

            return references.ToObservableCollection();
        }

        /// <summary>
        /// Returns the fixed dimension option for the few categories that have exactly one, as a
        /// one-element array. For example, cable trays give only CableTraysLength. Any other
        /// category gets an empty array, never null.
        /// </summary>
        public static IEnumerable<DimensionOption> GetDimensionOptionBasedOnCategory(int categoryElementId)
        {
            DebugLogger.Log($@"GetDimensionOptionBasedOnCategory categoryElementId {categoryElementId}");
            if (categoryElementId.Equals((int)BuiltInCategory.OST_StructuralFraming)) return new[] {DimensionOption.AllElements};

            if (categoryElementId.Equals((int)BuiltInCategory.OST_DuctCurves)) return new[] { DimensionOption.DuctsToDatumGrid };
            

            if (categoryElementId.Equals((int)BuiltInCategory.OST_PipeCurves)) return new[] { DimensionOption.PipesToDatumGrid };

            if (categoryElementId.Equals((int)BuiltInCategory.OST_CableTray)) return new[] { DimensionOption.CableTraysLength };
            
            if (categoryElementId.Equals((int)BuiltInCategory.OST_FabricationPipework))
                return new[] { DimensionOption.MEPFabricationPipeworkHorizontalToDatumGrid };
            
            if (categoryElementId.Equals((int)BuiltInCategory.OST_FabricationHangers))
                return new[] { DimensionOption.FabricationHangerToDatumGrid };
            

            return new DimensionOption[0];
        }

        /// <summary>
        /// Lists the six plan wall references in the same order the option-based overload uses for
        /// its plan block.
        /// </summary>
        public static ObservableCollection<WallLocationReference> GetWallLocationReferences()
        {
            return new List<WallLocationReference>
            {
                WallLocationReference.PlanCenterline,
                WallLocationReference.PlanCoreCenterline,
                WallLocationReference.PlanFinishFaceExterior,
                WallLocationReference.PlanFinishFaceInterior,
                WallLocationReference.PlanCoreExterior,
                WallLocationReference.PlanCoreInterior
            }.ToObservableCollection();
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Picks which single reference to show as selected from stored values. Every category
        /// except doors and windows returns the first reference, or null when the collection is
        /// empty. For doors and windows, a stored first value of 1 picks the second entry and any
        /// other value picks the first. That follows the order built by
        /// FindReferencesByCategoryInt, where index 1 is the rough-opening entry with value 1.
        /// </summary>
        public static ReferenceViewModel SelectReferenceStored(int categoryId, List<int> referenceSelected,
            ObservableCollection<ReferenceViewModel> references)
        {
            if (categoryId.Equals((int) BuiltInCategory.OST_Levels) || 
                categoryId.Equals((int) BuiltInCategory.OST_Grids) || 
                categoryId.Equals((int) BuiltInCategory.OST_DuctCurves) ||
                categoryId.Equals((int) BuiltInCategory.OST_PipeCurves)) return references.FirstOrDefault();
            if (categoryId.Equals(EnumToIntConverter.FloorsCategoryEnum)
                || categoryId.Equals(EnumToIntConverter.CeilingsCategoryEnum)
                || categoryId.Equals(EnumToIntConverter.StructuralFoundationCategoryEnum)) return references.FirstOrDefault();

            if (categoryId.Equals((int) BuiltInCategory.OST_Windows)
                || categoryId.Equals((int) BuiltInCategory.OST_Doors))
            {
                // referenceSelected must be non-null here. When its first value is 1, references
                // needs at least two entries for the index below.
                if (!referenceSelected.Any()) return references.FirstOrDefault();
                return referenceSelected[0] == 1 ? references[1] : references[0];
            }

            if (categoryId.Equals((int) BuiltInCategory.OST_Walls)) return references.FirstOrDefault();

            return references.FirstOrDefault();
        }

        /// <summary>
        ///     Select default option based on current selected category.
        /// </summary>
        private ReferenceViewModel SelectDefaultReferences(int categoryId)
        {
            if (categoryId.Equals(EnumToIntConverter.CaseworkCategoryEnum))
            {
                // Casework adds the references whose values are 0, 2, 6 or 8 to the selection, if
                // they are present.
                foreach (var reference in References)
                    if (reference.ReferenceEnum == 0 ||
                        reference.ReferenceEnum == 2
                        || reference.ReferenceEnum == 6
                        || reference.ReferenceEnum == 8)
                        _selectedReferences.Add(reference);
                return null;
            }

            // Other categories that allow multiple selection preselect the reference with value 1.
            // Single-selection categories just take the first entry.
            if (MultipleReferenceSelectionAllow)
            {
                foreach (var reference in References)
                    if (reference.ReferenceEnum == 1)
                        _selectedReferences.Add(reference);
                return null;
            }

            return References.FirstOrDefault();
        }

        /// <summary>
        /// Chooses the default grouping. Terminals, columns, lighting and plumbing fixtures, and
        /// fabrication hangers group by direction. Fabrication pipework groups by proximity and
        /// direction. Every other category dimensions elements one by one.
        /// </summary>
        private DimensionGroupOption SetDefaultGroupingOptions(int categoryId)
        {
            if (categoryId == (int) BuiltInCategory.OST_DuctTerminal
                || categoryId == (int) BuiltInCategory.OST_StructuralColumns
                || categoryId == (int) BuiltInCategory.OST_Columns
                || categoryId == (int) BuiltInCategory.OST_LightingFixtures
                || categoryId == (int) BuiltInCategory.OST_PlumbingFixtures)
                return DimensionGroupOption.GroupByDirection;

            if ( categoryId == (int) BuiltInCategory.OST_FabricationPipework)
                return DimensionGroupOption.GroupByProximityAndDirection;
            
            if ( categoryId == (int) BuiltInCategory.OST_FabricationHangers)
                return DimensionGroupOption.GroupByDirection;

            return DimensionGroupOption.IndividualDimension;
        }

        /// <summary>
        /// Restores a multi-reference selection from stored enum values into _selectedReferences.
        /// Entries are added to the existing list, which is not cleared first.
        /// </summary>
        public void SetMultipleReferenceSelected(List<int> referenceSelected,
            ObservableCollection<ReferenceViewModel> references)
        {
            // With one reference and one stored value, that reference is added whatever its value
            // is.
            if (references != null && references.Count > 0 && references.Count == 1 && referenceSelected.Count == 1)
            {
                _selectedReferences.Add(references.FirstOrDefault());
                return;
            }

            // If as many values are stored as there are references, nothing is added; for example,
            // 3 stored values against 3 references adds nothing. Otherwise each stored value is
            // matched by ReferenceEnum and unmatched values are skipped.
            if (referenceSelected.Count >= references.Count) return;
            foreach (var indexOfEnum in referenceSelected)
            {
                var refer = references.FirstOrDefault(r => r.ReferenceEnum.Equals(indexOfEnum));
                if (refer != null)
                    _selectedReferences.Add(refer);
            }
        }

        /// <summary>
        /// Walls use their fixed option list. Other categories wrap each option from the
        /// GetDimensionOptions extension, unselected by default, with UpdateReferences passed as
        /// the addReferences callback.
        /// </summary>
        public List<SortableDimensionOptionWrapperViewModel> CreateDimensionOptions(int categoryId)
        {
            var options = new List<SortableDimensionOptionWrapperViewModel>();
            if (categoryId.Equals((int) BuiltInCategory.OST_Walls)) return CreateSortableDimensionOptionWrapperViewModels();
            foreach (var dimensionOption in categoryId.GetDimensionOptions())
                options.Add(new SortableDimensionOptionWrapperViewModel(categoryId, dimensionOption, isSelectedDefault:false, addReferences: UpdateReferences));
            return options;
        }

        /// <summary>
        /// The three exterior and overall-wall options are always offered and start unselected. The
        /// five further options, which start selected by default, are added only when this view
        /// model is not part of a dimension group.
        /// </summary>
        public List<SortableDimensionOptionWrapperViewModel> CreateSortableDimensionOptionWrapperViewModels()
        {
            var options = new List<SortableDimensionOptionWrapperViewModel>();
            options.Add(new SortableDimensionOptionWrapperViewModel((int)BuiltInCategory.OST_Walls, DimensionOption.ExteriorRoughOpeningsDimensions, isSelectedDefault:false, addReferences: UpdateReferences));
            options.Add(new SortableDimensionOptionWrapperViewModel((int)BuiltInCategory.OST_Walls,DimensionOption.OverallExteriorWallAndCenterOpeningsDimension, isSelectedDefault:false, addReferences: UpdateReferences));
            options.Add(new SortableDimensionOptionWrapperViewModel((int)BuiltInCategory.OST_Walls,DimensionOption.OverallExteriorWallDimension, isSelectedDefault:false, addReferences: UpdateReferences));
            if (!PartOfDimensionGroup)
            {
                options.Add(new SortableDimensionOptionWrapperViewModel((int)BuiltInCategory.OST_Walls,DimensionOption.OverallBuildingDimension, isSelectedDefault:true, addReferences: UpdateReferences));
                options.Add(new SortableDimensionOptionWrapperViewModel((int)BuiltInCategory.OST_Walls,DimensionOption.InteriorDimensions, isSelectedDefault:true, addReferences: UpdateReferences));
                options.Add(new SortableDimensionOptionWrapperViewModel((int)BuiltInCategory.OST_Walls,DimensionOption.CurtainWallDimension, isSelectedDefault:true, addReferences: UpdateReferences));
                options.Add(new SortableDimensionOptionWrapperViewModel((int)BuiltInCategory.OST_Walls,DimensionOption.SectionWallOpenings, isSelectedDefault:true, addReferences: UpdateReferences));
                options.Add(new SortableDimensionOptionWrapperViewModel((int)BuiltInCategory.OST_Walls,DimensionOption.WallToDatumGrid, isSelectedDefault:true, addReferences: UpdateReferences));
            }
            return options;
        }

        /// <summary>
        /// Rebuilds the wall reference list from the currently ticked options and recomputes the
        /// selection. The order is: first the section reference, then the curtain reference, then
        /// earlier picks that still exist, and finally defaults if the list is still empty. For
        /// example, if previous values are {0, 9} and the rebuilt list has 0 but not 9, then 0 is
        /// kept and 9 is dropped.
        /// </summary>
        public void UpdateReferences()
        {
            // The earlier values are captured before References is replaced, because the rebuilt
            // list holds new ReferenceViewModel objects; previous picks are matched again by
            // value.
            var previous = _selectedReferences?.Select(r => r.ReferenceEnum).ToList();
            if (previous == null)
            {
                previous = new List<int>();
            }
            // get selected dimension option of walls for proper selection of WallLocationReferences
            var selectedDimensionWallOptions = AllDimensionOptions.Where(x => x.IsSelected).Select(e => e.DimensionOption);

            // Clearing first also empties the old collection instance for anything still bound to
            // it, before the new collection replaces it.
            References.Clear();
            References = GetWallReferences(selectedDimensionWallOptions);

            var referenceSelections = new List<ReferenceViewModel>();

            // selectedDimensionWallOptions is a lazy query, so each Contains call re-reads the
            // wrappers' current IsSelected state.
            if (selectedDimensionWallOptions.Contains(DimensionOption.SectionWallOpenings))
            {
                var sectionOption = References.FirstOrDefault(r => r.ReferenceEnum == 6);

                if (sectionOption != null) referenceSelections.Add(sectionOption);
            }

            // The curtain reference with value 7 is added only when neither 7 nor 8 is already
            // selected, so an existing curtain choice is not overridden.
            if (selectedDimensionWallOptions.Contains(DimensionOption.CurtainWallDimension)
                && !_selectedReferences.Any(x => x.ReferenceEnum == 7)
                && !_selectedReferences.Any(x => x.ReferenceEnum == 8))
            {
                var curtainOption = References.FirstOrDefault(r => r.ReferenceEnum == 7);
                if (curtainOption != null) referenceSelections.Add(curtainOption);
            }

            foreach (var previousEnum in previous)
            {
                var previousOption = References.FirstOrDefault(r => r.ReferenceEnum == previousEnum);
                if (previousOption != null && !referenceSelections.Contains(previousOption))
                    referenceSelections.Add(previousOption);
            }

            // if any references are not selected or ReferenceSelected is not found in reference list...choose default reference
            if (!referenceSelections.Any())
            {
                // This runs while _selectedReferences still holds the old selection, so the
                // defaults below depend on what was selected before the rebuild.
                var defaultReferences = SelectDefaultReferences();
                if (defaultReferences != null && defaultReferences.Any())
                     referenceSelections.AddRange(defaultReferences);
            }

            // The field and the property are both set. The property setter stores its own copy, so
            // _selectedReferences ends up as a copy and not as the local list.
            _selectedReferences = referenceSelections;
            SelectedReferences = referenceSelections;
            // Only members of a dimension group notify the composer, and the call is skipped when
            // no handler is attached.
            if (PartOfDimensionGroup)
                UpdateComposerReferences?.Invoke(this);
        }

        /// <summary>
        /// Builds default wall references from each ticked option, but only while
        /// SelectedReferences is empty. Plan-type options add the reference with value 0, curtain
        /// walls add 7, section openings add 6, and wall-to-grid adds 2. If one value is needed by
        /// several options, it is added once for each of them.
        /// </summary>
        public List<ReferenceViewModel> SelectDefaultReferences()
        {
            List<ReferenceViewModel> references = new List<ReferenceViewModel>();
            
            foreach (var dimensionOption in AllDimensionOptions.Where(x => x.IsSelected))
            {
                if (dimensionOption.DimensionOption == DimensionOption.ExteriorRoughOpeningsDimensions ||
                    dimensionOption.DimensionOption == DimensionOption.OverallExteriorWallAndCenterOpeningsDimension
                    || dimensionOption.DimensionOption == DimensionOption.OverallBuildingDimension ||
                    dimensionOption.DimensionOption == DimensionOption.InteriorDimensions
                    || dimensionOption.DimensionOption == DimensionOption.OverallExteriorWallDimension)
                {
                    if (!SelectedReferences.Any())
                    {
                        if (!SelectedReferences.Any(x => x.ReferenceEnum < 6))
                        {
                            // FirstOrDefault yields null when References has no entry with this
                            // value, and that null is added as it is.
                            references.Add(References.FirstOrDefault(
                                x => x.ReferenceEnum == 0));
                        }
                    }
                }
                else if (dimensionOption.DimensionOption == DimensionOption.CurtainWallDimension)
                {
                    if (!SelectedReferences.Any())
                    {
                        if (!SelectedReferences.Any(x =>
                            x.ReferenceEnum == 7 ||
                            x.ReferenceEnum == 8))
                        {
                            references.Add(References.FirstOrDefault(x =>
                                x.ReferenceEnum == 7));
                        }
                    }
                }
                else if (dimensionOption.DimensionOption == DimensionOption.SectionWallOpenings)
                {
                    if (!SelectedReferences.Any())
                    {
                        if (!SelectedReferences.Any(x =>
                            x.ReferenceEnum == 6))
                        {
                            references.Add(References.FirstOrDefault(x =>
                                x.ReferenceEnum == 6));
                        }
                    }
                }
                else if (dimensionOption.DimensionOption == DimensionOption.WallToDatumGrid)
                {
                    if (!SelectedReferences.Any())
                    {
                        if (!SelectedReferences.Any(x =>
                            x.ReferenceEnum < 6))
                        {
                            references.Add(References.FirstOrDefault(x =>
                                x.ReferenceEnum == 2));
                        }
                    }
                }

            }

            return references;
        }


        #endregion
    }
}
