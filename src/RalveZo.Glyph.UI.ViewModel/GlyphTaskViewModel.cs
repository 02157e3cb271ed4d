/*
 * Wraps a stored GlyphTask for the UI. The constructor copies its name, description, action and
 * tab, and the item then holds selection lists and a settings view model that SyncTask writes back
 * into the task. CreateTaskSettingsViewModel picks a settings view model by the runtime type of
 * the task's settings. CollectElementsByTaskSettings builds default selection lists for what the
 * task is made from, each resolved against the shared Revit category list by Lists. The
 * constructor sets neither lists nor settings, so callers add them afterwards.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Dimensions;
using RalveZo.Glyph.Model.CommandSettings.Sheets;
using RalveZo.Glyph.Model.CommandSettings.Tags;
using RalveZo.Glyph.Model.CommandSettings.Views;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Selection;
using RalveZo.Glyph.Model.Task;
using RalveZo.Glyph.Revit.Convert.UI;
using RalveZo.Glyph.UI.ViewModel.Selection;
using RalveZo.Glyph.UI.ViewModel.State;
using RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections;
using RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Annotation;
using RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Dimension;
using RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Sheets;
using RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Views;

namespace RalveZo.Glyph.UI.ViewModel
{
    /// <summary>
    /// A task as the UI shows it: its selection lists and its settings, written back into the task by <see cref="SyncTask"/>.
    /// </summary>
    public class GlyphTaskViewModel : GlyphItemViewModel
    {
        public GlyphTaskViewModel(GlyphTask glyphTask)
        {
            Task = glyphTask;
            Name = glyphTask.Name;
            Description = glyphTask.Description;
            Action = glyphTask.Action;
            TabHost = glyphTask.TabHost;
            // Only dimension-by-category settings carry a selection mode; with any other settings,
            // or none, the task starts in ByView mode.
            SelectionModeSelected = (glyphTask.Settings as DimensionViewByCategorySettings)?.SelectionMode ?? SelectionModeEnum.ByView;
        }

        public GlyphTask Task { get; }
        public TaskObject ActionObject => Task.ActionObject;
        public TaskObject ProjectElement => Task.ProjectElement;
        /// <summary>
        /// Reads and writes the task directly, so a change here reaches the task without SyncTask.
        /// </summary>
        public bool IsTaskInRibbon { get => Task.IsTaskInRibbon; set => Task.IsTaskInRibbon = value; }
        public ObservableCollection<BaseViewModelSelectionList> SelectableElementsLists { get; } = new ObservableCollection<BaseViewModelSelectionList>();
        public ITaskSettingViewModelCollection SettingsCollection { get; set; }
        /// <summary>How a dimension task picks what it dimensions: by view, or along a line drawn in the view.</summary>
        public SelectionModeEnum SelectionModeSelected { get; set; }
        /// <summary>Whether every visible selection list has what the task needs to run.</summary>
        public bool EnableTaskExecution { get; set; }
        /// <summary>The page the older task window shows for the task.</summary>
        public RalveZo.Glyph.UI.State.TaskPage DisplayedTaskPage { get; set; }

        /// <summary>Writes the view model's name, selections and settings back into the task.</summary>
        public void SyncTask()
        {
            Task.Name = Name;
            Task.Description = Description;
            Task.TabHost = TabHost;
            // Only plain element lists are saved here. Their saved lists and selection options
            // come from the same materialised list, so the two stay index-aligned. Group lists are
            // saved separately below.
            var lists = SelectableElementsLists.OfType<ElementViewModelSelectionList>().ToList();
            Task.ElementSelectionLists = lists.Select(ElementViewModelSelectionList.SaveElementSelectionList).ToList();
            Task.ElementSelectionOptions = lists.Select(l => l.ElementSelectionOptionSelected).ToList();
            Task.GroupedElementSelectionLists = SelectableElementsLists.OfType<GroupElementViewModelSelectionList>().Select(g => new GroupedElementSelectionLists
            {
                GroupName = g.GroupName,
                ElementSelectionListInsideGroup = g.ElementSelectionViewModelsListInsideGroup.Select(ElementViewModelSelectionList.SaveElementSelectionList).ToList()
            }).ToList();
            // With no settings view model, the task keeps its current settings object.
            if (SettingsCollection != null) Task.Settings = SettingsCollection.CommandSettings;
            // Runs after the settings are replaced, so the mode is written into the settings
            // object the task now holds.
            if (Task.Settings is DimensionViewByCategorySettings dimensionSettings) dimensionSettings.SelectionMode = SelectionModeSelected;
        }

        /// <summary>Gives this task a settings view model over the source task's current settings.</summary>
        public void CopySettings(GlyphTaskViewModel source)
        {
            // Uses the source's settings view model when it has one, and otherwise the source
            // task's stored settings. The new view model is built for this task, not the source.
            SettingsCollection = CreateTaskSettingsViewModel(this, source.SettingsCollection?.CommandSettings ?? source.Task.Settings);
            SelectionModeSelected = source.SelectionModeSelected;
        }

        /// <summary>Adds a list whose category the user chooses, starting at the given category.</summary>
        public ElementViewModelSelectionList AddCategorySelectionList(CategoryViewModel categoryViewModel, bool canRemove = true)
        {
            // The list is added at the end of the task's lists and also returned so that the
            // caller can configure it.
            var list = new ElementViewModelSelectionList(categoryViewModel, true, true);
            SelectableElementsLists.Add(list);
            return list;
        }

        public ElementViewModelSelectionList AddNewCategorySelectionListToDimensionGroup(GroupElementViewModelSelectionList group, CategoryViewModel categoryViewModel)
        {
            // The new list goes into the group only, not into SelectableElementsLists, so SyncTask
            // saves it with the group.
            var list = new ElementViewModelSelectionList(categoryViewModel, true, true);
            group.ElementSelectionViewModelsListInsideGroup.Add(list);
            return list;
        }

        /// <summary>The settings view model of the task's settings.</summary>
        public static ITaskSettingViewModelCollection CreateTaskSettingsViewModel(GlyphTaskViewModel glyphTaskViewModel, IGlyphTaskSettings settings)
        {
            // Matches on the settings' runtime type, and null or an unknown type throws a
            // GlyphException naming it. Sheet creation, view creation and sheet import also
            // receive data from the task view model.
            switch (settings)
            {
                case SheetCreationSettings sheetCreationSettings:
                    return new TaskSheetCreationSettingsViewModel(sheetCreationSettings, glyphTaskViewModel.ProjectElement);
                case SheetPackSettings sheetPackSettings:
                    return new TaskSheetPackSettingsViewModel(sheetPackSettings);
                case ViewCreationSettings viewCreationSettings:
                    return new TaskCreateViewSettingsViewModel(glyphTaskViewModel.ProjectElement, viewCreationSettings);
                case DimensionViewByCategorySettings dimensionSettings:
                    return new TaskDimViewCategorySettingsViewModel(dimensionSettings);
                case SheetImportSettings sheetImportSettings:
                    return new TaskSheetImportSettingsViewModel(sheetImportSettings, glyphTaskViewModel);
                case TagCreationSettings tagCreationSettings:
                    return new TaskTagSettingsViewsModel(tagCreationSettings);
                case LegendCreationSettings legendCreationSettings:
                    return new TaskCreateLegendCategorySettingsViewModel(legendCreationSettings);
                default:
                    throw new GlyphException($"View model not found for {settings?.GetType()}");
            }
        }

        /// <summary>
        /// The selection lists a task shows for what it is made from: the elements it is made from (rooms, levels, views, sheets,
        /// scope boxes with their levels, the sheets a spreadsheet lists); a task by category adds a category list the user chooses.
        /// </summary>
        public IEnumerable<ElementViewModelSelectionList> CollectElementsByTaskSettings(ItemAction itemAction, TaskObject actionObject, TaskObject projectObject)
        {
            // Each tuple is a category id and whether the user may change it, and tuple order sets
            // each list's index. For example, a Sheet task gets a fixed sheet list at index 0 and
            // a fixed view list at index 1.
            switch (projectObject)
            {
                case TaskObject.Room: return Lists((EnumToIntConverter.RoomCategoryEnum, false));
                case TaskObject.Level: return Lists((EnumToIntConverter.LevelCategoryEnum, false));
                case TaskObject.ElementType: return Lists((EnumToIntConverter.DoorsCategoryEnum, true));
                case TaskObject.View: return Lists((EnumToIntConverter.ViewCategoryEnum, false));
                case TaskObject.Sheet: return Lists((EnumToIntConverter.SheetCategoryEnum, false), (EnumToIntConverter.ViewCategoryEnum, false));
                case TaskObject.ScopeBox: return Lists((EnumToIntConverter.LevelCategoryEnum, false), (EnumToIntConverter.ScopeBoxCategoryEnum, false));
                case TaskObject.Spreadsheet: return Lists((EnumToIntConverter.SheetCategoryEnum, false));
                // A create-by-category task gets one list the user can re-categorise, starting at
                // doors for legends and at walls otherwise.
                case TaskObject.Category when itemAction == ItemAction.Create:
                    return Lists((actionObject == TaskObject.Legend ? EnumToIntConverter.DoorsCategoryEnum : EnumToIntConverter.WallsCategoryEnum, true));
                // Dimension and tag tasks get a fixed view or sheet list plus a hidden, changeable
                // walls list. Both come from separate Lists calls, so both have index 0.
                case TaskObject.Category when itemAction == ItemAction.Dimension || itemAction == ItemAction.Tag:
                    var lists = Lists(actionObject == TaskObject.View ? (EnumToIntConverter.ViewCategoryEnum, false) : (EnumToIntConverter.SheetCategoryEnum, false)).ToList();
                    var categoryList = Lists((EnumToIntConverter.WallsCategoryEnum, true)).Single();
                    categoryList.IsListVisible = false;
                    lists.Add(categoryList);
                    return lists;
                // Any other category action, and these objects, get no lists; an unlisted
                // TaskObject throws.
                case TaskObject.Category:
                case TaskObject.Element:
                case TaskObject.Parameter:
                case TaskObject.Revision:
                case TaskObject.Phase:
                case TaskObject.Assembly:
                case TaskObject.Legend:
                    return new List<ElementViewModelSelectionList>();
                default:
                    throw new GlyphException($"TaskObject {projectObject} not found.");
            }
        }

        /// <summary>
        /// ToList fixes the created lists, so enumerating twice returns the same objects. A
        /// category id with no match in the Revit state gives a list built with a null category.
        /// </summary>
        private static IEnumerable<ElementViewModelSelectionList> Lists(params (int CategoryId, bool AllowCategoryChange)[] lists) =>
            lists.Select((l, i) => new ElementViewModelSelectionList(
                RevitStateViewModel.Instance.Categories.FirstOrDefault(c => c.ElementId == l.CategoryId), l.AllowCategoryChange, true)
            {
                IndexOrderList = new List<int> { i }
            }).ToList();
    }
}
