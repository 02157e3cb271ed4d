/*
 * Holds one selection list: a category, its filter set and the elements picked from it, with the
 * picks kept per category id. The constructor sets the category only when one is given, and then
 * loads that category's elements. It marks the list initialized last, so any check of
 * IsInitialized during construction sees false. Switching category stores the current picks under
 * the old category's id and restores those of the new one, or starts empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.UI.ViewModel.Filters;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;

namespace RalveZo.Glyph.UI.ViewModel.Selection
{
    public partial class ElementViewModelSelectionList
    {
        private CategoryViewModel _category;
        private List<ElementViewModel> _selectedFilteredElementViewModels = new List<ElementViewModel>();
        private ElementSelectionOption _elementSelectionOptionSelected;
        private IEnumerable<RevitModelViewModel> _revitModelsSelected = new List<RevitModelViewModel>();
        /// <summary>
        /// Holds each category's list object itself, not a copy, so switching back restores the
        /// very list that was last used for that category.
        /// </summary>
        private readonly Dictionary<int, List<ElementViewModel>> _selectionsByCategory = new Dictionary<int, List<ElementViewModel>>();

        /// <summary>
        /// The elements of a category to pick from, filtered by <see cref="FilterSet"/>. A list that allows it lets the user change its category.
        /// </summary>
        public ElementViewModelSelectionList(CategoryViewModel category, bool allowCategoryChange, bool isListVisible, Action onSelectionChanged = null)
        {
            AllowCategoryChange = allowCategoryChange;
            IsListVisible = isListVisible;
            // A null callback becomes a no-op, so the list can call it without a null check.
            OnSelectionChanged = onSelectionChanged ?? (() => { });
            if (category != null)
            {
                Category = category;
                UpdateElementsForSelectionFromCategory(category);
            }
            IsInitialized = true;
        }

        public bool IsInitialized { get; private set; }
        public bool AllowCategoryChange { get; }
        public bool IsListVisible { get; set; }
        /// <summary>Called whenever what the list selects changes.</summary>
        public Action OnSelectionChanged { get; set; }
        public FilterSetViewModel FilterSet { get; set; }
        public ObservableCollection<ElementViewModel> FilteredElementViewModels { get; set; } = new ObservableCollection<ElementViewModel>();
        public List<int> IndexOrderList { get; set; } = new List<int>();
        public UniqueElementSelection UniqueElementSelectionSelected { get; set; }
        public ObservableCollection<string> ElementsSelectedManually { get; set; } = new ObservableCollection<string>();

        /// <summary>Keeps what was selected for the old category, and brings back what was selected for the new one before.</summary>
        private static void UpdateSettingsOnCategoryChanged(CategoryViewModel newCategory, ElementViewModelSelectionList list)
        {
            // With no category yet, nothing is stored. Example: moving from category 10 to 20
            // keeps 10's picks under key 10 and brings back what key 20 held, or an empty list if
            // 20 was never used.
            if (list._category != null)
                list._selectionsByCategory[list._category.ElementId] = list._selectedFilteredElementViewModels;
            list._selectedFilteredElementViewModels = list._selectionsByCategory.TryGetValue(newCategory.ElementId, out var kept) ? kept : new List<ElementViewModel>();
        }
    }
}
