/*
 * Keeps an ordered group of task view models that run one after another in Revit. Each task can
 * take as input the elements that an earlier task selected or produced in the same category. On
 * every add or remove, tasks are re-sorted into premade-task order, 'use previous' defaults are
 * reassigned and the run check is redone. Three nested subscription levels (tasks, selection
 * lists, selectable elements) send each relevant selection change to RefreshEnableBundleExecution.
 * ExecuteBundle queues the run on the main Revit thread and passes a per-category dictionary of
 * element units from task to task.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using RalveZo.Common.Extensions;
using RalveZo.Common.UI.Commands;
using RalveZo.Common.Utils.AssemblyUtil;
using RalveZo.Glyph.Core.Enums;
using RalveZo.Glyph.Core.Exceptions;
using RalveZo.Glyph.Core.Logger;
using RalveZo.Glyph.Core.Models;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Revit;
using RalveZo.Glyph.Revit.PremadeItems;
using RalveZo.Glyph.UI.Controls;
using RalveZo.Glyph.UI.Controls.Selection;
using RalveZo.Glyph.UI.Helpers;
using RalveZo.Glyph.UI.State;
using RalveZo.Glyph.UI.Tasks.TaskSettingCollections.Sheets;
using RalveZo.Revit.CommandQueue;

namespace RalveZo.Glyph.UI.Tasks
{
    public class GlyphBundleViewModel : GlyphItemViewModel
    {
        private ObservableCollection<GlyphTaskViewModel> _taskViewModels;
        /// <summary>
        /// Replaced rather than mutated on every sort, so the setter raises a change notification
        /// for bound views, and the CollectionChanged handler must be attached again to each new
        /// instance.
        /// </summary>
        public ObservableCollection<GlyphTaskViewModel> TaskViewModels
        {
            get => _taskViewModels;
            private set
            {
                if (Equals(TaskViewModels, value))
                    return;
                _taskViewModels = value;
                OnPropertyChanged();
            }
        }
        public ICommand ExecuteBundleCommand { get; }
        public ICommand DeleteTaskInsideBundleCommand { get; }
        public ICommand DuplicateTaskInsideBundleCommand { get; }

        private bool _enableBundleExecution;

        /// <summary>
        /// Set only by RefreshEnableBundleExecution; true when every visible selection list in
        /// every task has what it needs to run.
        /// </summary>
        public bool EnableBundleExecution
        {
            get => _enableBundleExecution;
            private set
            {
                if (_enableBundleExecution == value)
                    return;
                _enableBundleExecution = value;
                OnPropertyChanged();
            }
        }

        private Action<GlyphException> _onBundleException;

        /// <summary>
        /// Called once for each task that throws a GlyphException during a run; the run then moves
        /// on to the next task.
        /// </summary>
        public Action<GlyphException> OnBundleException
        {
            get => _onBundleException;
            set
            {
                if (Equals(OnBundleException, value))
                    return;
                _onBundleException = value;
                OnPropertyChanged();
            }
        }

        private Action _onBundleCompleted;

        /// <summary>
        /// Invoked on the main Revit thread at the end of a run, after either the success or the
        /// failure handling.
        /// </summary>
        public Action OnBundleCompleted
        {
            get => _onBundleCompleted;
            set
            {
                if (Equals(_onBundleCompleted, value))
                    return;
                _onBundleCompleted = value;
                OnPropertyChanged();
            }
        }

        private Action<List<GlyphElementUnit>> _beforeTaskExecute;

        /// <summary>
        /// Receives the assembled input units of each task just before its command executes.
        /// </summary>
        public Action<List<GlyphElementUnit>> BeforeTaskExecute
        {
            get => _beforeTaskExecute;
            set
            {
                if (Equals(_beforeTaskExecute, value))
                    return;
                _beforeTaskExecute = value;
                OnPropertyChanged();
            }
        }

        private TaskPage _displayedBundlePage;

        public TaskPage DisplayedBundlePage
        {
            get => _displayedBundlePage;
            private set
            {
                if (_displayedBundlePage == value)
                    return;
                _displayedBundlePage = value;
                OnPropertyChanged();
            }
        }

        public GlyphBundleViewModel(List<GlyphTaskViewModel> glyphTaskViewModels)
        {
            ExecuteBundleCommand = new RelayCommand(ExecuteBundle);
            // The icon path is resolved against the assembly that called this constructor.
            IconPath = ResourceHelper.GetLocationUri("Resources/BundleIcon_48px.png",Assembly.GetCallingAssembly()).AbsoluteUri;
            Action = ItemAction.Bundle;
            // A failed image load is ignored, leaving Icon unset while IconPath stays recorded.
            try
            {
                Icon = new BitmapImage(new Uri(IconPath));
            }
            catch
            {
            }
            DeleteTaskInsideBundleCommand = new RelayCommand(RemoveTaskFromBundle);
            DuplicateTaskInsideBundleCommand = new RelayCommand(DuplicateTaskInsideBundle);
            TaskViewModels = glyphTaskViewModels.ToObservableCollection();
            // Sorts into premade-task order before any handler is attached, so this first sort
            // raises no collection event and applies no default settings.
            TaskViewModels = SortTaskViewModels();
            foreach (var tvm in glyphTaskViewModels)
            {
                tvm.IsPartOfBundle = true;
            }

            SubscribeToChanges(TaskViewModels.ToList());
            TaskViewModels.CollectionChanged += OnTaskViewModelsCollectionChanged;
            RefreshEnableBundleExecution();
        }

        /// <summary>
        /// Runs on every add or remove. Sorting yields a new collection, so the handler is attached
        /// to it again and later Add and Remove calls reach that new instance. A removal passes an
        /// empty list to SetDefaultSettings, which can then only downgrade orphaned 'use previous'
        /// lists.
        /// </summary>
        private void OnTaskViewModelsCollectionChanged(object _, NotifyCollectionChangedEventArgs e)
        {
            TaskViewModels =SortTaskViewModels();
            TaskViewModels.CollectionChanged += OnTaskViewModelsCollectionChanged;

            SetDefaultSettings(e.NewItems is null? new List<GlyphTaskViewModel>():e.NewItems.Cast<GlyphTaskViewModel>().ToList());
            if(e.NewItems !=null)
                SubscribeToChanges(
                    e.NewItems.Cast<GlyphTaskViewModel>().ToList());
            RefreshEnableBundleExecution();
        }

        private ObservableCollection<GlyphTaskViewModel> SortTaskViewModels()
        {
            // A task with no match in the premade list gets index -1 and sorts first. OrderBy is
            // stable, so tasks with equal keys keep their relative order: a duplicate appended at
            // the end lands right after its original.
            var ItemActions = PremadeTaskList.Tasks
                .Select(t => (t.Action, t.ActionObject, t.ProjectElement)).ToList();

            return TaskViewModels
                .OrderBy(vm => ItemActions.IndexOf((vm.Action, vm.ActionObject, vm.ProjectElement)))
                .ToList()
                .ToObservableCollection();
        }
        /// <summary>
        /// Hooks each task's current selection lists, and any list added later, refreshing the run
        /// check whenever the list set changes.
        /// </summary>
        private void SubscribeToChanges(List<GlyphTaskViewModel> glyphTaskViewModels)
        {
            foreach (var tvm in glyphTaskViewModels)
            {
                SubscribeToChanges(tvm.SelectableElementsLists.ToList());
                tvm.SelectableElementsLists.CollectionChanged += (_, e) =>
                {
                    RefreshEnableBundleExecution();
                    if (e.NewItems != null)
                        SubscribeToChanges(e.NewItems.Cast<ElementViewModelSelectionList>().ToList());
                };
            }
        }

        /// <summary>
        /// Re-checks the run state when a list's selection option or its filtered elements change,
        /// and hooks element wrappers added later.
        /// </summary>
        private void SubscribeToChanges(List<ElementViewModelSelectionList> lists)
        {
            foreach (var list in lists)
            {
                list.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(list.ElementSelectionOptionSelected))
                    {
                        RefreshEnableBundleExecution();
                    }
                };
                list.FilteredElementViewModels.CollectionChanged += (_, e) =>
                {
                    RefreshEnableBundleExecution();
                    if (e.NewItems != null)
                        SubscribeToChanges(e.NewItems.Cast<SelectionWrapperViewModel>().ToList());
                };
                SubscribeToChanges(list.FilteredElementViewModels.ToList());
            }
        }

        /// <summary>
        /// Only IsSelected changes matter here, because the ExistingElements rule checks whether
        /// any filtered element is selected.
        /// </summary>
        private void SubscribeToChanges(List<SelectionWrapperViewModel> selectionWrapperViewModels)
        {
            foreach (var vm in selectionWrapperViewModels)
            {
                vm.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(vm.IsSelected))
                    {
                        RefreshEnableBundleExecution();
                    }
                };
            }


        }

        /// <summary>
        /// The command argument is not read. The timestamp is captured once so that every task in
        /// this run logs under the same time.
        /// </summary>
        public void ExecuteBundle(object a)
        {

            var logTimeNow = DateTime.Now;
            // The whole run executes later on the main Revit thread rather than on the caller's
            // thread.
            RevitExecutionQueue.Enqueue(() =>
            {

                try
                {
                    
               
                // Maps a category name to the element units that earlier tasks in this run
                // selected or produced; this is how 'use previous' inputs reach later tasks.
                var previousTaskElementDictionary = new Dictionary<string, List<GlyphElementUnit>>();
                    Analytics.TriggerEvent(GlyphExtApp.Instance, "Bundle Ran",
                        $"{Name} with {TaskViewModels.Count} tasks - Completed");
                foreach (var glyphTask in TaskViewModels)
                {
                    try
                    {
                        // Each task logs under its own task id, paired with the shared run
                        // timestamp.
                        GlyphLogger.CurrentTaskLogId = (glyphTask.Task.GlyphTaskId.ToString(), logTimeNow);
                        GlyphLogger.CurrentItemName = "Bundle: " + Name + " | " + glyphTask.Name;

                    var inputIds = new List<GlyphElementUnit>();
                    foreach (var selectionViewModelSelectionList in glyphTask.SelectableElementsLists)
                    {
                        // A list set to use previous elements takes its input from the dictionary
                        // instead of its own selection, except when it is hidden and has filters.
                        if (selectionViewModelSelectionList.ElementSelectionOptionSelected ==
                            ElementSelectionOption.ElementsPreviousTask)
                        {
                            #region Added for fail safe use for case when previous task element and attempts to use previous element

                            // With no earlier entry for the category, the task fails unless it
                            // creates elements or targets categories. The failure is logged, and
                            // the throw skips only this task through the GlyphException catch
                            // below.
                            if (!previousTaskElementDictionary.ContainsKey(selectionViewModelSelectionList.Category.Name))
                            {
                                if (!glyphTask.Task.Action.Equals(ItemAction.Create))
                                {
                                    if (!glyphTask.Task.ProjectElement.Equals(TaskObject.Category))
                                    {
                                        var s = "Task " + glyphTask.Name +
                                                " set to 'Use Previous' but no previous task outputs " +
                                                selectionViewModelSelectionList.Category.Name;
                                        GlyphLogger.Log(new TaskLog()
                                        {
                                             Status = Status.Failed,
                                            Notes = s
                                        });
                                        throw new GlyphException(s);
                                    }
                                }
                            }
                            #endregion

                            // A visible list takes all earlier units for the category unchanged;
                            // if there are none it adds nothing.
                            if (selectionViewModelSelectionList.IsListVisible)
                            {
                                if (previousTaskElementDictionary.TryGetValue(selectionViewModelSelectionList.Category.Name, out var previousUnits))
                                    inputIds.AddRange(previousUnits);
                                continue;
                            }
                            else
                            {
                                // A hidden list with no filters also takes the earlier units
                                // unchanged; a hidden list with filters falls through and applies
                                // its own filtered selection.
                                if (!selectionViewModelSelectionList.FilterSet.FilterOrFilterSets.Any())
                                {
                                    if (previousTaskElementDictionary.TryGetValue(selectionViewModelSelectionList.Category.Name, out var previousUnitsUnfiltered))
                                        inputIds.AddRange(previousUnitsUnfiltered);
                                    continue;
                                }
                                
                            }

                        }

                        // Lists are resolved one at a time so each result can be recorded under
                        // that list's own category.
                        var ids = glyphTask.GetSelectedIdsForTaskExecution(new List<ElementViewModelSelectionList>
                        {
                            selectionViewModelSelectionList
                        }, out var failed);
                        if (failed)
                            throw new GlyphException("Task Filter failed");

                        // Each value of the returned map becomes one unit; for example, two
                        // entries give two units, each carrying its id collection as
                        // InputUniqueIds.
                        var unitIds = ids.Values.Select(ids =>
                                new GlyphElementUnit() {InputUniqueIds = ids})
                            .ToList();

                        inputIds.AddRange(unitIds);

                        // Inputs chosen here are registered too, so a later task using previous
                        // elements of this category sees them even when no task produced them.
                        if (!previousTaskElementDictionary.ContainsKey(selectionViewModelSelectionList.Category.Name))
                            previousTaskElementDictionary.Add(selectionViewModelSelectionList.Category.Name,
                                new List<GlyphElementUnit>());
                        previousTaskElementDictionary[selectionViewModelSelectionList.Category.Name]
                            .AddRange(unitIds);
                    }

                    BeforeTaskExecute?.Invoke(inputIds);

                    // A sheet pack placement clears its sheet group collection before each run so
                    // that groups from an earlier run are not reused.
                    if (glyphTask.Action.Equals(ItemAction.Place))
                    {
                        if (glyphTask.SettingsCollection is TaskSheetPackSettingsViewModel packSettings)
                        {
                            //reset previous run sheetCollectionViewModel
                            packSettings.SheetGroupViewModelSetCollection = null;
                        }
                    }
                    // Runs the task's command against the active document with its settings and
                    // the assembled inputs.
                    var taskOutput = glyphTask.Task.Command.Execute(RevitState.Document, glyphTask.SettingsCollection.CommandSettings,inputIds);

                    //after execution, store this one

                    var categoryName = ActionObjectToCategoryNameConverter(glyphTask.Task.ActionObject);
                    // Outputs are stored under the category of the task's action object, so they
                    // feed later tasks whose lists use previous elements of that category.
                    if (!previousTaskElementDictionary.ContainsKey(categoryName))
                        previousTaskElementDictionary.Add(categoryName,
                            new List<GlyphElementUnit>());

                    previousTaskElementDictionary[categoryName]
                        .AddRange(taskOutput.ToList());

                    }
                    catch (GlyphException e)
                    {
                        // Only GlyphException is handled per task; any other exception leaves the
                        // loop and fails the whole bundle in the outer catch.
                        OnBundleException?.Invoke(e);
                    }
                }

                // Reached once the loop finishes, even if some tasks reported GlyphExceptions
                // through OnBundleException.
                MainWindow.OpenSnackBar(Name + " ran successfully.", ReportType.Success);
                Analytics.TriggerEvent(GlyphExtApp.Instance, "Bundle Ran",
                    $"{Name} with {TaskViewModels.Count} tasks - Completed");
                    }
                catch (Exception e)
                {
                    // Any other exception stops the remaining tasks; it is logged in full and
                    // reported as a failed bundle.
                    GlyphLogger.Log(new TaskLog()
                    {
                         Status = Status.Failed,
                        Notes = e.ToString()
                    });
                    MainWindow.OpenSnackBar("Bundle failed, see report for more details.", ReportType.Fail);
                    Analytics.TriggerEvent(GlyphExtApp.Instance, "Bundle Ran", $"{Name} with {TaskViewModels.Count} tasks - Failed Miserably :: {e.Message}");
                }
                // Runs after both the success path and the failure path.
                OnBundleCompleted?.Invoke();
            },ThreadRouter.Main);

        }

        /// <summary>
        /// Converts the task object to a Revit built-in category id and returns that category's
        /// name in the active document, so RevitState.Document must be set. These names are the
        /// keys compared with selection list category names.
        /// </summary>
        private string ActionObjectToCategoryNameConverter(TaskObject actionObject)
            => RevitState.Document.Settings.Categories[(Autodesk.Revit.DB.BuiltInCategory)actionObject.TaskObjectToRevitCategoryId()].Name;

        /// <summary>
        /// Replays the tasks in order, tracking which categories the earlier tasks make available.
        /// In every task, a list set to use previous elements with no earlier source is switched to
        /// existing elements. A list in a newly added task whose category is already available is
        /// switched to use previous. For example, if task A selects walls and a duplicate B is
        /// added after it, B's wall list is set to use previous.
        /// </summary>
        private void SetDefaultSettings(List<GlyphTaskViewModel> newGlyphTaskViewModels)
        {
            var previousTaskElementDictionary = new Dictionary<string, List<string>>();

            //If a task matches one used previously, the newly selected element will use previous
            foreach (var glyphTask in TaskViewModels)
            {
                foreach (var selectionViewModelSelectionList in glyphTask.SelectableElementsLists)
                {
                    var categoryName = selectionViewModelSelectionList.Category.Name;

                    if (selectionViewModelSelectionList.ElementSelectionOptionSelected ==
                        ElementSelectionOption.ElementsPreviousTask)
                    {
                        // No earlier task supplies this category, so the option falls back to
                        // existing elements.
                        if (!previousTaskElementDictionary.ContainsKey(categoryName))
                        {
                            selectionViewModelSelectionList.ElementSelectionOptionSelected =
                                ElementSelectionOption.ExistingElements;
                        }

                        //since it's using prevs, no need to add this category anyways
                        continue;
                    }

                    if (!previousTaskElementDictionary.ContainsKey(categoryName))
                    {
                        previousTaskElementDictionary.Add(categoryName, new List<string>());
                    }
                    else if (newGlyphTaskViewModels.Contains(glyphTask))
                        selectionViewModelSelectionList.ElementSelectionOptionSelected =
                            ElementSelectionOption.ElementsPreviousTask;
                }

                // The task's own output category becomes available to the tasks after it.
                var taskCategoryName = ActionObjectToCategoryNameConverter(glyphTask.Task.ActionObject);
                if (!previousTaskElementDictionary.ContainsKey(taskCategoryName))
                {
                    previousTaskElementDictionary.Add(taskCategoryName, new List<string>());
                }
            }
        }

        /// <summary>
        /// Runs the same ordered replay as SetDefaultSettings, but only over visible lists, and
        /// stops at the first list that cannot run. A 'use previous' list needs an earlier task to
        /// supply its category, an ExistingElements list needs at least one selected filtered
        /// element, and other options pass. With no tasks, execution is enabled.
        /// </summary>
        private void RefreshEnableBundleExecution()
        {
            // at least one element has to be selected for each category for execution to enable
            var previousTaskElementDictionary = new Dictionary<string, List<string>>();
            foreach (var glyphTask in TaskViewModels)
            {
                foreach (var selectionViewModelSelectionList in glyphTask.SelectableElementsLists)
                {
                    if (selectionViewModelSelectionList.IsListVisible)
                    {
                        var categoryName = selectionViewModelSelectionList.Category.Name;

                        if (selectionViewModelSelectionList.ElementSelectionOptionSelected ==
                            ElementSelectionOption.ElementsPreviousTask)
                        {
                            if (previousTaskElementDictionary.ContainsKey(categoryName))
                            {
                                continue; // user is using previous, has element
                            }

                            EnableBundleExecution = false; // does not have previous element requested
                            return;
                        }

                        switch (selectionViewModelSelectionList.ElementSelectionOptionSelected)
                        {
                            case ElementSelectionOption.ExistingElements:
                                if (selectionViewModelSelectionList.IsListVisible && selectionViewModelSelectionList
                                    .FilteredElementViewModels
                                    .Any(vm => vm.IsSelected))
                                    break; //user has chosen elements
                                
                                // user has failed to select elements
                                EnableBundleExecution = false;
                                return;
                        }



                        if (!previousTaskElementDictionary.ContainsKey(categoryName))
                        {
                            previousTaskElementDictionary.Add(categoryName, new List<string>());
                        }
                    }
                }
                // Registered after the task's lists, so a task's own output never satisfies its
                // own 'use previous' lists.
                var taskCategoryName = ActionObjectToCategoryNameConverter(glyphTask.Task.ActionObject);
                if (!previousTaskElementDictionary.ContainsKey(taskCategoryName))
                {
                    previousTaskElementDictionary.Add(taskCategoryName, new List<string>());
                    //register next category
                }
            }

            EnableBundleExecution = true;
        }

        /// <summary>
        /// Removing raises CollectionChanged, which re-sorts, resets orphaned 'use previous' lists
        /// and re-checks the run state before the success log is written.
        /// </summary>
        private void RemoveTaskFromBundle(object o)
        {
            try
            {

                if (o is GlyphTaskViewModel glyphTaskViewModel)
                {
                    TaskViewModels.Remove(glyphTaskViewModel);
                    GlyphLogger.Log(new AppLog()
                    {
                        Name = glyphTaskViewModel.Name,
                        AppAction = AppAction.TaskRemovedFromBundle,
                        Status = Status.Success
                    });
                }
            }
            catch (Exception e)
            {
                MainWindow.OpenSnackBar("Unable to remove task from bundle, see status report for more details", ReportType.Fail);
                GlyphLogger.Log(new AppLog()
                {
                     AppAction = AppAction.TaskRemovedFromBundle,
                      Status = Status.Failed,
                    Notes = e.ToString()
                });
            }
        }
        /// <summary>
        /// The duplicate is appended, so the collection handler sorts it after its original and may
        /// switch its repeated categories to use previous. A failure is only logged.
        /// </summary>
        private void DuplicateTaskInsideBundle(object o)
        {
            if (o is not GlyphTaskViewModel originalGlyphTaskViewModel)
                return;
            try
            {
                var dup = ItemInventoryControlViewModel.Instance.DuplicateGlyphTaskViewModel(originalGlyphTaskViewModel);
                dup.IsPartOfBundle = true;
                dup.CopySettings(originalGlyphTaskViewModel);
                TaskViewModels.Add(dup);
                GlyphLogger.Log(new AppLog()
                {
                     Name = dup.Name,
                      AppAction = AppAction.TaskDuplicatedInsideBundle,
                       Status = Status.Success
                });
            }
            catch
            {
                GlyphLogger.Log(new AppLog()
                {
                     Name = originalGlyphTaskViewModel.Name,
                      AppAction = AppAction.TaskDuplicatedInsideBundle,
                      Status = Status.Failed
                });
            }
        }
    }
}
