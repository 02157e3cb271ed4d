/*
 * Keeps the shared list of task and bundle view models for the item inventory, and converts that
 * list to and from the serializable GlyphItemList. Tasks and bundles are created, duplicated and
 * rebuilt through CreateGlyphTaskViewModel, which restores each task's selection lists, options,
 * filters and groups from the stored model. Duplication copies sheet-pack settings by hand, so the
 * copy's layouts are separate objects from the source's. SyncCurrentTasks pushes UI edits back
 * into the task models and runs before export and bundling. RefreshGlyphTaskViewModels keeps the
 * RevitStateViewModel element collections in step with elements that are added, modified or
 * deleted, and the class also builds the fixed action, object and reference tree for new tasks
 * plus text and hash summaries of a task.
 */
using RalveZo.Glyph.Analytics;
using RalveZo.Glyph.Analytics.Enum;
using RalveZo.Glyph.Analytics.Helper;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Sheets;
using RalveZo.Glyph.Model.CommandSettings.Views;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.JSON;
using RalveZo.Glyph.Model.LanguageConverter;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Model.Resources;
using RalveZo.Glyph.Model.Selection;
using RalveZo.Glyph.Model.Settings;
using RalveZo.Glyph.Model.Settings.NamingScheme;
using RalveZo.Glyph.Model.Settings.SheetSchema;
using RalveZo.Glyph.Model.Task;
using RalveZo.Glyph.Model.Utilities;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.Selection;
using RalveZo.Glyph.UI.ViewModel.State;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using RalveZo.Glyph.Revit.Convert.UI;
using RalveZo.Common.Extensions;

namespace RalveZo.Glyph.UI.ViewModel
{
    public partial class ItemInventoryControlViewModel : BaseViewModel
    {
        /// <summary>
        /// One entry in the tree built by SetAvailableTaskCreationActionsObjects: an action, its
        /// display name and the task objects it can act on.
        /// </summary>
        public class ItemActions
        {
            public ItemAction ItemAction { get; set; }
            public string ItemActionName { get; set; }
            /// <summary>
            /// The objects offered once this action is picked; the SelectedItemAction setter copies
            /// this list into ActiveTaskObjects.
            /// </summary>
            public List<TaskObjects> ActiveTaskObjects { get; set; }
        }

        /// <summary>
        /// Second level of the creation tree: an object such as a view or sheet, with the
        /// references it may be based on.
        /// </summary>
        public class TaskObjects
        {
            public TaskObject TaskObject { get; set; }
            public string TaskObjectName { get; set; }
            /// <summary>
            /// Copied into ActiveTaskReferences when this entry becomes SelectedTaskObject.
            /// </summary>
            public List<TaskReference> ActiveTaskReferences { get; set; }
        }

        /// <summary>
        /// Leaf of the creation tree. TaskProjectEle holds the reference as a TaskObject value and
        /// TaskRefName holds its enum name, which SetAvailableTaskCreationActionsObjects fills from
        /// ToString.
        /// </summary>
        public class TaskReference
        {
            public TaskObject TaskProjectEle { get; set; }
            public string TaskRefName { get; set; }
        }

        /// <summary>
        /// The static constructor creates the single shared instance once, before any static member
        /// is first used. Several methods below, such as GetAllItemsForExport and
        /// UnselectAllTasksAndBundles, read this shared instance rather than this.
        /// </summary>
        static ItemInventoryControlViewModel()
        {
            instance = new ItemInventoryControlViewModel();
        }

        public static ItemInventoryControlViewModel Instance => instance;

        /// <summary>
        /// Recomputed on every read, grouped by Action in the order each action first appears. With
        /// search toggled on and a non-empty SearchText, only items whose name contains the text
        /// are kept, ignoring case through ToUpper; SearchText "tag" keeps both "Tag Doors" and
        /// "Wall tags". With search off or empty text, all items are grouped.
        /// </summary>
        public ObservableCollection<IGrouping<ItemAction, GlyphItemViewModel>> Groups
            {
                get
                {
                    if (SearchIsToggle == false || string.IsNullOrEmpty(SearchText))
                         return CurrentGlyphItemViewModels.GroupBy(x => x.Action).ToObservableCollection();

                    return CurrentGlyphItemViewModels.Where(x => x.Name.ToUpper().Contains(SearchText.ToUpper())).GroupBy(x => x.Action).ToObservableCollection();
                }
            }

        /// <summary>
        /// Both setters ignore null, which keeps the previous selection. They store a ToList
        /// snapshot, so later changes to the source sequence don't reach the stored list.
        /// ExportItems reads SelectedTasksBundleForExport through GetAllItemsForExport(true).
        /// </summary>
        public IEnumerable<GlyphTaskViewModel> SelectedTaskForAddingToBundle { get => _selectedTaskForAddingToBundle; set { if (value != null) _selectedTaskForAddingToBundle = value.ToList(); } }
        public IEnumerable<GlyphItemViewModel> SelectedTasksBundleForExport { get => _selectedTasksBundleForExport; set { if (value != null) _selectedTasksBundleForExport = value.ToList(); } }

        /// <summary>
        /// Empties both stored selections in place. An export made afterwards with onlySelected
        /// exports nothing until the selection is set again.
        /// </summary>
        public void ClearLists()
            {
                _selectedTaskForAddingToBundle.Clear();
                _selectedTasksBundleForExport.Clear();
            }

        /// <summary>
        /// The three Active collections feed cascading pickers. ActiveItemActions changes only
        /// through its setter, while ActiveTaskObjects and ActiveTaskReferences are replaced by the
        /// SelectedItemAction and SelectedTaskObject setters.
        /// </summary>
        public ObservableCollection<ItemActions> ActiveItemActions
                {
                    get => _ActiveItemActions;
                    set => _ActiveItemActions = value;
                }
        public ObservableCollection<TaskObjects> ActiveTaskObjects
        {
            get => _ActiveTaskObjects;
            set => _ActiveTaskObjects = value;
        }
        public ObservableCollection<TaskReference> ActiveTaskReferences
        {
            get => _ActiveTaskReferences;
            set => _ActiveTaskReferences = value;
        }

        /// <summary>
        /// Picking an action replaces ActiveTaskObjects with a new collection built from that
        /// action's objects. A null action, or one without objects, leaves the previous
        /// ActiveTaskObjects in place. ActiveTaskReferences is not touched here.
        /// </summary>
        public ItemActions SelectedItemAction
                {
                    get => _SelectedItemAction;
                    set
                    {
                        _SelectedItemAction = value;

                        if (_SelectedItemAction != null && _SelectedItemAction.ActiveTaskObjects != null)
                            ActiveTaskObjects = new ObservableCollection<TaskObjects>(_SelectedItemAction.ActiveTaskObjects);
                    }
                }
        /// <summary>
        /// Same cascade one level down: a non-null object with references replaces
        /// ActiveTaskReferences; otherwise the old references stay.
        /// </summary>
        public TaskObjects SelectedTaskObject
        {
            get => _SelectedTaskObject;
            set
            {
                _SelectedTaskObject = value;

                if (_SelectedTaskObject != null && _SelectedTaskObject.ActiveTaskReferences != null )
                    ActiveTaskReferences = new ObservableCollection<TaskReference>(_SelectedTaskObject.ActiveTaskReferences);
            }
        }
        public TaskReference SelectedTaskReference
        {
            get => _SelectedTaskReference;
            set => _SelectedTaskReference = value;
        }

