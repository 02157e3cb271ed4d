/*
 * Builds sheet-to-view groupings for a sheet schema editor and reconciles them against a new
 * selection of sheets and views. CreateDropItems produces a flat list that pairs each selected
 * view with a sheet name. It carries over earlier assignments from an existing collection, and
 * otherwise uses the "Unassigned Views" placeholder. SaveGroupSheetsWithViewsMapper turns those
 * drop items into a dictionary of UniqueIds keyed by sheet. The other methods build or rebuild
 * SheetGroupViewModel trees of one sheet with its ViewGroupViewModel children. Across all of them,
 * UnassignedAllsViewsSelectedTracker holds views not yet placed in a group, and each method
 * removes the views it places or clears the tracker.
 */
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.Selection;
using RalveZo.Glyph.UI.ViewModel.State;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using RalveZo.Common.Extensions;

namespace RalveZo.Glyph.UI.ViewModel.SheetSchema.SheetGrouping
{
    public partial class SheetGroupSetCollectionViewModel
        : BaseViewModel
    {

        /// <summary>
        /// Returns one drop item per selected view, in viewsSelected order. A view keeps its
        /// earlier sheet only if that sheet is still among sheetsSelected; otherwise it falls back
        /// to the unassigned placeholder.
        /// </summary>
        private List<DropItem> CreateDropItems(
            List<ElementViewModel> sheetsSelected,
            List<ElementViewModel> viewsSelected,
            SheetGroupSetCollectionViewModel existingGroupViewModelSetCollection)
        {
            var dropItems = new List<DropItem>();

            // Holds each selected sheet's ElementName, not its UniqueId, because drop
            // SheetIdentifier values are sheet names and are compared against this set.
            var sheetIdToUniqueId = new HashSet<string>(
                sheetsSelected.Select(s => s.ElementName));

            // Maps a view's UniqueId to the sheet name it was dropped on earlier.
            var viewUniqueIdToOldSheetId =
                new Dictionary<string, string>();

            // With no existing collection or no earlier drops, the map stays empty and every view
            // comes out unassigned.
            if (existingGroupViewModelSetCollection?.DropItems != null)
            {
                foreach (var drop in existingGroupViewModelSetCollection.DropItems)
                {
                    // Skips drops without a view, drops with an empty identifier, placeholder
                    // drops, and drops on sheets no longer selected, so a view returns to
                    // unassigned when its sheet is deselected.
                    if (drop.Name != null &&
                        !string.IsNullOrEmpty(drop.SheetIdentifier) &&
                        drop.SheetIdentifier != "Unassigned Views" &&
                        sheetIdToUniqueId.Contains(drop.SheetIdentifier))
                    {
                        // If the same view appears in several earlier drops, the last one wins.
                        viewUniqueIdToOldSheetId[drop.Name.UniqueId] = drop.SheetIdentifier;
                    }
                }
            }

            foreach (var viewVM in viewsSelected)
            {
                // Example: view V was on "A101" and A101 is still selected, so it gets "A101"; if
                // A101 was deselected, it gets "Unassigned Views".
                var assignedSheet = viewUniqueIdToOldSheetId.TryGetValue(viewVM.UniqueId, out var oldId)
                    ? oldId
                    : "Unassigned Views";

                dropItems.Add(new DropItem
                {
                    Name = viewVM,
                    SheetIdentifier = assignedSheet
                });
            }

            return dropItems;
        }

        /// <summary>
        /// Chooses one of three layouts from the counts: pair sheets and views by position, put all
        /// views under a single sheet, or give each sheet at most one view in order.
        /// </summary>
        private ObservableCollection<SheetGroupViewModel> CreateSheetGroupViewModelSets(List<ElementViewModel> sheetsSelected,
                                                                                        List<ElementViewModel> viewsSelected)
        {
            ObservableCollection<SheetGroupViewModel> sheetGroupViewModelSets = new ObservableCollection<SheetGroupViewModel>();

            // Equal counts pair by index: sheets [S1,S2] with views [V1,V2] give S1:V1 and S2:V2.
            // Two empty lists also land here and return an empty collection.
            if (sheetsSelected.Count.Equals(viewsSelected.Count))
            {
                var index = 0;
                foreach (var sheet in sheetsSelected)
                {

                    var sheetGroupViewModel = new SheetGroupViewModel(sheet)
                    {
                        ViewGroupsViewModels = new ObservableCollection<ViewGroupViewModel>()
                        {
                            new ViewGroupViewModel(viewsSelected[index])
                        }
                    };
                    sheetGroupViewModelSets.Add(sheetGroupViewModel);
                    index++;
                }
                // Every view was placed, so none stays unassigned.
                UnassignedAllsViewsSelectedTracker.Clear();
                return sheetGroupViewModelSets;
            }
            else if (sheetsSelected.Count.Equals(1))
            {
                // Exactly one sheet with a different number of views: that sheet receives every
                // view.
                var sheetGroupViewModel = new SheetGroupViewModel(sheetsSelected.FirstOrDefault())
                {
                    ViewGroupsViewModels = viewsSelected.Select(x => new ViewGroupViewModel(x)).ToObservableCollection()
                };
                sheetGroupViewModelSets.Add(sheetGroupViewModel);
                UnassignedAllsViewsSelectedTracker.Clear();
                return sheetGroupViewModelSets;
            }
            else
            {
                // Covers the remaining cases, including zero sheets, where k is the next view to
                // hand out. With 3 sheets and 2 views, S3 gets an empty group. With 2 sheets and 3
                // views, V3 is never placed and stays in the tracker.
                int k = 0;
                foreach (var sheet in sheetsSelected)
                {
                    var sheetGroupViewModel = new SheetGroupViewModel(sheet);
                    // Same test as k < viewsSelected.Count, so it stops handing out views once
                    // they run out.
                    if (viewsSelected.Count - k > 0)
                    {
                        sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(viewsSelected[k]));
                        // The tracker is not cleared in this branch; only the views placed here
                        // leave it.
                        UnassignedAllsViewsSelectedTracker.Remove(viewsSelected[k]);
                        k++;
                    }
                    sheetGroupViewModelSets.Add(sheetGroupViewModel);
                }
                return sheetGroupViewModelSets;
            }
        }

