/*
 * Keeps a one-to-many pairing between selected sheets and selected views for a sheet-grouping
 * screen, along with the views not yet placed on any sheet. The constructor builds the pairing
 * from scratch or from an earlier instance. The three commands then edit it and keep the
 * unassigned-view tracker in step. ValidateViewsInMapper rebuilds or trims the pairing when the
 * sheet or view selection changes. SaveGroupSheetsWithViewsMapper flattens the result into
 * sheet-id to view-id lists. Every method matches sheets and views by UniqueId, except where it
 * removes exact element instances from the collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.UI;
using RalveZo.Common.Extensions;
using RalveZo.Common.Logging;
using RalveZo.Common.UI.Commands;
using RalveZo.Glyph.Core.Logger;
using RalveZo.Glyph.UI.ViewModels.Base;
using RalveZo.Glyph.UI.ViewModels.Enum;
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;
using RalveZo.Glyph.UI.ViewModels.Updater;
using RalveZo.Glyph.Core.Enums;

namespace RalveZo.Glyph.UI.ViewModels.SheetSchema.SheetGrouping
{
    public class SheetGroupSetCollectionViewModel : BaseViewModel
    {
        /// <summary>
        /// Full view selection, used by GetLeftOverViewUnselected as the universe of views a group
        /// may hold.
        /// </summary>
        private ObservableCollection<ElementViewModel> _allViewsSelected;
        /// <summary>
        /// Views from the current selection that no sheet group holds yet. Every add, remove and
        /// selection change below must add or remove the affected view here to keep the split
        /// accurate.
        /// </summary>
        private ObservableCollection<ElementViewModel> _unassignedAllsViewsSelectedTracker;
        private ObservableCollection<SheetGroupViewModel> _sheetGroupViewModelSets;
        /// <summary>
        /// Optional user pick among unassigned views; AddViewToSheetGroup uses it instead of the
        /// first unassigned view when it is set.
        /// </summary>
        private ElementViewModel _unassignedViewsSelected;

        public ObservableCollection<ElementViewModel> AllViewsSelected
        {
            get => _allViewsSelected;
            set
            {
                // Equals on two collections without an override compares references, so assigning
                // the same instance raises no change, while a new collection with equal items
                // does.
                if (Equals(AllViewsSelected, value)) return;
                _allViewsSelected = value;
                OnPropertyChanged(nameof(AllViewsSelected));
            }
        }
        public ObservableCollection<ElementViewModel> UnassignedAllsViewsSelectedTracker
        {
            get => _unassignedAllsViewsSelectedTracker;
            set
            {
                if (Equals(UnassignedAllsViewsSelectedTracker, value)) return;
                _unassignedAllsViewsSelectedTracker = value;
                OnPropertyChanged(nameof(UnassignedAllsViewsSelectedTracker));
            }
        }

        public ObservableCollection<SheetGroupViewModel> SheetGroupViewModelSets
        {
            get => _sheetGroupViewModelSets;
            set
            {
                if (Equals(SheetGroupViewModelSets, value)) return;
                _sheetGroupViewModelSets = value;
                OnPropertyChanged(nameof(SheetGroupViewModelSets));
            }
        }

        public ElementViewModel UnassignedViewsSelected
        {
            get => _unassignedViewsSelected;
            set
            {
                if (Equals(_unassignedViewsSelected, value)) return;
                _unassignedViewsSelected = value;
                OnPropertyChanged(nameof(UnassignedViewsSelected));
            }
        }

        /// <summary>
        /// The add and remove commands take parameters from the view; the remove command expects an
        /// object array rather than a single item.
        /// </summary>
        public ICommand AddNewViewToSheetCommand { get; }
        public ICommand RemoveViewFromSheetGroupCommand { get; }
        public ICommand ViewSelectedChangedCommand { get; }
        #region Constructor

        public SheetGroupSetCollectionViewModel(List<ElementViewModel> sheetsSelected, List<ElementViewModel> viewsSelected, SheetGroupSetCollectionViewModel existingGroupViewModelSetCollection)
        {
            _sheetGroupViewModelSets = new ObservableCollection<SheetGroupViewModel>();
            AllViewsSelected = viewsSelected.ToObservableCollection();
            // The tracker has to hold every view before the builders on the next line run, because
            // they clear it or remove the views they place.
            UnassignedAllsViewsSelectedTracker = viewsSelected.ToObservableCollection();
            // With no earlier instance the groups are built from the two lists alone; otherwise
            // the earlier sheet-to-view placement is carried over where sheets and views still
            // match.
            SheetGroupViewModelSets = existingGroupViewModelSetCollection == null ? CreateSheetGroupViewModelSets(sheetsSelected, viewsSelected) : CreateSheetGroupViewModelSetsFromExisting(sheetsSelected, viewsSelected, existingGroupViewModelSetCollection);
            AddNewViewToSheetCommand = new RelayCommand(AddViewToSheetGroup);
            RemoveViewFromSheetGroupCommand = new RelayCommand(RemoveViewFromSheetGroup);
            ViewSelectedChangedCommand = new RelayCommand(ViewSelectedWithinSheetGroupChangedCommand);
        }

        /// <summary>
        /// Picks one of three layouts from the list sizes, checked in order, so one sheet with one
        /// view takes the first branch. Two empty lists also take it and yield an empty collection.
        /// </summary>
        private ObservableCollection<SheetGroupViewModel> CreateSheetGroupViewModelSets(List<ElementViewModel> sheetsSelected, List<ElementViewModel> viewsSelected)
        {
            var sheetGroupSetCollection = new ObservableCollection<SheetGroupViewModel>();
            // Equal counts pair sheet i with view i, so every view is placed and the tracker can
            // be emptied.
            if (sheetsSelected.Count.Equals(viewsSelected.Count))
            {
                int i = 0;
                foreach (var sheetViewModel in sheetsSelected)
                {
                    var sheetGroupViewModel = new SheetGroupViewModel(sheetViewModel)
                    {
                        ViewGroupsViewModels = new ObservableCollection<ViewGroupViewModel>()
                        {
                            new ViewGroupViewModel(viewsSelected[i])
                        }
                    };
                    sheetGroupSetCollection.Add(sheetGroupViewModel);
                    i++;
                }
                UnassignedAllsViewsSelectedTracker.Clear();
                return sheetGroupSetCollection;
            }

            // One sheet with several views puts every view in that single group.
            if (sheetsSelected.Count.Equals(1))
            {
                var sheetGroupViewModel = new SheetGroupViewModel(sheetsSelected.FirstOrDefault())
                {
                    ViewGroupsViewModels = viewsSelected.Select(_ => new ViewGroupViewModel(_)).ToObservableCollection()
                };
                sheetGroupSetCollection.Add(sheetGroupViewModel);
                UnassignedAllsViewsSelectedTracker.Clear();
                return sheetGroupSetCollection;
            }

            // Unequal counts with several sheets: with 3 sheets and 5 views, sheets get views 0, 1
            // and 2 and views 3 and 4 stay in the tracker. With 3 sheets and 2 views, the third
            // sheet gets an empty group.
            int j = 0;
            foreach (var sheetViewModel in sheetsSelected)
            {
                var sheetGroupViewModel = new SheetGroupViewModel(sheetViewModel);
                if (viewsSelected.Count-j > 0)
                {
                    sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(viewsSelected[j]));
                    UnassignedAllsViewsSelectedTracker.Remove(viewsSelected[j]);
                    j++;
                }
                sheetGroupSetCollection.Add(sheetGroupViewModel);
            }
            return sheetGroupSetCollection;
        }

        /// <summary>
        /// Rebuilds groups for the new sheet list, keeping only old placements whose sheet and view
        /// are both still selected. Anything else is left empty or unassigned.
        /// </summary>
        private ObservableCollection<SheetGroupViewModel> CreateSheetGroupViewModelSetsFromExisting(List<ElementViewModel> sheetsSelected, List<ElementViewModel> viewsSelected, SheetGroupSetCollectionViewModel existingGroupViewModelSetCollection)
        {
            // Create a new sheet group view model collection
            var sheetGroupSetCollection = new ObservableCollection<SheetGroupViewModel>();

            // clear existing SheetGroupViewModelSets
            // create a new Single Sheet Group View Model
            // populate with views selected
            if (sheetsSelected.Count == 1)
            {
                // This changes the earlier instance passed in, not this one, and there is no
                // return. The loop below then finds the single new group in it, so the one sheet
                // receives every selected view.
                existingGroupViewModelSetCollection.SheetGroupViewModelSets.Clear();
                var singleSheetGroupViewModel = new SheetGroupViewModel(sheetsSelected.FirstOrDefault());
                foreach (var viewSheet in viewsSelected)
                {                                        
                    singleSheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(viewSheet));
                }
                existingGroupViewModelSetCollection.SheetGroupViewModelSets.Add(singleSheetGroupViewModel);
                existingGroupViewModelSetCollection.UnassignedAllsViewsSelectedTracker.Clear();
            }

            // Loop through current Sheets Selected
            foreach (var sheet in sheetsSelected)
            {
                var sheetGroupViewModel = new SheetGroupViewModel(sheet);

                // check if current sheet exist in old sheet group view models
                // ignore the ones that DO NOT exist and create new default ones
                if (existingGroupViewModelSetCollection.SheetGroupViewModelSets.Any(_ => _.SheetViewModel.UniqueId.Equals(sheet.UniqueId)))
                {
                    // if exists, loop through the old sheet group view model
                    var oldSheetGroupViewModel = existingGroupViewModelSetCollection.SheetGroupViewModelSets.FirstOrDefault(_ => _.SheetViewModel.UniqueId.Equals(sheet.UniqueId));
                    foreach (var viewGroupViewModel in oldSheetGroupViewModel.ViewGroupsViewModels)
                    {
                        //Find Views that currently exist for current sheet.. We need to make sure the
                        // view did not get removed from the selection.
                        if (viewGroupViewModel.ViewSelected != null)
                        {
                            if (viewsSelected.Select(x => x.UniqueId).Contains(viewGroupViewModel.ViewSelected.UniqueId))
                            {
                                // The element from the new selection list is used, not the old
                                // one, so the new group and the tracker share the same instance
                                // and the Remove below finds it.
                                var viewSelectedForGroup = viewsSelected.FirstOrDefault(v => v.UniqueId.Equals(viewGroupViewModel.ViewSelected
                                    .UniqueId));
                                sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(viewSelectedForGroup));
                                UnassignedAllsViewsSelectedTracker.Remove(viewSelectedForGroup);
                            }
                        }
                    }
                }
                sheetGroupSetCollection.Add(sheetGroupViewModel);
            }

            return sheetGroupSetCollection;
        }

        #endregion

        /// <summary>
        /// Expects an object array whose first item is the view group and whose last item is its
        /// sheet group. Any other shape returns without changes.
        /// </summary>
        private void RemoveViewFromSheetGroup(object obj)
        {
            try
            {
                if (obj == null) return;
                if (!(obj is object[] objArray)) return;

                if (!(objArray.FirstOrDefault() is ViewGroupViewModel viewGroupViewModel)) return;
                if (!(objArray.LastOrDefault() is SheetGroupViewModel sheetGroupViewModel)) return;

                sheetGroupViewModel.ViewGroupsViewModels.Remove(viewGroupViewModel);
                // The removed view goes back to the end of the unassigned list; an empty slot adds
                // nothing.
                if (viewGroupViewModel.ViewSelected != null)
                    UnassignedAllsViewsSelectedTracker.Add(viewGroupViewModel.ViewSelected);
            }
            catch (Exception exception)
            {
                // Failures are logged and swallowed, so the command never throws into the UI.
                GlyphLogger.Log(new AppLog()
                {
                    Status = Status.Failed,
                    AppAction = AppAction.RemoveViewFromSheetGroup,
                    Notes = exception.ToString()
                });
            }
        }

        /// <summary>
        /// Adds a new view group to the given sheet, filled with an unassigned view, and removes
        /// that view from the tracker.
        /// </summary>
        private void AddViewToSheetGroup(object obj)
        {
            try
            {
                if (obj == null) return;
                if (!(obj is SheetGroupViewModel sheetGroupViewModel )) return;

                // With nothing left to assign the user gets a notification and the sheet is
                // unchanged.
                if (!UnassignedAllsViewsSelectedTracker.Any())
                {
                    MainWindow.OpenSnackBar("No views unassigned left", ReportType.Notification);
                    return;
                }
                var viewViewModel = UnassignedAllsViewsSelectedTracker.FirstOrDefault();

                // An explicit pick takes priority over the default first unassigned view.
                if (UnassignedViewsSelected != null)
                {
                    viewViewModel = UnassignedViewsSelected;
                }

                sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(viewViewModel));
                UnassignedAllsViewsSelectedTracker.Remove(viewViewModel);
            }
            catch (Exception exception)
            {
                GlyphLogger.Log(new AppLog()
                {
                    Status = Status.Failed,
                    AppAction = AppAction.AddedViewFromSheetGroup,
                    Notes = exception.ToString()
                });
            }
        }

        /// <summary>
        /// Runs after a view group's chosen view changed and keeps each view on at most one group
        /// per sheet. Example: A holds V1 and B holds V2 on one sheet, and B switches to V1. V2 is
        /// now held nowhere and is not in the tracker, so A is given V2, in effect a swap. If no
        /// duplicate is resolved, the freed view is returned to the tracker and the newly chosen
        /// view is taken out of it.
        /// </summary>
        private void ViewSelectedWithinSheetGroupChangedCommand(object obj)
        {
            try
            {
                if (obj == null) return;
                // A null chosen view on the changed group makes the UniqueId comparisons below
                // throw, and that ends in the catch log.
                if (!(obj is ViewGroupViewModel viewGroupViewModel)) return;

                foreach (var sheetGroupViewModel in SheetGroupViewModelSets)
                {
                    // if there are views assigned

                    if (sheetGroupViewModel.ViewGroupsViewModels.Where(x => x.ViewSelected != null).Any(v => v.ViewSelected.UniqueId.Equals(viewGroupViewModel.ViewSelected.UniqueId)))
                    {
                        // find matching view
                        var selected = sheetGroupViewModel.ViewGroupsViewModels.FirstOrDefault(v => v.ViewSelected != null && !v.ViewModelGuid.Equals(viewGroupViewModel.ViewModelGuid) && v.ViewSelected.UniqueId.Equals(viewGroupViewModel.ViewSelected.UniqueId));
                        if (selected == null) continue;
                        if (viewGroupViewModel.ViewModelGuid.Equals(selected.ViewModelGuid)) continue;

                        // The freed view is found by elimination: it is in the full selection,
                        // held by no group and not in the tracker.
                        var leftOverView = GetLeftOverViewUnselected(
                            SheetGroupViewModelSets
                                .Select(x => x.ViewGroupsViewModels
                                .Select(a => a.ViewSelected)
                                .ToList()).ToList(), AllViewsSelected, UnassignedAllsViewsSelectedTracker);

                        if (leftOverView != null)
                        {
                            // The duplicate takes the freed view and the method returns, so the
                            // tracker is left as it was, since neither view moves in or out of it.
                            selected.ViewSelected = leftOverView;
                            return;
                        }
                    }
                }

                // No duplicate was resolved. Whatever view the change freed is found the same way
                // and made available again.
                var unselectedLeftOverView = GetLeftOverViewUnselected(
                    SheetGroupViewModelSets
                        .Select(x => x.ViewGroupsViewModels
                            .Select(a => a.ViewSelected)
                            .ToList()).ToList(), AllViewsSelected, UnassignedAllsViewsSelectedTracker);
                if (unselectedLeftOverView != null)
                {
                    UnassignedAllsViewsSelectedTracker.Add(unselectedLeftOverView);
                }
                // The newly chosen view is no longer unassigned. If it was not in the tracker,
                // FirstOrDefault yields null and Remove does nothing.
                UnassignedAllsViewsSelectedTracker.Remove(UnassignedAllsViewsSelectedTracker.FirstOrDefault(x => x.UniqueId.Equals(viewGroupViewModel.ViewSelected.UniqueId)));
            }
            catch (Exception exception)
            {
                GlyphLogger.Log(new AppLog()
                {
                    Status = Status.Failed,
                    AppAction = AppAction.ViewSelectionChangedInSheetGroup,
                    Notes = exception.ToString()
                });
            }
        }

        /// <summary>
        /// Returns the first view, in allViews order, that no group holds and the tracker does not
        /// list, or null. Example: all = V1, V2, V3; groups hold V1; tracker has V3; the result is
        /// V2.
        /// </summary>
        private ElementViewModel GetLeftOverViewUnselected(List<List<ElementViewModel>> selectedViews, ObservableCollection<ElementViewModel> allViews, ObservableCollection<ElementViewModel> unassignedViewModels)
        {
            var selectedUniqueIds = new List<string>();
            foreach (var selectedView in selectedViews)
            {
                // Empty slots are skipped so their null entries cannot be dereferenced.
                selectedUniqueIds.AddRange(selectedView.Where(_ => _ != null).Select(_ => _.UniqueId));
            }

            foreach (var view in allViews)
            {
                if (!selectedUniqueIds.Contains(view.UniqueId))
                {
                    // Views already in the tracker count as accounted for, so only a view missing
                    // from both places is returned.
                    if (unassignedViewModels.Any(x => x.UniqueId.Equals(view.UniqueId))) continue;
                    return view;
                }
            }

            return null;
        }


        /// <summary>
        /// Maps each sheet UniqueId to the UniqueIds of its chosen views, leaving out empty slots.
        /// A sheet with no views maps to an empty list, and null input returns null.
        /// </summary>
        public static Dictionary<string, List<string>> SaveGroupSheetsWithViewsMapper(SheetGroupSetCollectionViewModel sheetGroupViewModelSetCollection)
        {
            if (sheetGroupViewModelSetCollection == null) return null;
            var sheetGroupDictionaryMapper = new Dictionary<string, List<string>>();
            foreach (var sheetGroupViewModel in sheetGroupViewModelSetCollection.SheetGroupViewModelSets)
            {
                var valuesMapper = new List<string>();
                foreach (var viewGroupViewModel in sheetGroupViewModel.ViewGroupsViewModels)
                {
                    if (viewGroupViewModel.ViewSelected != null)
                    {
                        valuesMapper.Add(viewGroupViewModel.ViewSelected.UniqueId);
                    }
                }
                // Dictionary.Add throws if two groups carry the same sheet UniqueId.
                sheetGroupDictionaryMapper.Add(sheetGroupViewModel.SheetViewModel.UniqueId, valuesMapper);
            }

            return sheetGroupDictionaryMapper;
        }

        /// <summary>
        /// Updates this instance in place after the sheet or view selection changed, trying to keep
        /// existing sheet-to-view placements and fill new sheets from views left over.
        /// </summary>
        public void ValidateViewsInMapper(List<ElementViewModel> currentSheetsSelected, List<ElementViewModel> viewsSelected)
        {
            // if one or more new Sheets were selected, we should reset the current SheetGroupViewModelSets
            // we should update the SheetGroupViewModelSets, UnassignedAllsViewsSelectedTracker, & AllViewsSelected
            // order of operations matter, try no to break the logic

            if (currentSheetsSelected.Count == 1)
            {
                // One sheet gets every selected view and nothing is left unassigned, as in the
                // other builders.
                SheetGroupViewModelSets.Clear();
                var singleSheetGroupViewModel = new SheetGroupViewModel(currentSheetsSelected.FirstOrDefault());
                foreach (var viewSheet in viewsSelected)
                {
                    singleSheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(viewSheet));
                }
                SheetGroupViewModelSets.Add(singleSheetGroupViewModel);
                UnassignedAllsViewsSelectedTracker.Clear();
                return;
            }


            // Both setters replace the collection instances and raise change notifications. The
            // tracker starts as the full new selection and is pruned below as placed views are
            // found.
            AllViewsSelected = viewsSelected.ToObservableCollection();
            UnassignedAllsViewsSelectedTracker = viewsSelected.ToObservableCollection();


            var viewsUniqueIds = viewsSelected.Select(x => x.UniqueId).ToList();
            var currentSheetsUniqueIds = currentSheetsSelected.Select(x => x.UniqueId).ToList();
            // Ids of sheets grouped before this call; after the next loop it holds only those
            // still selected.
            var oldSheetGroupsUniqueIds = SheetGroupViewModelSets.Select(x => x.SheetViewModel.UniqueId).ToList();


            // remove any sheets that are missing from the SheetGroupViewModelSets & are no longer in current selection
            // remove  those sheets from oldSheetGroupsUniqueIds
            foreach (var oldSheetGroup in oldSheetGroupsUniqueIds.ToList())
            {
                // A group whose sheet is no longer selected is dropped together with its views.
                if (!currentSheetsUniqueIds.Contains(oldSheetGroup))
                {
                    var sheetGroupToRemove = SheetGroupViewModelSets.FirstOrDefault(x => x.SheetViewModel.UniqueId.Equals(oldSheetGroup));
                    if (sheetGroupToRemove != null)
                    {
                        SheetGroupViewModelSets.Remove(sheetGroupToRemove);
                        oldSheetGroupsUniqueIds.Remove(oldSheetGroup);
                    }
                }
            }

            // SheetGroupViewModelSets should now include current sheets with possibly missing views
            // if Sheets & Views Are EQUAL, Simply reset SheetGroupViewModelSets
            if (currentSheetsSelected.Count() == viewsSelected.Count())
            {
                // Current sheets that had no group before.
                var newSheetGroups = currentSheetsSelected.Where(s => !oldSheetGroupsUniqueIds.Contains(s.UniqueId)).ToList();
                if (newSheetGroups.Count.Equals(currentSheetsSelected.Count())) //since we are here because sheets and views are equal, we should reset the collection
                {
                    // Every sheet is new, so groups are rebuilt pairing each sheet, in order, with
                    // the next view still in the freshly filled tracker.
                    SheetGroupViewModelSets.Clear();
                    foreach (var viewSheet in currentSheetsSelected)
                    {
                        var singleViewSheetViewModel = new SheetGroupViewModel(viewSheet);
                        SheetGroupViewModelSets.Add(singleViewSheetViewModel);
                        var firstUnassignedView = UnassignedAllsViewsSelectedTracker.FirstOrDefault();
                        if (firstUnassignedView != null)
                        {
                            singleViewSheetViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(firstUnassignedView));
                            UnassignedAllsViewsSelectedTracker.Remove(firstUnassignedView);
                        }
                            
                    }
                }
                else if (newSheetGroups.Count >=1) // Lets reset existing matching sheets first
                {
                    // get a list of views that have already been assigned to sheets
                    var viewsAlreadyInSheetGroups = SheetGroupViewModelSets.SelectMany(x =>x.ViewGroupsViewModels.Select(a =>a.ViewSelected)).ToList();
                    // Only views held by surviving groups are kept out of the tracker; empty slots
                    // contribute a null that matches no view.
                    UnassignedAllsViewsSelectedTracker = viewsSelected.Where(x =>!viewsAlreadyInSheetGroups.Contains(x)).ToObservableCollection();

                    // New sheets are placed only when their number exactly matches the leftover
                    // views, one each in order. Otherwise the code falls to the full reset below.
                    if (newSheetGroups.Count == UnassignedAllsViewsSelectedTracker.Count())
                    {
                        // if we have enough views for new sheets, reset & add new sheet with first view
                        foreach (var newSheet in newSheetGroups)
                        {
                            var newSheetViewModel = new SheetGroupViewModel(newSheet);
                            newSheetViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(UnassignedAllsViewsSelectedTracker.FirstOrDefault()));
                            // Removing index 0 drops the view just used by FirstOrDefault, so each
                            // new sheet takes the next one.
                            UnassignedAllsViewsSelectedTracker.RemoveAt(0);
                            SheetGroupViewModelSets.Add(newSheetViewModel);
                        }
                        return;
                    }
                }

                // Reached when all sheets were already grouped, or leftover views did not match
                // the new sheets. The old layout is discarded and sheet i is paired with view i,
                // so nothing stays unassigned.
                SheetGroupViewModelSets.Clear();
                UnassignedAllsViewsSelectedTracker.Clear();
                int i = 0;
                foreach (var sheetViewModel in currentSheetsSelected)
                {
                    var sheetGroupViewModel = new SheetGroupViewModel(sheetViewModel);
                    sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(viewsSelected[i]));
                    SheetGroupViewModelSets.Add(sheetGroupViewModel);
                    i++;
                }
                return;
            }

            // Counts differ: new sheets get empty groups appended at the end, and kept sheets are
            // trimmed to views that are still selected.
            foreach (var currentSheetViewModel in currentSheetsSelected)
            {
                // if current sheet view model does NOT exist in old one, add it
                if (!oldSheetGroupsUniqueIds.Contains(currentSheetViewModel.UniqueId))
                {
                    SheetGroupViewModelSets.Add(new SheetGroupViewModel(currentSheetViewModel));
                }
                else 
                {
                    var matchingSheet = SheetGroupViewModelSets.FirstOrDefault(x =>x.SheetViewModel.UniqueId.Equals(currentSheetViewModel.UniqueId));
                    if (matchingSheet == null) continue;
                    var allExistingViews = matchingSheet.ViewGroupsViewModels.Where(x =>x.ViewSelected !=null).Select(x =>x.ViewSelected.UniqueId).ToList();
                    // Iterates a copy of the id list, since groups are removed from the sheet
                    // while looping.
                    foreach (var viewUniqueId in allExistingViews.ToList())
                    {
                        // A view no longer in the selection is removed from this sheet.
                        if (!viewsUniqueIds.Contains(viewUniqueId))
                        {
                            var viewGroupToRemove =
                                matchingSheet.ViewGroupsViewModels.FirstOrDefault(x => x.ViewSelected != null && x.ViewSelected.UniqueId.Equals(viewUniqueId)); 
                            matchingSheet.ViewGroupsViewModels.Remove(viewGroupToRemove);
                        }
                        else
                        {
                            // A still-selected view stays placed, so it is taken out of the
                            // tracker.
                            var leftOverUnassiginedGroup = UnassignedAllsViewsSelectedTracker.FirstOrDefault(x => x.UniqueId.Equals(viewUniqueId));
                            if (leftOverUnassiginedGroup != null)
                                UnassignedAllsViewsSelectedTracker.Remove(leftOverUnassiginedGroup);
                        }
                    }
                }
            }

            // Sheets left without any view group, including new ones and kept sheets whose views
            // were all deselected.
            var sheetsWithNoViews = SheetGroupViewModelSets.Where(x =>!x.ViewGroupsViewModels.Any()).ToList();
            // Leftover views are handed out only when there is exactly one per empty sheet.
            // Example: S1 keeps V1 and V2, S2 is new and views are V1 to V3, so S2 gets V3. With
            // any other count the sheets stay empty and the views stay unassigned.
            if (sheetsWithNoViews.Any()&& UnassignedAllsViewsSelectedTracker.Any() && sheetsWithNoViews.Count() == UnassignedAllsViewsSelectedTracker.Count())
            {
                foreach (var sheetWithNoView in sheetsWithNoViews)
                {
                    var firstLeftOverView = UnassignedAllsViewsSelectedTracker.FirstOrDefault();
                    if (firstLeftOverView != null)
                    {
                        sheetWithNoView.ViewGroupsViewModels.Add(new ViewGroupViewModel(firstLeftOverView));                            
                        UnassignedAllsViewsSelectedTracker.Remove(firstLeftOverView);
                    }
                }
            }
        }
    }
}