        /// <summary>
        /// Builds a fresh tree on every call, so edits to a returned object don't carry over to the
        /// next call. There are five actions: Create offers View, Sheet and Legend; Dimension and
        /// Tag offer View and Sheet; Import offers Sheet; Place offers View. Each name field is the
        /// enum's ToString, so renaming an enum member changes these names.
        /// </summary>
        public ObservableCollection<ItemActions> SetAvailableTaskCreationActionsObjects()
        {
            return new ObservableCollection<ItemActions>
            {
                new ItemActions
                {
                    ItemAction = ItemAction.Create,
                    ActiveTaskObjects = new List<TaskObjects>
                    {
                        new TaskObjects
                        {
                            // View and Sheet under Create share the same five references: Level,
                            // ScopeBox, Room, Category and Assembly. Legend further down takes
                            // only Category.
                            TaskObject = TaskObject.View,
                            ActiveTaskReferences = new List<TaskReference>
                            {
                                new TaskReference
                                {
                                    TaskProjectEle = TaskObject.Level,
                                    TaskRefName = TaskObject.Level.ToString(),
                                },
                                new TaskReference
                                {
                                    TaskProjectEle = TaskObject.ScopeBox,
                                    TaskRefName = TaskObject.ScopeBox.ToString(),
                                },
                                new TaskReference
                                {
                                    TaskProjectEle = TaskObject.Room,
                                    TaskRefName = TaskObject.Room.ToString(),
                                },
                                new TaskReference
                                {
                                    TaskProjectEle = TaskObject.Category,
                                    TaskRefName = TaskObject.Category.ToString(),
                                },
                                new TaskReference
                                {
                                    TaskProjectEle = TaskObject.Assembly,
                                    TaskRefName = TaskObject.Assembly.ToString(),
                                },
                            },
                            TaskObjectName = TaskObject.View.ToString(),
                        },
                        new TaskObjects
                        {
                            TaskObject = TaskObject.Sheet,
                            ActiveTaskReferences = new List<TaskReference>
                            {
                                new TaskReference
                                {
                                    TaskProjectEle = TaskObject.Level,
                                    TaskRefName = TaskObject.Level.ToString(),
                                },
                                new TaskReference
                                {
                                    TaskProjectEle = TaskObject.ScopeBox,
                                    TaskRefName = TaskObject.ScopeBox.ToString(),
                                },
                                new TaskReference
                                {
                                    TaskProjectEle = TaskObject.Room,
                                    TaskRefName = TaskObject.Room.ToString(),
                                },
                                new TaskReference
                                {
                                    TaskProjectEle = TaskObject.Category,
                                    TaskRefName = TaskObject.Category.ToString(),
                                },
                                new TaskReference
                                {
                                    TaskProjectEle = TaskObject.Assembly,
                                    TaskRefName = TaskObject.Assembly.ToString(),
                                },
                            },
                            TaskObjectName = TaskObject.Sheet.ToString(),
                        },
                        new TaskObjects
                        {
                            TaskObject = TaskObject.Legend,
                            ActiveTaskReferences = new List<TaskReference>
                            {
                                new TaskReference
                                {
                                    TaskProjectEle = TaskObject.Category,
                                    TaskRefName = TaskObject.Category.ToString(),
                                },
                            },
                            TaskObjectName = TaskObject.Legend.ToString(),
                        },
                    },
                    ItemActionName = ItemAction.Create.ToString(),
                },
                new ItemActions
                {
                    ItemAction = ItemAction.Dimension,
                    ActiveTaskObjects = new List<TaskObjects>
                    {
                        new TaskObjects
                        {
                            TaskObject = TaskObject.View,
                            ActiveTaskReferences = new List<TaskReference>
                            {
                                new TaskReference
                                {
                                    // Under Dimension, and likewise under Tag, both View and Sheet
                                    // accept only Category as the reference.
                                    TaskProjectEle = TaskObject.Category,
                                    TaskRefName = TaskObject.Category.ToString(),
                                },
                            },
                            TaskObjectName = TaskObject.View.ToString(),
                        },
                        new TaskObjects
                        {
                            TaskObject = TaskObject.Sheet,
                            ActiveTaskReferences = new List<TaskReference>
                            {
                                new TaskReference
                                {
                                    TaskProjectEle = TaskObject.Category,
                                    TaskRefName = TaskObject.Category.ToString(),
                                },
                            },
                            TaskObjectName = TaskObject.Sheet.ToString(),
                        },
                    },
                    ItemActionName = ItemAction.Dimension.ToString(),
                },
                new ItemActions
                {
                    ItemAction = ItemAction.Tag,
                    ActiveTaskObjects = new List<TaskObjects>
                    {
                        new TaskObjects
                        {
                            TaskObject = TaskObject.View,
                            ActiveTaskReferences = new List<TaskReference>
                            {
                                new TaskReference
                                {
                                    TaskProjectEle = TaskObject.Category,
                                    TaskRefName = TaskObject.Category.ToString(),
                                },
                            },
                            TaskObjectName = TaskObject.View.ToString(),
                        },
                        new TaskObjects
                        {
                            TaskObject = TaskObject.Sheet,
                            ActiveTaskReferences = new List<TaskReference>
                            {
                                new TaskReference
                                {
                                    TaskProjectEle = TaskObject.Category,
                                    TaskRefName = TaskObject.Category.ToString(),
                                },
                            },
                            TaskObjectName = TaskObject.Sheet.ToString(),
                        },
                    },
                    ItemActionName = ItemAction.Tag.ToString(),
                },
                new ItemActions
                {
                    ItemAction = ItemAction.Import,
                    ActiveTaskObjects = new List<TaskObjects>
                    {
                        new TaskObjects
                        {
                            TaskObject = TaskObject.Sheet,
                            ActiveTaskReferences = new List<TaskReference>
                            {
                                new TaskReference
                                {
                                    // Import is the only action with Spreadsheet as its reference,
                                    // and it applies only to sheets.
                                    TaskProjectEle = TaskObject.Spreadsheet,
                                    TaskRefName = TaskObject.Spreadsheet.ToString(),
                                },
                            },
                            TaskObjectName = TaskObject.Sheet.ToString(),
                        },
                    },
                    ItemActionName = ItemAction.Import.ToString(),
                },
                new ItemActions
                {
                    ItemAction = ItemAction.Place,
                    ActiveTaskObjects = new List<TaskObjects>
                    {
                        new TaskObjects
                        {
                            TaskObject = TaskObject.View,
                            ActiveTaskReferences = new List<TaskReference>
                            {
                                new TaskReference
                                {
                                    // For Place the roles are reversed: the object is a view, and
                                    // the reference is a sheet.
                                    TaskProjectEle = TaskObject.Sheet,
                                    TaskRefName = TaskObject.Sheet.ToString(),
                                },
                            },
                            TaskObjectName = TaskObject.View.ToString(),
                        },
                    },
                    ItemActionName = ItemAction.Place.ToString(),
                },
            };
        }

        /// <summary>
        /// Exports only the items picked for export. When anything fails, it logs the error, posts
        /// an analytics event and returns null, so callers must check for null before using the
        /// result.
        /// </summary>
        public GlyphItemList ExportItems()
        {
            List<GlyphItem> glyphItems;
            GlyphItemList glyphItemList = null;
            try
            {                   
                // Passing true exports SelectedTasksBundleForExport. GetAllItemsForExport also
                // syncs every current task first.
                glyphItems = GetAllItemsForExport(true);

                // The count covers top-level entries only. A bundle with four tasks counts as one,
                // so exporting one bundle and two tasks logs 3.
                GlyphLogger.Log(new AppLog
                {
                    Status = Status.Success,
                    AppAction = AppAction.TaskExport,
                    Name = $"{glyphItems.Count} Bundles/Tasks Were Exported"
                });

                // Splits the mixed list back into tasks and bundles by runtime type. Tasks nested
                // in a bundle stay inside it and are not listed again among the tasks.
                glyphItemList = new GlyphItemList(glyphItems.OfType<GlyphTask>().Cast<GlyphTask>().ToList(), glyphItems.OfType<GlyphBundle>().ToList());

            }
            catch (Exception ex)
            {
                GlyphLogger.Log(new AppLog
                {
                    Status = Status.Failed,
                    AppAction = AppAction.TaskExport,
                    Notes = $"{ex.ToString()}"
                });

                // Each catch block in this class puts its own short code in front of the message
                // and stack trace before AnalyticsHelper trims them.
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString(),
                             AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>
                {
                    new AnalyticsEventParam(EventProperty.details.ToString(), $"{AnalyticsHelper.TrimErrorAndGetLine($"df15:{ex.Message}{ex.StackTrace}") }"),
                }, true);

                return null;
            }

            return glyphItemList;
        }

        /// <summary>
        /// Parses JSON into a GlyphItemList using three custom converters: one for task settings,
        /// one for naming units and one for dimension category settings. Nothing is added to the
        /// inventory here; callers turn the result into view models, for example with AddGlyphTask
        /// and AddGlyphBundle. Parse errors from JsonConvert propagate to the caller.
        /// </summary>
        public static GlyphItemList ImportItems(string taskString)
        {
            return JsonConvert.DeserializeObject<GlyphItemList>(taskString, new GlyphTaskSettingsJsonConverter(), new NamingUnitJsonConverter(), new BaseDimensionCategorySettingJsonConverter());
        }