        /// <summary>
        /// Builds fresh groups for the selected sheets. A sheet that already had a group in the
        /// existing collection keeps those of its old views that are still selected. A sheet
        /// without one gets an empty group.
        /// </summary>
        private ObservableCollection<SheetGroupViewModel> CreateSheetGroupViewModelSetsFromExisting(List<ElementViewModel> sheetsSelected,
                                                                                                    List<ElementViewModel> viewsSelected,
                                                                                                    SheetGroupSetCollectionViewModel existingGroupViewModelSetCollection)
        {
            ObservableCollection<SheetGroupViewModel> sheetGroupViewModelSets = new ObservableCollection<SheetGroupViewModel>();

            // Changes the passed collection, not this instance. With one sheet, its groups are
            // replaced by a single group holding all views, and then the loop below runs on that
            // group. Example: sheet S and views [V1,V2] end as S:[V1,V2] in the result.
            if (sheetsSelected.Count == 1)
            {
                existingGroupViewModelSetCollection.SheetGroupViewModelSets.Clear();
                var sheetGroupViewModel = new SheetGroupViewModel(sheetsSelected.FirstOrDefault());
                foreach (var view in viewsSelected)
                    sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(view));
                existingGroupViewModelSetCollection.SheetGroupViewModelSets.Add(sheetGroupViewModel);
                existingGroupViewModelSetCollection.UnassignedAllsViewsSelectedTracker.Clear();
            }

