/*
 * Holds the state behind an item inventory in a WPF view: a flat, observable list of task and
 * bundle view models, a filtered and grouped view of that list driven by a search box, and
 * commands for creating, duplicating, bundling, deleting, importing and exporting items. Stored
 * models (GlyphTask, GlyphBundle) become view models through CreateGlyphTaskViewModel, which
 * rebuilds element lists, categories and filters from the stored values. SyncCurrentTasks writes
 * the view-model edits back onto those models, so GetAllItemsForExport and CreateNewBundle call it
 * before reading them. Tasks placed in a bundle live in that bundle's TaskViewModels rather than
 * the top-level list, so most operations gather both sources. Results go to the user through
 * MainWindow snack bars and to GlyphLogger records.
 */
using RalveZo.Common.Extensions;
using RalveZo.Common.UI.Commands;
using RalveZo.Glyph.Core.Enums;
using RalveZo.Glyph.Core.Exceptions;
using RalveZo.Glyph.Core.Logger;
using RalveZo.Glyph.Core.Models;
using RalveZo.Glyph.Core.Task;
using RalveZo.Glyph.Revit;
using RalveZo.Glyph.Revit.PremadeItems;
using RalveZo.Glyph.Revit.State;
using RalveZo.Glyph.UI.Controls.Selection;
using RalveZo.Glyph.UI.Filters;
using RalveZo.Glyph.UI.State;
using RalveZo.Glyph.UI.Tasks;
using RalveZo.Glyph.UI.Tasks.TaskSettingCollections.Dimension;
using RalveZo.Glyph.UI.Tasks.TaskSettingCollections.Sheets;
using RalveZo.Glyph.UI.Tasks.TaskSettingCollections.Views;
using RalveZo.Glyph.UI.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace RalveZo.Glyph.UI.Controls
{
    /// <summary>
    /// View model shared by the inventory UI; the static Instance below is the shared copy, built
    /// when the class is first used.
    /// </summary>
    public class ItemInventoryControlViewModel : BaseViewModel
    {
        #region Singleton instace
        /// <summary>
        /// Every part of the program that reads Instance sees the same lists, selections and file
        /// paths.
        /// </summary>
        public static ItemInventoryControlViewModel Instance { get { return instance; } }
        /// <summary>
        /// Created by the static initializer, so the constructor's try/catch runs the first time
        /// the type is touched.
        /// </summary>
        private static ItemInventoryControlViewModel instance = new ItemInventoryControlViewModel();
        #endregion

        #region Properties       

        /// <summary>
        /// Starts as an empty string (set in the constructor), which FilterByUserInput treats as
        /// "show everything".
        /// </summary>
        private string _textSearch;
        public string TextSearch
        {
            get => _textSearch;
            set
            {
                // The ordinal comparison means a change in letter case alone still counts as new
                // text and refreshes the view.
                if (string.Equals(_textSearch, value, StringComparison.Ordinal)) { return; }
                _textSearch = value;
                OnPropertyChanged(nameof(TextSearch));
                // Re-runs FilterByUserInput for every item; this relies on the constructor having
                // already created FilteredAvailableItems.
                FilteredAvailableItems.Refresh();
            }
        }
        /// <summary>
        /// The default collection view over CurrentGlyphItemViewModels, with FilterByUserInput as
        /// its filter and grouping by Action.
        /// </summary>
        private ICollectionView _filteredAvailableItems;
        public ICollectionView FilteredAvailableItems
        {
            get => _filteredAvailableItems;
            set
            {
                if (Equals(_filteredAvailableItems, value)) { return; }
                _filteredAvailableItems = value;
                OnPropertyChanged(nameof(FilteredAvailableItems));
            }
        }

        /// <summary>
        /// Top-level items only: stand-alone tasks and bundles together; tasks inside a bundle are
        /// held in that bundle's TaskViewModels, not here.
        /// </summary>
        public ObservableCollection<GlyphItemViewModel> CurrentGlyphItemViewModels { get; }

        /// <summary>
        /// The item the detail area shows; MoveTasksToBundle and DuplicateTasksToBundle use it as
        /// the target and do nothing unless it is a GlyphBundleViewModel.
        /// </summary>
        private GlyphItemViewModel _activeGlyphItemViewModel;
        public GlyphItemViewModel ActiveGlyphItemViewModel
        {
            get => _activeGlyphItemViewModel;
            set
            {
                if (Equals(_activeGlyphItemViewModel, value)) { return; }
                _activeGlyphItemViewModel = value;
                OnPropertyChanged(nameof(ActiveGlyphItemViewModel));
            }
        }

        /// <summary>
        /// Assigned once in the constructor to UpdatedActiveGlyphItemViewModel, which ignores
        /// parameters that are not GlyphItemViewModel.
        /// </summary>
        private ICommand _updateActiveGlyphItemViewModelCommand;
        public ICommand UpdateActiveGlyphItemViewModelCommand
        {
            get => _updateActiveGlyphItemViewModelCommand;
            set
            {
                if (Equals(_updateActiveGlyphItemViewModelCommand, value)) { return; }
                _updateActiveGlyphItemViewModelCommand = value;
                OnPropertyChanged(nameof(UpdateActiveGlyphItemViewModelCommand));
            }
        }
        /// <summary>
        /// Command properties below are read-only and set once in the constructor; any left unset
        /// by a constructor exception stay null.
        /// </summary>
        public ICommand CreateNewTaskCommand { get; }
        public ICommand ResetCreateNewTaskValues { get; }
        public ICommand CheckSearchValueForEmptyCommand { get; }
        public ICommand DownloadInstallerCommand { get; }

        /// <summary>
        /// Runs UpdateDisplayedAddNewGlyphItemPage, which accepts only a CreateNewGlyphItemPage
        /// value as its parameter.
        /// </summary>
        public ICommand UpdateDisplayedAddNewGlyphItemCommand { get; }
        private CreateNewGlyphItemPage _displayedAddNewGlyphItemPage;

        /// <summary>
        /// Which page of the add-new-item dialog is shown; equal values raise no change
        /// notification.
        /// </summary>
        public CreateNewGlyphItemPage DisplayedAddNewGlyphItemPage
        {
            get => _displayedAddNewGlyphItemPage;
            set
            {
                // Equality with == on CreateNewGlyphItemPage decides whether a change notification
                // is raised.
                if (_displayedAddNewGlyphItemPage == value)
                    return;

                _displayedAddNewGlyphItemPage = value;
                OnPropertyChanged(nameof(DisplayedAddNewGlyphItemPage));
            }
        }

        /// <summary>
        /// Each read wraps a fresh Where query listing only top-level GlyphTaskViewModel items;
        /// tasks already inside bundles are not part of it.
        /// </summary>
        public ICollectionView AvailableTasks =>
            CollectionViewSource.GetDefaultView(CurrentGlyphItemViewModels.Where(vm => vm is GlyphTaskViewModel));

        /// <summary>
        /// Bundle commands; the two "to bundle" commands ignore their parameter and act on the
        /// selected top-level tasks and the active bundle.
        /// </summary>
        public ICommand CreateNewBundleCommand { get; }
        public ICommand DuplicateBundleCommand { get; }
        public ICommand DeleteBundleCommand { get; }
        public ICommand DuplicateTaskstoBundleCommand { get; }
        public ICommand MoveTaskstoBundleCommand { get; }

        /// <summary>
        /// Runs SetActiveItemViewModel, which reacts only to bundle parameters.
        /// </summary>
        public ICommand SetActiveItemCommand { get; }


        /// <summary>
        /// Paths queued for ImportItems; AddFilePaths appends to it and ClearFilePaths swaps in a
        /// new empty collection.
        /// </summary>
        private ObservableCollection<string> _importedFilesPaths;
        public ObservableCollection<string> ImportedFilesPaths
        {
            get => _importedFilesPaths;
            set
            {
                // Compares through the getter against the backing field, so assigning the same
                // instance raises no notification.
                if (Equals(ImportedFilesPaths, value)) { return; }
                _importedFilesPaths = value;
                OnPropertyChanged(nameof(ImportedFilesPaths));
            }
        }

        /// <summary>
        /// Target path handed to DocumentStateManager.ExportItems; set through
        /// SetExportFilePathCommand.
        /// </summary>
        private string _exportFilePath;
        public string ExportFilePath
        {
            get => _exportFilePath;
            set
            {
                if (string.Equals(_exportFilePath, value, StringComparison.Ordinal)) { return; }
                _exportFilePath = value;
                OnPropertyChanged(nameof(ExportFilePath));
            }
        }

        /// <summary>
        /// Import and export commands; the file-path commands accept only string parameters.
        /// </summary>
        public ICommand ExportTaskCommand { get; }
        public ICommand ImportTaskCommand { get; }
        public ICommand ClearFilePathsCommand { get; }
        public ICommand AddFilePathCommand { get; }
        public ICommand SetExportFilePathCommand { get; }

        /// <summary>
        /// Backing values for the create-bundle and create-task dialogs; the constructor seeds both
        /// with placeholder names.
        /// </summary>
        private string _newBundleName;
        private string _newTaskName;
        public string NewBundleName
        {
            get => _newBundleName;
            set
            {
                if (string.Equals(_newBundleName, value, StringComparison.Ordinal)) { return; }
                _newBundleName = value;
                OnPropertyChanged(nameof(NewBundleName));
            }
        }
        public string NewTaskName
        {
            get => _newTaskName;
            set
            {
                if (string.Equals(_newTaskName, value, StringComparison.Ordinal)) { return; }
                _newTaskName = value;
                OnPropertyChanged(nameof(NewTaskName));
            }
        }

        /// <summary>
        /// Backing lists for three linked pickers in the create-task dialog: action, then action
        /// object, then project element.
        /// </summary>
        private ObservableCollection<ItemActions> _ActiveItemActions;
        private ObservableCollection<TaskObjects> _ActiveTaskObjects;
        private ObservableCollection<TaskReference> _ActiveTaskReferences;
        /// <summary>
        /// Top node of the picker tree: one entry per distinct task action, holding the action
        /// objects that premade tasks pair with it.
        /// </summary>
        public class ItemActions
        {
            public ItemAction ItemAction { get; set; }
            public string ItemActionName { get; set; }
            public List<TaskObjects> ActiveTaskObjects { get; set; }
        }
        /// <summary>
        /// Middle node: one action object under an action, holding the project elements premade
        /// tasks pair with that combination.
        /// </summary>
        public class TaskObjects
        {
            public TaskObject TaskObject { get; set; }
            public string TaskObjectName { get; set; }
            public List<TaskReference> ActiveTaskReferences { get; set; }
        }
        /// <summary>
        /// Leaf node: a project element; it is typed as TaskObject, the same enum type used for
        /// action objects.
        /// </summary>
        public class TaskReference
        {
            public string TaskRefName { get; set; }
            public TaskObject TaskProjectEle { get; set; }
        }
        /// <summary>
        /// Rebuilt as a new collection by SetAvailableTaskCreationActionsObjects, so bindings see
        /// one replacement rather than many item events.
        /// </summary>
        public ObservableCollection<ItemActions> ActiveItemActions
        {
            get => _ActiveItemActions;
            set
            {
                if (Equals(ActiveItemActions, value)) { return; }
                _ActiveItemActions = value;
                OnPropertyChanged(nameof(ActiveItemActions));
            }
        }
        public ObservableCollection<TaskObjects> ActiveTaskObjects
        {
            get => _ActiveTaskObjects;
            set
            {
                if (Equals(ActiveTaskObjects, value)) { return; }
                _ActiveTaskObjects = value;
                OnPropertyChanged(nameof(ActiveTaskObjects));
            }
        }
        public ObservableCollection<TaskReference> ActiveTaskReferences
        {
            get => _ActiveTaskReferences;
            set
            {
                if (Equals(ActiveTaskReferences, value)) { return; }
                _ActiveTaskReferences = value;
                OnPropertyChanged(nameof(ActiveTaskReferences));
            }
        }


        /// <summary>
        /// Choosing an action fills the next picker with that action's objects; setting null leaves
        /// ActiveTaskObjects as it was.
        /// </summary>
        private ItemActions _SelectedItemAction;
        public ItemActions SelectedItemAction
        {
            get => _SelectedItemAction;
            set
            {
                if (Equals(_SelectedItemAction, value)) { return; }
                _SelectedItemAction = value;
                OnPropertyChanged(nameof(SelectedItemAction));

                // A null selection skips the copy, so the previous object list stays on screen
                // until another action is chosen.
                if (_SelectedItemAction != null)
                {
                    if (_SelectedItemAction.ActiveTaskObjects != null)
                    {
                        // The list is copied into a new ObservableCollection, so later edits to
                        // this picker do not change the ItemActions node.
                        ActiveTaskObjects = new ObservableCollection<TaskObjects>(_SelectedItemAction.ActiveTaskObjects);
                    }
                }
            }
        }

        /// <summary>
        /// Choosing an action object fills the reference picker the same way the action picker
        /// fills this one.
        /// </summary>
        private TaskObjects _SelectedTaskObject;
        public TaskObjects SelectedTaskObject
        {
            get => _SelectedTaskObject;
            set
            {
                if (Equals(_SelectedTaskObject, value)) { return; }
                _SelectedTaskObject = value;
                OnPropertyChanged(nameof(SelectedTaskObject));

                if (_SelectedTaskObject != null)
                {
                    if (_SelectedTaskObject.ActiveTaskReferences != null)
                    {
                        // A copy of the node's reference list; a null selection leaves the old
                        // references in place.
                        ActiveTaskReferences = new ObservableCollection<TaskReference>(_SelectedTaskObject.ActiveTaskReferences);
                    }
                }
            }
        }

        /// <summary>
        /// The third picker value; CreateNewTask needs it together with SelectedItemAction and
        /// SelectedTaskObject.
        /// </summary>
        private TaskReference _SelectedTaskReference;
        public TaskReference SelectedTaskReference
        {
            get => _SelectedTaskReference;
            set
            {
                if (Equals(_SelectedTaskReference, value)) { return; }
                _SelectedTaskReference = value;
                OnPropertyChanged(nameof(SelectedTaskReference));
            }
        }

        /// <summary>
        /// Builds the action, object, reference tree from PremadeTaskList.Tasks with no duplicates
        /// at any level. Example: premade tasks (A, X, P), (A, X, Q) and (A, Y, P) give one action
        /// A holding objects X and Y, where X holds references P and Q and Y holds P.
        /// </summary>
        public void SetAvailableTaskCreationActionsObjects()
        {
            // Starts from an empty tree on each call, so calling it again never doubles entries.
            ActiveItemActions = new ObservableCollection<ItemActions>();

            // Each premade task contributes at most one new node at each of the three levels.
            foreach (GlyphTask glyphTask in PremadeTaskList.Tasks)
            {
                // Nodes are matched with Equals on the enum values, not on their display names.
                ItemActions itemAction = ActiveItemActions.FirstOrDefault(x => x.ItemAction.Equals(glyphTask.Action));

                //  If it doesn't exist, create a new one
                if (itemAction == null)
                {
                    // First time this action is seen: create the action node together with its
                    // first object and reference, taken from this task.
                    ItemActions newItemAction = new ItemActions()
                    {
                        ItemAction = glyphTask.Action,
                        ActiveTaskObjects = new List<TaskObjects>(),
                        ItemActionName = glyphTask.Action.ToString(),
                    };

                    TaskObjects taskObject = new TaskObjects()
                    {
                        TaskObject = glyphTask.ActionObject,
                        ActiveTaskReferences = new List<TaskReference>(),
                        TaskObjectName = glyphTask.ActionObject.ToString()
                    };

                    TaskReference taskReference = new TaskReference()
                    {
                        TaskProjectEle = glyphTask.ProjectElement,
                        TaskRefName = glyphTask.ProjectElement.ToString()
                    };

                    // The three nodes are linked bottom-up before the action node is added to
                    // ActiveItemActions.
                    taskObject.ActiveTaskReferences.Add(taskReference);
                    newItemAction.ActiveTaskObjects.Add(taskObject);
                    ActiveItemActions.Add(newItemAction);
                }
                else
                {
                    // If it exists, add the new Task Object to the list
                    ItemActions existingAction = ActiveItemActions
                        .FirstOrDefault(x => x.ItemAction.Equals(glyphTask.Action));

                    //  If that Task Object doesn't exist, create it and add some Task References to it
                    if (existingAction.ActiveTaskObjects.FirstOrDefault(x => x.TaskObject.Equals(glyphTask.ActionObject)) == null)
                    {
                        // Action already known but this object is new under it: add the object
                        // with this task's reference as its first leaf.
                        TaskObjects taskObject = new TaskObjects()
                        {
                            TaskObject = glyphTask.ActionObject,
                            ActiveTaskReferences = new List<TaskReference>(),
                            TaskObjectName = glyphTask.ActionObject.ToString()
                        };

                        TaskReference taskReference = new TaskReference()
                        {
                            TaskProjectEle = glyphTask.ProjectElement,
                            TaskRefName = glyphTask.ProjectElement.ToString()
                        };

                        // The new object node is added to the existing action node, which is
                        // already in ActiveItemActions.
                        taskObject.ActiveTaskReferences.Add(taskReference);
                        existingAction.ActiveTaskObjects.Add(taskObject);
                    }
                    else
                    {
                        //  if it exists, we want to add another reference to the nested list 
                        //  But need to make sure that it doesn't repeat any references
                        TaskObjects taskObject = ActiveItemActions
                            .FirstOrDefault(x => x.ItemAction.Equals(glyphTask.Action)).ActiveTaskObjects
                            .FirstOrDefault(k => k.TaskObject.Equals(glyphTask.ActionObject));

                        // Both action and object exist; a reference is added only if no leaf under
                        // this object has the same project element.
                        if (taskObject.ActiveTaskReferences.FirstOrDefault(x => x.TaskProjectEle.Equals(glyphTask.ProjectElement)) == null)
                        {
                            TaskReference taskReference = new TaskReference()
                            {
                                TaskProjectEle = glyphTask.ProjectElement,
                                TaskRefName = glyphTask.ProjectElement.ToString()
                            };
                            taskObject.ActiveTaskReferences.Add(taskReference);
                        }
                    }
                }
            }
        }
        #endregion

        #region Construction

        /// <summary>
        /// Public, so instances other than Instance can be created; each one gets its own
        /// collections and commands.
        /// </summary>
        public ItemInventoryControlViewModel()
        {
            // Empty search text keeps every item visible from the start.
            _textSearch = "";

            CurrentGlyphItemViewModels = new ObservableCollection<GlyphItemViewModel>();
            _importedFilesPaths = new ObservableCollection<string>();
            _newBundleName = "New Bundle Name";
            _newTaskName = "New Task Name";

            // A failure inside this block is reported to the user and logged instead of stopping
            // construction; commands after the failing step stay unassigned.
            try
            {
                // The view is taken over CurrentGlyphItemViewModels, so adding or removing
                // top-level items shows up without rebuilding it.
                FilteredAvailableItems = CollectionViewSource.GetDefaultView(CurrentGlyphItemViewModels);
                FilteredAvailableItems.Filter = FilterByUserInput;

                // Items are grouped by the value of a property named Action, as found on
                // GlyphTaskViewModel.
                PropertyGroupDescription propertyGroupDescription = new PropertyGroupDescription(nameof(GlyphTaskViewModel.Action));
                FilteredAvailableItems.GroupDescriptions.Add(propertyGroupDescription);

                // Each command wraps a method of this class; most take the UI's command parameter
                // as an object.
                CreateNewTaskCommand = new RelayCommand(CreateNewTask);
                ResetCreateNewTaskValues = new RelayCommand(ResetAddTaskDialogValues);
                CheckSearchValueForEmptyCommand = new RelayCommand(CheckSearchValue);

                ExportTaskCommand = new RelayCommand(ExportItems);
                ImportTaskCommand = new RelayCommand(ImportItems);
                AddFilePathCommand = new RelayCommand(AddFilePaths);
                ClearFilePathsCommand = new RelayCommand(ClearFilePaths);
                SetExportFilePathCommand = new RelayCommand(SetExportFilePath);

                UpdateDisplayedAddNewGlyphItemCommand = new RelayCommand(UpdateDisplayedAddNewGlyphItemPage);
                UpdateActiveGlyphItemViewModelCommand = new RelayCommand(UpdatedActiveGlyphItemViewModel);

                CreateNewBundleCommand = new RelayCommand(CreateNewBundle);
                DuplicateBundleCommand = new RelayCommand(DuplicateBundle);
                DeleteBundleCommand = new RelayCommand(DeleteBundle);

                // These two lambdas drop the command parameter because the methods read selection
                // state instead.
                DuplicateTaskstoBundleCommand = new RelayCommand(a => DuplicateTasksToBundle());
                MoveTaskstoBundleCommand = new RelayCommand(a => MoveTasksToBundle());
                SetActiveItemCommand = new RelayCommand(SetActiveItemViewModel);
                DownloadInstallerCommand = new RelayCommand(DownloadInstaller);
            }
            catch (Exception ex)
            {
                // Both the snack bar and the log entry record that the inventory could not be
                // built; the exception text goes only to the log.
                MainWindow.OpenSnackBar("Unable to open the task inventory, see status report for more details", ReportType.Fail);
                GlyphLogger.Log(new AppLog
                {
                    Status = RalveZo.Glyph.Core.Logger.Status.Failed,
                    AppAction = AppAction.ItemInventoryCreation,
                    Notes = ex.ToString()
                });
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Linq query that filters according to the user Input
        /// </summary>
        private bool FilterByUserInput(object x)
        {
            // Empty or null search text lets every item through.
            if (string.IsNullOrEmpty(TextSearch))            
                return true;            

            // Tasks and bundles are matched on Name as a case-insensitive substring; for example
            // the text "wall" matches a task named "Tag Walls".
            if (x is GlyphTaskViewModel)
                return ((GlyphTaskViewModel)x).Name.Contains(TextSearch, StringComparison.OrdinalIgnoreCase);
            else if (x is GlyphBundleViewModel)
                return ((GlyphBundleViewModel)x).Name.Contains(TextSearch, StringComparison.OrdinalIgnoreCase);

            // Items that are neither task nor bundle are never hidden by the search.
            return true;
        }

        /// <summary>
        /// Refresh parameters when loading new Revit Documents
        /// </summary>
        public void RefreshParameterViewModels()
        {
            // Collects top-level tasks plus every task inside a bundle, so bundled tasks get their
            // parameters refreshed too.
            List<GlyphTaskViewModel> glyphTaskViewModels = new List<GlyphTaskViewModel>();
            glyphTaskViewModels.AddRange(CurrentGlyphItemViewModels.OfType<GlyphTaskViewModel>().ToList());
            // SelectMany flattens each bundle's TaskViewModels into the same list.
            glyphTaskViewModels.AddRange(CurrentGlyphItemViewModels.OfType<GlyphBundleViewModel>().SelectMany(vm => vm.TaskViewModels));

            foreach (GlyphTaskViewModel gtvm in glyphTaskViewModels)
            {
                foreach (ElementViewModelSelectionList list in gtvm.SelectableElementsLists)
                {
                    // Lists without a filter set have no parameters to refresh.
                    if (list.FilterSet == null) { continue; }
                    // Lists whose filter set already has selectable parameters are left alone;
                    // only empty ones are refreshed.
                    if (list.FilterSet.SelectableParametersForFiltering.Any()) { continue; }
                    list.FilterSet.RefreshSelectableParameters();
                }
                // Sheet-creation tasks also carry a naming scheme that needs parameters.
                TaskSheetCreationSettingsViewModel tscsvm =
                    gtvm.SettingsCollection as TaskSheetCreationSettingsViewModel;
                if (tscsvm != null)
                {
                    // When the sheet naming scheme already has parameters, continue moves on to
                    // the next task, skipping the view-settings check below for this one.
                    if (tscsvm.NamingScheme.SelectableParametersForNaming.Any()) { continue; }
                    tscsvm.NamingScheme.RefreshParameterViewModels();
                }
                // View-creation tasks hold several creation settings, each with its own naming
                // scheme, refreshed one by one.
                TaskCreateViewSettingsViewModel tcvsvm = gtvm.SettingsCollection as TaskCreateViewSettingsViewModel;
                if (tcvsvm != null)
                {
                    foreach (var csvm in tcvsvm.ViewCreationSettings)
                    {
                        // As with filters, only naming schemes without selectable parameters are
                        // refreshed.
                        if (!csvm.NamingScheme.SelectableParametersForNaming.Any())
                        {
                            csvm.NamingScheme.RefreshParameterViewModels();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Updates element lists in every task after one element changes. A default tuple means
        /// delete; otherwise Item1 is true for a modification and false for an addition, Item2 is
        /// the new element view model and Item3 the id of the category whose list is updated.
        /// </summary>
        public void RefreshGlyphTaskViewModels(int elementId, (bool, Glyph.UI.ViewModels.Revit.Elements.ElementViewModel, int) addModInfo = default)
        {
            // The ids 0 and -1 are ignored and nothing changes.
            if (elementId == 0 || elementId == -1) { return; }

            List<GlyphTaskViewModel> glyphTaskViewModels = new List<GlyphTaskViewModel>();
            glyphTaskViewModels.AddRange(CurrentGlyphItemViewModels.OfType<GlyphTaskViewModel>().ToList());
            glyphTaskViewModels.AddRange(CurrentGlyphItemViewModels.OfType<GlyphBundleViewModel>().SelectMany(vm => vm.TaskViewModels));

            foreach (var gtvm in glyphTaskViewModels)
            {
                // Import tasks are left out of element updates.
                if (gtvm.Action == ItemAction.Import) { continue; }

                //  Default is Delete operation unless an add or mod is passed to the method
                if (!addModInfo.Item1 && addModInfo.Item2 == null && addModInfo.Item3 == 0)
                {
                    foreach (ElementViewModelSelectionList list in gtvm.SelectableElementsLists)
                    {
                        SelectionWrapperViewModel deletedListItem = list.FilteredElementViewModels.FirstOrDefault(s => s.ElementViewModel.ElementId == elementId);
                        if (deletedListItem != null)
                        {
                            list.FilteredElementViewModels.Remove(deletedListItem);
                        }
                    }
                    continue;
                }

                // Add and modify touch only the list whose category id equals Item3; tasks with no
                // such list are skipped.
                var list1 = gtvm.SelectableElementsLists.FirstOrDefault(l => l.Category.ElementId.Equals(addModInfo.Item3));
                if (list1 != null)
                {
                    //  If it is a modification, then we need to keep the same IsSelected property of the changed element list
                    if (addModInfo.Item1)
                    {
                        // Defaults used when the element is not yet in the list: not selected, and
                        // inserted at the end.
                        bool isSelected = false;
                        // Using Count as the index makes Insert append when no existing entry is
                        // found.
                        var index = list1.FilteredElementViewModels.Count;
                        var existingItem = list1.FilteredElementViewModels.FirstOrDefault(s => s.ElementViewModel.ElementId == elementId);
                        if (existingItem != null)
                        {
                            isSelected = existingItem.IsSelected;
                            // The old entry's position and IsSelected flag are kept so the
                            // modified element replaces it in place. Example: a selected element
                            // at index 3 is removed, and the new wrapper goes to index 3 with
                            // IsSelected true.
                            index = list1.FilteredElementViewModels.IndexOf(existingItem);
                            list1.FilteredElementViewModels.Remove(existingItem);
                        }
                        var newListEvm = new SelectionWrapperViewModel()
                        {
                            ElementViewModel = addModInfo.Item2,
                            IsSelected = isSelected
                        };
                        // Inserted at the old position, then re-sorted by name, so a renamed
                        // element may still move.
                        list1.FilteredElementViewModels.Insert(index, newListEvm);
                        // Sorting by ElementName keeps the list in name order after the change.
                        list1.FilteredElementViewModels.Sort(e => e.ElementViewModel.ElementName);
                    }
                    else
                    {
                        // A newly added element starts unselected and is placed by name through
                        // the sort.
                        list1.FilteredElementViewModels.Add(new SelectionWrapperViewModel() { ElementViewModel = addModInfo.Item2 });
                        list1.FilteredElementViewModels.Sort(e => e.ElementViewModel.ElementName);
                    }
                }
            }
        }
        /// <summary>
        /// Runs after a search: if nothing matches, the user is told and the search is cleared,
        /// which brings all items back.
        /// </summary>
        public void CheckSearchValue(object o)
        {
            try
            {
                // IsEmpty reflects the view after FilterByUserInput has run.
                if (FilteredAvailableItems.IsEmpty)
                {
                    MainWindow.OpenSnackBar($"There are no tasks that contain {TextSearch}", ReportType.Fail);
                    // Assigning through the property raises the change notification and refreshes
                    // the view.
                    TextSearch = "";
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Finds the top-level bundle that holds a task with the same ViewModelGuid, so copies with
        /// different guids do not match.
        /// </summary>
        public GlyphBundleViewModel FindParentGlyphBundleViewModel(GlyphTaskViewModel glyphTaskViewModel)
        {
            try
            {
                return CurrentGlyphItemViewModels.OfType<GlyphBundleViewModel>()
                .FirstOrDefault(b => b.TaskViewModels.Any(t => t.ViewModelGuid.Equals(glyphTaskViewModel.ViewModelGuid)));
            }
            catch { }
            // Reached when no bundle holds the task or when the lookup throws, for example on a
            // null argument.
            return null;
        }

        /// <summary>
        /// Returns models ready for saving: tasks first, then one new GlyphBundle per bundle view
        /// model. When onlySelected is true, only top-level items with IsSelected are included; a
        /// selected bundle brings all of its tasks.
        /// </summary>
        public List<GlyphItem> GetAllItemsForExport(bool onlySelected = false)
        {
            // Writes current UI values into every task model first; the Task objects read below
            // would otherwise hold stale values.
            SyncCurrentTasks();

            // Only top-level IsSelected is checked; the selection flag of a task inside a bundle
            // has no effect here.
            List<GlyphItemViewModel> itemsForExport = onlySelected ?
                CurrentGlyphItemViewModels.Where(i => i.IsSelected).ToList() : CurrentGlyphItemViewModels.ToList();

            List<GlyphItem> exportedItems = new List<GlyphItem>();
            // Stand-alone tasks contribute their existing Task model objects.
            exportedItems.AddRange(itemsForExport.OfType<GlyphTaskViewModel>().Select(vm => vm.Task).ToList());
            foreach (GlyphBundleViewModel bvm in itemsForExport.OfType<GlyphBundleViewModel>())
            {
                // Bundles are rebuilt from the Task models of their child view models plus the
                // bundle view model's name, description and icon path.
                exportedItems.Add(new GlyphBundle(bvm.TaskViewModels.Select(vm => vm.Task).ToList())
                {
                    Name = bvm.Name,
                    Description = bvm.Description,
                    IconPath = bvm.IconPath
                });
            }

            return exportedItems;
        }

        /// <summary>
        /// Copies edits made in every task view model, both stand-alone and bundled, onto its
        /// GlyphTask so later export or duplication sees them.
        /// </summary>
        public void SyncCurrentTasks()
        {
            // collect tasks
            List<GlyphTaskViewModel> glyphTaskViewModels = CurrentGlyphItemViewModels
                .Where(vm => vm is GlyphTaskViewModel)
                .Cast<GlyphTaskViewModel>()
                .ToList();
            List<GlyphBundleViewModel> glyphBundleViewModels = CurrentGlyphItemViewModels.Where(vm => vm is GlyphBundleViewModel)
                .Cast<GlyphBundleViewModel>().ToList();
            // Bundled tasks are appended after the top-level ones so they are synced as well.
            glyphTaskViewModels.AddRange(glyphBundleViewModels.SelectMany(vm => vm.TaskViewModels));

            // Each GlyphTask gets its name, description, settings, categories, filters, selection
            // options, ribbon flag and dimension mode overwritten from its view model.
            foreach (GlyphTaskViewModel glyphTaskViewModel in glyphTaskViewModels)
            {
                glyphTaskViewModel.Task.Name = glyphTaskViewModel.Name;
                glyphTaskViewModel.Task.Description = glyphTaskViewModel.Description;

                // The settings object comes from the task's settings collection view model.
                glyphTaskViewModel.Task.Settings = glyphTaskViewModel.SettingsCollection.CommandSettings;

                // Only lists whose category the user can change are saved as categories;
                // CreateGlyphTaskViewModel uses these ids to rebuild those lists.
                glyphTaskViewModel.Task.Categories = glyphTaskViewModel.SelectableElementsLists.
                    Where(list => list.AllowCategoryChange).Select(list => list.Category.ElementId).ToList();

                // Lists without a filter set, or with an empty one, save nothing; each saved set
                // stores its TrueForAll flag and its FilterViewModel entries.
                glyphTaskViewModel.Task.FilterSets = glyphTaskViewModel.SelectableElementsLists
                    .Where(l => l.FilterSet != null && l.FilterSet.FilterOrFilterSets.Any())
                    .Select(l => new GlyphFilterSet()
                    {
                        TrueForAll = l.FilterSet.TrueForAll,
                        Filters = l.FilterSet.FilterOrFilterSets.OfType<FilterViewModel>().Select(f => new GlyphFilter()
                        {
                            CategoryId = f.Category,
                            Evaluator = f.CurrentFilterEval,
                            ParameterName = f.CurrentParameter?.ParameterName,
                            Input = f.CurrentUserInput,
                        }).ToList()
                    }).ToList();

                // One option per list, in list order; CreateGlyphTaskViewModel reads them back by
                // the same index, so list order must stay stable.
                glyphTaskViewModel.Task.ElementSelectionOptions = glyphTaskViewModel.SelectableElementsLists
                    .Select(l => l.ElementSelectionOptionSelected).ToList();
                // Ribbon placement and dimension selection mode are copied as-is.
                glyphTaskViewModel.Task.IsTaskInRibbon = glyphTaskViewModel.IsTaskInRibbon;
                glyphTaskViewModel.Task.DimensionSelectionMode = glyphTaskViewModel.SelectionModeSelected;

            }
        }
        #endregion

        #region Command Methods

        /// <summary>
        /// Accepts only a CreateNewGlyphItemPage parameter; anything else leaves the displayed page
        /// unchanged.
        /// </summary>
        private void UpdateDisplayedAddNewGlyphItemPage(object o)
        {
            if (o is CreateNewGlyphItemPage)
            {
                var page = (CreateNewGlyphItemPage)o;
                DisplayedAddNewGlyphItemPage = page;
            }
        }
        /// <summary>
        /// Non-view-model parameters are ignored, so a null parameter does not clear the active
        /// item.
        /// </summary>
        private void UpdatedActiveGlyphItemViewModel(object o)
        {
            if (o is GlyphItemViewModel)
            {
                ActiveGlyphItemViewModel = o as GlyphItemViewModel;
            }
        }
        /// <summary>
        /// Creates a task from the three picker values and the typed name, taking description,
        /// command, settings and icon from the matching premade task, then adds it at top level,
        /// selects it and makes it active.
        /// </summary>
        private void CreateNewTask(object o)
        {
            try
            {
                // All three pickers and a non-empty name are required before anything is built.
                if (SelectedItemAction == null || SelectedTaskObject == null || SelectedTaskReference == null || NewTaskName == null || NewTaskName == "")
                {
                    MainWindow.OpenSnackBar($"Please fill out all the options.", ReportType.Fail);
                    return;
                }

                ItemAction actionSelected = SelectedItemAction.ItemAction;
                TaskObject objectSelected = SelectedTaskObject.TaskObject;
                TaskObject referenceSelected = SelectedTaskReference.TaskProjectEle;

                // A name of only spaces ends the method without a message. Example: "   " becomes
                // "" after removing spaces, so length is 0.
                if (NewTaskName.Replace(" ", string.Empty).Length == 0)
                {
                    return;
                }

                // The premade task must match on action, object and project element; a combination
                // with no premade task is refused.
                GlyphTask matchingDefaultTask = PremadeTaskList.Tasks.FirstOrDefault(
                    t => t.Action == actionSelected && t.ActionObject == objectSelected && t.ProjectElement == referenceSelected);
                if (matchingDefaultTask == null)
                {
                    MainWindow.OpenSnackBar($"Default task could not be found based on your selection.", ReportType.Fail);
                    return;
                }

                // The new model carries the typed name, while its behaviour fields come from the
                // premade task.
                var newGlyphTask = new GlyphTask(actionSelected, objectSelected, referenceSelected)
                {
                    Name = NewTaskName,
                    Description = matchingDefaultTask.Description,
                    Command = matchingDefaultTask.Command,
                    Settings = matchingDefaultTask.Settings,
                    IconPath = matchingDefaultTask.IconPath
                };
                // CreateGlyphTaskViewModel builds the element lists and settings view model for
                // the new task.
                var newGlyphTaskViewModel = CreateGlyphTaskViewModel(newGlyphTask);

                // Added to the top-level list, so the filtered view shows it if it passes the
                // current search.
                CurrentGlyphItemViewModels.Add(newGlyphTaskViewModel);
                // Clearing every selection first leaves the new task as the only selected item.
                UnselectAllTasksAndBundles();
                newGlyphTaskViewModel.IsSelected = true;
                UpdatedActiveGlyphItemViewModel(newGlyphTaskViewModel);
                // Puts the pickers and name back to their starting state for the next task.
                ResetAddTaskDialogValues(null);


                MainWindow.OpenSnackBar($"Task was created successfully.", ReportType.Success);
                GlyphLogger.Log(new AppLog
                {
                    Status = RalveZo.Glyph.Core.Logger.Status.Success,
                    AppAction = AppAction.TaskCreated,
                    Name = newGlyphTaskViewModel.Name,
                });
            }
            catch (Exception ex)
            {
                MainWindow.OpenSnackBar($"Unable to create a new task, see report for more details.", ReportType.Fail);
                GlyphLogger.Log(new AppLog
                {
                    Status = RalveZo.Glyph.Core.Logger.Status.Failed,
                    AppAction = AppAction.TaskCreated,
                    Notes = ex.ToString()
                });
            }
        }

        /// <summary>
        /// SelectedTaskObject is cleared before SelectedItemAction; with null values neither setter
        /// rebuilds its picker list, and SelectedTaskReference is left as it is.
        /// </summary>
        private void ResetAddTaskDialogValues(object o)
        {
            // Null passes the null check in the setter, so ActiveTaskReferences keeps its current
            // items.
            SelectedTaskObject = null;
            SelectedItemAction = null;
            NewTaskName = "New Task Name";
        }
        /// <summary>
        /// Restores the placeholder bundle name after a bundle is created.
        /// </summary>
        private void ResetAddBundleDialogValues(object o)
        {
            NewBundleName = "New Bundle name";
        }

        /// <summary>
        /// Saves the selected top-level tasks and bundles to ExportFilePath through
        /// DocumentStateManager.
        /// </summary>
        public void ExportItems(object o)
        {
            try
            {
                // Passing true limits the export to selected items and also syncs every task
                // first.
                List<GlyphItem> glyphItemsForExport = GetAllItemsForExport(true);
                // Nothing selected is reported with a success-style message, and no file is
                // written.
                if (!glyphItemsForExport.Any())
                {
                    MainWindow.OpenSnackBar($"0 Bundles/Tasks Were Selected", ReportType.Success);
                    return;
                }

                // Tasks and bundles are split into the two lists GlyphItemList takes.
                DocumentStateManager.ExportItems(ExportFilePath, new GlyphItemList(
                    glyphItemsForExport.Where(i => i is GlyphTask).Cast<GlyphTask>().ToList(),
                    glyphItemsForExport.Where(i => i is GlyphBundle).Cast<GlyphBundle>().ToList()
                ));

                // The count covers tasks and bundles together: 2 tasks and 1 bundle give "3
                // Bundles/Tasks".
                MainWindow.OpenSnackBar($"{glyphItemsForExport.Count} Bundles/Tasks Exported Successfully", ReportType.Success);
                GlyphLogger.Log(new AppLog
                {
                    Status = RalveZo.Glyph.Core.Logger.Status.Success,
                    AppAction = AppAction.TaskExport,
                    Name = $"{glyphItemsForExport.Count} Bundles/Tasks Were Exported"
                });
            }
            catch (Exception ex)
            {
                MainWindow.OpenSnackBar($"Bundles/Tasks Export Failed", ReportType.Fail);
                GlyphLogger.Log(new AppLog
                {
                    Status = RalveZo.Glyph.Core.Logger.Status.Failed,
                    AppAction = AppAction.TaskExport,
                    Notes = ex.ToString()
                });
            }
        }

        /// <summary>
        /// Reads each queued path and adds its tasks and bundles at top level; the path list is
        /// kept after importing.
        /// </summary>
        public void ImportItems(object o)
        {
            try
            {
                // An empty path list is reported with a success-style message and nothing is read.
                if (ImportedFilesPaths.Count == 0)
                {
                    MainWindow.OpenSnackBar($"0 File Paths Were Selected", ReportType.Success);
                    return;
                }

                int count = 0;
                foreach (string path in ImportedFilesPaths)
                {
                    int eachPath = 0;
                    // Only paths ending in ".glyph" in any letter case are read; other paths are
                    // skipped without a message.
                    if (path.ToUpper().EndsWith(".GLYPH"))
                    {
                        // Each file's tasks are added before its bundles, each through the same
                        // builders used elsewhere.
                        GlyphItemList glyphItemList = DocumentStateManager.ImportItems(path);

                        foreach (GlyphTask glyphTask in glyphItemList.Tasks)
                        {
                            AddGlyphTask(glyphTask);
                            eachPath++;
                        }
                        foreach (GlyphBundle glyphBundle in glyphItemList.Bundles)
                        {
                            AddGlyphBundle(glyphBundle);
                            eachPath++;
                        }
                        GlyphLogger.Log(new AppLog
                        {
                            Status = RalveZo.Glyph.Core.Logger.Status.Success,
                            AppAction = AppAction.TaskImport,
                            Name = $"{eachPath} Bundles/Tasks Were Imported",
                            Notes = path
                        });
                        // The total is the sum of per-file counts; files already read stay
                        // imported if a later file throws.
                        count += eachPath;
                    }
                }
                // The total reflects only paths with the accepted extension.
                MainWindow.OpenSnackBar($"{count} Bundles/Tasks Imported Successfully", ReportType.Success);
            }
            catch (Exception ex)
            {
                MainWindow.OpenSnackBar($"Bundles/Tasks Import Failed", ReportType.Fail);
                GlyphLogger.Log(new AppLog
                {
                    Status = RalveZo.Glyph.Core.Logger.Status.Failed,
                    AppAction = AppAction.TaskImport,
                    Notes = ex.ToString()
                });
            }
        }

        /// <summary>
        /// Appends a string parameter to ImportedFilesPaths; other types are ignored and repeated
        /// paths are kept.
        /// </summary>
        public void AddFilePaths(object o)
        {
            try
            {
                // A null parameter fails the type test and is ignored.
                if (o is string)
                {
                    ImportedFilesPaths.Add(o as string);
                }
            }
            catch (Exception ex)
            {
                GlyphLogger.Log(new AppLog
                {
                    Status = RalveZo.Glyph.Core.Logger.Status.Failed,
                    AppAction = AppAction.AddExportFilePath,
                    Notes = ex.ToString()
                });
            }
        }
        /// <summary>
        /// Replacing the collection through the property raises a change notification for the whole
        /// list.
        /// </summary>
        public void ClearFilePaths(object o)
        {
            // Any handlers attached to the old collection stay on the old instance.
            ImportedFilesPaths = new ObservableCollection<string>();
        }

        /// <summary>
        /// Only a string parameter sets the export path; anything else leaves it unchanged.
        /// </summary>
        public void SetExportFilePath(object o)
        {
            try
            {
                if (o is string)
                {
                    ExportFilePath = o as string;
                }
            }
            catch (Exception ex)
            {
                GlyphLogger.Log(new AppLog
                {
                    Status = RalveZo.Glyph.Core.Logger.Status.Failed,
                    AppAction = AppAction.SetExportFilePath,
                    Notes = ex.ToString()
                });
            }
        }

        /// <summary>
        /// Builds a view model from a stored task and appends it at top level; used by ImportItems.
        /// </summary>
        public GlyphTaskViewModel AddGlyphTask(GlyphTask glyphTask)
        {
            var glyphTaskViewModel = CreateGlyphTaskViewModel(glyphTask);
            CurrentGlyphItemViewModels.Add(glyphTaskViewModel);
            return glyphTaskViewModel;
        }


        /// <summary>
        /// Command handler: duplicates a bundle passed as the parameter and reports the outcome;
        /// non-bundle parameters do nothing.
        /// </summary>
        private void DuplicateBundle(object o)
        {
            GlyphBundleViewModel taskToDuplicate = o as GlyphBundleViewModel;
            if (taskToDuplicate != null)
            {
                try
                {
                    // DuplicateGlyphBundle also adds, selects and activates the copy.
                    var dupBundle = DuplicateGlyphBundle(taskToDuplicate);

                    
                    MainWindow.OpenSnackBar($"Bundle was duplicated successfully.", ReportType.Success);
                    GlyphLogger.Log(new AppLog
                    {
                        Status = RalveZo.Glyph.Core.Logger.Status.Success,
                        AppAction = AppAction.BundleDuplicated,
                        Name = dupBundle.Name,
                    });
                }
                catch (Exception ex)
                {
                    MainWindow.OpenSnackBar($"Unable to duplicate bundle, see report for more details.", ReportType.Fail);
                    GlyphLogger.Log(new AppLog
                    {
                        Status = RalveZo.Glyph.Core.Logger.Status.Failed,
                        AppAction = AppAction.BundleDuplicated,
                        Name = taskToDuplicate.Name,
                        Notes = ex.ToString()
                    });
                }
            }
        }
        /// <summary>
        /// Command handler: removes a bundle given as the parameter; failures from
        /// DeleteGlyphBundle land in this catch.
        /// </summary>
        private void DeleteBundle(object o)
        {
            GlyphBundleViewModel taskToDelete = o as GlyphBundleViewModel;
            if (taskToDelete != null)
            {
                try
                {
                    // The bundle's tasks go with it, since they live only in the bundle's
                    // TaskViewModels.
                    DeleteGlyphBundle(taskToDelete);
                    MainWindow.OpenSnackBar($"Bundle was deleted successfully.", ReportType.Success);
                    GlyphLogger.Log(new AppLog
                    {
                        Status = RalveZo.Glyph.Core.Logger.Status.Success,
                        AppAction = AppAction.BundleDelete,
                        Name = taskToDelete.Name
                    });
                }
                catch (Exception ex)
                {
                    MainWindow.OpenSnackBar($"Unable to delete bundle, see report for more details.", ReportType.Fail);
                    GlyphLogger.Log(new AppLog
                    {
                        Status = RalveZo.Glyph.Core.Logger.Status.Failed,
                        AppAction = AppAction.BundleDelete,
                        Name = taskToDelete.Name,
                        Notes = ex.ToString()
                    });
                }
            }
        }
        /// <summary>
        /// Creates a bundle holding copies of the selected top-level tasks; the originals stay
        /// where they are.
        /// </summary>
        private void CreateNewBundle(object o)
        {
            try
            {
                // Only top-level tasks with IsSelected count; tasks already in bundles are not
                // used.
                var selectedTasks = CurrentGlyphItemViewModels.Where(vm => vm is GlyphTaskViewModel)
                    .Cast<GlyphTaskViewModel>().Where(t => t.IsSelected).ToList();

                if (!selectedTasks.Any() || NewBundleName == null || NewBundleName == "")
                {
                    MainWindow.OpenSnackBar($"Please fill out all the options.", ReportType.Fail);
                    return;
                }

                // A name of only spaces ends the method without a message, as in CreateNewTask.
                if (NewBundleName.Replace(" ", string.Empty).Length == 0)
                {
                    return;
                }

                // The returned list is not used; the call runs SyncCurrentTasks so each original
                // task's model holds current values before copying.
                GetAllItemsForExport();
                var glyphTaskViewModels = new List<GlyphTaskViewModel>();
                foreach (GlyphTaskViewModel glyphTaskVm in selectedTasks)
                {
                    // Each copy is built from the original's model, then CopySettings carries over
                    // the original's view-model settings.
                    GlyphTaskViewModel duplicate = DuplicateGlyphTaskViewModel(glyphTaskVm);
                    duplicate.CopySettings(glyphTaskVm);
                    glyphTaskViewModels.Add(duplicate);
                }
                // The bundle gets an empty description; its name comes from the dialog.
                var newGlyphBundleViewModel = new GlyphBundleViewModel(glyphTaskViewModels)
                {
                    Name = NewBundleName,
                    Description = ""
                };

                CurrentGlyphItemViewModels.Add(newGlyphBundleViewModel);
                UnselectAllTasksAndBundles();
                newGlyphBundleViewModel.IsSelected = true;
                UpdatedActiveGlyphItemViewModel(newGlyphBundleViewModel);
                ResetAddBundleDialogValues(null);

                MainWindow.OpenSnackBar($"Bundle was created successfully.", ReportType.Success);
                GlyphLogger.Log(new AppLog
                {
                    Status = RalveZo.Glyph.Core.Logger.Status.Success,
                    AppAction = AppAction.BundleCreated,
                    Name = newGlyphBundleViewModel.Name
                });
            }
            catch (Exception ex)
            {
                MainWindow.OpenSnackBar($"Unable to create a new Bundle, see report for more details.", ReportType.Fail);
                GlyphLogger.Log(new AppLog
                {
                    Status = RalveZo.Glyph.Core.Logger.Status.Failed,
                    AppAction = AppAction.BundleCreated,
                    Notes = ex.ToString()
                });
            }
        }

        /// <summary>
        /// Clears IsSelected on every bundle, every bundled task and every top-level task.
        /// </summary>
        public void UnselectAllTasksAndBundles()
        {
            List<GlyphBundleViewModel> glyphBundleViewModels = CurrentGlyphItemViewModels.Where(vm => vm is GlyphBundleViewModel)
                .Cast<GlyphBundleViewModel>().ToList();

            // Bundled tasks are collected first, then top-level tasks are added to the same list.
            List<GlyphTaskViewModel> glyphTaskViewModels = glyphBundleViewModels.SelectMany(vm => vm.TaskViewModels).ToList();
            glyphTaskViewModels.AddRange(CurrentGlyphItemViewModels.Where(vm => vm is GlyphTaskViewModel).Cast<GlyphTaskViewModel>());

            foreach (GlyphBundleViewModel selectedBundle in glyphBundleViewModels)
            {
                selectedBundle.IsSelected = false;
            }
            foreach (GlyphTaskViewModel selectedTask in glyphTaskViewModels)
            {
                selectedTask.IsSelected = false;
            }
        }

        /// <summary>
        /// Makes a bundle the only selected item and the active one; any other parameter is
        /// ignored.
        /// </summary>
        private void SetActiveItemViewModel(object o)
        {
            try
            {
                GlyphBundleViewModel gbvm = o as GlyphBundleViewModel;
                // Only bundles are handled here; tasks become active through
                // UpdateActiveGlyphItemViewModelCommand.
                if (gbvm != null)
                {
                    UnselectAllTasksAndBundles();
                    gbvm.IsSelected = true;

                    ActiveGlyphItemViewModel = gbvm;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Moves the selected top-level task instances into the active bundle, keeping their state,
        /// and removes them from the top-level list.
        /// </summary>
        private void MoveTasksToBundle()
        {
            try
            {
                List<GlyphTaskViewModel> selectedTaskViewModels = CurrentGlyphItemViewModels
                    .OfType<GlyphTaskViewModel>().Where(t => t.IsSelected).ToList();
                if (!selectedTaskViewModels.Any())
                {
                    MainWindow.OpenSnackBar($"Please select at least 1 task to add to the bundle.", ReportType.Fail);
                    return;
                }

                // Without an active bundle the method returns without a message.
                GlyphBundleViewModel selectedBundleViewModel = ActiveGlyphItemViewModel as GlyphBundleViewModel;
                if (selectedBundleViewModel == null)
                {
                    return;
                }

                // The same objects are moved, not copies, so their settings and selections come
                // along.
                foreach (GlyphTaskViewModel taskVm in selectedTaskViewModels)
                {
                    taskVm.IsPartOfBundle = true;
                    selectedBundleViewModel.TaskViewModels.Add(taskVm);
                    // Removing from the top-level list also drops the task from
                    // FilteredAvailableItems.
                    CurrentGlyphItemViewModels.Remove(taskVm);
                    AvailableTasks.Refresh();
                }
                // Afterwards only the target bundle is selected.
                UnselectAllTasksAndBundles();
                selectedBundleViewModel.IsSelected = true;

                MainWindow.OpenSnackBar($"{selectedTaskViewModels.Count} tasks were moved to Bundle successfully.", ReportType.Success);
                GlyphLogger.Log(new AppLog
                {
                    Status = RalveZo.Glyph.Core.Logger.Status.Success,
                    AppAction = AppAction.TaskAddInsideBundle,
                    Name = selectedBundleViewModel.Name,
                    Notes = $"{selectedTaskViewModels.Count} tasks were moved to Bundle."
                });
            }
            catch (Exception ex)
            {
                MainWindow.OpenSnackBar($"Unable to add task to bundle, see report for more details.", ReportType.Fail);
                GlyphLogger.Log(new AppLog
                {
                    Status = RalveZo.Glyph.Core.Logger.Status.Failed,
                    AppAction = AppAction.TaskAddInsideBundle,
                    Notes = ex.ToString()
                });
            }
        }
        /// <summary>
        /// Adds copies of the selected top-level tasks to the active bundle; unlike
        /// MoveTasksToBundle, the originals stay at top level.
        /// </summary>
        private void DuplicateTasksToBundle()
        {
            try
            {
                List<GlyphTaskViewModel> selectedTaskViewModels = CurrentGlyphItemViewModels
                    .OfType<GlyphTaskViewModel>().Where(t => t.IsSelected).ToList();
                if (!selectedTaskViewModels.Any())
                {
                    MainWindow.OpenSnackBar($"Please select at least 1 task to add to the bundle.", ReportType.Fail);
                    return;
                }

                GlyphBundleViewModel selectedBundleViewModel = ActiveGlyphItemViewModel as GlyphBundleViewModel;
                if (selectedBundleViewModel == null)
                {
                    return;
                }

                // All copies are built before any is added, so the bundle is not changed when
                // building one of them throws.
                List<GlyphTaskViewModel> duplicatedTaskViewModels = new List<GlyphTaskViewModel>();
                foreach (GlyphTaskViewModel taskVm in selectedTaskViewModels)
                {
                    GlyphTaskViewModel duplicatedVm = DuplicateGlyphTaskViewModel(taskVm);
                    duplicatedVm.IsPartOfBundle = true;
                    duplicatedVm.CopySettings(taskVm);
                    duplicatedTaskViewModels.Add(duplicatedVm);
                }
                // Copies are appended to the end of the bundle's task list.
                foreach (GlyphTaskViewModel duplicatedTaskViewModel in duplicatedTaskViewModels)
                {
                    selectedBundleViewModel.TaskViewModels.Add(duplicatedTaskViewModel);
                }
                UnselectAllTasksAndBundles();
                selectedBundleViewModel.IsSelected = true;

                MainWindow.OpenSnackBar($"{duplicatedTaskViewModels.Count} tasks were added to Bundle successfully.", ReportType.Success);
                GlyphLogger.Log(new AppLog
                {
                    Status = RalveZo.Glyph.Core.Logger.Status.Success,
                    AppAction = AppAction.TaskAddInsideBundle,
                    Name = selectedBundleViewModel.Name,
                    Notes = $"{duplicatedTaskViewModels.Count} tasks were added to Bundle."
                });
            }
            catch (Exception ex)
            {
                MainWindow.OpenSnackBar($"Unable to add task to bundle, see report for more details.", ReportType.Fail);
                GlyphLogger.Log(new AppLog
                {
                    Status = RalveZo.Glyph.Core.Logger.Status.Failed,
                    AppAction = AppAction.TaskAddInsideBundle,
                    Notes = ex.ToString()
                });
            }
        }

        /// <summary>
        /// Turns a stored bundle into a view model by building each of its tasks through
        /// CreateGlyphTaskViewModel, then adds it at top level.
        /// </summary>
        public GlyphBundleViewModel AddGlyphBundle(GlyphBundle glyphBundle)
        {
            // Only Name and Description are set on the bundle view model here.
            var glyphBundleViewModel = new GlyphBundleViewModel(
                glyphBundle.Tasks.Select(t => CreateGlyphTaskViewModel(t)).ToList()
            )
            {
                Name = glyphBundle.Name,
                Description = glyphBundle.Description
            };
            CurrentGlyphItemViewModels.Add(glyphBundleViewModel);
            return glyphBundleViewModel;
        }




        /// <summary>
        /// Removes every top-level task and bundle, and with them all bundled tasks.
        /// </summary>
        public void ClearItems()
        {
            CurrentGlyphItemViewModels.Clear();
        }


        /// <summary>
        /// Passed to each GlyphTaskViewModel as its delete callback; it removes the task from the
        /// top-level list and reports the outcome.
        /// </summary>
        private void DeleteGlyphTask(GlyphTaskViewModel gtvm)
        {
            try
            {
                // Only the top-level list is searched.
                CurrentGlyphItemViewModels.Remove(gtvm);

                MainWindow.OpenSnackBar($"Task was deleted successfully.", ReportType.Success);
                GlyphLogger.Log(new AppLog
                {
                    Status = RalveZo.Glyph.Core.Logger.Status.Success,
                    AppAction = AppAction.TaskDelete,
                    Name = gtvm.Name
                });
            }
            catch (Exception ex)
            {
                MainWindow.OpenSnackBar($"Unable to delete task, see report for more details.", ReportType.Fail);
                GlyphLogger.Log(new AppLog
                {
                    Status = RalveZo.Glyph.Core.Logger.Status.Failed,
                    AppAction = AppAction.TaskDelete,
                    Notes = ex.ToString()
                });
            }
        }
        /// <summary>
        /// Removes a bundle and rethrows any error so the caller's handler reports it.
        /// </summary>
        public void DeleteGlyphBundle(GlyphBundleViewModel gbvm)
        {
            try
            {
                CurrentGlyphItemViewModels.Remove(gbvm);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Passed to each GlyphTaskViewModel as its duplicate callback; the copy is added at top
        /// level and selected. Example: "Walls" becomes "Walls - Copy".
        /// </summary>
        public GlyphTaskViewModel DuplicateGlyphTask(GlyphTaskViewModel taskToDuplicate)
        {
            var duplicatedTaskVm = DuplicateGlyphTaskViewModel(taskToDuplicate);
            // The copy starts outside the ribbon, whatever the original's ribbon setting.
            duplicatedTaskVm.IsTaskInRibbon = false;
            duplicatedTaskVm.Name = taskToDuplicate.Name + " - Copy";
            CurrentGlyphItemViewModels.Add(duplicatedTaskVm);

            // Leaves the copy as the only selected item; the active item is not changed.
            UnselectAllTasksAndBundles();
            duplicatedTaskVm.IsSelected = true;

            MainWindow.OpenSnackBar($"Task was duplicated successfully.", ReportType.Success);
            GlyphLogger.Log(new AppLog
            {
                Status = RalveZo.Glyph.Core.Logger.Status.Success,
                AppAction = AppAction.TaskDuplicated,
                Name = taskToDuplicate.Name,
            });

            return duplicatedTaskVm;
        }

        /// <summary>
        /// Builds an unattached view-model copy from the task's current name and description and
        /// its model's command, settings and icon. Element lists are not rebuilt as in
        /// CreateGlyphTaskViewModel, so callers apply CopySettings afterwards. EnableTaskExecution
        /// becomes true when no visible list has a selected element, including when no list is
        /// visible.
        /// </summary>
        public GlyphTaskViewModel DuplicateGlyphTaskViewModel(GlyphTaskViewModel gtvm)
        {
            // Name and description come from the view model, while command, settings and icon come
            // from the task's model.
            var newGlyphTask = new GlyphTask(gtvm.Action, gtvm.ActionObject, gtvm.ProjectElement)
            {
                Name = gtvm.Name,
                Description = gtvm.Description,
                Command = gtvm.Task.Command,
                Settings = gtvm.Task.Settings,
                IconPath = gtvm.Task.IconPath
            };
            // The callbacks make the copy's own duplicate and delete actions use this class's
            // handlers.
            var newGlyphTaskViewModel = new GlyphTaskViewModel(newGlyphTask,
            DuplicateGlyphTask, DeleteGlyphTask);

            // Import tasks open on their settings page.
            if (newGlyphTask.Action == ItemAction.Import)
            {
                newGlyphTaskViewModel.UpdateDisplayedTaskPage(TaskPage.TaskSettings);
            }

            // if all selected lists are empty, set the enable selection property to true
            newGlyphTaskViewModel.EnableTaskExecution = newGlyphTaskViewModel.SelectableElementsLists
                .Where(l => l.IsListVisible)
                .All(l => !l.FilteredElementViewModels.Any(s => s.IsSelected));
            // The copy is not added to any collection here.
            return newGlyphTaskViewModel;
        }

        /// <summary>
        /// Builds a full task view model from a stored task: element lists, their selection
        /// options, the settings view model, saved categories and saved filters, then refreshes
        /// selection state. Used by creation, import and bundle loading.
        /// </summary>
        private GlyphTaskViewModel CreateGlyphTaskViewModel(GlyphTask glyphTask)
        {
            // DuplicateGlyphTask and DeleteGlyphTask become the view model's duplicate and delete
            // callbacks.
            var vm = new GlyphTaskViewModel(glyphTask, DuplicateGlyphTask, DeleteGlyphTask);

            // Import tasks open on their settings page, as in DuplicateGlyphTaskViewModel.
            if (glyphTask.Action == ItemAction.Import)
            {
                vm.UpdateDisplayedTaskPage(TaskPage.TaskSettings);
            }

            // Lists are built from the task's action, object and project element and materialized
            // so their indexes can be used below.
            IList<ElementViewModelSelectionList> selectableElementsLists =
                vm.CollectElementsByTaskSettings(glyphTask.Action, glyphTask.ActionObject, glyphTask.ProjectElement).ToList();
            foreach (var viewModelSelectionList in selectableElementsLists)
            {
                vm.SelectableElementsLists.Add(viewModelSelectionList);
                // Saved options are matched by position; a list beyond the saved count gets the
                // default value from ElementAtOrDefault.
                viewModelSelectionList.ElementSelectionOptionSelected =
                    glyphTask.ElementSelectionOptions.ElementAtOrDefault(selectableElementsLists.IndexOf(viewModelSelectionList));
            }

            // The settings view model is built from the stored settings after the lists exist.
            vm.SettingsCollection = GlyphTaskViewModel.CreateTaskSettingsViewModel(vm, glyphTask.Settings);

            // Saved categories replace the changeable-category lists; fixed lists stay. With no
            // saved ids, the collected lists are kept as built.
            if (glyphTask.Categories.Any())
            {
                // avoid multiple category lists created
                foreach (ElementViewModelSelectionList unselectedLists in vm.SelectableElementsLists.Where(l => l.AllowCategoryChange).ToList())
                {
                    vm.SelectableElementsLists.Remove(unselectedLists);
                }

                // One category list is added per saved id, in saved order.
                foreach (int categoryId in glyphTask.Categories)
                {
                    // The id is looked up among the categories held by
                    // RevitStateViewModel.Instance.
                    var cat = UI.State.RevitStateViewModel.Instance.Categories.FirstOrDefault(c => c.ElementId == categoryId) as UI.ViewModels.Revit.CategoryViewModel;
                    // Only the default action combined with the Category project element gives a
                    // list whose category cannot be changed.
                    if (vm.Action == default(ItemAction) && vm.ProjectElement == TaskObject.Category)
                    {
                        // if the task is model level all category, it should not allow to change
                        vm.AddCategorySelectionList(cat, false);
                    }
                    else
                    {
                        vm.AddCategorySelectionList(cat, true);
                    }
                }
            }

            // Filters are restored only when the task has saved filter sets.
            if (glyphTask.FilterSets.Any())
            {
                // smart set filters for each list
                try
                {
                    foreach (ElementViewModelSelectionList list in vm.SelectableElementsLists)
                    {
                        // A list takes the first non-empty saved set whose first filter's
                        // CategoryId equals the list's category id, the same value
                        // SyncCurrentTasks saved.
                        GlyphFilterSet filterSet = glyphTask.FilterSets
                            .Where(s => s.Filters.Any())
                            .FirstOrDefault(f => f.Filters.FirstOrDefault().CategoryId.Equals(list.Category.ElementId));
                        if (filterSet != null)
                        {
                            // The saved all-or-any flag is applied before the filters are added.
                            list.FilterSet.TrueForAll = filterSet.TrueForAll;
                            foreach (GlyphFilter filter in filterSet.Filters)
                            {
                                list.FilterSet.AddFilter(filter.CategoryId, filter.ParameterName, filter.Evaluator, filter.Input);
                            }
                            // skip filter control update
                            list.FilterElements();
                            // Re-filters and re-raises selection state for each list that received
                            // filters.
                            list.OnSelectionChanged();
                        }
                    }
                }
                catch (GlyphException ex)
                {
                    // A GlyphException clears the filter entries on every list of this task, not
                    // only the one that failed.
                    foreach (ElementViewModelSelectionList list in vm.SelectableElementsLists)
                    {
                        list.FilterSet.FilterOrFilterSets.Clear();
                    }
                    GlyphLogger.Log(new AppLog
                    {
                        Status = RalveZo.Glyph.Core.Logger.Status.Failed,
                        AppAction = AppAction.FiltersLoading,
                        Name = "Issue loading filters",
                        Notes = ex.Message
                    });
                }
                catch (Exception ex)
                {
                    // Other exceptions are only logged, so filters applied before the failure stay
                    // in place.
                    GlyphLogger.Log(new AppLog
                    {
                        Status = RalveZo.Glyph.Core.Logger.Status.Failed,
                        AppAction = AppAction.FiltersLoading,
                        Name = "Issue loading filters",
                        Notes = ex.Message
                    });
                }
            }

            // Every list re-raises its selection state, including lists that received no filters.
            foreach (ElementViewModelSelectionList list in vm.SelectableElementsLists)
            {
                list.OnSelectionChanged();
            }

            // For dimension-category settings on a View task in ByLine mode, SelectionModeChanged
            // runs once so the view model reacts to that mode.
            if (vm.SettingsCollection is TaskDimViewCategorySettingsViewModel &&
                (vm.ActionObject == TaskObject.View) &&
                (vm.SelectionModeSelected == SelectionModeEnum.ByLine))
            {
                vm.SelectionModeChanged(null);
            }

            return vm;
        }

        /// <summary>
        /// Duplicates a bundle, adds the copy at top level, makes it the only selection and sets it
        /// as the active item.
        /// </summary>
        public GlyphBundleViewModel DuplicateGlyphBundle(GlyphBundleViewModel bundleToDuplicate)
        {
            GlyphBundleViewModel dupBundleViewModel = DuplicateGlyphBundleViewModel(bundleToDuplicate);
            CurrentGlyphItemViewModels.Add(dupBundleViewModel);

            UnselectAllTasksAndBundles();
            dupBundleViewModel.IsSelected = true;
            UpdatedActiveGlyphItemViewModel(dupBundleViewModel);
            return dupBundleViewModel;
        }

        /// <summary>
        /// Builds an unattached bundle copy named "&lt;name&gt; - Copy" whose tasks are fresh
        /// copies with the original tasks' settings. Example: "Sheets" becomes "Sheets - Copy".
        /// </summary>
        public GlyphBundleViewModel DuplicateGlyphBundleViewModel(GlyphBundleViewModel gbvm)
        {
            string newName = gbvm.Name + " - Copy";
            // This model object only holds the new name and description; its task list is empty
            // and it is not stored.
            GlyphBundle newGlyphBundle = new GlyphBundle(new List<GlyphTask>())
            {
                Name = newName,
                Description = gbvm.Description,
                IconPath = gbvm.IconPath
            };
            var glyphTaskViewModels = new List<GlyphTaskViewModel>();
            foreach (GlyphTaskViewModel glyphTaskVm in gbvm.TaskViewModels)
            {
                GlyphTaskViewModel duplicate = DuplicateGlyphTaskViewModel(glyphTaskVm);
                duplicate.CopySettings(glyphTaskVm);
                glyphTaskViewModels.Add(duplicate);
            }
            // Only the name and description are set on the returned view model.
            return new GlyphBundleViewModel(glyphTaskViewModels)
            {
                Name = newGlyphBundle.Name,
                Description = newGlyphBundle.Description
            };
        }
        #endregion
        /// <summary>
        /// Returns a fixed address of a release-notes text file.
        /// </summary>
        public string ReleaseNotesLink
        {
            get => "https://releases.example/glyph/releases/releasenoteslink.txt";
        }
        /// <summary>
        /// Hands a fixed installer address to the operating system, then tells the user to install
        /// after closing the host application; failures are only logged.
        /// </summary>
        private void DownloadInstaller(object o)
        {
            try
            {
                // Process.Start receives the address itself, so the system's default handler opens
                // it.
                System.Diagnostics.Process.Start("https://releases.example/glyph/releases/Glyph_Setup.msi");
                MainWindow.OpenSnackBar($"Please install the latest version after closing Revit", ReportType.Notification);
            }
            catch (Exception ex)
            {
                GlyphLogger.Log(new AppLog
                {
                    Status = RalveZo.Glyph.Core.Logger.Status.Failed,
                    AppAction = AppAction.NewInstallerDownloaded,
                    Notes = ex.ToString()
                });
            }
        }
    }
}
