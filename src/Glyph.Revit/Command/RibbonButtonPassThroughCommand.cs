/*
 * Handles a click on a task button placed on the Revit ribbon. Execute runs startup, checks the
 * user and, while the main Glyph window is open, refuses family documents before calling RunTask.
 * RunTask makes sure the analytics poster and the project's Glyph items are loaded, then finds the
 * task whose id matches the clicked button's TaskGuid and builds its view model, which refills
 * shared RevitStateViewModel collections for that task. Dimension and Tag tasks then run at once
 * against the active view through TaskBundleExecuteHelper, while every other action opens a
 * selection window instead. RunTask posts its failures to analytics and rethrows them to Execute,
 * which posts again and still reports Succeeded.
 */
#region usings

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalveZo.Glyph.Analytics;
using RalveZo.Glyph.Analytics.Enum;
using RalveZo.Glyph.Analytics.Helper;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.CommandSettings.Dimensions;
using RalveZo.Glyph.Model.CommandSettings.Tags;
using RalveZo.Glyph.Model.CommandSettings.Views;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Model.Task;
using RalveZo.Glyph.Revit;
using RalveZo.Glyph.Revit.Commands;
using RalveZo.Glyph.Revit.Convert.UI;
using RalveZo.Glyph.Revit.Convert.Units;
using RalveZo.Glyph.Revit.Core.Commands;
using RalveZo.Glyph.Revit.Revit.RevitBlazorConnectors;
using RalveZo.Glyph.Revit.RibbonManagement;
using RalveZo.Glyph.Revit.State;
using RalveZo.Glyph.UI;
using RalveZo.Glyph.UI.RibbonTaskButtons;
using RalveZo.Glyph.UI.Tasks;
using RalveZo.Glyph.UI.ViewModel;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.Revit.Views;
using RalveZo.Glyph.UI.ViewModel.State;
using RalveZo.Revit.Application;
using RalveZo.Revit.CommandQueue;

#endregion

namespace RalveZo.Glyph.Core.RibbonManagement
{
    using ViewType = Autodesk.Revit.DB.ViewType;