            // Each selected sheet gets a new SheetGroupViewModel, and it is added to the result
            // whether or not it receives views.
            foreach (var sheet in sheetsSelected)
            {
                //need to determine if the sheet in "sheetsSelected" was already a group inside "existingGroupViewModelSetCollection" 
                var sheetGroupViewModel = new SheetGroupViewModel(sheet);
                if (existingGroupViewModelSetCollection.SheetGroupViewModelSets.Any(x => x.SheetViewModel.UniqueId.Equals(sheet.UniqueId)))
                {
                    // Uses the first existing group whose sheet UniqueId matches; the Any check
                    // above guarantees there is one.
                    foreach (var viewGroupViewModel in existingGroupViewModelSetCollection.SheetGroupViewModelSets.FirstOrDefault(x => x.SheetViewModel.UniqueId.Equals(sheet.UniqueId)).ViewGroupsViewModels)
                    {
                        // Entries without a view are skipped.
                        if (viewGroupViewModel.ViewSelected != null)
                        {
                            //if the "current" group VM contains views that exist within the current selections then keep these and add additional views- need to remove view from the all views list so they DND cannot duplicate
                            if (viewsSelected.Select(x => x.UniqueId).Contains(viewGroupViewModel.ViewSelected.UniqueId))
                            {
                                // Wraps the instance from viewsSelected rather than the old
                                // group's view object, matched by UniqueId.
                                var view = viewsSelected.FirstOrDefault(v => v.UniqueId.Equals(viewGroupViewModel.ViewSelected.UniqueId));
                                sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(view));
                                // Removes the view from this instance's tracker, not from the
                                // existing collection's tracker, so the view cannot be dragged in
                                // twice.
                                UnassignedAllsViewsSelectedTracker.Remove(view);
                            }
                            continue;
                        }
                    }
                }
                sheetGroupViewModelSets.Add(sheetGroupViewModel);
            }

            return sheetGroupViewModelSets;
        }

        #region JsonSchemaMapper

        #region Save

        /// <summary>
        /// Returns null for a null collection or one with no drop items. Otherwise it returns a
        /// dictionary from sheet UniqueId to the UniqueIds of the views dropped on it.
        /// </summary>
        public static Dictionary<string, List<string>> SaveGroupSheetsWithViewsMapper(SheetGroupSetCollectionViewModel sheetGroupViewModelSetCollection)
        {
            if (sheetGroupViewModelSetCollection == null) return null;
            if (!sheetGroupViewModelSetCollection.DropItems.Any()) return null;

            var dictionary = new Dictionary<string, List<string>>();

            foreach (var dropItem in sheetGroupViewModelSetCollection.DropItems)
            {
                // Resolves the stored sheet name against the global sheet list by ElementName.
                // Placeholder drops and names with no matching sheet are left out unless some
                // sheet bears that exact name.
                var sheetUniqueId = RevitStateViewModel.Instance.Sheets.FirstOrDefault(x => x.ElementName.Equals(dropItem.SheetIdentifier));
                if (sheetUniqueId != null)
                {
                    // The first drop for a sheet creates its list, and views are appended in
                    // DropItems order. Example: (V1,"A101"), (V2,"A101") and (V3,"Unassigned
                    // Views") give {uid(A101): [uid(V1), uid(V2)]}.
                    if (!dictionary.ContainsKey(sheetUniqueId.UniqueId))
                        dictionary.Add(sheetUniqueId.UniqueId, new List<string>());

                    dictionary[sheetUniqueId.UniqueId].Add(dropItem.Name.UniqueId);
                }
            }
            // Can be an empty dictionary when no drop resolves to a sheet, which is different from
            // the null returned above.
            return dictionary;

        }
        #endregion
        #region Load

        /// <summary>
        /// Reconciles this instance's loaded groups with a new selection in place, rewriting
        /// SheetGroupViewModelSets, AllViewsSelected and the tracker.
        /// </summary>
        public void ValidateViewsInMapper(List<ElementViewModel> currentSheetsSelected, List<ElementViewModel> viewsSelected)
        {
            // A single sheet replaces all groups with one group holding every view and returns
            // early, so nothing below runs.
            if (currentSheetsSelected.Count == 1)
            {
                SheetGroupViewModelSets.Clear();
                var sheetGroupViewModel = new SheetGroupViewModel(currentSheetsSelected.FirstOrDefault());
                foreach (var view in viewsSelected)
                    sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(view));
                SheetGroupViewModelSets.Add(sheetGroupViewModel);
                UnassignedAllsViewsSelectedTracker.Clear();
                return;
            }

            //Purge the list of previously selected views from the new load
            AllViewsSelected = viewsSelected.ToObservableCollection();
            // Starts with every view unassigned; later steps remove each view they place or keep.
            UnassignedAllsViewsSelectedTracker = viewsSelected.ToObservableCollection();

            var newViewsUniqueIds = viewsSelected.Select(x => x.UniqueId).ToList();
            var newSheetUniqueIds = currentSheetsSelected.Select(x => x.UniqueId).ToList();
            // Records the UniqueIds of the sheets that had groups before this call. The list is
            // mutable, and the loop below prunes it.
            var sheetGroupStaleTracker = new
            {
                oldSheetGroupsUniqueIds = SheetGroupViewModelSets.Select(x => x.SheetViewModel.UniqueId).ToList()
            };

            //removal stale views/sheets from sheet set groupings
            foreach (var oldSheetGroup in sheetGroupStaleTracker.oldSheetGroupsUniqueIds.ToList())
            {
                // The loop walks a copy of the id list because it removes from the list. A group
                // whose sheet is no longer selected is dropped from both the collection and the
                // list, leaving only old sheets that are still selected.
                var oldSheetGroupIsInNewSheetGroupList = newSheetUniqueIds.Contains(oldSheetGroup);
                if (!oldSheetGroupIsInNewSheetGroupList)
                {
                    var oldSheetToUnloadOut = SheetGroupViewModelSets.FirstOrDefault(x => x.SheetViewModel.UniqueId.Equals(oldSheetGroup));
                    if (oldSheetToUnloadOut != null)
                    {
                        SheetGroupViewModelSets.Remove(oldSheetToUnloadOut);
                        sheetGroupStaleTracker.oldSheetGroupsUniqueIds.Remove(oldSheetGroup);
                    }
                }
            }

            //Determine if the number of sheets are even
            if (currentSheetsSelected.Count() == viewsSelected.Count())
            {
                //Determine if out of the sheets selected- they already exist in the sheet group view model collection-
                var howManySheetsAlreadyExist = currentSheetsSelected.Where(s => !sheetGroupStaleTracker.oldSheetGroupsUniqueIds.Contains(s.UniqueId)).ToList().Count;
                //None of the sheets selected exist in the sheet group view model collection
                if (howManySheetsAlreadyExist.Equals(currentSheetsSelected.Count()))
                {
                    // The count above tallies selected sheets that are not among the old groups.
                    // This block therefore runs only when every selected sheet is new, and it
                    // gives each sheet the next unassigned view.
                    SheetGroupViewModelSets.Clear();
                    foreach (var sheet in currentSheetsSelected)
                    {
                        var sheetGroupViewModel = new SheetGroupViewModel(sheet);
                        SheetGroupViewModelSets.Add(sheetGroupViewModel);
                        var firstAvailableView = UnassignedAllsViewsSelectedTracker.FirstOrDefault();
                        if (firstAvailableView != null)
                        {
                            sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(firstAvailableView));
                            UnassignedAllsViewsSelectedTracker.Remove(firstAvailableView);
                        }
                    }

                }
                //Clear everything and pair each sheet with the view at the same position
                SheetGroupViewModelSets.Clear();
                // Runs whether or not the block above did. The final groups pair sheet i with view
                // i and the tracker ends empty: [S1,S2] with [V1,V2] give S1:V1 and S2:V2.
                UnassignedAllsViewsSelectedTracker.Clear();
                var index = 0;
                foreach (var sheet in currentSheetsSelected)
                {
                    var sheetGroupViewModel = new SheetGroupViewModel(sheet);
                    sheetGroupViewModel.ViewGroupsViewModels.Add(new ViewGroupViewModel(viewsSelected[index]));
                    SheetGroupViewModelSets.Add(sheetGroupViewModel);
                    index++;
                }
                // Returning here skips the empty-group pass at the end, so that pass only follows
                // the unequal-count branch.
                return;
            }
            //Determine if the number of sheets are uneven
            else
            {
                //loop through all selected sheets and ONLY operate on the views that were provided by the json grouping
                foreach (var currentSheetViewModel in currentSheetsSelected)
                {
                    //if the sheet UID doesn't exist in the old sheet unique ids lookup then its very much new and we must add it
                    if (!sheetGroupStaleTracker.oldSheetGroupsUniqueIds.Contains(currentSheetViewModel.UniqueId))
                        SheetGroupViewModelSets.Add(new SheetGroupViewModel(currentSheetViewModel));
                    //if it does in fact exist- we need to now dig down deeper and determine if the view associated to the "old" sheet group fall within the new "views selected list"
                    else
                    {
                        // New sheets were just added with empty groups. A sheet that already had a
                        // group is looked up so its old views can be checked against the new
                        // selection.
                        var existingSheetGroup = SheetGroupViewModelSets.FirstOrDefault(x => x.SheetViewModel.UniqueId.Equals(currentSheetViewModel.UniqueId));

                        //All of the search sheets exist- but not all views exist- we need to concern ourselves with the views only
                        if (existingSheetGroup != null)
                        {
                            // Takes a snapshot of the ids because the loop below removes entries
                            // from ViewGroupsViewModels.
                            var oldSheetGroupViewUniqueIds = existingSheetGroup.ViewGroupsViewModels.Where(x => x.ViewSelected != null).Select(x => x.ViewSelected.UniqueId).ToList();


                            foreach (var viewUniqueId in oldSheetGroupViewUniqueIds)
                            {
                                //if the view unique id doesn't exist both in the existing "views selected" list and in the old SheetGroup views, then delete it- we need to run across every view
                                if (!newViewsUniqueIds.Contains(viewUniqueId))
                                {
                                    var viewToRemove = existingSheetGroup.ViewGroupsViewModels.FirstOrDefault(x => x.ViewSelected != null && x.ViewSelected.UniqueId.Equals(viewUniqueId));
                                    // A view that is no longer selected is removed from the group.
                                    existingSheetGroup.ViewGroupsViewModels.Remove(viewToRemove);
                                }
                                //Else- it does exist within both list- we don't care about the old sheet groups elements- all we really care about are view ids and remove multiple instances of old
                                else
                                {
                                    // A kept view is already placed, so it leaves the tracker,
                                    // which then holds only views without a group.
                                    var existsInOldViewsList = UnassignedAllsViewsSelectedTracker.FirstOrDefault(x => x.UniqueId.Equals(viewUniqueId));
                                    if (existsInOldViewsList != null)
                                        UnassignedAllsViewsSelectedTracker.Remove(existsInOldViewsList);
                                }
                            }
                        }
                    }
                }
            }


            //Determine if after all parsing we have parent sheetgroups that have zero children
            var parentSheetGroupsWithZeroChildren = SheetGroupViewModelSets.Where(x => !x.ViewGroupsViewModels.Any()).ToList();

            // Fills empty groups only when their count equals the count of unplaced views, handing
            // them out in order. Example: an empty S3 with tracker [V5] gives S3:V5. Two empty
            // groups with one view assign nothing.
            if (parentSheetGroupsWithZeroChildren.Any() && UnassignedAllsViewsSelectedTracker.Any() && parentSheetGroupsWithZeroChildren.Count() == UnassignedAllsViewsSelectedTracker.Count())
            {
                foreach (var childlessSheetGroup in parentSheetGroupsWithZeroChildren)
                {
                    var firstAvailableUnusedView = UnassignedAllsViewsSelectedTracker.FirstOrDefault();
                    if (firstAvailableUnusedView != null)
                    {
                        childlessSheetGroup.ViewGroupsViewModels.Add(new ViewGroupViewModel(firstAvailableUnusedView));
                        UnassignedAllsViewsSelectedTracker.Remove(firstAvailableUnusedView);
                    }
                }
            }
        }

        #endregion
        #endregion
    }
}
