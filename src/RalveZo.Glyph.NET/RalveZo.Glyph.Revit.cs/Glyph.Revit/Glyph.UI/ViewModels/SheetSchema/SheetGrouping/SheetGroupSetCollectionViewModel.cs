/*
 * Pairs the sheets chosen for a sheet schema with the views chosen for it, so that each sheet gets
 * a group listing the views to place on it. Each sheet is a SheetGroupViewModel whose
 * ViewGroupsViewModels hold its views. Any selected view not yet in a group stays in
 * UnassignedAllsViewsSelectedTracker, and every method that places a view removes it from that
 * collection, while removing a view from a group adds it back. The constructor builds the groups
 * either fresh or by carrying over an earlier collection. The commands then move views between
 * groups and the tracker, ValidateViewsInMapper reconciles the groups after the selection changes,
 * and SaveGroupSheetsWithViewsMapper flattens the result to UniqueId strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using RalveZo.Common.Extensions;
using RalveZo.Common.UI.Commands;
using RalveZo.Glyph.Analytics;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.Utilities.Paths;
using RalveZo.Glyph.Revit;
using RalveZo.Glyph.UI.ViewModel;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements.ViewCategories;
using RalveZo.Glyph.UI.ViewModels.Global;
using RalveZo.Glyph.UI.ViewModels.Revit.Schedules.ViewSchedule;

namespace RalveZo.Glyph.UI.ViewModels.SheetSchema.SheetGrouping
{
    public partial class SheetGroupSetCollectionViewModel : BaseViewModel
    {
        /// <summary>
        /// Every view passed in for this schema, whether assigned or not. The setter raises a
        /// change only when a different collection instance is assigned, since ObservableCollection
        /// compares by reference.
        /// </summary>
        public ObservableCollection<ElementViewModel> AllViewsSelected
        {
            get => _allViewsSelected;
            set
            {
                if (Equals(AllViewsSelected, value)) return;
                _allViewsSelected = value; OnPropertyChanged(nameof(AllViewsSelected));
            }
        }

        /// <summary>
        /// Views still waiting for a sheet. It starts as a copy of all selected views and shrinks
        /// as views are placed into groups.
        /// </summary>
        public ObservableCollection<ElementViewModel> UnassignedAllsViewsSelectedTracker
        {
            get => _unassignedAllsViewsSelectedTracker;
            set
            {
                if (Equals(UnassignedAllsViewsSelectedTracker, value)) return;
                _unassignedAllsViewsSelectedTracker = value; OnPropertyChanged(nameof(UnassignedAllsViewsSelectedTracker));
            }
        }

        public ObservableCollection<SheetGroupViewModel> SheetGroupViewModelSets
        {
            get => _sheetGroupViewModel;
            set
            {
                if (Equals(SheetGroupViewModelSets, value)) return;
                _sheetGroupViewModel = value; OnPropertyChanged(nameof(SheetGroupViewModelSets));
            }
        }

        /// <summary>
        /// The unassigned view the user has picked. When it is set, AddViewToSheetGroup places it
        /// in preference to the first item in the tracker.
        /// </summary>
        public ElementViewModel UnassignedViewsSelected
        {
            get => _unassignedViewSelected;
            set
            {
                if (Equals(_unassignedViewSelected, value)) return;
                _unassignedViewSelected = value;
                OnPropertyChanged(nameof(UnassignedViewsSelected));
            }
        }

        public ICommand AddNewViewToSheetCommand { get; }
        public ICommand RemoveViewFromSheetGroupCommand { get; }
        public ICommand ViewSelectedChangedCommand { get; }

        private ObservableCollection<ElementViewModel> _allViewsSelected;
        private ObservableCollection<ElementViewModel> _unassignedAllsViewsSelectedTracker;
        private ObservableCollection<SheetGroupViewModel> _sheetGroupViewModel;
        private ElementViewModel _unassignedViewSelected;

        /// <summary>
        /// The tracker must be filled before the builder methods run, because they clear it or
        /// remove placed views from it. A null existing collection means the views are paired
        /// afresh; otherwise earlier assignments are carried over.
        /// </summary>
        public SheetGroupSetCollectionViewModel(List<ElementViewModel> sheetsSelected,
            List<ElementViewModel> viewsSelected, SheetGroupSetCollectionViewModel existingGroupViewModelSetCollection)
        {
            _sheetGroupViewModel = new ObservableCollection<SheetGroupViewModel>();
            AllViewsSelected = viewsSelected.ToObservableCollection();
            UnassignedAllsViewsSelectedTracker = viewsSelected.ToObservableCollection();

            SheetGroupViewModelSets = existingGroupViewModelSetCollection == null
                ? CreateSheetGroupViewModelSets(sheetsSelected, viewsSelected)
                : CreateSheetGroupViewModelSetsFromExisting(sheetsSelected, viewsSelected,
                    existingGroupViewModelSetCollection);

            AddNewViewToSheetCommand = new RelayCommand(AddViewToSheetGroup);
            RemoveViewFromSheetGroupCommand = new RelayCommand(RemoveViewFromSheetGroup);
            ViewSelectedChangedCommand = new RelayCommand(ViewSelectedWithinSheetGroupChangedCommand);
        }

        /// <summary>
        /// Chooses one of three layouts by the two counts. Equal counts pair sheets and views by
        /// position. A single sheet takes every view. Otherwise each sheet in turn takes the next
        /// view while views remain.
        /// </summary>
        private ObservableCollection<SheetGroupViewModel> CreateSheetGroupViewModelSets(
            List<ElementViewModel> sheetsSelected, List<ElementViewModel> viewsSelected)
        {
            var sheetGroupViewModelSets = new ObservableCollection<SheetGroupViewModel>();
            // With 3 sheets and 3 views, sheet k gets view k and nothing is left unassigned. Two
            // empty lists also land here and give an empty collection.
            if (sheetsSelected.Count.Equals(viewsSelected.Count))
            {
                var i = 0;
                foreach (var sheetView in sheetsSelected)
                {
                    var sheetGroupViewModel =
                        new SheetGroupViewModel(sheetView)
                        {
                            ViewGroupsViewModels = new ObservableCollection<ViewGroupViewModel>
                                { new ViewGroupViewModel(viewsSelected[i]) }
                        };
                    sheetGroupViewModelSets.Add(sheetGroupViewModel);
                    i++;
                }

                UnassignedAllsViewsSelectedTracker.Clear();
                return sheetGroupViewModelSets;
            }

            if (sheetsSelected.Count.Equals(1))
            {
                var sheetGroupViewModel = new SheetGroupViewModel(sheetsSelected.FirstOrDefault())
                {
                    ViewGroupsViewModels = viewsSelected.Select(x => new ViewGroupViewModel(x)).ToObservableCollection()
                };
                sheetGroupViewModelSets.Add(sheetGroupViewModel);
                UnassignedAllsViewsSelectedTracker.Clear();

                return sheetGroupViewModelSets;
            }

            // With 3 sheets and 5 views, the sheets get views 0, 1 and 2 while views 3 and 4 stay
            // in the tracker. With 4 sheets and 2 views, the last two sheets get empty groups.
            var count = 0;
            foreach (var sheetView in sheetsSelected)
            {
                var sheetGroupViewModel = new SheetGroupViewModel(sheetView);
                if (viewsSelected.Count - count > 0)
                {
                    sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(viewsSelected[count]));
                    // The tracker was filled from this same list, so the same instance is found
                    // and removed.
                    UnassignedAllsViewsSelectedTracker.Remove(viewsSelected[count]);
                    count++;
                }

                sheetGroupViewModelSets.Add(sheetGroupViewModel);
            }

            return sheetGroupViewModelSets;
        }

        /// <summary>
        /// Keeps the views an earlier collection had assigned to each sheet, as long as the sheet
        /// and the view are both still selected. Sheets it did not know get empty groups, and views
        /// not carried over stay in this instance's tracker.
        /// </summary>
        private ObservableCollection<SheetGroupViewModel> CreateSheetGroupViewModelSetsFromExisting(
            List<ElementViewModel> sheetsSelected, List<ElementViewModel> viewsSelected,
            SheetGroupSetCollectionViewModel existingGroupViewModelSetCollection)
        {
            var sheetGroupViewModelSets = new ObservableCollection<SheetGroupViewModel>();
            // This step rewrites the groups and tracker of the collection passed in, not the one
            // being built. The loop below still runs afterwards for every sheet.
            if (sheetsSelected.Count == 1)
            {
                existingGroupViewModelSetCollection.SheetGroupViewModelSets.Clear();
                var sheetGroupViewModel = new SheetGroupViewModel(sheetsSelected.FirstOrDefault());

                foreach (var viewSelected in viewsSelected)
                    sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(viewSelected));

                existingGroupViewModelSetCollection.SheetGroupViewModelSets.Add(sheetGroupViewModel);
                existingGroupViewModelSetCollection.UnassignedAllsViewsSelectedTracker.Clear();
            }

            foreach (var sheet in sheetsSelected)
            {
                var sheetGroupViewModel = new SheetGroupViewModel(sheet);

                // Sheets are matched by UniqueId, not by instance, because the earlier collection
                // holds its own view models for the same sheets.
                if (existingGroupViewModelSetCollection.SheetGroupViewModelSets.Any(x =>
                        x.SheetViewModel.UniqueId.Equals(sheet.UniqueId)))
                {
                    var existingGroup = existingGroupViewModelSetCollection.SheetGroupViewModelSets.FirstOrDefault(x =>
                        x.SheetViewModel.UniqueId.Equals(sheet.UniqueId));
                    foreach (var viewGroupViewModel in existingGroup.ViewGroupsViewModels)
                    {
                        if (viewGroupViewModel.ViewSelected == null) continue;
                        // For example, if sheet A earlier held V1 and V2 and the new selection is
                        // V2 and V3, A gets V2 and V3 stays unassigned.
                        if (!viewsSelected.Select(x => x.UniqueId).Contains(viewGroupViewModel.ViewSelected.UniqueId))
                            continue;
                        // The new selection's instance is used, so the later tracker removal
                        // matches the object the tracker was filled from.
                        var selectedViewModel = viewsSelected.FirstOrDefault(v =>
                            v.UniqueId.Equals(viewGroupViewModel.ViewSelected.UniqueId));
                        sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(selectedViewModel));
                        UnassignedAllsViewsSelectedTracker.Remove(selectedViewModel);
                    }
                }

                sheetGroupViewModelSets.Add(sheetGroupViewModel);
            }

            return sheetGroupViewModelSets;
        }

        /// <summary>
        /// Expects an object array whose first item is the view group and whose last item is the
        /// sheet group that owns it. Any other shape is ignored.
        /// </summary>
        private void RemoveViewFromSheetGroup(object obj)
        {
            try
            {
                if (obj is not object[] vals || vals.FirstOrDefault() is not ViewGroupViewModel viewViewModel ||
                    vals.LastOrDefault() is not SheetGroupViewModel sheetViewModel)
                {
                    return;
                }

                sheetViewModel.ViewGroupsViewModels.Remove(viewViewModel);
                // The view goes back to the tracker so that AddViewToSheetGroup can place it
                // again.
                UnassignedAllsViewsSelectedTracker.Add(viewViewModel.ViewSelected);
            }
            catch (Exception ex)
            {
                // A failure is written to the app log and not rethrown, so a bad click never takes
                // down the window.
                RevitBlazorRevitSide.AddGlyphLog(new AppLog
                {
                    Status = Status.Failed,
                    AppAction = AppAction.RemoveViewFromSheetGroup,
                    Notes = ex.ToString()
                });
                // The same failure is posted as an analytics event. Its text prefix differs from
                // the one in AddViewToSheetGroup, so the two handlers can be told apart in the
                // reports.
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(
                    Analytics.Enum.EventName.ErrorException.ToString(),
                    AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>
                    {
                        new(Analytics.Enum.EventProperty.details.ToString(),
                            Analytics.Helper.AnalyticsHelper.TrimErrorAndGetLine("c1ec:" + ex.Message + ex.StackTrace))
                    });
            }
        }

        /// <summary>
        /// The command parameter is the sheet group that receives the view. Nothing changes unless
        /// at least one view is still unassigned.
        /// </summary>
        private void AddViewToSheetGroup(object obj)
        {
            try
            {
                if (obj is not SheetGroupViewModel sheetGroupViewModel) return;

                // With no views left, the user is told through a snackbar rather than getting an
                // empty group entry.
                if (!UnassignedAllsViewsSelectedTracker.Any())
                {
                    RevitBlazorRevitSide.OpenSnackBar("No views unassigned left", ReportType.Notification);
                    return;
                }

                var viewToBeAssigned =
                    UnassignedAllsViewsSelectedTracker.FirstOrDefault(); // fallback to existing whether there's no user select
                if (UnassignedViewsSelected != null)
                    viewToBeAssigned = UnassignedViewsSelected;

                sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(viewToBeAssigned));
                // The view leaves the tracker so it cannot be offered to a second sheet.
                UnassignedAllsViewsSelectedTracker.Remove(viewToBeAssigned);
            }
            catch (Exception ex)
            {
                RevitBlazorRevitSide.AddGlyphLog(new AppLog
                {
                    Status = Status.Failed,
                    AppAction = AppAction.AddedViewFromSheetGroup,
                    Notes = ex.ToString()
                });
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(
                    Analytics.Enum.EventName.ErrorException.ToString(),
                    AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>
                    {
                        new(Analytics.Enum.EventProperty.details.ToString(),
                            Analytics.Helper.AnalyticsHelper.TrimErrorAndGetLine("6a29:" + ex.Message + ex.StackTrace))
                    });
            }
        }

        /// <summary>
        /// Returns the first view in allViews whose UniqueId appears neither in any of the nested
        /// selected lists nor among the unassigned views, or null when there is none. For example,
        /// with all views V1, V2 and V3, selected [[V1]] and unassigned [V2], the result is V3.
        /// </summary>
        private ElementViewModel GetLeftOverViewUnselected(List<List<ElementViewModel>> selectedViews,
            ObservableCollection<ElementViewModel> allViews,
            ObservableCollection<ElementViewModel> unassignedViewModels)
        {
            var selectedViewUniqueIds = new List<string>();

            // create list of selected view uniqueIds
            foreach (var selectedView in selectedViews)
                selectedViewUniqueIds.AddRange(selectedView.Select(x => x.UniqueId));

            foreach (var view in allViews)
            {
                if (selectedViewUniqueIds.Contains(view.UniqueId))
                    continue;
                if (unassignedViewModels.Any(x => x.UniqueId.Equals(view.UniqueId)))
                    continue;
                return view; // if there is no match, then return the selected view
            }

            return null;
        }

        /// <summary>
        /// Static, so it can be called with a collection that may be null, and null yields null.
        /// Each sheet UniqueId maps to the UniqueIds of its views in group order, and a sheet with
        /// no views maps to an empty list. Dictionary.Add throws if two groups share a sheet
        /// UniqueId.
        /// </summary>
        public static Dictionary<string, List<string>>
            SaveGroupSheetsWithViewsMapper(SheetGroupSetCollectionViewModel sheetGroupViewModelSetCollection)
        {
            if (sheetGroupViewModelSetCollection == null)
                return null;

            var dictionary = new Dictionary<string, List<string>>();

            foreach (var sheetGroupViewModel in sheetGroupViewModelSetCollection.SheetGroupViewModelSets)
            {
                var viewUniqueIds = new List<string>();
                foreach (var viewGroupViewModel in sheetGroupViewModel.ViewGroupsViewModels)
                {
                    if (viewGroupViewModel.ViewSelected == null)
                        continue;
                    viewUniqueIds.Add(viewGroupViewModel.ViewSelected.UniqueId);
                }

                dictionary.Add(sheetGroupViewModel.SheetViewModel.UniqueId, viewUniqueIds);
            }

            return dictionary;
        }
        
        /// <summary>
        /// Rebuilds or patches the existing groups after the sheet or view selection changes,
        /// keeping earlier assignments where the counts allow it.
        /// </summary>
        public void ValidateViewsInMapper(List<ElementViewModel> currentSheetsSelected,
            List<ElementViewModel> viewsSelected)
        {
            // Single sheet group but multiple views
            if (currentSheetsSelected.Count == 1)
            {
                // This branch returns before AllViewsSelected is replaced, so that collection
                // keeps whatever it held before.
                SheetGroupViewModelSets.Clear();
                var sheetGroupViewModel = new SheetGroupViewModel(currentSheetsSelected.FirstOrDefault());

                foreach (var viewSelected in viewsSelected)
                    sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(viewSelected));

                SheetGroupViewModelSets.Add(sheetGroupViewModel);
                UnassignedAllsViewsSelectedTracker.Clear();

                return;
            }

            // New collection instances are assigned, raising property changes, and the tracker
            // again starts as the full view list.
            AllViewsSelected = viewsSelected.ToObservableCollection();
            UnassignedAllsViewsSelectedTracker = viewsSelected.ToObservableCollection();

            var newViewUniqueIds = viewsSelected.Select(x => x.UniqueId).ToList();
            // Despite its name, this list holds the UniqueIds of the currently selected sheets.
            var currentViewUniqueIds = currentSheetsSelected.Select(x => x.UniqueId).ToList();
            var oldSheetGroupsUniqueIds = SheetGroupViewModelSets.Select(x => x.SheetViewModel.UniqueId).ToList();

            // Iterates over a copy because oldSheetGroupsUniqueIds is changed inside the loop.
            var tempList = oldSheetGroupsUniqueIds.ToList();
            // Remove the sheets that are not found anymore in the panel
            foreach (var oldSheetGroup in tempList)
            {
                // A sheet that is no longer selected loses its group, and its UniqueId is dropped,
                // so later steps treat only the surviving sheets as old.
                if (currentViewUniqueIds.Contains(oldSheetGroup))
                    continue;

                var sheetGroupToRemove =
                    SheetGroupViewModelSets.FirstOrDefault(x => x.SheetViewModel.UniqueId.Equals(oldSheetGroup));
                if (sheetGroupToRemove == null) continue;
                (SheetGroupViewModelSets).Remove(sheetGroupToRemove);
                oldSheetGroupsUniqueIds.Remove(oldSheetGroup);
            }

            // Equal counts allow a one-to-one pairing, so this branch aims to give each sheet
            // exactly one view.
            if (currentSheetsSelected.Count() == viewsSelected.Count())
            {
                // These are the sheets that have no group yet.
                var newSheetsSelected = currentSheetsSelected.Where(s => !oldSheetGroupsUniqueIds.Contains(s.UniqueId))
                    .ToList();

                var count = newSheetsSelected.Count;
                // When every sheet is new, nothing is worth keeping, so the sheets are paired with
                // views by position. Control then falls through to the rebuild below, which
                // produces the same pairing.
                if (count.Equals(currentSheetsSelected.Count()))
                {
                    // recreate mapping and group
                    SheetGroupViewModelSets.Clear();
                    foreach (var sheetView in currentSheetsSelected)
                    {
                        var sheetGroupViewModel = new SheetGroupViewModel(sheetView);
                        SheetGroupViewModelSets.Add(sheetGroupViewModel);
                        var viewSelected = UnassignedAllsViewsSelectedTracker.FirstOrDefault();
                        if (viewSelected == null)
                            continue;
                        sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(viewSelected));
                        UnassignedAllsViewsSelectedTracker.Remove(viewSelected);
                    }
                }
                else if (count >= 1)
                {
                    // Figure out which views I added  - I have that information based on Unassigned Map
                    var viewsAlreadyInSheetGroups = SheetGroupViewModelSets.SelectMany(x =>
                        x.ViewGroupsViewModels.Select(a => a.ViewSelected)).ToList();
                    // Recomputes the leftovers as the selected views that no surviving group
                    // holds. Views are compared with Contains on the view model instances.
                    UnassignedAllsViewsSelectedTracker = viewsSelected
                        .Where(x => viewsAlreadyInSheetGroups.Contains(x) is false)
                        .ToObservableCollection(); // Populate what left to be assigned
                    // For example, if old groups are A→V1 and B→V2 and the selection becomes
                    // sheets A, B, C with views V1, V2, V3, then C is the one new sheet. V3 is the
                    // one leftover view, so C gets V3 and A and B are untouched.
                    if (count == UnassignedAllsViewsSelectedTracker.Count)
                    {
                        foreach (var currentSheetSelected in newSheetsSelected)
                        {
                            var sheetGroupViewModel = new SheetGroupViewModel(currentSheetSelected);
                            sheetGroupViewModel.ViewGroupsViewModels.Add(
                                new ViewGroupViewModel(UnassignedAllsViewsSelectedTracker.FirstOrDefault()));

                            // Removes the item just taken by FirstOrDefault, keeping the tracker
                            // in order.
                            UnassignedAllsViewsSelectedTracker.RemoveAt(0);
                            SheetGroupViewModelSets.Add(sheetGroupViewModel);
                        }

                        return;
                    }
                }

                // Reached when no sheet is new, when the new sheets and leftover views do not
                // match in number, and after the all-new rebuild. Every group is discarded and
                // views are paired by position. Any manual arrangement is lost, and the tracker
                // ends empty because every view is placed.
                SheetGroupViewModelSets.Clear();
                UnassignedAllsViewsSelectedTracker.Clear();

                var j = 0;
                foreach (var currentSheetViewModel in currentSheetsSelected)
                {
                    var sheetGroupViewModel = new SheetGroupViewModel(currentSheetViewModel);
                    // The index stays in range because this branch requires equal sheet and view
                    // counts.
                    sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(viewsSelected[j]));
                    SheetGroupViewModelSets.Add(sheetGroupViewModel);
                    j++;
                }
            }
            else
            {
                // Should account for when new sheet and views are added and views were already taking
                foreach (var currentSheetViewModel in currentSheetsSelected)
                {
                    // New sheets get empty groups here and may receive views in the leftover step
                    // below.
                    if (!oldSheetGroupsUniqueIds.Contains(currentSheetViewModel.UniqueId))
                        SheetGroupViewModelSets.Add(new SheetGroupViewModel(currentSheetViewModel));
                    else
                    {
                        var sheetGroupToModify =
                            SheetGroupViewModelSets.FirstOrDefault(x =>
                                x.SheetViewModel.UniqueId.Equals(currentSheetViewModel.UniqueId));
                        if (sheetGroupToModify == null) continue;
                        // The UniqueIds are copied to a list first so the group's collection can
                        // change inside the loop.
                        var viewUniqueIdsInGroups = sheetGroupToModify.ViewGroupsViewModels
                            .Where(x => x.ViewSelected != null).Select(x => x.ViewSelected.UniqueId).ToList();
                        // Remove views that are not part of the new views selected
                        foreach (var viewUniqueId in viewUniqueIdsInGroups)
                        {
                            // A view dropped from the selection is removed from the group. A view
                            // still selected stays in the group and is taken out of the tracker so
                            // it is not offered twice.
                            if (!newViewUniqueIds.Contains(viewUniqueId))
                            {
                                var viewGroupViewModel =
                                    sheetGroupToModify.ViewGroupsViewModels.FirstOrDefault(x =>
                                        x.ViewSelected != null && x.ViewSelected.UniqueId.Equals(viewUniqueId));
                                sheetGroupToModify.ViewGroupsViewModels.Remove(viewGroupViewModel);
                            }
                            else
                            {
                                // Remove views assigned form the Unassigned views collection
                                var viewGroupViewModel = UnassignedAllsViewsSelectedTracker.FirstOrDefault(x =>
                                    x.UniqueId.Equals(viewUniqueId));
                                if (viewGroupViewModel == null) continue;
                                UnassignedAllsViewsSelectedTracker.Remove(viewGroupViewModel);
                            }
                        }
                    }
                }

                // Assign left over unassigned views to the sheet groups that have no views assigned
                var leftOverSheetGroupsWithoutViews =
                    SheetGroupViewModelSets.Where(x => !x.ViewGroupsViewModels.Any()).ToList();
                // Leftover views are placed only when their number equals the number of empty
                // groups. For example, if A holds V1 and V2, B is new, and the views are V1, V2,
                // V3, then B gets V3. With one empty group and two leftovers, nothing is placed
                // and both views wait in the tracker for AddNewViewToSheetCommand.
                if (leftOverSheetGroupsWithoutViews.Any() &&
                    UnassignedAllsViewsSelectedTracker.Any())
                {
                    if (leftOverSheetGroupsWithoutViews.Count ==
                        UnassignedAllsViewsSelectedTracker.Count)
                        foreach (var sheetGroupViewModel in leftOverSheetGroupsWithoutViews)
                        {
                            // Groups are filled in order with the first remaining view.
                            var leftOverView = UnassignedAllsViewsSelectedTracker.FirstOrDefault();
                            if (leftOverView == null)
                                continue;
                            sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(leftOverView));
                            UnassignedAllsViewsSelectedTracker.Remove(leftOverView);
                        }
                }
            }
        }
    }
}