        /// <summary>
        /// Converts the view models into serializable models after syncing them. The result lists
        /// all tasks first and then all bundles, whatever their order in the list, so [bundle A,
        /// task B] gives [B, A]. Each task is returned as its own Task object. Each bundle becomes
        /// a new GlyphBundle built from its view model's name, description, tab and child tasks, so
        /// view-model values win over the bundle's stored ones.
        /// </summary>
        public List<GlyphItem> GetAllItemsForExport(bool onlySelected = false)
        {
            // The sync always covers the whole current list, even when only the selection is
            // exported.
            SyncCurrentTasks(instance.CurrentGlyphItemViewModels);

            var tasks = onlySelected ? instance.SelectedTasksBundleForExport.ToList() : instance.CurrentGlyphItemViewModels.ToList();

            var glyphItems = new List<GlyphItem>();

            // Only top-level tasks are added here. Tasks inside a bundle travel only inside that
            // bundle's task list.
            glyphItems.AddRange(tasks.OfType<GlyphTaskViewModel>().Select(vm => vm.Task).ToList());
            // A bundle keeps the icon from its stored model but takes its task list from
            // TaskViewModels, so tasks added to or removed from the view model are reflected in
            // the export.
            foreach (var b in tasks.OfType<GlyphBundleViewModel>())
                glyphItems.Add(new GlyphBundle(b.Bundle.IconPathBase64, b.TaskViewModels.Select(vm => vm.Task).ToList())
                {
                    Name = b.Name,
                    Description = b.Description,
                    TabHost = b.TabHost,
                });

            return glyphItems;
        }

        /// <summary>
        /// Calls SyncTask on every top-level task and on every task one level inside a bundle, so
        /// the underlying GlyphTask models match what the UI holds. Bundles themselves are not
        /// synced here; export reads their fields straight from the view model.
        /// </summary>
        public void SyncCurrentTasks(ObservableCollection<GlyphItemViewModel> currentGlyphItemViewModels)
        {
            var uiList = currentGlyphItemViewModels.Where(vm => vm is GlyphTaskViewModel).Cast<GlyphTaskViewModel>().ToList();

            var uiBundleList = currentGlyphItemViewModels.Where(vm => vm is GlyphBundleViewModel).Cast<GlyphBundleViewModel>().ToList();

            //Get all the tasks for current items
            uiList.AddRange(uiBundleList.SelectMany(vm => vm.TaskViewModels));

            foreach (var task in uiList)
            {
                task.SyncTask();
            }
        }

