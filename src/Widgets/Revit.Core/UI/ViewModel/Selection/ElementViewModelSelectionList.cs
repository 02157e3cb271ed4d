/*
 * Holds one selectable element list for a category: which elements are offered, which filters
 * apply and which ones the user picked. Changing Category or RevitModelsSelected rebuilds the
 * offered elements. The active document's collections come from RevitStateViewModel, while other
 * models supply only levels, scope boxes and rooms. Selection edits funnel through
 * OnSelectionChanged, and SaveElementSelectionList with GetSelectedFilteredElements turns the view
 * model into the stored ElementSelectionList, keeping elements as UniqueIds with an optional
 * document suffix.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Autodesk.Revit.UI.Selection;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Model.Selection;
using RalveZo.Glyph.UI.ViewModel.Filters;
using RalveZo.Glyph.UI.ViewModel.NamingSettings.Helper;
using RalveZo.Glyph.UI.ViewModel.Revit;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.State;
using RalveZo.Glyph.Revit.Convert.UI;
using RalveZo.Common.Extensions;

namespace RalveZo.Glyph.UI.ViewModel.Selection
{
    public partial class ElementViewModelSelectionList : BaseViewModelSelectionList
    {
        /// <summary>
        /// Null assignments are ignored; UpdateSettingsOnCategoryChanged runs before _category is
        /// overwritten, so it can still read the previous category while handling the new one.
        /// </summary>
        public CategoryViewModel Category
        {
            get => _category;
            set
            {
                if (value == null) return;
                //store old element selection
                UpdateSettingsOnCategoryChanged(value, this);
                //mutate category
                _category = value;
            }
        }


        /// <summary>
        /// The setter copies the incoming list only once IsInitialized is true; before that, or for
        /// null, the old list stays while both change notifications still fire.
        /// </summary>
        public IList<ElementViewModel> SelectedFilteredElementViewModels
        {
            get => _selectedFilteredElementViewModels;
            set
            {
                if (value != null && IsInitialized)
                    _selectedFilteredElementViewModels = value.ToList();
                OnSelectionChanged();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Adds straight into the backing list returned by the getter, skipping elements Contains
        /// already finds, and raises only OnSelectionChanged, not OnPropertyChanged.
        /// </summary>
        public void AppendElement(ElementViewModel element)
        {
            if (SelectedFilteredElementViewModels.Contains(element)) return;
            SelectedFilteredElementViewModels.Add(element);
            OnSelectionChanged();
        }

        /// <summary>
        /// Removing an element that is not in the list leaves the list as it is but still raises
        /// OnSelectionChanged.
        /// </summary>
        public void RemoveElement(ElementViewModel element)
        {
            _selectedFilteredElementViewModels.Remove(element);
            OnSelectionChanged();
        }

        public void ClearList()
        {
            _selectedFilteredElementViewModels.Clear();
            OnSelectionChanged();
        }

        /// <summary>
        /// Every assignment, even of the same value, triggers OnSelectionChanged.
        /// </summary>
        public ElementSelectionOption ElementSelectionOptionSelected
        {
            get => _elementSelectionOptionSelected;
            set
            {
                _elementSelectionOptionSelected = value;
                OnSelectionChanged();
            }
        }


        /// <summary>
        /// Reads Category.Name on each access, so it needs Category to be set.
        /// </summary>
        public string BundleOptionName => "Selection Bundle Option - " + Category.Name;

        /// <summary>
        /// Null is ignored; any other assignment resets the selection and rebuilds
        /// FilteredElementViewModels through UpdateFilteredElementsBasedOnRevitModelSelection.
        /// </summary>
        public IEnumerable<RevitModelViewModel> RevitModelsSelected
        {
            get => _revitModelsSelected;
            set
            {
                if (value == null) return;
                _revitModelsSelected = value;
                UpdateFilteredElementsBasedOnRevitModelSelection();
            }
        }


        /// <summary>
        /// Maps the view model into the stored ElementSelectionList and needs Category and
        /// FilterSet to be set.
        /// </summary>
        public static ElementSelectionList SaveElementSelectionList(ElementViewModelSelectionList vmList)
        {
            // Only direct FilterViewModel children are saved as filters, so OfType skips nested
            // filter sets. The filter set category comes from the first child, or -1 when there
            // are none, and models are saved by UniqueId, with an empty list when none are
            // selected.
            return new ElementSelectionList
            {
                AllowCategoryChange = vmList.AllowCategoryChange,
                CategoryId = vmList.Category.ElementId,
                CategoryName = vmList.Category.Name,
                FilterSet = new GlyphFilterSet
                {
                    TrueForAll = vmList.FilterSet.TrueForAll,
                    Filters = vmList.FilterSet.FilterOrFilterSets.OfType<FilterViewModel>()
                        .Select(f => new GlyphFilter
                        {
                            CategoryId = f.Category,
                            Evaluator = f.CurrentFilterEval,
                            ParameterName = f.CurrentParameter?.ParameterName,
                            Input = f.CurrentUserInput
                        }).ToList(),
                    Category = (vmList.FilterSet.FilterOrFilterSets.FirstOrDefault()) != null ? vmList.FilterSet.FilterOrFilterSets.FirstOrDefault().Category : -1
                },
                SelectedFilteredElements = GetSelectedFilteredElements(vmList.SelectedFilteredElementViewModels),
                IndexOrderList = vmList.IndexOrderList,
                ElementSelectionOptionSelected = vmList.ElementSelectionOptionSelected,
                UniqueElementSelectionSelected = vmList.UniqueElementSelectionSelected,
                RevitModelsSelected = vmList.RevitModelsSelected != null ? vmList.RevitModelsSelected.Select(x => x.UniqueId).ToList() : new List<string>(),
                ElementsSelectedManually = vmList.ElementsSelectedManually.ToList()
            };
        }


        public static List<string> GetSelectedFilteredElements(IList<ElementViewModel> selectedElementViewModels)
        {
            var selectedElements = new List<string>();
            foreach (var element in selectedElementViewModels)
            {
                if (element.ElementName.Contains("@") && !element.ElementName.Contains("@copy@"))
                    selectedElements.Add(element.UniqueId + "@" + element.DocumentName);
                else
                    selectedElements.Add(element.UniqueId);
            }
            return selectedElements;
        }




        /// <summary>
        /// Replaces FilterSet with a new one for the category, dropping the existing filters, then,
        /// if asked, points the offered elements at the matching RevitStateViewModel collection.
        /// </summary>
        public void UpdateElementsForSelectionFromCategory(CategoryViewModel category, bool initializeElements = true)
        {
            var catId = category.ElementId;

            //set new filters - clears filter object on old list when new category set.
            FilterSet =
                new FilterSetViewModel(catId, true);

            if (initializeElements)
            {
                // Categories missing from the chain below keep this empty collection, so they
                // offer no elements.
                var listToUpdateTo = new ObservableCollection<ElementViewModel>();
                if (catId == (int)Autodesk.Revit.DB.BuiltInCategory.OST_Levels)
                    listToUpdateTo = RevitStateViewModel.Instance.Levels;
                else if (catId == EnumToIntConverter.ScopeBoxCategoryEnum)
                    listToUpdateTo = RevitStateViewModel.Instance.ScopeBoxes;
                else if (catId == EnumToIntConverter.RoomCategoryEnum)
                    listToUpdateTo = RevitStateViewModel.Instance.Rooms;
                else if (catId == EnumToIntConverter.ViewCategoryEnum)
                    listToUpdateTo = RevitStateViewModel.Instance.Views;
                else if (catId == EnumToIntConverter.SheetCategoryEnum)
                    listToUpdateTo = RevitStateViewModel.Instance.Sheets;
                else if (catId == EnumToIntConverter.TitleBlockCategoryEnum)
                    listToUpdateTo = RevitStateViewModel.Instance.TitleBlocks;
                else if (catId == (int)Autodesk.Revit.DB.BuiltInCategory.OST_Assemblies)
                    listToUpdateTo = RevitStateViewModel.Instance.Assemblies;

                UpdateElementsForSelection(catId, listToUpdateTo);
            }
        }

        /// <summary>
        /// Filters are cleared before the category is set, and the selectable parameters are then
        /// reloaded for the new category, sorted by name.
        /// </summary>
        public void UpdateElementsForSelection(int catId, ObservableCollection<ElementViewModel> listToUpdateTo)
        {
            //update unified list
            FilteredElementViewModels = listToUpdateTo;
            //clear old filter set
            FilterSet.FilterOrFilterSets.Clear();
            //set category
            FilterSet.Category = catId;
            //update available filter set for category
            FilterSet.SelectableParametersForFiltering = new ObservableCollection<ParameterViewModel>(ParameterHelper.GetParametersFromCategory(catId)
                .OrderBy(e => e.ParameterName));
        }

        /// <summary>
        /// Clears the selection first, then concatenates the elements for Category from each
        /// selected model in order.
        /// </summary>
        public void UpdateFilteredElementsBasedOnRevitModelSelection()
        {
            var elements = new List<ElementViewModel>();
            // This goes through the setter, so the reset only takes effect once IsInitialized is
            // true.
            SelectedFilteredElementViewModels = new List<ElementViewModel>();
            foreach (var doc in RevitModelsSelected)
            {
                var collection = new ObservableCollection<ElementViewModel>();
                //if document is active document, set appropriate category for current
                if (doc.IsActiveDocument)
                {
                    // The active document reads from the shared RevitStateViewModel collections
                    // with the same category mapping as UpdateElementsForSelectionFromCategory;
                    // unmatched categories add nothing.
                    if (Category.ElementId == (int)Autodesk.Revit.DB.BuiltInCategory.OST_Levels)
                        collection = RevitStateViewModel.Instance.Levels;
                    else if (Category.ElementId == EnumToIntConverter.ScopeBoxCategoryEnum)
                        collection = RevitStateViewModel.Instance.ScopeBoxes;
                    else if (Category.ElementId == EnumToIntConverter.RoomCategoryEnum)
                        collection = RevitStateViewModel.Instance.Rooms;
                    else if (Category.ElementId == EnumToIntConverter.ViewCategoryEnum)
                        collection = RevitStateViewModel.Instance.Views;
                    else if (Category.ElementId == EnumToIntConverter.SheetCategoryEnum)
                        collection = RevitStateViewModel.Instance.Sheets;
                    else if (Category.ElementId == EnumToIntConverter.TitleBlockCategoryEnum)
                        collection = RevitStateViewModel.Instance.TitleBlocks;
                    else if (Category.ElementId == (int)Autodesk.Revit.DB.BuiltInCategory.OST_Assemblies)
                        collection = RevitStateViewModel.Instance.Assemblies;

                    elements.AddRange(collection);
                }
                //if it is not active
                else
                {
                    // Other models supply only levels, scope boxes and rooms; views, sheets, title
                    // blocks, assemblies and any other category contribute nothing from them.
                    if (Category.ElementId == (int)Autodesk.Revit.DB.BuiltInCategory.OST_Levels)
                        collection = doc.Levels;
                    else if (Category.ElementId == EnumToIntConverter.ScopeBoxCategoryEnum)
                        collection = doc.ScopeBoxes;
                    else if (Category.ElementId == EnumToIntConverter.RoomCategoryEnum)
                        collection = doc.Rooms;

                    elements.AddRange(collection);
                }

            }

            // Elements from several models are combined into one new collection, and entries
            // appearing in more than one model are not removed.
            FilteredElementViewModels = elements.ToObservableCollection();
        }
    }



}
