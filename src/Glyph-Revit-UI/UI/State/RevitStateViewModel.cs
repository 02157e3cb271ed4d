/*
 * Holds one shared, observable snapshot of the open Revit document's elements, grouped into
 * per-kind lists that the UI binds to. ChangeStateToNewDocument rebuilds every list from the
 * current document and builds a registry that maps each element id to its view model and the list
 * holding it. Once SubscribeToEventsAndUpdater has run, each Revit change event first removes
 * deleted ids through that registry, then sends added and modified elements to a list chosen by
 * category and re-sorts that list. UpdateGlyphItemList separately refills the item inventory with
 * bundles and tasks.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalveZo.Common.Extensions;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Core.State.Events;
using RalveZo.Glyph.Core.Task;
using RalveZo.Glyph.Revit.Convert.UI;
using RalveZo.Glyph.UI.Controls;
using RalveZo.Glyph.UI.ViewModels.Base;
using RalveZo.Glyph.UI.ViewModels.Revit;
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;
using RalveZo.Glyph.UI.ViewModels.Revit.Views;
using System;
using System.Linq;

namespace RalveZo.Glyph.UI.State
{
    public sealed class RevitStateViewModel : BaseViewModel
    {
        #region Private Fields

        /// <summary>
        /// Created once when the type is first used; with the private constructor, Instance is the
        /// only way to reach state.
        /// </summary>
        private static RevitStateViewModel instance = new RevitStateViewModel();
        private string currentProjectName = "";

        private ObservableCollection<ElementViewModel> supportedCategories =
            new ObservableCollection<ElementViewModel>();

        private ObservableCollection<ElementViewModel> viewFamilyTypes = new ObservableCollection<ElementViewModel>();

        /// <summary>
        /// Lets a change event that carries only an element id find both the view model and the
        /// list it sits in. ChangeStateToNewDocument replaces it with a new, empty dictionary, so
        /// entries never carry over between documents.
        /// </summary>
        private Dictionary<int, (ElementViewModel element, ObservableCollection<ElementViewModel> category)>
            elementRegistry = new Dictionary<int, (ElementViewModel, ObservableCollection<ElementViewModel>)>();

        #endregion

        #region Public Fields

        public static RevitStateViewModel Instance => instance;

        public string CurrentProjectName
        {
            get => currentProjectName;
            set
            {
                // Ordinal comparison: only an exact character match counts as unchanged, so
                // setting the same name again raises no PropertyChanged.
                if (string.Equals(currentProjectName, value, StringComparison.Ordinal))
                {
                    return;
                }
                currentProjectName = value;
                OnPropertyChanged("CurrentProjectName");
            }
        }

        /// <summary>
        /// Never cleared, so categories from earlier documents stay. New ones are only added when
        /// no equal entry is already present.
        /// </summary>
        public ObservableCollection<ElementViewModel> Categories { get; } = new ObservableCollection<ElementViewModel>();

        public ObservableCollection<ElementViewModel> SupportedCategories
        {
            get => supportedCategories;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check:
                // assigning a freshly built collection always raises PropertyChanged, even when
                // its contents match.
                if (Equals(SupportedCategories, value))
                {
                    return;
                }

                supportedCategories = value;
                OnPropertyChanged("SupportedCategories");
            }
        }
        public ObservableCollection<ElementViewModel> Levels { get; } = new ObservableCollection<ElementViewModel>();
        public ObservableCollection<ElementViewModel> ScopeBoxes { get; } = new ObservableCollection<ElementViewModel>();
        public ObservableCollection<ElementViewModel> Rooms { get; } = new ObservableCollection<ElementViewModel>();

        public ObservableCollection<ElementViewModel> DimensionTypes { get; } =
            new ObservableCollection<ElementViewModel>();

        public ObservableCollection<ElementViewModel> Views { get; } = new ObservableCollection<ElementViewModel>();

        public ObservableCollection<ElementViewModel> ViewTemplates { get; } =
            new ObservableCollection<ElementViewModel>();

        public ObservableCollection<ElementViewModel> ViewFamilyTypes
        {
            get => viewFamilyTypes;
            set
            {
                if (Equals(ViewFamilyTypes, value))
                {
                    return;
                }

                viewFamilyTypes = value;
                OnPropertyChanged("ViewFamilyTypes");
            }
        }

        public ObservableCollection<ElementViewModel> Schedules { get; } = new ObservableCollection<ElementViewModel>();
        public ObservableCollection<ElementViewModel> Legends { get; } = new ObservableCollection<ElementViewModel>();
        public ObservableCollection<ElementViewModel> Sheets { get; } = new ObservableCollection<ElementViewModel>();

        public ObservableCollection<ElementViewModel> TitleBlocks { get; } =
            new ObservableCollection<ElementViewModel>();

        public ObservableCollection<ElementViewModel> Phases { get; } = new ObservableCollection<ElementViewModel>();

        public ObservableCollection<ElementViewModel> ViewportTypes { get; } =
            new ObservableCollection<ElementViewModel>();

        #endregion

        #region Constructor

        private RevitStateViewModel()
        {
        }

        #endregion

        /// <summary>
        /// Keeps those entries of Categories whose ElementId matches an id in
        /// RevitState.SupportedCategories cast to int, preserving the sorted order of Categories,
        /// and returns them in a new collection.
        /// </summary>
        private ObservableCollection<ElementViewModel> BuildSupportedCategories()
        {
            return Categories
                .Where(s => RevitState.SupportedCategories.Select(x => (int) x).Contains(s.ElementId))
                .ToObservableCollection();
        }

        /// <summary>
        /// Must run before change events are handled, because deletions and modifications look up
        /// elements in the registry and lists that this method fills. Each list is cleared and
        /// refilled in a fixed order, and every element is registered under its id.
        /// </summary>
        public void ChangeStateToNewDocument()
        {
            // Generate Category ElementViewModels      
            var catViewModels = RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<CategoryViewModel>();

            // Contains relies on ElementViewModel equality, so a category already present from an
            // earlier document is not added twice.
            foreach (var e in catViewModels.Where(e => !Categories.Contains(e)))
            {
                Categories.Add(e);
            }

            // Sorts by name before SupportedCategories is built, so the filtered list inherits
            // that order.
            Categories.Sort(c => c.ElementName);

            // Generate SupportedCategories
            SupportedCategories = BuildSupportedCategories();

            // Clear ElementRegistry
            elementRegistry = new Dictionary<int, (ElementViewModel, ObservableCollection<ElementViewModel>)>();

            // Levels
            Levels.Clear();
            var levels = RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<LevelViewModel>();

            foreach (var level in levels)
            {
                AddElementToListAndRegistry(level, Levels);
            }

            // Scope Boxes
            ScopeBoxes.Clear();
            var scopeBoxes = RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<ScopeBoxViewModel>();

            foreach (var scopeBox in scopeBoxes)
            {
                AddElementToListAndRegistry(scopeBox, ScopeBoxes);
            }

            // Rooms
            Rooms.Clear();
            var rooms = RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<RoomViewModel>();

            foreach (var room in rooms)
            {
                AddElementToListAndRegistry(room, Rooms);
            }

            // DimensionTypes
            DimensionTypes.Clear();
            var dimensionTypes = RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<DimensionTypeViewModel>();

            foreach (var dimensionType in dimensionTypes)
            {
                AddElementToListAndRegistry(dimensionType, DimensionTypes);
            }

            // View Templates
            ViewTemplates.Clear();

            // A "None" placeholder goes in first so it sits at the head of the list, and it is
            // registered under its own id like any real template.
            var viewTemplates = new List<ViewTemplateViewModel>() {new ViewTemplateViewModel("None", -1000000001, "-100000000", "None")};

            viewTemplates.AddRange(RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<ViewTemplateViewModel>());

            foreach (var viewTemplate in viewTemplates)
            {
                AddElementToListAndRegistry(viewTemplate, ViewTemplates);
            }

            // View Family Types
            ViewFamilyTypes.Clear();
            var viewFamilies = RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<ViewFamilyTypeViewModel>();

            foreach (var viewFamily in viewFamilies)
            {
                AddElementToListAndRegistry(viewFamily, ViewFamilyTypes);
            }

            // Views
            Views.Clear();
            var revitViews = RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<RevitViewViewModel>();

            foreach (var view in revitViews)
            {
                AddElementToListAndRegistry(view, Views);
            }

            // Schedules
            Schedules.Clear();
            var schedules = RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<RevitScheduleViewModel>();

            foreach (var schedule in schedules)
            {
                AddElementToListAndRegistry(schedule, Schedules);
            }

            // Legends
            Legends.Clear();
            var legends = RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<RevitLegendViewModel>();

            foreach (var legend in legends)
            {
                AddElementToListAndRegistry(legend, Legends);
            }

            // Title Blocks
            TitleBlocks.Clear();
            var titleBlocks = RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<TitleBlockTypeViewModel>();

            foreach (var titleBlock in titleBlocks)
            {
                AddElementToListAndRegistry(titleBlock, TitleBlocks);
            }

            // Sheets
            Sheets.Clear();
            var sheets = RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<SheetViewModel>();

            foreach (var sheet in sheets)
            {
                AddElementToListAndRegistry(sheet, Sheets);
            }

            // Phases
            Phases.Clear();
            // Phases also start with a "None" placeholder ahead of the document's phases.
            var phases = new List<PhaseViewModel>() {new PhaseViewModel(-100000000, "None", "-100000000")};
            phases.AddRange(RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<PhaseViewModel>());

            foreach (var phase in phases)
            {
                AddElementToListAndRegistry(phase, Phases);
            }

            // Viewport Types
            ViewportTypes.Clear();
            var viewportTypes = RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<ViewportTypeViewModel>();

            foreach (var viewportType in viewportTypes)
            {
                AddElementToListAndRegistry(viewportType, ViewportTypes);
            }
        }

        /// <summary>
        /// Clears the inventory before adding anything, so the result holds exactly the given
        /// bundles followed by the given tasks.
        /// </summary>
        public void UpdateGlyphItemList(GlyphItemList glyphItemList)
        {
            ItemInventoryControlViewModel.Instance.ClearItems();

            foreach (var bundle in glyphItemList.Bundles)
            {
                ItemInventoryControlViewModel.Instance.AddGlyphBundle(bundle);
            }

            foreach (var task in glyphItemList.Tasks)
            {
                ItemInventoryControlViewModel.Instance.AddGlyphTask(task);
            }
        }

        internal void SubscribeToEventsAndUpdater()
        {
            // These calls pair with UnsubscribeFromEventsAndUpdater. Calling this twice attaches
            // the handler twice, and every event is then processed twice.
            RevitState.RevitChangedEvent += RevitState_RevitChangedEvent;
            RevitState.Updater.EnableUpdater();
        }

        internal void UnsubscribeFromEventsAndUpdater()
        {
            RevitState.RevitChangedEvent -= RevitState_RevitChangedEvent;
            RevitState.Updater.DisableUpdater();
        }

        /// <summary>
        /// Runs in three stages: deletions, a parameter refresh, then per-category additions and
        /// modifications with a re-sort.
        /// </summary>
        private void RevitState_RevitChangedEvent(object sender, GlyphRevitChangedEventArgs args)
        {
            try
            {
                var added = args.AddedElementIds;
                var modified = args.ModifiedElementIds;

                // Deletions run first and work by id alone through the registry. An id that was
                // never registered leaves the lists untouched, but the task refresh still runs
                // with a default tuple.
                foreach (var id in args.DeletedElementIds)
                {
                    DeleteElementFromRegistry(id);
                    ItemInventoryControlViewModel.Instance.RefreshGlyphTaskViewModels(id, default);
                }

                ItemInventoryControlViewModel.Instance.RefreshParameterViewModels();

                // Builds view models only for the added and modified ids, grouped into one change
                // record per category.
                var changes = RevitViewModelBuilder.BuildElementViewModelsForStateChange(added, modified);

                foreach (var change in changes)
                {
                    ObservableCollection<ElementViewModel> targetList;
                    // Picks the list for this category. The view category branches off because
                    // views, legends, schedules, templates and family types share it.
                    var id = change.CategoryId;

                    // Determine Target List based on Element Category
                    if (id == EnumToIntConverter.LevelCategoryEnum)
                    {
                        targetList = Levels;
                    }
                    else if (id == EnumToIntConverter.ScopeBoxCategoryEnum)
                    {
                        targetList = ScopeBoxes;
                    }
                    else if (id == EnumToIntConverter.RoomCategoryEnum)
                    {
                        targetList = Rooms;
                    }
                    else if (id == EnumToIntConverter.ViewCategoryEnum)
                    {
                        // special case due to nested subcategories
                        SortRevitViewViewModels(change);
                        continue;
                    }
                    else if (id == EnumToIntConverter.SchedulesCategoryEnum)
                    {
                        targetList = Schedules;
                    }
                    else if (id == EnumToIntConverter.SheetCategoryEnum)
                    {
                        targetList = Sheets;
                    }
                    else if (id == EnumToIntConverter.TitleBlockCategoryEnum)
                    {
                        targetList = TitleBlocks;
                    }
                    else if (id == EnumToIntConverter.DimensionCategoryEnum)
                    {
                        targetList = DimensionTypes;
                    }
                    else if (id == EnumToIntConverter.ViewFamilyTypeEnum)
                    {
                        targetList = ViewFamilyTypes;
                    }
                    else if (id == EnumToIntConverter.PhaseCategoryEnum)
                    {
                        targetList = Phases;
                    }
                    else if (id == EnumToIntConverter.ViewportTypeEnum)
                    {
                        targetList = ViewportTypes;
                    }
                    else
                    {
                        // Categories with no list here are skipped entirely.
                        continue;
                    }

                    // Handle Modified
                    if (change.ModifiedElements != null)
                    {
                        // Modified elements are handled before added ones. The task refresh gets
                        // true for modified elements and false for added ones, together with the
                        // element and category id.
                        foreach (var element in change.ModifiedElements)
                        {
                            UpdateElementInRegistry(element, targetList);
                            ItemInventoryControlViewModel.Instance.RefreshGlyphTaskViewModels(element.ElementId,
                                (true, element, id));
                        }
                    }

                    // Handle Added
                    if (change.AddedElements != null)
                    {
                        foreach (var element in change.AddedElements)
                        {
                            AddElementToListAndRegistry(element, targetList);
                            ItemInventoryControlViewModel.Instance.RefreshGlyphTaskViewModels(element.ElementId,
                                (false, element, id));
                        }
                    }

                    // The sort key depends on the runtime type of the first entry, and an empty
                    // list is not sorted. For example, Levels holding elevations 3.0 and 0.0 come
                    // out as 0.0 then 3.0. A list such as Phases, whose first entry is the "None"
                    // placeholder, falls through to sorting by name.
                    var firstElement = targetList.FirstOrDefault();

                    // Re-Sorted based on actual type (set values in lambda based on Revit sorting pattern)
                    if (firstElement is LevelViewModel)
                    {
                        // The cast with "as" gives null for any entry that is not a
                        // LevelViewModel, so mixed entries get a null key instead of throwing.
                        targetList.Sort(e => (e as LevelViewModel)?.Elevation);
                    }
                    else if (firstElement is RoomViewModel)
                    {
                        targetList.Sort(e => (e as RoomViewModel)?.RoomNumber);
                    }
                    else if (firstElement is ViewFamilyTypeViewModel)
                    {
                        targetList.Sort(e => (e as ViewFamilyTypeViewModel)?.ViewName);
                    }
                    else if (firstElement != null)
                    {
                        targetList.Sort(e => e.ElementName);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        // ReSharper disable once InconsistentNaming
        private void SortRevitViewViewModels(StateChangeByCategory viewCategoryChanges)
        {
            // Handle Modified
            if (viewCategoryChanges.ModifiedElements != null)
            {
                // Each view-category element is sent to its own list by runtime type, and that
                // list is re-sorted by name.
                foreach (var element in viewCategoryChanges.ModifiedElements)
                {
                    var targetList = DetermineViewListFromElementViewModel(element);
                    targetList.Sort(v => (v as RevitViewViewModel)?.ElementName);

                    UpdateElementInRegistry(element, targetList);

                    // Legends update their list but skip the task refresh.
                    if (element is RevitLegendViewModel) continue;
                    ItemInventoryControlViewModel.Instance.RefreshGlyphTaskViewModels(element.ElementId,
                        (true, element, viewCategoryChanges.CategoryId));
                }
            }

            // Handle Added
            if (viewCategoryChanges.AddedElements != null)
            {
                foreach (var element in viewCategoryChanges.AddedElements)
                {
                    var targetList = DetermineViewListFromElementViewModel(element);

                    // The list is sorted before the new element is appended, so the newly added
                    // element ends up at the end.
                    targetList.Sort(v => (v as RevitViewViewModel)?.ElementName);

                    AddElementToListAndRegistry(element, targetList);
                    if (element is RevitLegendViewModel) continue;

                    ItemInventoryControlViewModel.Instance.RefreshGlyphTaskViewModels(element.ElementId,
                        (true, element, viewCategoryChanges.CategoryId));
                }
            }
        }

        // This is used to determine the target list to sort correctly.
        private ObservableCollection<ElementViewModel> DetermineViewListFromElementViewModel(ElementViewModel element)
        {
            // Cases are tested in order and the first type match wins. Any view-category element
            // that matches none of these goes to Views.
            switch (element)
            {
                case RevitLegendViewModel _:
                    return Legends;
                case RevitScheduleViewModel _:
                    return Schedules;
                case ViewTemplateViewModel _:
                    return ViewTemplates;
                case ViewFamilyTypeViewModel _:
                    return ViewFamilyTypes;
                default:
                    return Views;
            }
        }

        /// <summary>
        /// The element is always appended to the list, but the registry keeps the first entry for
        /// an id. For example, adding id 5 twice leaves two list entries, while the registry still
        /// points at the first one and its list.
        /// </summary>
        public void AddElementToListAndRegistry(ElementViewModel element,
            ObservableCollection<ElementViewModel> targetList)
        {
            targetList.Add(element);

            if (!elementRegistry.ContainsKey(element.ElementId))
                elementRegistry.Add(element.ElementId, (element, targetList));
        }

        private void UpdateElementInRegistry(ElementViewModel element, ObservableCollection<ElementViewModel> targetList)
        {
            // IndexOf uses element equality. When no equal entry exists, the element is appended
            // at the end; otherwise the old entry is removed and the new one is inserted at the
            // same position, so the list order is kept.
            var index = targetList.IndexOf(element);

            if (index == -1)
            {
                index = targetList.Count;
            }
            else
            {
                targetList.Remove(element);
            }

            targetList.Insert(index, element);
        }

        /// <summary>
        /// Returns false without touching any list when the id is not registered. Otherwise it
        /// removes the first entry with that id from the list that was recorded at registration,
        /// then drops the registry entry.
        /// </summary>
        private bool DeleteElementFromRegistry(int elementId)
        {
            if (!elementRegistry.ContainsKey(elementId)) return false;

            var registeredList = elementRegistry[elementId].category;
            // When the recorded list no longer holds the id, FirstOrDefault yields null and the
            // list is left unchanged, but the registry entry is still removed.
            registeredList.Remove(registeredList.Where(e => e.ElementId == elementId).FirstOrDefault());

            return elementRegistry.Remove(elementId);
        }
    }
}