        /// <summary>
        /// Builds a new bundle from copies of the selected tasks, adds it to the list and selects
        /// it; the original tasks stay where they are. Failures are logged and reported but not
        /// rethrown. The bundle joins the list only if every step before Add succeeds.
        /// </summary>
        public void CreateNewBundle(List<GlyphTaskViewModel> selectedGlyphTaskViewModels, string tabName = "")
        {
            try
            {
                // Syncing first means the copies made below start from current UI values;
                // DuplicateGlyphTaskViewModel also syncs each source again.
                SyncCurrentTasks(CurrentGlyphItemViewModels);

                var newGlyphViewModels = new List<GlyphTaskViewModel>();

                foreach (var selectedTask in selectedGlyphTaskViewModels)
                {
                    // Duplicating gives the bundle its own task view models and GlyphTask models
                    // rather than sharing the standalone ones.
                    var glyphViewModel = DuplicateGlyphTaskViewModel(selectedTask);
                    glyphViewModel.CopySettings(selectedTask);
                    newGlyphViewModels.Add(glyphViewModel);
                      
                }

                // The bundle always gets the default bundle icon. The GlyphBundle model and the
                // view model both get NewBundleName and an empty description, and the model's task
                // list is built from the copies' Task objects.
                GlyphBundleViewModel newBundle = new GlyphBundleViewModel(new GlyphBundle(IconHelper.GetBase64IconBasedOnTask(ItemAction.Bundle, TaskObject.View), newGlyphViewModels.Select(x => x.Task).ToList())
                { Name = NewBundleName, Description = ""}, newGlyphViewModels)
                {
                    Name = NewBundleName,
                    Description = "",
                };

                // "All" leaves TabHost unset. Any other value is assigned, including the default
                // empty string.
                if (tabName != "All") 
                    newBundle.TabHost = tabName;

                newBundle.SetElementSelectionOptionSetting();

                CurrentGlyphItemViewModels.Add(newBundle);
                newBundle.IsSelected = true;

                GlyphLogger.Log(new AppLog
                {
                    Status = Status.Success,
                    AppAction = AppAction.BundleCreated,
                    Name = newBundle.Name,
                });
                
            }
            catch (Exception ex)
            {
                GlyphLogger.Log(new AppLog
                {
                    Status = Status.Failed,
                    AppAction = AppAction.BundleCreated,
                    Notes = $"{ex.ToString()}"
                });

                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString(),
                             AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>
                {
                    new AnalyticsEventParam(EventProperty.details.ToString(), $"{AnalyticsHelper.TrimErrorAndGetLine($"01d6:{ex.Message}{ex.StackTrace}") }"),
                }, true);
            }
        }

        /// <summary>
        /// Wraps a stored bundle, for example one from ImportItems, in a view model and rebuilds a
        /// full task view model for each of its tasks. With addToList false, the caller gets the
        /// view model without it entering CurrentGlyphItemViewModels.
        /// </summary>
        public GlyphBundleViewModel AddGlyphBundle(GlyphBundle glyphBundle, bool addToList = true)
        {
            var newGlyphViewModels = glyphBundle.Tasks.Select(t => CreateGlyphTaskViewModel(t)).ToList();

            GlyphBundleViewModel bundleVm = new GlyphBundleViewModel(glyphBundle, newGlyphViewModels)
            {
                Name = glyphBundle.Name,
                Description = glyphBundle.Description,
                TabHost = glyphBundle.TabHost
            };

            if (bundleVm.Bundle?.IconPathBase64 == null || bundleVm.Bundle.IconPathBase64.Contains("pack://application") || string.IsNullOrEmpty(bundleVm.Bundle?.IconPathBase64))
                bundleVm.Bundle.IconPathBase64 = IconHelper.GetBase64IconBasedOnTask(ItemAction.Bundle, TaskObject.View);

            if (addToList)
                CurrentGlyphItemViewModels.Add(bundleVm);

            return bundleVm;
        }

        /// <summary>
        /// Removes all top-level items at once; nested tasks go with their bundles.
        /// </summary>
        public void ClearItems()
        {
            CurrentGlyphItemViewModels.Clear();
        }

        /// <summary>
        /// Adds a stored task at the end of the list as a new top-level item. Unlike
        /// DuplicateGlyphTask, it changes no selection.
        /// </summary>
        public GlyphTaskViewModel AddGlyphTask(GlyphTask glyphTask)
        {
            GlyphTaskViewModel gtvm = CreateGlyphTaskViewModel(glyphTask);
            CurrentGlyphItemViewModels.Add(gtvm);
            return gtvm;
        }

        /// <summary>
        /// Removing an item that is not in the collection returns false instead of throwing, so
        /// deleting an absent bundle does nothing. Any exception that does occur is reported and
        /// then thrown again to the caller.
        /// </summary>
        public void DeleteGlyphBundle(GlyphBundleViewModel gbvm)
        {
            try
            {
                CurrentGlyphItemViewModels.Remove(gbvm);
            }
            catch (Exception ex)
            {
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString(),
                      AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>
                      {
                        new AnalyticsEventParam(EventProperty.details.ToString(), $"{AnalyticsHelper.TrimErrorAndGetLine($"e445:{ex.Message}{ex.StackTrace}") }"),
                      }, true);

                throw ex;
            }
        }

        /// <summary>
        /// Makes a copy named "&lt;name&gt; - Copy" that is kept out of the ribbon, then makes it
        /// the only selected item. The copy goes right after the original when the original is a
        /// top-level task, and at the end otherwise. With [T1, B1, T2], duplicating T2 gives [T1,
        /// B1, T2, T2 - Copy]. Duplicating a task inside B1 appends the copy at the top level, not
        /// inside the bundle.
        /// </summary>
        public GlyphTaskViewModel DuplicateGlyphTask(GlyphTaskViewModel taskToDuplicate)
        {
            GlyphTaskViewModel newGtvm = DuplicateGlyphTaskViewModel(taskToDuplicate);
            newGtvm.IsTaskInRibbon = false;
            newGtvm.Name = taskToDuplicate.Name + " - Copy";

            // The original is found by GlyphItemId, not by reference. When no top-level task
            // matches, FirstOrDefault gives null and IndexOf(null) gives -1, which sends the copy
            // to the end.
            if (CurrentGlyphItemViewModels.Any() && CurrentGlyphItemViewModels.IndexOf(CurrentGlyphItemViewModels.OfType<GlyphTaskViewModel>().FirstOrDefault(x => x.Task.GlyphItemId.Equals(taskToDuplicate.Task.GlyphItemId))) != -1)
            {
                var index = CurrentGlyphItemViewModels.IndexOf(CurrentGlyphItemViewModels.OfType<GlyphTaskViewModel>().FirstOrDefault(x => x.Task.GlyphItemId.Equals(taskToDuplicate.Task.GlyphItemId)));
                CurrentGlyphItemViewModels.Insert(index + 1, newGtvm);
            }
            else
                CurrentGlyphItemViewModels.Add(newGtvm);

            // Everything is unselected first so that only the copy ends up selected.
            UnselectAllTasksAndBundles();
            newGtvm.IsSelected = true;

            GlyphLogger.Log(new AppLog
            {
                Status = Status.Success,
                AppAction = AppAction.TaskDuplicated,
                Name = taskToDuplicate.Name,
            });

            return newGtvm;

        }

        /// <summary>
        /// Produces an unattached copy of a task view model. It syncs the source, copies the model
        /// fields into a new GlyphTask and builds a fresh view model through
        /// CreateGlyphTaskViewModel. The copy is not added to any list; callers decide where it
        /// goes.
        /// </summary>
        public GlyphTaskViewModel DuplicateGlyphTaskViewModel(GlyphTaskViewModel gtvm)
        {
            gtvm.SyncTask();

            //deep clone the settings
            var settings = gtvm.Task.Settings;
            // Only SheetPackSettings are cloned here, through CloneSheetPackSettings. Any other
            // settings object is passed to the copy as it is.
            if (gtvm.Task.Settings is SheetPackSettings sheetPackSettings)
            {
                settings = CloneSheetPackSettings(sheetPackSettings);
            }

            // Action, object and reference go into the constructor, and the other fields are
            // copied across. ToList gives the copy its own selection and option lists holding the
            // source's elements, so adding or removing entries in one task leaves the other task's
            // lists unchanged. IsTaskInRibbon is forced to false.
            var vm = CreateGlyphTaskViewModel(new GlyphTask(gtvm.Action,gtvm.ActionObject,gtvm.ProjectElement)
            {
                Name = gtvm.Name,
                Description = gtvm.Description,
                TabHost = gtvm.TabHost,
                Command = gtvm.Task.Command,
                Settings = settings, 
                IconPathBase64 = gtvm.Task.IconPathBase64,
                ElementSelectionLists = gtvm.Task.ElementSelectionLists.ToList(),
                GroupedElementSelectionLists = gtvm.Task.GroupedElementSelectionLists.ToList(),
                ElementSelectionOptions = gtvm.Task.ElementSelectionOptions.ToList(),
                IsTaskInRibbon = false
                });

            // Execution is enabled only when every visible plain selection list has at least one
            // selected filtered element. With no visible lists, All returns true. Group lists are
            // not of this type and are skipped.
            vm.EnableTaskExecution = vm.SelectableElementsLists.OfType<ElementViewModelSelectionList>().Where(l => l.IsListVisible).All(l => l.SelectedFilteredElementViewModels.Any());

            return vm;

        }

        /// <summary>
        /// Hand-written copy of the sheet-pack data. SheetPackItemSetting and
        /// SheetPackOverflowSetting are assigned directly, while the view-id dictionary, the
        /// layouts and the selected layout are rebuilt.
        /// </summary>
        private SheetPackSettings CloneSheetPackSettings(SheetPackSettings original)
        {
            // Create a new instance
            var cloned = new SheetPackSettings
            {
                // copy simple properties
                SheetPackItemSetting = original.SheetPackItemSetting,
                SheetPackOverflowSetting = original.SheetPackOverflowSetting,
            };

            // Important: Clone all nested objects!
            cloned.GroupSheetsWithViewsIds = original.GroupSheetsWithViewsIds?.ToDictionary(
                kvp => kvp.Key,
                kvp => kvp.Value?.ToList() // Clone lists too
            );

            // Each layout is cloned on its own, and a null source list stays null. The dictionary
            // above gets a new list for each key, and null values stay null.
            cloned.AllSheetPackLayoutsCreated = original.AllSheetPackLayoutsCreated?.Select(layout => DeepCloneSheetPackLayout(layout)).ToList();
                
            // The selected layout is mapped by position, so the clone points at its own copy
            // inside AllSheetPackLayoutsCreated rather than at a second, separate clone. If the
            // source's selected layout is at index 2, the clone selects cloned[2]. A selected
            // layout that is not in the list, or a null list, is cloned on its own instead.
            if (original.SelectedSheetPackLayout != null)
            {
                int index = original.AllSheetPackLayoutsCreated?.IndexOf(original.SelectedSheetPackLayout) ?? -1; 
                if (index >= 0 && cloned.AllSheetPackLayoutsCreated != null)
                    cloned.SelectedSheetPackLayout = cloned.AllSheetPackLayoutsCreated[index];
                else
                    cloned.SelectedSheetPackLayout = DeepCloneSheetPackLayout(original.SelectedSheetPackLayout);
                    
            }
            

            return cloned;
        }

        /// <summary>
        /// Copies a layout field by field, giving the clone a new Guid so it never shares an
        /// identifier with its source. Grid lines are rebuilt from their position and direction.
        /// Zone tuples and panels are cloned through CloneZonePanel and CloneZoneSettings, and a
        /// null ZonePanels becomes an empty collection.
        /// </summary>
        private SheetPackLayout DeepCloneSheetPackLayout(SheetPackLayout original)
        {
            // Name goes through the constructor; Rows, Columns and RowColumnCellChildMap are
            // assigned directly.
            var cloned = new SheetPackLayout(original.Name)
            {
                Rows = original.Rows,
                Columns = original.Columns,
                RowColumnCellChildMap = original.RowColumnCellChildMap
            };

            cloned.RowYLocations = original.RowYLocations?.ToList();  // Shallow copy if list contains value types like ints
            cloned.ColumnsXLocations = original.ColumnsXLocations?.ToList();
            cloned.CollectionBoxesHeight = original.CollectionBoxesHeight;
            cloned.CollectionBoxesWidth = original.CollectionBoxesWidth;
            cloned.Guid = Guid.NewGuid();
            cloned.TemplateZoneCount = original.TemplateZoneCount;
            cloned.Spacing = original.Spacing;

            // Clone the lines
            cloned.HorizontalLines = original.HorizontalLines?.Select(line => new SheetPackLayout.GridLine { Position = line.Position, isHorizontal = line.isHorizontal }).ToList();
            cloned.VerticalLines = original.VerticalLines?.Select(line => new SheetPackLayout.GridLine { Position = line.Position, isHorizontal = line.isHorizontal }).ToList();

            // Clone NewZonesAndSettings (list of tuples)
            cloned.NewZonesAndSettings = original.NewZonesAndSettings?.Select(tuple =>
                (CloneZonePanel(tuple.Item1), CloneZoneSettings(tuple.Item2))).ToList();

            // Clone ZonePanels (ObservableCollection)
            cloned.ZonePanels = new System.Collections.ObjectModel.ObservableCollection<ZonePanel>(
                original.ZonePanels?.Select(zp => CloneZonePanel(zp)) ?? new List<ZonePanel>() // Handle null
            );

            // Set the private field directly using reflection
            var orientationField = typeof(SheetPackLayout).GetField("_orientation", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // Orientation is written through the non-public _orientation field, found by
            // reflection. If no such field exists, ?. skips the write and the clone keeps whatever
            // orientation its constructor gave it.
            orientationField?.SetValue(cloned, original.Orientation);

            return cloned;
        }

        /// <summary>
        /// Recursive copy of a zone panel and every panel nested in it, at any depth. A null panel
        /// returns null, and a null child list becomes an empty list. The Zone is copied through
        /// its own Clone.
        /// </summary>
        private ZonePanel CloneZonePanel(ZonePanel original)
        {
            if (original == null) return null;
            var cloned = new ZonePanel
            {
                Index = original.Index,
                HeightPercentageDouble = original.HeightPercentageDouble,
                WidthPercentageDouble = original.WidthPercentageDouble,
                AnchorPoint = original.AnchorPoint,
                Zone = original.Zone.Clone(),
                ZonePanelsInside = original.ZonePanelsInside?.Select(zp => CloneZonePanel(zp)).ToList() ?? new List<ZonePanel>(), // Handle null

            };

            return cloned;
        }

        /// <summary>
        /// Copies zone settings value by value. In each ZonePackItemSettings tuple, the first three
        /// items are carried over and the fourth, a filter set, is cloned. A null input returns
        /// null, and a null tuple list stays null.
        /// </summary>
        private ZoneSettings CloneZoneSettings(ZoneSettings original)
        {
            if (original == null) return null;
            return new ZoneSettings
            {
                ViewSortingOptionsSelected = original.ViewSortingOptionsSelected, 
                ArrangeOrientation = original.ArrangeOrientation, 
                HorizontalSpacing = original.HorizontalSpacing,
                VerticalSpacing = original.VerticalSpacing,
                AnchorPoint = original.AnchorPoint, 
                IndexOrderSelected = original.IndexOrderSelected, 
                ViewportTypeId = original.ViewportTypeId,

                ZonePackItemSettings = original.ZonePackItemSettings?
                    .Select(tuple => (tuple.Item1, tuple.Item2, tuple.Item3, CloneGlyphFilterSet(tuple.Item4)))
                    .ToList()

                
            };
        }

        /// <summary>
        /// Builds a new filter set whose GlyphFilter objects carry the category, parameter name,
        /// evaluator and input. A null Filters list becomes an empty list, and a null set returns
        /// null.
        /// </summary>
        private GlyphFilterSet CloneGlyphFilterSet(GlyphFilterSet original)
        {
            if (original == null) return null;
            return new GlyphFilterSet
            {
                TrueForAll = original.TrueForAll,
                Category = original.Category,
                Filters = original.Filters?
                    .Select(filter => new GlyphFilter
                    {
                        CategoryId = filter.CategoryId,
                        ParameterName = filter.ParameterName,
                        Evaluator = filter.Evaluator,
                        Input = filter.Input,
                    })
                    .ToList() ?? new List<GlyphFilter>()
            };
        }


        /// <summary>
        /// Central builder used by the add, duplicate and create paths. It wraps a GlyphTask, fixes
        /// its icon, generates the selection lists that its action, object and reference call for,
        /// then restores stored options, filters, category lists and groups onto them. The order
        /// matters: default lists are made first, stored category-changeable lists replace the
        /// generated ones, and OnSelectionChanged runs last over the final set.
        /// </summary>
        public GlyphTaskViewModel CreateGlyphTaskViewModel(GlyphTask glyphTask)
        {
            GlyphTaskViewModel gtvm = new GlyphTaskViewModel(glyphTask);

           
            if (gtvm.Task.IconPathBase64 == null || gtvm.Task.IconPathBase64.Contains("pack://application") || string.IsNullOrEmpty(gtvm.Task.IconPathBase64))
                gtvm.Task.IconPathBase64 = IconHelper.GetBase64IconBasedOnTask(glyphTask.Action, glyphTask.ActionObject);
            else
                DebugLogger.Log($"task Name:{glyphTask.Name}- {glyphTask.IconPathBase64}");

            // The generated lists depend only on action, object and reference; stored data from
            // the task is applied to them afterwards.
            var selectionLists = gtvm.CollectElementsByTaskSettings(glyphTask.Action, glyphTask.ActionObject, glyphTask.ProjectElement).ToList();

            foreach (var selectionList in selectionLists)
            {
                gtvm.SelectableElementsLists.Add(selectionList);

                // Stored options are matched by position: the list at index 0 takes
                // ElementSelectionOptions[0], and so on. If fewer options were stored than lists
                // were generated, ElementAtOrDefault gives the default value for the rest.
                selectionList.ElementSelectionOptionSelected = glyphTask.ElementSelectionOptions.ElementAtOrDefault(selectionLists.IndexOf(selectionList));

                //Add for non changeable category
                if (selectionList.AllowCategoryChange == false)
                {
                    // For a fixed-category list, the stored list is found by category id. Its
                    // filters are reapplied only when it has a non-empty filter set; if no stored
                    // list matches, nothing is applied.
                    var elementSelectionList = glyphTask.ElementSelectionLists.FirstOrDefault(x => x.CategoryId == selectionList.Category.ElementId);
                    if (elementSelectionList?.FilterSet != null && elementSelectionList.FilterSet.Filters != null && elementSelectionList.FilterSet.Filters.Any())
                        AddFilterToSelectionList(selectionList, elementSelectionList);
                }

            }

            gtvm.SettingsCollection = GlyphTaskViewModel.CreateTaskSettingsViewModel(gtvm, glyphTask.Settings);

            // The block below runs when at least one stored list allows category change or at
            // least one group was stored. When only groups were stored, the generated changeable
            // lists are still removed and nothing replaces them.
            DebugLogger.Log($"CreateGlyphTaskViewModel count {glyphTask.ElementSelectionLists.Count()}");
            DebugLogger.Log($"CreateGlyphTaskViewModel count {glyphTask.GroupedElementSelectionLists.Count()}");
            //Gets called if it allows you to add category to the list box
            if(glyphTask.ElementSelectionLists.Any(x => x.AllowCategoryChange) || glyphTask.GroupedElementSelectionLists.Any())
            {
                //This clears all Category lists (it is going to add them again below)
                DebugLogger.Log("Adding stored lists called");
                // Only lists that allow category change are removed; fixed-category lists set up
                // above stay. ToList takes a snapshot, so removing from SelectableElementsLists
                // while looping doesn't break the enumeration.
                foreach (var list in gtvm.SelectableElementsLists.OfType<ElementViewModelSelectionList>().Where(l => l.AllowCategoryChange == true).ToList())
                    gtvm.SelectableElementsLists.Remove(list);

                // Add Category that was stored 
                foreach (var list in glyphTask.ElementSelectionLists)
                {
                    if (list.AllowCategoryChange == true)
                    {
                        DebugLogger.Log($" {list.CategoryName} called adding selection list");
                        // The category is looked up by id among RevitStateViewModel's categories.
                        // If none matches, the lookup gives null and that null is passed to
                        // AddCategorySelectionList.
                        var category = RevitStateViewModel.Instance.Categories.FirstOrDefault(c => c.ElementId == list.CategoryId);
                        
                        ElementViewModelSelectionList newListVm = null;
                        // Create tasks with Category as their reference call
                        // AddCategorySelectionList with false; every other task passes true.
                        if (gtvm.Action == ItemAction.Create && gtvm.ProjectElement == TaskObject.Category)
                            newListVm = gtvm.AddCategorySelectionList(category, false);
                        else
                            newListVm = gtvm.AddCategorySelectionList(category, true);

                        // Stored filters go onto the newly added list. When there are none,
                        // AddFilterToSelectionList returns false and the list stays unfiltered.
                        AddFilterToSelectionList(newListVm, list);
                    }
                }

                //Add grouping
                foreach(var groupedData in glyphTask.GroupedElementSelectionLists)
                {
                    // Each stored group becomes a new group list. Only its category-changeable
                    // member lists are rebuilt inside it, through
                    // AddNewCategorySelectionListToDimensionGroup, each with its own filters. The
                    // group is appended after all other lists.
                    var newGroupList = new GroupElementViewModelSelectionList(groupedData.GroupName);
                    DebugLogger.Log("newGroupList called");

                    foreach (var list in groupedData.ElementSelectionListInsideGroup)
                    {
                        if (list.AllowCategoryChange == true)
                        {
                            var category = RevitStateViewModel.Instance.Categories.FirstOrDefault(c => c.ElementId == list.CategoryId);

                            ElementViewModelSelectionList newListVm = null;

                            newListVm = gtvm.AddNewCategorySelectionListToDimensionGroup(newGroupList, category);

                            AddFilterToSelectionList(newListVm, list);
                        }
                    }

                    gtvm.SelectableElementsLists.Add(newGroupList);
                }




            }
            else
                DebugLogger.Log("Adding stored lists never gets called");


            // Final refresh over plain selection lists only; group lists are a different type, so
            // OfType leaves them out.
            foreach (var newListVm in gtvm.SelectableElementsLists.OfType<ElementViewModelSelectionList>())
            {
                newListVm.OnSelectionChanged();
            }

            
            return gtvm;
        }

        /// <summary>
        /// Copies a stored filter set onto a live list. It returns false and changes nothing when
        /// the target or its filter set is missing, the stored filter set is null, or the stored
        /// set has no filters. Otherwise it copies TrueForAll, passes each stored filter to
        /// AddFilter, and refreshes the list once at the end.
        /// </summary>
        private bool AddFilterToSelectionList(ElementViewModelSelectionList newListVm, ElementSelectionList list)
        {
            if (newListVm == null || newListVm.FilterSet == null)
            {
                DebugLogger.Log("-newListVm is null-");
                return false;
            }

            if (list.FilterSet == null)
            {
                DebugLogger.Log("selectionList.FilterSet == null");
                return false;
            }
                

            //Get Filter Data (Important to run)
            if (!list.FilterSet.Filters.Any())
            {
                DebugLogger.Log("-Adding filters is empty-");
                return false;
            }


            newListVm.FilterSet.TrueForAll = list.FilterSet.TrueForAll;
            foreach (var filter in list.FilterSet.Filters)
            {
                newListVm.FilterSet.AddFilter(filter.CategoryId, filter.ParameterName, filter.Evaluator, filter.Input);

                DebugLogger.Log($"-newListVm.FilterSet.AddFilter- {filter.Input}");
            }

            newListVm.OnSelectionChanged();

            return true;

        }

        /// <summary>
        /// Copies a bundle but does not put the copy into CurrentGlyphItemViewModels; the caller
        /// adds it where needed. The suffix is appended to the name, so "Sheets" with " - Copy"
        /// gives "Sheets - Copy", while the tasks keep their own names. Returns null after logging
        /// if any step throws.
        /// </summary>
        public GlyphBundleViewModel DuplicateGlyphBundleViewModel(GlyphBundleViewModel gbvm, string suffix)
        {
            try
            {
                //Name of Duplicated Bundle
                var newName = gbvm.Name + suffix;
                // The GlyphBundle model is made with the original icon and an empty task list. The
                // duplicated task view models are handed to the bundle view model separately.
                GlyphBundle newBundle = new GlyphBundle(gbvm.Bundle.IconPathBase64, new List<GlyphTask>())
                {
                    Name = newName,
                    Description = gbvm.Description,
                    TabHost = gbvm.TabHost
                };

                //Duplicate the Tasks
                var newGlyphViewModels = new List<GlyphTaskViewModel>();
                foreach (var taskVm in gbvm.TaskViewModels)
                {
                    // Each task goes through DuplicateGlyphTaskViewModel, so every copy is synced
                    // first, kept out of the ribbon, and given its own view model and lists.
                    GlyphTaskViewModel newTaskVm = DuplicateGlyphTaskViewModel(taskVm);
                    newGlyphViewModels.Add(newTaskVm);
                }

                GlyphBundleViewModel gbvmNew = new GlyphBundleViewModel(newBundle, newGlyphViewModels)
                {
                    Name = newBundle.Name,
                    Description = newBundle.Description,
                    TabHost = newBundle.TabHost
                };

                return gbvmNew;
            }
            catch (Exception ex)
            {
                DebugLogger.Log(ex);
            }

            return null;
        }

        /// <summary>
        /// Creates a task for the picked action, object and reference, taking description, command,
        /// settings and icon from existingTask. existingTask must therefore not be null, even when
        /// the default name is used. The settings object is handed over as it is, not cloned. The
        /// new task is added at the end and selected; failures are logged and reported but not
        /// rethrown.
        /// </summary>
        public void CreateNewTask(GlyphTask existingTask, ItemAction actionSelected, TaskObject objectSelected, TaskObject referenceSelected, bool useDefaultName, string tabName = "")
        {
            try
            {
                GlyphTask t = new GlyphTask(actionSelected, objectSelected, referenceSelected)
                {
                    Name = useDefaultName == true ? NewTaskName : existingTask.Name,
                    Description = existingTask.Description,
                    Command = existingTask.Command,
                    Settings = existingTask.Settings,
                };



                t.ChangeIconPath(existingTask.IconPathBase64, t.Action, t.ActionObject);

                var vm = CreateGlyphTaskViewModel(t);


                CurrentGlyphItemViewModels.Add(vm);
                vm.IsSelected = true;

                // Same tab rule as in CreateNewBundle, except that here TabHost is set after the
                // task is already in the list and selected.
                if (tabName != "All")
                    vm.TabHost = tabName;

                GlyphLogger.Log(new AppLog
                {
                    Status = Status.Success,
                    AppAction = AppAction.TaskCreated,
                    Name = vm.Name,
                });
            }
            catch (Exception ex)
            {
                GlyphLogger.Log(new AppLog
                {
                    Status = Status.Failed,
                    AppAction = AppAction.TaskCreated,
                    Notes = $"{ex.ToString()}"
                });
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString(),
                             AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>
                {
                    new AnalyticsEventParam(EventProperty.details.ToString(), $"{AnalyticsHelper.TrimErrorAndGetLine($"de55:{ex.Message}{ex.StackTrace}") }"),
                 }, true);
            }

        }

        /// <summary>
        /// Derives a GUID from only the name and the cleaned description, so two tasks with the
        /// same name and description get the same GUID. Description must not be null, because
        /// Regex.Replace rejects a null input.
        /// </summary>
        private static Guid GetGuidFromNameAndDescription(GlyphTask glyphTask)
        {
            List<string> taskStringList = new List<string>();

            taskStringList.Add($"Name: {glyphTask.Name}");

            // In multiline mode the pattern removes every line made only of whitespace together
            // with its line break. For example, "a\n   \nb" becomes "a\nb", so blank lines don't
            // change the result.
            string description = Regex.Replace(glyphTask.Description, "^\\s+$[\\r\\n]*", string.Empty, RegexOptions.Multiline);
            taskStringList.Add($"Description: {description}");
            return GetGuidFromTaskString(taskStringList);
        }

        /// <summary>
        /// Joins the strings with commas, hashes the UTF-8 bytes with MD5 and uses the 16-byte hash
        /// directly as the GUID bytes, so the same list always gives the same GUID. For example,
        /// ["Name: A", "Description: B"] is hashed as "Name: A,Description: B".
        /// </summary>
        private static Guid GetGuidFromTaskString(List<string> glyphTaskStrings)
        {
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(String.Join(",", glyphTaskStrings))));
            }
        }


        /// <summary>
        /// Builds a readable text summary. It holds a "Task" header, the name, the cleaned
        /// description, the category names, the view types for Create View tasks, an optional task
        /// id, and a final empty entry.
        /// </summary>
        public static List<string> GetTaskStrings(GlyphTask glyphTask, bool addGlyphTaskId)
        {
            List<string> taskStringList = new List<string>();

            taskStringList.Add("Task");

            taskStringList.Add($"Name: {glyphTask.Name}");

            string description = Regex.Replace(glyphTask.Description, "^\\s+$[\\r\\n]*", string.Empty, RegexOptions.Multiline);
            taskStringList.Add($"Description: {description}");

            List<string> categories = new List<string>();
            // Category ids are resolved to names through RevitStateViewModel, and ids with no
            // matching category are skipped. Two ids of which one is unknown give a single name in
            // the "Categories:" line.
            foreach (var integerCategory in glyphTask.Categories)
            {
                var gCategory = RevitStateViewModel.Instance.Categories.FirstOrDefault(x => x.ElementId.Equals(integerCategory));
                if (gCategory != null)
                    categories.Add(gCategory.Name);
            }
            taskStringList.Add($"Categories: {string.Join(", ", categories)}");


            //Looking at how the task settings are created
            if (glyphTask.Action == ItemAction.Create && glyphTask.ActionObject == TaskObject.View)
            {
                // A Settings line is added only for Create View tasks with ViewCreationSettings,
                // and only when at least one entry has MakeView set. It lists those entries'
                // ViewType values, joined by commas.
                if (glyphTask.Settings is ViewCreationSettings viewSettings)
                {
                    if (viewSettings.AllViewCreationSettings.Any(x => x.MakeView))
                        taskStringList.Add($"Settings: {string.Join(", ", viewSettings.AllViewCreationSettings.Where(x => x.MakeView).Select(e => e.ViewType))}");
                }
            }

            if (addGlyphTaskId)
            {
                // The id makes otherwise identical summaries distinct; pass false to leave it out.
                taskStringList.Add($"Task ID: {glyphTask.GlyphItemId}");

            }

            taskStringList.Add($"");

            return taskStringList;
        }

            /// <summary>
            /// This is used for the location where you want to save the task state to
            /// </summary>
            public static GlyphItemList GetSavedGlyphItemList()
            {
                // Saves the whole list, not just the export selection. Passing false still syncs
                // every task before conversion.
                var glyphItems = Instance.GetAllItemsForExport(false);

                // Step 1: Filter out only GlyphTask instances
                var glyphTasks = glyphItems.Where(vm => vm is GlyphTask).Cast<GlyphTask>().ToList();

                // Step 2: Filter out only GlyphBundle instances
                var glyphBundles = glyphItems.Where(vm => vm is GlyphBundle).Cast<GlyphBundle>().ToList();

                // Tasks and bundles are split by type, as in ExportItems; nested tasks stay inside
                // their bundles.
                return new GlyphItemList(glyphTasks, glyphBundles);
            }


        /// <summary>
        /// Clears IsSelected on every bundle, every task inside a bundle and every top-level task
        /// of the shared instance. Errors are reported to analytics and not rethrown.
        /// </summary>
        public void UnselectAllTasksAndBundles()
        {
            try
            {
                

                var bundles = Instance.CurrentGlyphItemViewModels.Where(vm => vm is GlyphBundleViewModel).Cast<GlyphBundleViewModel>().ToList();

                // Step 1: Get all tasks nested in bundles

                var tasks = bundles.SelectMany(b => b.TaskViewModels).ToList();

                // Step 2: Get the top-level tasks
                var selectedTasks = Instance.CurrentGlyphItemViewModels.Where(vm => vm is GlyphTaskViewModel).Cast<GlyphTaskViewModel>().ToList();
                tasks.AddRange(selectedTasks);

                foreach (var bundle in bundles)
                    bundle.IsSelected = false;

                //Unselect all Tasks
                foreach (var task in tasks)
                    task.IsSelected = false;
            }
            catch (Exception ex)
            {
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString(),
                      AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>
                      {
                        new AnalyticsEventParam(EventProperty.details.ToString(), $"{AnalyticsHelper.TrimErrorAndGetLine($"c23d:{ex.Message}{ex.StackTrace}") }"),
                      }, true);
            }
        }

        /// <summary>
        /// Keeps RevitStateViewModel's element collections in step with changes to elements. The
        /// tuple picks the mode: (false, element, category) adds the element, (true, element,
        /// category) replaces the entry with this elementId, and the default (false, null, 0)
        /// removes the element. The category number chooses which collection is touched, and an
        /// unrecognized number changes nothing. Ids 0 and -1 end the call at once.
        /// </summary>
        public void RefreshGlyphTaskViewModels(int elementId, (bool, ElementViewModel, int) addModInfo = new ())
        {
            if (elementId == 0 || elementId == -1)
                return;
            

            // Any tuple other than the default enters add or replace mode; only the exact default
            // tuple reaches the delete block further down.
            if (addModInfo.Item1 == true || addModInfo.Item2 != null || addModInfo.Item3 != 0)
            {
                // Add mode appends the element to the end of the matching collection; elementId is
                // not used here.
                if (addModInfo.Item1 == false)
                {
                    int revitAPIBuiltInCategoryToSearchFor = addModInfo.Item3;

                    if (revitAPIBuiltInCategoryToSearchFor == -2000240) //Level
                        RevitStateViewModel.Instance.Levels.Add(addModInfo.Item2);
                    else if (revitAPIBuiltInCategoryToSearchFor == EnumToIntConverter.ScopeBoxCategoryEnum)
                        RevitStateViewModel.Instance.ScopeBoxes.Add(addModInfo.Item2);
                    else if (revitAPIBuiltInCategoryToSearchFor == EnumToIntConverter.RoomCategoryEnum)
                        RevitStateViewModel.Instance.Rooms.Add(addModInfo.Item2);
                    else if (revitAPIBuiltInCategoryToSearchFor == EnumToIntConverter.ViewCategoryEnum) //Views and viewTypes
                    {
                        // Views and legends share one category number, so the element's name
                        // decides: a name containing LanguageConverter.LegendString() goes to
                        // Legends, and any other name goes to Views.
                        if (addModInfo.Item2.ElementName.Contains(LanguageConverter.LegendString()))
                            RevitStateViewModel.Instance.Legends.Add(addModInfo.Item2);
                        else
                            RevitStateViewModel.Instance.Views.Add(addModInfo.Item2);
                    }
                    else if (revitAPIBuiltInCategoryToSearchFor == EnumToIntConverter.SchedulesCategoryEnum) //Schedules
                        RevitStateViewModel.Instance.Schedules.Add(addModInfo.Item2);
                    else if (revitAPIBuiltInCategoryToSearchFor == EnumToIntConverter.SheetCategoryEnum)
                        RevitStateViewModel.Instance.Sheets.Add(addModInfo.Item2); //Sheets
                    else if (revitAPIBuiltInCategoryToSearchFor == EnumToIntConverter.TitleBlockCategoryEnum) //TitleBlocks
                        RevitStateViewModel.Instance.TitleBlocks.Add(addModInfo.Item2);
                    else if (revitAPIBuiltInCategoryToSearchFor == EnumToIntConverter.DimensionCategoryEnum)
                        RevitStateViewModel.Instance.DimensionTypes.Add(addModInfo.Item2);
                    else if (revitAPIBuiltInCategoryToSearchFor == EnumToIntConverter.ViewFamilyTypeEnum) //ViewTypes for Base Points
                        RevitStateViewModel.Instance.ViewFamilyTypes.Add(addModInfo.Item2);
                    else if (revitAPIBuiltInCategoryToSearchFor == EnumToIntConverter.ViewportTypeEnum) //Viewport
                        RevitStateViewModel.Instance.ViewportTypes.Add(addModInfo.Item2);
                }
                else if (addModInfo.Item1)
                {
                    int revitAPIBuiltInCategoryToSearchFor = addModInfo.Item3;
                    // Replace mode keeps the old position: it records the existing entry's index,
                    // removes that entry and inserts the new one at the same index. Levels [L1,
                    // L2, L3] with L2 modified gives [L1, L2', L3]. If no entry matches, index
                    // stays 0 and the element is inserted at the front.
                    int index = 0;

                    if (revitAPIBuiltInCategoryToSearchFor == -2000240) //Level
                    {
                        var vm = RevitStateViewModel.Instance.Levels.FirstOrDefault(s => s.ElementId == elementId);
                        if (vm != null)
                        {
                            index = RevitStateViewModel.Instance.Levels.IndexOf(vm);
                            RevitStateViewModel.Instance.Levels.Remove(vm);
                        }

                        RevitStateViewModel.Instance.Levels.Insert(index, addModInfo.Item2);
                        
                    }
                    else if (revitAPIBuiltInCategoryToSearchFor == EnumToIntConverter.ScopeBoxCategoryEnum)
                    {
                        var vm = RevitStateViewModel.Instance.ScopeBoxes.FirstOrDefault(s => s.ElementId == elementId);
                        if (vm != null)
                        {
                            index = RevitStateViewModel.Instance.ScopeBoxes.IndexOf(vm);
                            RevitStateViewModel.Instance.ScopeBoxes.Remove(vm);
                        }

                        RevitStateViewModel.Instance.ScopeBoxes.Insert(index, addModInfo.Item2);

                    }
                    else if (revitAPIBuiltInCategoryToSearchFor == EnumToIntConverter.RoomCategoryEnum)
                    {
                        var vm = RevitStateViewModel.Instance.Rooms.FirstOrDefault(s => s.ElementId == elementId);
                        if (vm != null)
                        {
                            index = RevitStateViewModel.Instance.Rooms.IndexOf(vm);
                            RevitStateViewModel.Instance.Rooms.Remove(vm);
                        }

                        RevitStateViewModel.Instance.Rooms.Insert(index, addModInfo.Item2);

                    }
                    else if (revitAPIBuiltInCategoryToSearchFor == EnumToIntConverter.ViewCategoryEnum) //Views and viewTypes
                    {
                        // Same name test as in add mode, applied to the new element; the old entry
                        // is looked up only in the collection that test picks.
                        if (addModInfo.Item2.ElementName.Contains(LanguageConverter.LegendString()))
                        {
                            //Legends
                            var vm = RevitStateViewModel.Instance.Legends.FirstOrDefault(s => s.ElementId == elementId);
                            if (vm != null)
                            {
                                index = RevitStateViewModel.Instance.Legends.IndexOf(vm);
                                RevitStateViewModel.Instance.Legends.Remove(vm);
                            }

                            RevitStateViewModel.Instance.Legends.Insert(index, addModInfo.Item2);
                        }
                        else
                        {
                            //Views
                            var vm = RevitStateViewModel.Instance.Views.FirstOrDefault(s => s.ElementId == elementId);
                            if (vm != null)
                            {
                                index = RevitStateViewModel.Instance.Views.IndexOf(vm);
                                RevitStateViewModel.Instance.Views.Remove(vm);
                            }

                            RevitStateViewModel.Instance.Views.Insert(index, addModInfo.Item2);

                        }

                        


                    }
                    else if (revitAPIBuiltInCategoryToSearchFor == EnumToIntConverter.SchedulesCategoryEnum) //Schedules
                    {
                        var vm = RevitStateViewModel.Instance.Schedules.FirstOrDefault(s => s.ElementId == elementId);
                        if (vm != null)
                        {
                            index = RevitStateViewModel.Instance.Schedules.IndexOf(vm);
                            RevitStateViewModel.Instance.Schedules.Remove(vm);
                        }

                        RevitStateViewModel.Instance.Schedules.Insert(index, addModInfo.Item2);
                    }
                    else if (revitAPIBuiltInCategoryToSearchFor == EnumToIntConverter.SheetCategoryEnum) //Sheets
                    {
                        var vm = RevitStateViewModel.Instance.Sheets.FirstOrDefault(s => s.ElementId == elementId);
                        if (vm != null)
                        {
                            index = RevitStateViewModel.Instance.Sheets.IndexOf(vm);
                            RevitStateViewModel.Instance.Sheets.Remove(vm);
                        }

                        RevitStateViewModel.Instance.Sheets.Insert(index, addModInfo.Item2);

                    }
                    else if (revitAPIBuiltInCategoryToSearchFor == EnumToIntConverter.TitleBlockCategoryEnum) //TitleBlocks
                    {
                        var vm = RevitStateViewModel.Instance.TitleBlocks.FirstOrDefault(s => s.ElementId == elementId);
                        if (vm != null)
                        {
                            index = RevitStateViewModel.Instance.TitleBlocks.IndexOf(vm);
                            RevitStateViewModel.Instance.TitleBlocks.Remove(vm);
                        }

                        RevitStateViewModel.Instance.TitleBlocks.Insert(index, addModInfo.Item2);

                    }
                    else if (revitAPIBuiltInCategoryToSearchFor == EnumToIntConverter.DimensionCategoryEnum) //Dimensions
                    {
                        var vm = RevitStateViewModel.Instance.DimensionTypes.FirstOrDefault(s => s.ElementId == elementId);
                        if (vm != null)
                        {
                            index = RevitStateViewModel.Instance.DimensionTypes.IndexOf(vm);
                            RevitStateViewModel.Instance.DimensionTypes.Remove(vm);
                        }

                        RevitStateViewModel.Instance.DimensionTypes.Insert(index, addModInfo.Item2);

                    }
                    else if (revitAPIBuiltInCategoryToSearchFor == EnumToIntConverter.ViewFamilyTypeEnum) //ViewTypes
                    {
                        var vm = RevitStateViewModel.Instance.ViewFamilyTypes.FirstOrDefault(s => s.ElementId == elementId);
                        if (vm != null)
                        {
                            index = RevitStateViewModel.Instance.ViewFamilyTypes.IndexOf(vm);
                            RevitStateViewModel.Instance.ViewFamilyTypes.Remove(vm);
                        }

                        RevitStateViewModel.Instance.ViewFamilyTypes.Insert(index, addModInfo.Item2);
                    }
                    else if (revitAPIBuiltInCategoryToSearchFor == EnumToIntConverter.ViewportTypeEnum) //Viewport
                    {
                        var vm = RevitStateViewModel.Instance.ViewportTypes.FirstOrDefault(s => s.ElementId == elementId);
                        if (vm != null)
                        {
                            index = RevitStateViewModel.Instance.ViewportTypes.IndexOf(vm);
                            RevitStateViewModel.Instance.ViewportTypes.Remove(vm);
                        }

                        RevitStateViewModel.Instance.ViewportTypes.Insert(index, addModInfo.Item2);
                    }

                }

            }

            //Removes the element
            if(addModInfo.Item1 == false && addModInfo.Item2 == null && addModInfo.Item3 == 0)
            {
                // Delete mode checks the collections in this fixed order and removes the element
                // only from the first one holding its id. The order is Levels, ScopeBoxes, Rooms,
                // DimensionTypes, Views, Sheets, ViewTemplates, ViewFamilyTypes, Schedules and
                // Legends.
                if (RevitStateViewModel.Instance.Levels.Any(x => x.ElementId.Equals(elementId)))
                    RevitStateViewModel.Instance.Levels.Remove(RevitStateViewModel.Instance.Levels.FirstOrDefault(x => x.ElementId.Equals(elementId)));
                else if (RevitStateViewModel.Instance.ScopeBoxes.Any(x => x.ElementId.Equals(elementId)))
                    RevitStateViewModel.Instance.ScopeBoxes.Remove(RevitStateViewModel.Instance.ScopeBoxes.FirstOrDefault(x => x.ElementId.Equals(elementId)));
                else if (RevitStateViewModel.Instance.Rooms.Any(x => x.ElementId.Equals(elementId)))
                    RevitStateViewModel.Instance.Rooms.Remove(RevitStateViewModel.Instance.Rooms.FirstOrDefault(x => x.ElementId.Equals(elementId)));
                else if (RevitStateViewModel.Instance.DimensionTypes.Any(x => x.ElementId.Equals(elementId)))
                    RevitStateViewModel.Instance.DimensionTypes.Remove(RevitStateViewModel.Instance.DimensionTypes.FirstOrDefault(x => x.ElementId.Equals(elementId)));
                else if (RevitStateViewModel.Instance.Views.Any(x => x.ElementId.Equals(elementId)))
                    RevitStateViewModel.Instance.Views.Remove(RevitStateViewModel.Instance.Views.FirstOrDefault(x => x.ElementId.Equals(elementId)));
                else if (RevitStateViewModel.Instance.Sheets.Any(x => x.ElementId.Equals(elementId)))
                    RevitStateViewModel.Instance.Sheets.Remove(RevitStateViewModel.Instance.Sheets.FirstOrDefault(x => x.ElementId.Equals(elementId)));
                else if (RevitStateViewModel.Instance.ViewTemplates.Any(x => x.ElementId.Equals(elementId))) 
                    RevitStateViewModel.Instance.ViewTemplates.Remove(RevitStateViewModel.Instance.ViewTemplates.FirstOrDefault(x => x.ElementId.Equals(elementId)));
                else if (RevitStateViewModel.Instance.ViewFamilyTypes.Any(x => x.ElementId.Equals(elementId))) 
                    RevitStateViewModel.Instance.ViewFamilyTypes.Remove(RevitStateViewModel.Instance.ViewFamilyTypes.FirstOrDefault(x => x.ElementId.Equals(elementId)));
                else if (RevitStateViewModel.Instance.Schedules.Any(x => x.ElementId.Equals(elementId))) 
                    RevitStateViewModel.Instance.Schedules.Remove(RevitStateViewModel.Instance.Schedules.FirstOrDefault(x => x.ElementId.Equals(elementId)));
                else if (RevitStateViewModel.Instance.Legends.Any(x => x.ElementId.Equals(elementId)))
                    RevitStateViewModel.Instance.Legends.Remove(RevitStateViewModel.Instance.Legends.FirstOrDefault(x => x.ElementId.Equals(elementId))); 
            }
        }
    }


}
