/*
 * Pairs a selection of sheets with a selection of views, keeping one sheet group per sheet with a
 * list of view entries, plus a tracker collection of views not yet placed on any sheet. The
 * constructor builds groups either from count rules or by carrying matching views over from an
 * earlier instance. The add, remove and selection-changed commands then edit the groups and keep
 * the tracker in step. ValidateViewsInMapper reconciles an existing instance with a new selection,
 * and SaveGroupSheetsWithViewsMapper flattens the groups into a map of sheet UniqueId to view
 * UniqueIds. AllViewsSelected, the tracker and SheetGroupViewModelSets are shared state that
 * almost every method reads or changes.
 */
using System.Collections.Generic;
using System.Windows.Input;
using RalveZo.Common.Extensions;
using RalveZo.Common.UI.Commands;
using RalveZo.Glyph.Analytics.Enum;
using RalveZo.Glyph.Analytics.Helper;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Revit;
using RalveZo.Glyph.UI.ViewModel;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using System;
using System.Linq;
using RalveZo.Glyph.Analytics;
using System.Collections.ObjectModel;

namespace RalveZo.Glyph.UI.ViewModels.SheetSchema.SheetGrouping
{
    public class SheetGroupSetCollectionViewModel : BaseViewModel
    {
        /// <summary>
        /// Every view in the current selection, in selection order; GetLeftOverViewUnselected walks
        /// it to find a view that is neither placed nor tracked.
        /// </summary>
        private ObservableCollection<ElementViewModel> allViewsSelected;
        /// <summary>
        /// Views from the selection not yet placed in any sheet group; adding or removing a view
        /// entry must move the view out of or into this collection.
        /// </summary>
        private ObservableCollection<ElementViewModel> unassignedAllsViewsSelectedTracker;
        private ObservableCollection<SheetGroupViewModel> sheetGroupViewModelSets;
        /// <summary>
        /// The unassigned view the user picked explicitly; AddViewToSheetGroup uses it ahead of the
        /// first tracker entry.
        /// </summary>
        private ElementViewModel unassignedViewsSelected;

        public ObservableCollection<ElementViewModel> AllViewsSelected
        {
            get => allViewsSelected;
            set
            {
                // Equals on two collections compares references, so assigning a new collection
                // always raises the change, even when its contents match.
                if (Equals(AllViewsSelected, value))
                    return;
                allViewsSelected = value;
                OnPropertyChanged(nameof(AllViewsSelected));
            }
        }

        public ObservableCollection<ElementViewModel> UnassignedAllsViewsSelectedTracker
        {
            get => unassignedAllsViewsSelectedTracker;
            set
            {
                if (Equals(UnassignedAllsViewsSelectedTracker, value))
                    return;
                unassignedAllsViewsSelectedTracker = value;
                OnPropertyChanged(nameof(UnassignedAllsViewsSelectedTracker));
            }
        }

        public ObservableCollection<SheetGroupViewModel> SheetGroupViewModelSets
        {
            get => sheetGroupViewModelSets;
            set
            {
                if (Equals(SheetGroupViewModelSets, value))
                    return;
                sheetGroupViewModelSets = value;
                OnPropertyChanged(nameof(SheetGroupViewModelSets));
            }
        }

        public ElementViewModel UnassignedViewsSelected
        {
            get => unassignedViewsSelected;
            set
            {
                if (Equals(unassignedViewsSelected, value))
                    return;
                unassignedViewsSelected = value;
                OnPropertyChanged(nameof(UnassignedViewsSelected));
            }
        }
        public ICommand AddNewViewToSheetCommand { get; }
        public ICommand RemoveViewFromSheetGroupCommand { get; }
        public ICommand ViewSelectedChangedCommand { get; }
        public SheetGroupSetCollectionViewModel(List<ElementViewModel> sheetsSelected, List<ElementViewModel> viewsSelected, SheetGroupSetCollectionViewModel existingGroupViewModelSetCollection)
        {
            sheetGroupViewModelSets = new ObservableCollection<SheetGroupViewModel>();
            AllViewsSelected = viewsSelected.ToObservableCollection();
            UnassignedAllsViewsSelectedTracker = viewsSelected.ToObservableCollection(); 
            SheetGroupViewModelSets = existingGroupViewModelSetCollection == null ? CreateSheetGroupViewModelSets(sheetsSelected, viewsSelected) : CreateSheetGroupViewModelSetsFromExisting(sheetsSelected, viewsSelected, existingGroupViewModelSetCollection);
            AddNewViewToSheetCommand = new RelayCommand(AddViewToSheetGroup);
            RemoveViewFromSheetGroupCommand = new RelayCommand(RemoveViewFromSheetGroup);
            ViewSelectedChangedCommand = new RelayCommand(ViewSelectedWithinSheetGroupChangedCommand);
        }