    /// <summary>
    /// Manual mode means Revit opens no transaction around this command, so any model change made
    /// downstream has to start its own transaction.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class RibbonButtonPassThroughCommand : EvolveRevitCommand
    {
        public override string IconPath => "RalveZo.Glyph.Revit.Resources.ChaosGlyph128.png";

        /// <summary>
        /// Assigned by RunTask from the clicked ribbon button's TaskCommand; it stays null until
        /// RunTask gets past the RibbonButtonClicked check.
        /// </summary>
        public GlyphExternalCommand GlyphExternalCommand { get; set; }

        /// <summary>
        /// Captured in Execute from the active UI document; RunTask and the view model builders
        /// read it, so Execute has to set it before RunTask runs.
        /// </summary>
        private Document document { get; set; }

        /// <summary>
        /// Returns Cancelled only when user verification fails. Every other path returns Succeeded,
        /// including the family-document refusal and both exception handlers, so Revit never
        /// receives Failed from this command.
        /// </summary>
        public override Result Execute(UIApplication uiapp)
        {
            try
            {
                // Startup runs on every click, before the user check and before any shared state
                // is read.
                GlyphStartup.Initialize( uiapp );
                var userVerified = RevitState.VerifyUser();
                if ( !userVerified )
                {
                    return Result.Cancelled;
                }

                document = uiapp.ActiveUIDocument.Document;
                // The family-document check only happens while the main Glyph window is open; with
                // it closed, control goes straight to RunTask.
                if ( IsMainWindowOpen() )
                {
                    // This tests RevitState.Document, which RunTask assigns only on first load,
                    // not the document captured just above. The property pattern is false when
                    // RevitState.Document is null, so a null document also falls through to
                    // RunTask.
                    if ( RevitState.Document is { IsFamilyDocument: true } )
                    {
                        RevitBlazorRevitSide.OpenSnackBar( "Glyph cannot be used in a family document.",
                            ReportType.Notification );
                        // Succeeded rather than Cancelled after the snackbar, so Revit shows
                        // nothing further.
                        return Result.Succeeded;
                    }
                }

                RunTask();
                return Result.Succeeded;
            }
            catch ( GlyphException glyphdException )
            {
                // GetErrorCommandMessage builds its text from the latest task log note plus a
                // fixed hint, not from the exception message passed to it.
                var glyphTaskViewModel =
                    new RibbonButtonWindowViewModel( "TASK WARNING",
                        GetErrorCommandMessage( glyphdException.Message ) );
                // Message and stack trace are joined under a prefix string of their own, different
                // from those used by the other catch sites, and cut down by TrimErrorAndGetLine
                // before posting as ErrorGlyph.
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent( EventName.ErrorGlyph.ToString() ,
                    AnalyticsEventStatus.Failed ,
                    new[]
                    {
                        new AnalyticsEventParam( EventProperty.details.ToString() ,
                            AnalyticsHelper.TrimErrorAndGetLine( "30a3h:" + glyphdException.Message +
                                                                 glyphdException.StackTrace ) )
                    } ,
                    true ,
                    false );
                // A GlyphException still ends as Succeeded, so Revit raises no failure message of
                // its own.
                return Result.Succeeded;
            }
            catch ( Exception e )
            {
                // Any non-Glyph exception, including the ones RunTask rethrows, is posted as
                // ErrorException under yet another prefix.
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent( EventName.ErrorException.ToString() ,
                    AnalyticsEventStatus.Failed ,
                    new[]
                    {
                        new AnalyticsEventParam( EventProperty.details.ToString() ,
                            AnalyticsHelper.TrimErrorAndGetLine( "30a3c:" + e.Message + e.StackTrace ) )
                    } ,
                    true ,
                    false );
                // The full message and stack trace go to the user in a Revit task dialog.
                TaskDialog.Show( "Error in RibbonButtonPassThroughCommand method" , e.Message + e.StackTrace );
                return Result.Succeeded;
            }
        }

        // Apart from Execute and RunTask, so that they load where WPF does not (the Revit stand-in).
        private static bool IsMainWindowOpen() => MainWindow.IsOpen;

        /// <summary>
        /// Defers RunTask by enqueuing it for the main thread through RevitExecutionQueue instead
        /// of calling it directly; both handlers rethrow whatever the enqueue call raises.
        /// </summary>
        private void OnVerified()
        {
            try
            {
                RevitExecutionQueue.Enqueue( RunTask , ThreadRouter.Main );
            }
            catch ( GlyphException glyphException )
            {
                throw glyphException;
            }
            catch ( Exception e )
            {
                throw e;
            }
        }

        /// <summary>
        /// Main pipeline for one click. It needs document set by Execute and
        /// RevitState.RibbonButtonClicked set before the call. Only Dimension and Tag tasks execute
        /// here; other actions hand off to the selection window, and several cases (no click,
        /// unsupported view, too few element units) return with no message.
        /// </summary>
        public void RunTask()
        {
            try
            {
                // First step, before analytics or any Glyph state is touched.
                OpenUICommand.CheckAnalyticsAndEULAAccepted();

                // The poster is created lazily once and kept on GlyphState, so later clicks reuse
                // it; the catch blocks here and in Execute post through it.
                if ( GlyphState.Instance.AppAnalytics == null )
                {
                    // The version reported is that of the assembly this command lives in.
                    var appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    // Besides the ids from GlyphExtApp and two fixed id strings, it sends the
                    // Revit version number in upper case, its build, its language and the license
                    // status, which becomes null when LicenseManager or its License is null.
                    GlyphState.Instance.AppAnalytics = new RevitAnalyticsPoster(
                        GlyphExtApp.AnalyticsMeasurementId,
                        GlyphExtApp.AnalyticsApiSecrect,
                        "Glyph",
                        appVersion,
                        "client id",
                        "user id",
                        RevitState.UiApplication.Application.VersionNumber.ToUpper(),
                        RevitState.UiApplication.Application.VersionBuild.ToString(),
                        RevitState.UiApplication.Application.Language.ToString(),
                        RevitState.LicenseManager?.License?.Status.ToString()
                    );
                }

                // Without a recorded click there is no task id to look up, so the method returns
                // quietly.
                if ( RevitState.RibbonButtonClicked == null )
                {
                    return;
                }

                GlyphExternalCommand = RevitState.RibbonButtonClicked.TaskCommand;

                // Items load only when GlyphItemList is null, that is on the first run. Later
                // clicks reuse the document, language, unit setting and items captured then, even
                // if another document has become active.
                if ( RevitState.GlyphItemList == null )
                {
                    // RevitState.Document has to be set first, because the unit conversion and the
                    // item load below both read it.
                    RevitState.Document = document;
                    GlyphState.Instance.Language =
                        LanguageRevitConverter.ConvertRevitLanguageToGlyphLanguage(
                            RevitState.UiApplication.Application.Language );
                    GlyphState.Instance.RevitGlyphUnit =
                        RevitDisplayUnitConverter.ConvertRevitUnitsToGlyphRevitUnits(
                            RevitState.Document.DisplayUnitSystem );
                    // Reads the project's stored Glyph items, which hold the task list that
                    // GetGlyphTask searches.
                    RevitState.GlyphItemList = DocumentStateManager.CreateOrLoadGlyphItems( RevitState.Document );
                }

                // Looks up the task whose GlyphItemId equals the clicked button's TaskGuid.
                var glyphTask = GetGlyphTask();
                // No matching task in the loaded items: the button for that TaskGuid is hidden, if
                // a wrapper for it exists, and the user is told it will be removed.
                if ( glyphTask == null )
                {
                    var ribbonButtonTaskWrapper =
                        RevitState.RibbonButtonsTaskWrappers.FirstOrDefault( x =>
                            x.TaskGuid.Equals( RevitState.RibbonButtonClicked.TaskGuid ) );
                    if ( ribbonButtonTaskWrapper != null )
                    {
                        RibbonButtonTaskWrapper.HideRibbonTaskWrapper( ribbonButtonTaskWrapper );
                    }

                    TaskDialog.Show( "Running Task" ,
                        "Task was added to the ribbon (using the star button) but tasks were not saved to the project. Task button will be removed." );
                    return;
                }

                // Refills the shared element and category lists for this task and then registers
                // it with ItemInventoryControlViewModel; a null result is handled the same way as
                // a missing task.
                var glyphTaskViewModel = CreateGlyphTaskViewModelForRibbonButton( document , glyphTask );

                if ( glyphTaskViewModel == null )
                {
                    var ribbonButtonTaskWrapper =
                        RevitState.RibbonButtonsTaskWrappers.FirstOrDefault( x =>
                            x.TaskGuid.Equals( RevitState.RibbonButtonClicked.TaskGuid ) );
                    if ( ribbonButtonTaskWrapper != null )
                    {
                        RibbonButtonTaskWrapper.HideRibbonTaskWrapper( ribbonButtonTaskWrapper );
                    }

                    // Unlike the missing-task case above, this one also posts an ErrorGlyph
                    // analytics event with a fixed detail text.
                    GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent( EventName.ErrorGlyph.ToString() ,
                        AnalyticsEventStatus.Failed ,
                        new[]
                        {
                            new AnalyticsEventParam( EventProperty.details.ToString() ,
                                AnalyticsHelper.TrimErrorAndGetLine( "39da3:Getting task failed" ) )
                        } ,
                        true ,
                        false );
                    TaskDialog.Show( "Running Task" ,
                        "Task was added to the ribbon (using the star button) but tasks were not saved to the project. Task button will be removed." );
                    return;
                }

                // Built in a fixed order: the active view comes first, then one entry for each
                // selection list that allows category change.
                var glyphElementUnitList = new List<GlyphElementUnit>();
                GlyphGroupElementUnits glyphGroupElementUnits = null;
                // Only Dimension and Tag run straight from the ribbon; every other action falls to
                // the else branch and opens the selection window.
                if ( glyphTask.Action == ItemAction.Dimension || glyphTask.Action == ItemAction.Tag )
                {
                    var activeView = RevitState.Document.ActiveView;

                    // Schedules, reports, 3D, detail, legend, walkthrough, system browser,
                    // internal and undefined views end the task quietly, with no message to the
                    // user.
                    if ( activeView.ViewType is ViewType.ColumnSchedule or ViewType.CostReport or ViewType.Detail
                        or ViewType.Internal or ViewType.Legend or ViewType.LoadsReport or ViewType.PanelSchedule
                        or ViewType.PresureLossReport or ViewType.Schedule or ViewType.ThreeD
                        or ViewType.Walkthrough or ViewType.SystemBrowser or ViewType.Undefined )
                    {
                        return;
                    }

                    // Index 0 of the unit list always holds the active view's UniqueId.
                    var view = new GlyphElementUnit { InputUniqueIds = new List<string> { activeView.UniqueId } };
                    glyphElementUnitList.Add(view);

                    foreach ( var elementSelectionList in glyphTask.ElementSelectionLists )
                    {
                        // Lists that don't allow category change add nothing; the ones that do
                        // take their element ids from the list's own filter set rather than from a
                        // user selection.
                        if ( elementSelectionList.AllowCategoryChange )
                        {
                            var glyphElements = new GlyphElementUnit
                            {
                                InputUniqueIds = RibbonButtonTaskHelper.GetElementsBasedOnGlyphFilterSet(
                                    elementSelectionList )
                            };
                            glyphElementUnitList.Add( glyphElements );
                        }
                    }

                    // A count below 2 means only the view entry exists. Example: a Tag task whose
                    // selection lists all have AllowCategoryChange false leaves the count at 1 and
                    // returns quietly, while a Dimension task carries on with the view alone.
                    if ( glyphTask.Action == ItemAction.Tag && glyphElementUnitList.Count < 2 ) return;

                    // Group units come from the task's dimension group lists and are worked out
                    // for both Dimension and Tag tasks.
                    glyphGroupElementUnits =
                        TaskBundleExecuteHelper.GetGlyphElementUnitsFromDimensionGroupLists(
                            glyphTask );
                }
                else
                {
                    // The selection window is refused while the main Glyph UI is open; the user
                    // gets a snackbar instead.
                    if ( IsMainWindowOpen() )
                    {
                        RevitBlazorRevitSide.OpenSnackBar( "Please close the main Glyph UI before running this task." ,
                            ReportType.Notification );
                        return;
                    }

                    // Opens the window and returns; the task is not executed on this path.
                    OpenSelectionWindowUI( document , glyphTaskViewModel );
                    return;
                }

                // taskSettings is the task's own settings object, so the changes below alter the
                // settings the task carries, not a separate copy.
                var taskSettings = glyphTask.Settings;

                // For dimension-by-category settings, the selection mode picked in the task view
                // model is copied across. ByLine also turns off auto collision on the first
                // DimensionCategorySetting in the list.
                if ( taskSettings is DimensionViewByCategorySettings dimensionViewByCategorySettings )
                {
                    dimensionViewByCategorySettings.SelectionMode = glyphTaskViewModel.SelectionModeSelected;
                    if ( glyphTaskViewModel.SelectionModeSelected == SelectionModeEnum.ByLine )
                    {
                        var first = dimensionViewByCategorySettings.DimensionCategoryOrGroupSettings.OfType<DimensionCategorySetting>()
                            .FirstOrDefault();
                        first.AutoCollisionSelected = false;
                    }
                }

                // Runs the task with the element units, group units and a progress callback that
                // receives int values.
                var results = TaskBundleExecuteHelper.ExecuteCommandBasedOnGlyphTask(
                    glyphTask , taskSettings ,
                    glyphElementUnitList , glyphGroupElementUnits ,
                    UpdateProgressBar );
                var taskResultsWindow =
                    new RibbonButtonWindowViewModel( "TASK COMPLETED" , "Task Ran Successfully." );
            }
            catch ( GlyphException glyphdException )
            {
                // After posting, the exception goes back up to Execute, whose own handler posts a
                // second event under its own prefix and then returns Succeeded.
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent( EventName.ErrorGlyph.ToString() ,
                    AnalyticsEventStatus.Failed ,
                    new[]
                    {
                        new AnalyticsEventParam( EventProperty.details.ToString() ,
                            AnalyticsHelper.TrimErrorAndGetLine( "39da1:" + glyphdException.Message +
                                                                 glyphdException.StackTrace ) )
                    } ,
                    true ,
                    false );
                throw glyphdException;
            }
            catch ( Exception e )
            {
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent( EventName.ErrorException.ToString() ,
                    AnalyticsEventStatus.Failed ,
                    new[]
                    {
                        new AnalyticsEventParam( EventProperty.details.ToString() ,
                            AnalyticsHelper.TrimErrorAndGetLine( "39da2:" + e.Message + e.StackTrace ) )
                    } ,
                    true ,
                    false );
                throw e;
            }
        }

        /// <summary>
        /// Progress callback handed to ExecuteCommandBasedOnGlyphTask; it takes the int value and
        /// does nothing with it.
        /// </summary>
        private void UpdateProgressBar(int obj)
        {
        }

        /// <summary>
        /// Returns the first task whose GlyphItemId equals the clicked TaskGuid, or null when no
        /// items are loaded or nothing matches. The second lookup uses the same predicate as the
        /// first, so it returns the same task.
        /// </summary>
        private GlyphTask GetGlyphTask()
        {
            var glyphTask = RevitState.GlyphItemList?.Tasks
                .FirstOrDefault( x => x.GlyphItemId.Equals( RevitState.RibbonButtonClicked.TaskGuid ) );
            if ( RevitState.GlyphItemList != null &&
                glyphTask != null )
            {
                var glyphTaskResult =
                    RevitState.GlyphItemList.Tasks.FirstOrDefault( x =>
                        x.GlyphItemId.Equals( RevitState.RibbonButtonClicked.TaskGuid ) );
                return glyphTaskResult;
            }

            return null;
        }

        /// <summary>
        /// Takes the last entry of GlyphLogger.TaskLogs and the Notes of the last item in its value
        /// list, or an empty string when that list is null or its last item is null, then appends a
        /// line break and a fixed hint. The parameter is not part of the text. Example: a last note
        /// of "No walls found" gives "No walls found " followed by a new line and the hint.
        /// </summary>
        public static string GetErrorCommandMessage(string glyphdExceptionMessage)
        {
            var taskLog  = GlyphLogger.TaskLogs.LastOrDefault();
            var message = taskLog.Value?.LastOrDefault() == null ? "" : taskLog.Value.LastOrDefault().Notes;
            return message + " " + Environment.NewLine + " Possible Solutions: Open Glyph UI or change active view.";
        }
        

        /// <summary>
        /// Records the add-in version and the project title (from doc.Title) in shared state, then
        /// opens the selection window owned by Revit's main window handle, with
        /// OnGlyphUICloseButton as the close callback. Any exception while opening is caught and
        /// dropped, so the caller gets no signal.
        /// </summary>
        public void OpenSelectionWindowUI(Document doc, GlyphTaskViewModel glyphTaskViewModel)
        {
            try
            {
                GlyphState.Instance.AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                RevitStateViewModel.Instance.CurrentProjectName = doc.Title;
                RibbonButtonSelectionWindow.OpenUI(Process.GetCurrentProcess().MainWindowHandle,
                    OnGlyphUICloseButton, glyphTaskViewModel);
            }
            catch ( Exception )
            {
            }
        }

        /// <summary>
        /// Close callback for the selection window; it only sets a shared flag on GlyphState for
        /// other code to read, and any exception is discarded.
        /// </summary>
        private void OnGlyphUICloseButton()
        {
            try
            {
                GlyphState.Instance.CloseButtonClicked = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// The order matters: the selection lists and the settings lists are filled before
        /// AddGlyphTask, so the task view model is built over lists that are already current.
        /// </summary>
        private GlyphTaskViewModel CreateGlyphTaskViewModelForRibbonButton(Document doc , GlyphTask glyphTask)
        {
            CreateCategoryViewModelBasedOnGlyphTaskForSelection( glyphTask );
            CreateElementViewModelsBasedOnGlyphTaskForSettings( doc , glyphTask );
            return ItemInventoryControlViewModel.Instance.AddGlyphTask( glyphTask );
        }

        /// <summary>
        /// ProjectElement is checked first (Level, ScopeBox, Room) and Action only after that, and
        /// the branches exclude each other, so a Room task with a Dimension action gets the room
        /// lists only. In each branch a category is added only if no category with that id exists
        /// yet, so repeated clicks add no duplicates, and each element list is cleared and rebuilt
        /// from the current document, with every item also added to GlyphRegistry.
        /// </summary>
        private void CreateCategoryViewModelBasedOnGlyphTaskForSelection(GlyphTask glyphTask)
        {
            if ( glyphTask.ProjectElement.Equals( TaskObject.Level ) )
            {
                if ( !RevitStateViewModel.Instance.Categories
                    .Any( x => x.ElementId.Equals( (int)BuiltInCategory.OST_Levels ) ) )
                {
                    RevitStateViewModel.Instance.Categories.Add( new CategoryViewModel( "Level" ,
                        (int)BuiltInCategory.OST_Levels ) );
                }

                RevitStateViewModel.Instance.Levels.Clear();
                foreach ( var levelViewModel in RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<LevelViewModel>() )
                {
                    GlyphRegistry.Instance.AddElementToListAndRegistry( levelViewModel ,
                        RevitStateViewModel.Instance.Levels );
                }
            }
            else if ( glyphTask.ProjectElement.Equals( TaskObject.ScopeBox ) )
            {
                // Scope box tasks also need the level category and the level list, so the level
                // steps are repeated here before the scope box ones.
                if ( !RevitStateViewModel.Instance.Categories
                    .Any( x => x.ElementId.Equals( (int)BuiltInCategory.OST_Levels ) ) )
                {
                    RevitStateViewModel.Instance.Categories.Add( new CategoryViewModel( "Level" ,
                        (int)BuiltInCategory.OST_Levels ) );
                }

                RevitStateViewModel.Instance.Levels.Clear();
                foreach ( var levelViewModel in RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<LevelViewModel>() )
                {
                    GlyphRegistry.Instance.AddElementToListAndRegistry( levelViewModel ,
                        RevitStateViewModel.Instance.Levels );
                }

                if ( !RevitStateViewModel.Instance.Categories.Any( x =>
                        x.ElementId.Equals( EnumToIntConverter.ScopeBoxCategoryEnum ) ) )
                {
                    RevitStateViewModel.Instance.Categories.Add( new CategoryViewModel( "Scope Box" ,
                        EnumToIntConverter.ScopeBoxCategoryEnum ) );
                }

                RevitStateViewModel.Instance.ScopeBoxes.Clear();
                foreach ( var scopeBoxViewModel in RevitViewModelBuilder
                    .BuildViewModelsFromCurrentDocument<ScopeBoxViewModel>() )
                {
                    GlyphRegistry.Instance.AddElementToListAndRegistry( scopeBoxViewModel ,
                        RevitStateViewModel.Instance.ScopeBoxes );
                }
            }
            else if ( glyphTask.ProjectElement.Equals( TaskObject.Room ) )
            {
                // Room tasks rebuild only the Rooms list and add the Rooms category when it is
                // missing.
                if ( !RevitStateViewModel.Instance.Categories.Any( x =>
                        x.ElementId.Equals( EnumToIntConverter.RoomCategoryEnum ) ) )
                {
                    RevitStateViewModel.Instance.Categories.Add( new CategoryViewModel( "Rooms" ,
                        EnumToIntConverter.RoomCategoryEnum ) );
                }

                RevitStateViewModel.Instance.Rooms.Clear();
                foreach ( var roomViewModel in RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<RoomViewModel>() )
                {
                    GlyphRegistry.Instance.AddElementToListAndRegistry( roomViewModel ,
                        RevitStateViewModel.Instance.Rooms );
                }
            }
            else if ( glyphTask.Action == ItemAction.Dimension || glyphTask.Action == ItemAction.Tag )
            {
                // For Dimension and Tag, an action object of View loads the views; any other
                // action object loads the sheets.
                if ( glyphTask.ActionObject == TaskObject.View )
                {
                    if ( !RevitStateViewModel.Instance.Categories.Any( x =>
                            x.ElementId.Equals( EnumToIntConverter.ViewCategoryEnum ) ) )
                    {
                        RevitStateViewModel.Instance.Categories.Add( new CategoryViewModel( "Views" ,
                            EnumToIntConverter.ViewCategoryEnum ) );
                    }

                    RevitStateViewModel.Instance.Views.Clear();
                    foreach ( var viewViewModel in RevitViewModelBuilder
                        .BuildViewModelsFromCurrentDocument<RevitViewViewModel>() )
                    {
                        GlyphRegistry.Instance.AddElementToListAndRegistry( viewViewModel ,
                            RevitStateViewModel.Instance.Views );
                    }
                }
                else
                {
                    if ( !RevitStateViewModel.Instance.Categories.Any( x =>
                            x.ElementId.Equals( EnumToIntConverter.SheetCategoryEnum ) ) )
                    {
                        RevitStateViewModel.Instance.Categories.Add( new CategoryViewModel( "Sheets" ,
                            EnumToIntConverter.SheetCategoryEnum ) );
                    }

                    RevitStateViewModel.Instance.Sheets.Clear();
                    foreach ( var viewViewModel in RevitViewModelBuilder
                        .BuildViewModelsFromCurrentDocument<SheetViewModel>() )
                    {
                        GlyphRegistry.Instance.AddElementToListAndRegistry( viewViewModel ,
                            RevitStateViewModel.Instance.Sheets );
                    }
                }
            }
            else if ( glyphTask.Action == ItemAction.Place )
            {
                // Place tasks need both lists, views as the candidates and sheets as the targets,
                // so both categories are ensured and both lists rebuilt.
                if ( !RevitStateViewModel.Instance.Categories.Any( x =>
                        x.ElementId.Equals( EnumToIntConverter.ViewCategoryEnum ) ) )
                {
                    RevitStateViewModel.Instance.Categories.Add( new CategoryViewModel( "Views" ,
                        EnumToIntConverter.ViewCategoryEnum ) );
                }

                RevitStateViewModel.Instance.Views.Clear();
                foreach ( var viewViewModel in RevitViewModelBuilder
                    .BuildViewModelsFromCurrentDocument<RevitViewViewModel>() )
                {
                    GlyphRegistry.Instance.AddElementToListAndRegistry( viewViewModel ,
                        RevitStateViewModel.Instance.Views );
                }

                if ( !RevitStateViewModel.Instance.Categories.Any( x =>
                        x.ElementId.Equals( EnumToIntConverter.SheetCategoryEnum ) ) )
                {
                    RevitStateViewModel.Instance.Categories.Add( new CategoryViewModel( "Sheets" ,
                        EnumToIntConverter.SheetCategoryEnum ) );
                }

                RevitStateViewModel.Instance.Sheets.Clear();
                foreach ( var viewViewModel in RevitViewModelBuilder
                           .BuildViewModelsFromCurrentDocument<SheetViewModel>() )
                {
                    GlyphRegistry.Instance.AddElementToListAndRegistry( viewViewModel ,
                        RevitStateViewModel.Instance.Sheets );
                }
            }
        }

        /// <summary>
        /// Switches on Action, and the when guards make Create count only for View and Sheet action
        /// objects; a Create task with any other action object falls to default.
        /// </summary>
        private void CreateElementViewModelsBasedOnGlyphTaskForSettings(Document doc , GlyphTask glyphTask)
        {
            switch ( glyphTask.Action )
            {
                // View creation needs the view family types and view templates rebuilt from the
                // document before its settings view model is built.
                case ItemAction.Create when glyphTask.ActionObject == TaskObject.View:
                {
                    RevitStateViewModel.Instance.ViewFamilyTypes.Clear();

                    foreach ( var viewFamilyTypeViewModel in RevitViewModelBuilder
                        .BuildViewModelsFromCurrentDocument<ViewFamilyTypeViewModel>() )
                    {
                        GlyphRegistry.Instance.AddElementToListAndRegistry( viewFamilyTypeViewModel ,
                            RevitStateViewModel.Instance.ViewFamilyTypes );
                    }

                    RevitStateViewModel.Instance.ViewTemplates.Clear();
                    foreach ( var viewTemplateViewModel in RevitViewModelBuilder
                        .BuildViewModelsFromCurrentDocument<ViewTemplateViewModel>() )
                    {
                        GlyphRegistry.Instance.AddElementToListAndRegistry( viewTemplateViewModel ,
                            RevitStateViewModel.Instance.ViewTemplates );
                    }

                    // A Category project element adds the Walls category when it is missing.
                    if ( glyphTask.ProjectElement == TaskObject.Category )
                    {
                        if ( !RevitStateViewModel.Instance.Categories.Any( x =>
                                x.ElementId.Equals( (int)BuiltInCategory.OST_Walls ) ) )
                        {
                            RevitStateViewModel.Instance.Categories.Add( new CategoryViewModel( "Walls" ,
                                (int)BuiltInCategory.OST_Walls ) );
                        }
                    }

                    // Every view creation entry marked MakeView whose mode is not Independent
                    // takes the active view's UniqueId as its parent. Example: an entry with
                    // MakeView true in a non-Independent mode, run from a floor plan, gets that
                    // plan's UniqueId; Independent entries keep their stored parent.
                    if ( glyphTask.ProjectElement == TaskObject.View )
                    {
                        if ( glyphTask.Settings is ViewCreationSettings viewCreationSettings )
                        {
                            foreach ( var viewCreationSetting in viewCreationSettings
                                .AllViewCreationSettings )
                            {
                                if ( viewCreationSetting.MakeView &&
                                    viewCreationSetting.CreationModeSelected != ViewCreationMode.Independent )
                                {
                                    viewCreationSetting.ParentViewIdSelected = doc.ActiveView.UniqueId;
                                }
                            }
                        }
                    }

                    break;
                }
                // Sheet creation rebuilds the title block list and, like view creation, adds Walls
                // for a Category project element.
                case ItemAction.Create when glyphTask.ActionObject == TaskObject.Sheet:
                {
                    RevitStateViewModel.Instance.TitleBlocks.Clear();
                    foreach ( var titleBlockViewModel in RevitViewModelBuilder
                        .BuildViewModelsFromCurrentDocument<TitleBlockTypeViewModel>() )
                    {
                        GlyphRegistry.Instance.AddElementToListAndRegistry( titleBlockViewModel ,
                            RevitStateViewModel.Instance.TitleBlocks );
                    }

                    if ( glyphTask.ProjectElement == TaskObject.Category )
                    {
                        if ( !RevitStateViewModel.Instance.Categories.Any( x =>
                                x.ElementId.Equals( (int)BuiltInCategory.OST_Walls ) ) )
                        {
                            RevitStateViewModel.Instance.Categories.Add( new CategoryViewModel( "Walls" ,
                                (int)BuiltInCategory.OST_Walls ) );
                        }
                    }

                    break;
                }
                // Place tasks only need the viewport types here; the views and sheets were filled
                // by the selection step.
                case ItemAction.Place:
                {
                    RevitStateViewModel.Instance.ViewportTypes.Clear();
                    foreach ( var viewportTypeViewModel in RevitViewModelBuilder
                        .BuildViewModelsFromCurrentDocument<ViewportTypeViewModel>() )
                    {
                        GlyphRegistry.Instance.AddElementToListAndRegistry( viewportTypeViewModel ,
                            RevitStateViewModel.Instance.ViewportTypes );
                    }

                    break;
                }
                // Dimension tasks rebuild the list of dimension types from the document.
                case ItemAction.Dimension:
                {
                    RevitStateViewModel.Instance.DimensionTypes.Clear();
                    foreach ( var dimensionTypeViewModel in RevitViewModelBuilder
                        .BuildViewModelsFromCurrentDocument<DimensionTypeViewModel>() )
                    {
                        GlyphRegistry.Instance.AddElementToListAndRegistry( dimensionTypeViewModel ,
                            RevitStateViewModel.Instance.DimensionTypes );
                    }

                    break;
                }
                case ItemAction.Tag:
                    // Tag settings are handled in their own method, which acts only on
                    // TagCreationSettings.
                    CreateRevitStateGlyphTaskSettingsForTagTask( glyphTask );
                    break;
                // Besides unlisted actions, this also gets Create tasks whose action object is
                // neither View nor Sheet; only a Legend task with a Category project element
                // changes anything, by adding the Doors category.
                default:
                {
                    if ( glyphTask.ActionObject == TaskObject.Legend &&
                        glyphTask.ProjectElement == TaskObject.Category )
                    {
                        if ( !RevitStateViewModel.Instance.Categories.Any( x =>
                                x.ElementId.Equals( (int)BuiltInCategory.OST_Doors ) ) )
                        {
                            RevitStateViewModel.Instance.Categories.Add( new CategoryViewModel( "Doors" ,
                                (int)BuiltInCategory.OST_Doors ) );
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Returns at once when the task is null or its settings are not TagCreationSettings;
        /// otherwise it builds the tag category view models from the current document.
        /// </summary>
        private void CreateRevitStateGlyphTaskSettingsForTagTask(GlyphTask glyphTask)
        {
            if ( glyphTask is not { Settings: TagCreationSettings tagCreationSettings } ) return;

            var elementViewModels = RevitViewModelBuilder
                .BuildViewModelsFromCurrentDocument<TagCategoryViewModel>().ToList();
        }
    }
}
