/*
 * Holds the mapping of selected views to selected sheets for a sheet pack. The constructor turns
 * the selected views into two observable collections, one of all views and one that tracks
 * unassigned views. It then builds the per-sheet groups and the drop items from the same sheets
 * and views.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalveZo.Common.Extensions;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;

namespace RalveZo.Glyph.UI.ViewModel.SheetSchema.SheetGrouping
{
    /// <summary>
    /// Which of the selected views goes on which of the selected sheets when a sheet pack groups them.
    /// </summary>
    public partial class SheetGroupSetCollectionViewModel
    {
        public SheetGroupSetCollectionViewModel(List<ElementViewModel> sheetsSelected, List<ElementViewModel> viewsSelected,
            SheetGroupSetCollectionViewModel existingGroupViewModelSetCollection)
        {
            AllViewsSelected = viewsSelected.ToObservableCollection();
            UnassignedAllsViewsSelectedTracker = viewsSelected.ToObservableCollection();
            // With no existing collection the groups start fresh; otherwise they are built from
            // the existing collection together with the current sheets and views.
            SheetGroupViewModelSets = existingGroupViewModelSetCollection == null
                ? CreateSheetGroupViewModelSets(sheetsSelected, viewsSelected)
                : CreateSheetGroupViewModelSetsFromExisting(sheetsSelected, viewsSelected, existingGroupViewModelSetCollection);
            // The existing collection is passed here even when it is null, so drop item creation
            // sees the same first-or-later case as the groups.
            DropItems = CreateDropItems(sheetsSelected, viewsSelected, existingGroupViewModelSetCollection);
        }

        public ObservableCollection<ElementViewModel> AllViewsSelected { get; set; }
        public ObservableCollection<ElementViewModel> UnassignedAllsViewsSelectedTracker { get; set; }
        public ObservableCollection<SheetGroupViewModel> SheetGroupViewModelSets { get; set; }
        public List<DropItem> DropItems { get; set; } = new List<DropItem>();
    }

    /// <summary>
    /// A view and the sheet (by name, or "Unassigned Views") it was dropped on.
    /// </summary>
    public class DropItem
    {
        public ElementViewModel Name { get; set; }
        public string SheetIdentifier { get; set; }
    }

    public partial class SheetGroupViewModel
    {
        private ElementViewModel _sheetViewModel;
        private ObservableCollection<ViewGroupViewModel> _viewGroupsViewModels;
    }
}