        /// <summary>
        /// Places views on sheets by count and leaves only unplaced views in the tracker.
        /// </summary>
        private ObservableCollection<SheetGroupViewModel> CreateSheetGroupViewModelSets(
            List<ElementViewModel> sheetsSelected, List<ElementViewModel> viewsSelected)
        {
            var resultObservableCollection = new ObservableCollection<SheetGroupViewModel>();

            // Equal counts pair by position: with 3 sheets and 3 views, sheet i gets view i and
            // the tracker ends empty; empty inputs also land here and return no groups.
            if (sheetsSelected.Count.Equals(viewsSelected.Count))
            {
                var viewCount = 0;
                foreach (var sheet in sheetsSelected)
                {
                    var sheetGroupViewModel = new SheetGroupViewModel(sheet)
                    {
                        ViewGroupsViewModels = new ObservableCollection<ViewGroupViewModel>()
                        {
                            new ViewGroupViewModel(viewsSelected[viewCount])
                        }
                    };
                    resultObservableCollection.Add(sheetGroupViewModel);
                    viewCount++;
                }
                UnassignedAllsViewsSelectedTracker.Clear();   
                return resultObservableCollection;
            }

            // A single sheet takes every selected view, however many there are.
            if (sheetsSelected.Count.Equals(1))
            {
                
                var sheetGroupViewModel = new SheetGroupViewModel(sheetsSelected.FirstOrDefault())
                {
                    ViewGroupsViewModels =
                        viewsSelected.Select(x => new ViewGroupViewModel(x)).ToObservableCollection()
                };
                resultObservableCollection.Add(sheetGroupViewModel);
                UnassignedAllsViewsSelectedTracker.Clear();   
                return resultObservableCollection;
            }

            //If the view count is more than the sheets we need to create new sheet viewmodels and add the related views to them
            var viewIndex = 0;
            // Any other mix gives each sheet at most one view in order: 2 sheets and 5 views give
            // sheet 1 view 0 and sheet 2 view 1, leaving views 2 to 4 tracked; 4 sheets and 2
            // views leave the last two groups empty.
            foreach (var sheetViewModel in sheetsSelected)
            {
                
                var sheetGroupViewModel = new SheetGroupViewModel(sheetViewModel);

                if (viewsSelected.Count - viewIndex > 0)
                {
                    sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(viewsSelected[viewIndex]));
                    UnassignedAllsViewsSelectedTracker.Remove(viewsSelected[viewIndex]);
                    viewIndex++;
                }

                resultObservableCollection.Add(sheetGroupViewModel);
            }

            return resultObservableCollection;
        }

        /// <summary>
        /// Builds groups for the new sheet selection, keeping only those earlier assignments whose
        /// views are still selected.
        /// </summary>
        private ObservableCollection<SheetGroupViewModel> CreateSheetGroupViewModelSetsFromExisting(List<ElementViewModel> sheetsSelected, List<ElementViewModel> viewsSelected, 
            SheetGroupSetCollectionViewModel existingGroupViewModelSetCollection)
        {
            var resultObservableCollection = new ObservableCollection<SheetGroupViewModel>();

            // With one sheet, this rewrites the earlier instance's groups so that its one group
            // holds every view; there is no return, so the loop below then copies all of those
            // views into the result.
            if (sheetsSelected.Count == 1)
            {
                existingGroupViewModelSetCollection.SheetGroupViewModelSets.Clear();
                var sheetGroupViewModel = new SheetGroupViewModel(sheetsSelected.FirstOrDefault());

                foreach (var viewSelected in viewsSelected)
                {
                    sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(viewSelected));
                }

                existingGroupViewModelSetCollection.SheetGroupViewModelSets.Add(sheetGroupViewModel);
                existingGroupViewModelSetCollection.UnassignedAllsViewsSelectedTracker.Clear();
            }
            // Sheets without an earlier group get an empty group; for sheets that had one, each
            // earlier view still in the selection is re-added in its earlier order and taken out
            // of this instance's tracker.
            foreach (var sheet in sheetsSelected)
            {
                var sheetGroupViewModel = new SheetGroupViewModel(sheet);
                if (existingGroupViewModelSetCollection.SheetGroupViewModelSets.Any(x => x.SheetViewModel.UniqueId.Equals(sheet.UniqueId)))
                {
                    var existingSheetGroup =
                        existingGroupViewModelSetCollection.SheetGroupViewModelSets.FirstOrDefault(
                            x => x.SheetViewModel.UniqueId.Equals(sheet.UniqueId));
                    foreach (var viewGroupViewModel in existingSheetGroup.ViewGroupsViewModels)
                    {
                        if(viewGroupViewModel.ViewSelected != null)
                        {
                            // Views dropped from the new selection are skipped here, so their
                            // entries do not carry over.
                            if (viewsSelected.Select(x => x.UniqueId).Contains(viewGroupViewModel.ViewSelected.UniqueId))
                            {
                                //Make a copy to avoid entity not created in the active project error
                                var view =
                                    viewsSelected.FirstOrDefault(v => v.UniqueId.Equals(viewGroupViewModel.ViewSelected.UniqueId));
                                sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(view));
                                UnassignedAllsViewsSelectedTracker.Remove(view);
                            }
                        }
                    }
                }
                resultObservableCollection.Add(sheetGroupViewModel);
            }

            return resultObservableCollection;
        }

        /// <summary>
        /// Expects an object array whose first item is the view entry to remove and whose last item
        /// is its sheet group; any other shape returns quietly.
        /// </summary>
        private void RemoveViewFromSheetGroup(object obj)
        {
            try
            {
                if (obj == null)
                    return;
                var array = obj as object[];
                if (array == null)
                    return;
                if (!(array.FirstOrDefault() is ViewGroupViewModel viewGroupViewModelToRemove))
                    return;
                if (!(array.LastOrDefault() is SheetGroupViewModel sheetGroupViewModel))
                    return;

                sheetGroupViewModel.ViewGroupsViewModels.Remove(viewGroupViewModelToRemove);
                // The removed entry's view goes back into the tracker, so the add command can
                // offer it again.
                UnassignedAllsViewsSelectedTracker.Add(viewGroupViewModelToRemove.ViewSelected);
            }
            catch (Exception ex)
            {
                // Failures are logged and posted to analytics, and the exception is not rethrown
                // to the binding.
                RevitBlazorRevitSide.AddGlyphLog(new AppLog()
                {
                    Status = Status.Failed, AppAction = AppAction.RemoveViewFromSheetGroup, Notes = ex.ToString()
                });
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString(),AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>() { new AnalyticsEventParam(EventProperty.details.ToString(), AnalyticsHelper.TrimErrorAndGetLine($"c1ec:{ex.Message}{ex.StackTrace}")) }, true, false);
            }
        }

        /// <summary>
        /// Places one unassigned view on the sheet group passed as the command parameter.
        /// </summary>
        private void AddViewToSheetGroup(object obj)
        {
            try
            {
                if (obj == null)
                    return;
                if (!(obj is SheetGroupViewModel currentSheetViewModel))
                    return;
                if (!UnassignedAllsViewsSelectedTracker.Any())
                {
                    RevitBlazorRevitSide.OpenSnackBar("No views unassigned left",ReportType.Notification );
                    return;
                }

                // The first tracker entry is the default, but an explicit pick in
                // UnassignedViewsSelected takes its place.
                var viewSelected = UnassignedAllsViewsSelectedTracker.FirstOrDefault();
                if (UnassignedViewsSelected != null)
                {
                    viewSelected = UnassignedViewsSelected;
                }

                currentSheetViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(viewSelected));
                UnassignedAllsViewsSelectedTracker.Remove(viewSelected);
            }
            catch (Exception ex)
            {
                RevitBlazorRevitSide.AddGlyphLog(new AppLog()
                {
                    Status = Status.Failed, AppAction = AppAction.AddedViewFromSheetGroup, Notes = ex.ToString()
                });
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString(),AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>() { new AnalyticsEventParam(EventProperty.details.ToString(), AnalyticsHelper.TrimErrorAndGetLine($"6a29:{ex.Message}{ex.StackTrace}")) }, true, false);
            }
        }

        /// <summary>
        /// Runs after a view entry's chosen view has changed, and keeps views unique on a sheet and
        /// the tracker consistent with what is placed.
        /// </summary>
        private void ViewSelectedWithinSheetGroupChangedCommand(object obj)
        {
            try
            {
                if (obj == null || !(obj is ViewGroupViewModel viewGroupViewModel)
                                || SheetGroupViewModelSets == null || !SheetGroupViewModelSets.Any())
                {
                    GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorGlyph.ToString(),AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>() { new AnalyticsEventParam(EventProperty.details.ToString(), AnalyticsHelper.TrimErrorAndGetLine("1ec03:SheetGroupViewModelSets is null or count=0")) }, true, false);
                    return;
                }

                // The first group holding the newly chosen view decides the case. The first
                // matching entry is either the changed entry itself or a different entry on that
                // sheet that already held this view.
                foreach (var sheetGroupViewModel in SheetGroupViewModelSets)
                {
                    if (sheetGroupViewModel.ViewGroupsViewModels.Where(x => x.ViewSelected != null)
                            .Any(v => v.ViewSelected.UniqueId.Equals(viewGroupViewModel.ViewSelected.UniqueId)))
                    {
                        var viewGroup = sheetGroupViewModel.ViewGroupsViewModels.FirstOrDefault(
                            v => v.ViewSelected.UniqueId.Equals(viewGroupViewModel.ViewSelected.UniqueId));
                        if (viewGroup != null)
                        {
                            //If the viewModelGuid is the same then it means that we are triggering the SelectionChanged event
                            //to change the view, otherwise it was triggered as a result of a swap in the same sheet
                            if (viewGroupViewModel.ViewModelGuid == viewGroup.ViewModelGuid)
                            {
                                // If this is the only entry with that view, the sheet has no
                                // duplicate, so the search moves on; if there is a duplicate, the
                                // changed entry gets the view that was displaced instead.
                                if (sheetGroupViewModel.ViewGroupsViewModels.Count(x =>
                                        x.ViewSelected.UniqueId.Equals(viewGroupViewModel.ViewSelected.UniqueId)) <=
                                    1)
                                    continue;

                                var leftOverViewUnselected = GetLeftOverViewUnselected(
                                    SheetGroupViewModelSets.Select(x => x.ViewGroupsViewModels.Select(e => e.ViewSelected).ToList()).ToList(),AllViewsSelected, UnassignedAllsViewsSelectedTracker);
                                viewGroup.ViewSelected = leftOverViewUnselected;
                                return;
                            }

                            // The new view was already held by another entry on this sheet, so
                            // that other entry gets the displaced view, which swaps the two.
                            var leftOverViewUnselected2 = GetLeftOverViewUnselected(
                                SheetGroupViewModelSets.Select(x => x.ViewGroupsViewModels.Select(e => e.ViewSelected).ToList()).ToList(),AllViewsSelected, UnassignedAllsViewsSelectedTracker);
                            if (leftOverViewUnselected2 != null)
                            {
                                viewGroup.ViewSelected = leftOverViewUnselected2;
                                return;
                            }
                        }
                    }
                }

                // This is worked out before the tracker changes below. Example: all views {A,B,C},
                // one entry holding A, tracker {B,C}; the entry changes to B, the loop finds no
                // duplicate, the leftover is A, and the tracker becomes {C,A}.
                var leftOverViewUnselected3 = GetLeftOverViewUnselected(
                                    SheetGroupViewModelSets.Select(x => x.ViewGroupsViewModels.Select(e => e.ViewSelected).ToList()).ToList(),AllViewsSelected, UnassignedAllsViewsSelectedTracker);

                //handles the case when having one view repeated n times in the allviews, i.e. keynotes
                if (UnassignedAllsViewsSelectedTracker.FirstOrDefault(x => x.UniqueId.Equals(viewGroupViewModel.ViewSelected.UniqueId)) == null)
                {
                    GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorGlyph.ToString(),AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>() { new AnalyticsEventParam(EventProperty.details.ToString(), AnalyticsHelper.TrimErrorAndGetLine("1ec03:View selected not found in unassigned tracker list")) }, true, false);

                    return;
                }
                // Only the first tracker match is removed, so a view that appears several times in
                // the selection loses one tracked copy per placement.
                UnassignedAllsViewsSelectedTracker.Remove(UnassignedAllsViewsSelectedTracker.FirstOrDefault(x => x.UniqueId.Equals(viewGroupViewModel.ViewSelected.UniqueId)));
                if (leftOverViewUnselected3 != null)
                {
                    UnassignedAllsViewsSelectedTracker.Add(leftOverViewUnselected3);
                    
                }
            }
            catch (Exception ex )
            {
                RevitBlazorRevitSide.AddGlyphLog(new AppLog()
                {
                    Status = Status.Failed, AppAction = AppAction.ViewSelectionChangedInSheetGroup, Notes = ex.ToString()
                });
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString(),AnalyticsEventStatus.Failed,
                    new List<AnalyticsEventParam>() { new AnalyticsEventParam(EventProperty.details.ToString(), AnalyticsHelper.TrimErrorAndGetLine($"1ec03:{ex.Message}{ex.StackTrace}")) }, true, false);
                
                
            }
        }

        /// <summary>
        /// Returns the first view in allViews whose UniqueId is neither placed in any group nor in
        /// the tracker, or null when every view is accounted for. In practice that is the view an
        /// entry held just before its selection changed.
        /// </summary>
        private ElementViewModel GetLeftOverViewUnselected(List<List<ElementViewModel>> selectedViews,
            ObservableCollection<ElementViewModel> allViews, ObservableCollection<ElementViewModel> unassignedViewModels)
        {
            var selectedViewsUniqueIds = new List<string>();
            foreach (var viewVmGroup in selectedViews)
            {
                // Empty entries are skipped so that unset entries do not add a null id.
                selectedViewsUniqueIds.AddRange(viewVmGroup.Where(x => x != null).Select(x=>x.UniqueId));
            }

            foreach (var view in allViews)
            {
                if (!selectedViewsUniqueIds.Contains(view.UniqueId) && 
                    !unassignedViewModels.Any(x=>x.UniqueId.Equals(view.UniqueId)) )
                {
                    return view;
                }
            }

            return null;
        }

        /// <summary>
        /// A null collection gives null; a sheet with no views maps to an empty list, and empty
        /// entries are left out. Dictionary.Add throws if two groups share a sheet UniqueId.
        /// </summary>
        public static Dictionary<string, List<string>> SaveGroupSheetsWithViewsMapper(
            SheetGroupSetCollectionViewModel sheetGroupViewModelSetCollection)
        {
            if (sheetGroupViewModelSetCollection == null)
                return null;
            var sheetGroupWithViewsMap = new Dictionary<string, List<string>>();
            foreach (var sheetGroupViewModel in sheetGroupViewModelSetCollection.SheetGroupViewModelSets)
            {
                var viewsOnSheet = new List<string>();
                foreach (var viewGroupViewModel in sheetGroupViewModel.ViewGroupsViewModels)
                {
                    if (viewGroupViewModel.ViewSelected == null)
                        continue;
                    viewsOnSheet.Add(viewGroupViewModel.ViewSelected.UniqueId);
                }
                sheetGroupWithViewsMap.Add(sheetGroupViewModel.SheetViewModel.UniqueId, viewsOnSheet);
            }
            return sheetGroupWithViewsMap;
        }

        /// <summary>
        /// Reconciles the groups of this instance with a new selection of sheets and views,
        /// changing existing groups where it can instead of rebuilding them.
        /// </summary>
        public void ValidateViewsInMapper(List<ElementViewModel> currentSheetsSelected, List<ElementViewModel> viewsSelected)
        {
            //If a single sheet was select, then we add the selected views no matter what
            if (currentSheetsSelected.Count == 1)
            {
                SheetGroupViewModelSets.Clear();
                var sheetGroupViewModel = new SheetGroupViewModel(currentSheetsSelected.FirstOrDefault());

                foreach (var viewSelected in viewsSelected)
                {
                    sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(viewSelected));
                }

                SheetGroupViewModelSets.Add(sheetGroupViewModel);
                UnassignedAllsViewsSelectedTracker.Clear();
            }
            else
            {
                //If multiple sheets are selected, we need to check if they're new or were already present
                AllViewsSelected = viewsSelected.ToObservableCollection();
                UnassignedAllsViewsSelectedTracker = viewsSelected.ToObservableCollection();
                var allowCurrentViewsIdsSelected = viewsSelected.Select(x => x.UniqueId).ToList();
                var allowCurrentSheetsIdsSelected = currentSheetsSelected.Select(x => x.UniqueId).ToList();
                var oldSheetGroupsUniqueIds = SheetGroupViewModelSets.Select(x => x.SheetViewModel.UniqueId).ToList();

                // The loop below iterates this copy because it removes items from
                // oldSheetGroupsUniqueIds, and removing from a list while a foreach walks it would
                // throw.
                var oldSheetGroupWithIds = oldSheetGroupsUniqueIds.ToList();

                //Remove the old sheet groups that were removed in the new selection
                foreach (var oldSheetGroup in oldSheetGroupWithIds)
                {
                    // Groups for sheets no longer selected are dropped, and their ids are removed
                    // so later checks treat only surviving sheets as old.
                    if (!allowCurrentSheetsIdsSelected.Contains(oldSheetGroup))
                    {
                        var oldSheetGroupVm =
                            SheetGroupViewModelSets.FirstOrDefault(x => x.SheetViewModel.UniqueId.Equals(oldSheetGroup));
                        if (oldSheetGroupVm != null)
                        {
                            SheetGroupViewModelSets.Remove(oldSheetGroupVm);
                            oldSheetGroupsUniqueIds.Remove(oldSheetGroup);
                        }
                    }
                        
                }
                //If the sheet count matches the view count, each sheet gets one view
                if (currentSheetsSelected.Count() == viewsSelected.Count())
                {
                    
                    //Getting the number of sheets that are new
                    var newSheetsSelectedIds = currentSheetsSelected.Where(s=> !oldSheetGroupsUniqueIds.Contains(s.UniqueId)).ToList();
                    // New sheets are those without a surviving group; for example, 3 selected
                    // sheets of which 1 was already grouped give a count of 2.
                    var newSheetCountIndex = newSheetsSelectedIds.Count;
                    if (newSheetCountIndex.Equals(currentSheetsSelected.Count())) //if all are new, we clear the old VMs set and create new ones
                    {
                        // All sheets are new, so nothing is kept: sheet i takes the next tracker
                        // view, which is view i because the tracker was just reset to the
                        // selection order.
                        SheetGroupViewModelSets.Clear();
                        foreach (var sheet in currentSheetsSelected)
                        {
                            var sheetGroupViewModel = new SheetGroupViewModel(sheet);
                            SheetGroupViewModelSets.Add(sheetGroupViewModel);
                            var unassignedView = UnassignedAllsViewsSelectedTracker.FirstOrDefault();
                            if (unassignedView != null)
                            {
                                sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(unassignedView));
                                UnassignedAllsViewsSelectedTracker.Remove(unassignedView);
                            }
                            
                        }
                    }
                    else if (newSheetCountIndex >= 1)
                    {
                        //We need to get the intersection of the existing view vms and the new views passed to use and create new ones with the correct ids
                        var viewsAlreadyInSheetGroups = SheetGroupViewModelSets.SelectMany(x => x.ViewGroupsViewModels.Select(v => v.ViewSelected)).ToList();
                        // List.Contains here uses the views' own equality rather than UniqueId,
                        // which is what the rest of the class compares.
                        UnassignedAllsViewsSelectedTracker = viewsSelected.Where(x => !viewsAlreadyInSheetGroups.Contains(x)).ToObservableCollection();

                        // New sheets take one free view each, in order, but only when the free
                        // views exactly fill them; otherwise control falls through to the full
                        // rebuild.
                        if (newSheetCountIndex == UnassignedAllsViewsSelectedTracker.Count)
                        {
                            foreach (var sheet in newSheetsSelectedIds)
                            {
                                var sheetGroupViewModel = new SheetGroupViewModel(sheet);
                                sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(UnassignedAllsViewsSelectedTracker.FirstOrDefault()));

                                UnassignedAllsViewsSelectedTracker.RemoveAt(0);
                                
                                SheetGroupViewModelSets.Add(sheetGroupViewModel);
                            }

                            return;
                        }
                        
                    }
                    
                    //something went terribly wrong... 
                    SheetGroupViewModelSets.Clear();
                    // Reached when no sheet is new, or when the free views do not match the new
                    // sheets. Every sheet is re-paired by position with the view at the same
                    // index, which is in range because the counts are equal, and earlier choices
                    // are lost.
                    UnassignedAllsViewsSelectedTracker.Clear();
                    var viewindex = 0;
                    foreach (var sheet in currentSheetsSelected)
                    {
                        var sheetGroupViewModel = new SheetGroupViewModel(sheet);
                        sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(viewsSelected[viewindex]));
                        SheetGroupViewModelSets.Add(sheetGroupViewModel);
                        viewindex++;
                    }
                }
                else
                {
                    //We go over each sheet to see what existing views on that sheet are missing, then we add / remove views to / from it
                    foreach (var currentSheetViewModel in currentSheetsSelected)
                    {
                        //If the sheet wasn't present in the old sheet group, we add it 
                        if (!oldSheetGroupsUniqueIds.Contains(currentSheetViewModel.UniqueId))
                        {
                            SheetGroupViewModelSets.Add(new SheetGroupViewModel(currentSheetViewModel));
                        }
                        else
                        {
                            //The sheet was present, so we get its current group of views
                            var sheet =
                                SheetGroupViewModelSets.FirstOrDefault(x =>
                                    x.SheetViewModel.UniqueId.Equals(currentSheetViewModel.UniqueId));

                            //If we're able to find the sheet, we proceed
                            if (sheet != null)
                            {
                                // Ids are copied into a separate list first so that entries can be
                                // removed from the sheet's collection during the loop.
                                var unitqueIdsOfViewsAssigned =
                                    sheet.ViewGroupsViewModels.Where(x => x.ViewSelected != null)
                                        .Select(x => x.ViewSelected.UniqueId).ToList();
                                //We know the old views assigned, so we check if they still exist
                                foreach (var viewUniqueId in unitqueIdsOfViewsAssigned)
                                {
                                   
                                    //If the view doesnt exist, we remove the view viewmodel from the sheetGroup
                                    if (!allowCurrentViewsIdsSelected.Contains(viewUniqueId))
                                    {
                                        var viewToRemove = sheet.ViewGroupsViewModels.FirstOrDefault(x =>
                                            x.ViewSelected != null && x.ViewSelected.UniqueId.Equals(viewUniqueId));
                                        // The view left the selection, so its entry leaves this
                                        // sheet.
                                        sheet.ViewGroupsViewModels.Remove(viewToRemove);

                                    }
                                    else //we only remove this view from the tracker bc it's still present on this sheet
                                    {
                                        var viewTracker = UnassignedAllsViewsSelectedTracker.FirstOrDefault(x =>
                                            x.UniqueId.Equals(viewUniqueId));
                                        if (viewTracker != null)
                                        {
                                            UnassignedAllsViewsSelectedTracker.Remove(viewTracker);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    //To validate that there some viewmodels with 0 views left at all, this should happen when
                    //a sheet group was created without assigning an actual view
                    var viewModelsWith0ViewsSelected = SheetGroupViewModelSets.Where(x => !x.ViewGroupsViewModels.Any()).ToList();
                    if (viewModelsWith0ViewsSelected.Any() && UnassignedAllsViewsSelectedTracker.Any() && viewModelsWith0ViewsSelected.Count == UnassignedAllsViewsSelectedTracker.Count)
                    {
                        foreach (var sheetGroupViewModel in viewModelsWith0ViewsSelected)
                        {
                            var unassignedViewModel = UnassignedAllsViewsSelectedTracker.FirstOrDefault();
                            if (unassignedViewModel != null)
                            {
                                sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(unassignedViewModel));
                                UnassignedAllsViewsSelectedTracker.Remove(unassignedViewModel);
                            }
                        }
                    }
                }
            }
        }
    }
}
