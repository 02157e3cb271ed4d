/*
 * Revit add-in entry point that sets up shared state once, adds the Start ribbon buttons and keeps
 * a fixed pool of hidden task buttons in step with the active document. Startup stores the
 * singleton and runs GlyphStartup.Initialize, which fills RevitState and registers lazy
 * dependencies. It then subscribes to view activation, document closing and ribbon element
 * activation. On each view activation the code sets RevitState.Document, builds the fourteen task
 * buttons on first use, refreshes units and language, and reads the document's item list from
 * extensible storage JSON, falling back to defaults. Ribbon-flagged tasks are then bound to free
 * buttons. When the active document changes, the Blazor UI's items are saved and the old
 * document's buttons are hidden before the new document is loaded.
 */
using System;

using System.Linq;

using System.Windows.Threading;


using System.Reflection;

using RalveZo.Glyph.Analytics;

using RalveZo.Glyph.Analytics.Enum;

using RalveZo.Glyph.Analytics.Helper;

using RalveZo.Glyph.Core.RibbonManagement;

using RalveZo.Glyph.Core.State;

using RalveZo.Glyph.Model;

using RalveZo.Glyph.Model.Task;


using mainwindow = RalveZo.Glyph.UI.MainWindow;


using RalveZo.Glyph.Model.PremadeItems;

using RalveZo.Glyph.Model.Logger;


using RalveZo.Glyph.Model.Settings.NamingScheme;

using System.Collections.Generic;

using Autodesk.Revit.Attributes;

using Autodesk.Revit.UI;

using RalveZo.Glyph.Core.JSON;

using RalveZo.Glyph.Model.Enums;

using RalveZo.Glyph.Model.JSON;

using RalveZo.Glyph.Model.Resources;

using RalveZo.Glyph.Revit.Commands;

using RalveZo.Glyph.Revit.Convert.Units;


using RalveZo.Glyph.Revit.Revit.RevitBlazorConnectors;

using RalveZo.Glyph.Revit.State;

using RalveZo.Glyph.UI;

using RalveZo.Glyph.UI.Web2.Pages;

using RalveZo.Glyph.UI.Web2.Models;

using RalveZo.Glyph.UI.ViewModel;

using RalveZo.Revit.Application;

using RalveZo.Revit.Application.Ribbon;

using RalveZo.Revit.CommandQueue;

using RalveZo.Revit.UI;

using Autodesk.Revit.DB;

using Autodesk.Revit.UI.Events;

using Autodesk.Windows;

using Autodesk.Revit.DB.Events;

using Autodesk.Revit.DB.ExtensibleStorage;

using Newtonsoft.Json;

using RibbonButton = RalveZo.Revit.Application.Ribbon.RibbonButton;

namespace RalveZo.Glyph.Revit
{

    /// <summary>
    /// Revit add-in application class; its event handlers share state through the static RevitState
    /// and GlyphState rather than instance fields, so most of them are static.
    /// </summary>
    [Transaction(TransactionMode.Manual)]

    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.UsingCommandData)]
    // ReSharper disable once ArrangeTypeModifiers
    // ReSharper disable once InconsistentNaming
    public class GlyphExtApp : EvolveExternalApplication
    {
        /// <summary>The analytics the older UI's events go to (Analytics.TriggerEvent).</summary>
        public RalveZo.Glyph.Analytics.RevitAnalyticsPoster AppAnalytics => GlyphState.Instance.AppAnalytics;

        /// <summary>
        /// Assigned at the start of Startup, so Instance stays null until Revit has called Startup.
        /// </summary>
        private static GlyphExtApp app;
        public static GlyphExtApp Instance => app;

        public int _button_nr;
        /// <summary>
        /// Holds the same UiControlledApplication that Startup copies into RevitState, kept here
        /// for instance-level access.
        /// </summary>
        public UIControlledApplication _controlledApp;

        /// <summary>
        /// Set in Startup to the assembly running this code, so the base class sees the add-in
        /// assembly itself.
        /// </summary>
        public override Assembly Assembly { get; protected set; }

        public override string BugSubmittalFormLink => "https://vendor.example";

        public static string AnalyticsMeasurementId = "YOUR_ANALYTICS_MEASUREMENT_ID";
        public static string AnalyticsApiSecrect = "YOUR_ANALYTICS_API_SECRET";

        /// <summary>
        /// Order matters here: GlyphStartup.Initialize sets RevitState.UiApplication and
        /// RevitState.Updater, so the updater call and the event subscriptions that follow must
        /// come after it.
        /// </summary>
        protected override Result Startup()
        {
            try
            {


                app = this;
                UIUtil.HaltInternalDialogs = false;
                Assembly = Assembly.GetExecutingAssembly();
                RevitState.UiControlledApplication = UiControlledApplication;
                GlyphStartup.Initialize(UiApplication);
                RevitState.Updater.DisableUpdater();

                // SUBSCRIBE TO IMPORTANT STUFF HERE

                RevitState.UiApplication.ViewActivated += OnViewsActivatedRibbonButtons;
                RevitState.UiApplication.Application.DocumentClosing += OnDocumentClosingRibbonButtons;

                ComponentManager.UIElementActivated +=
                    OnUiElementActivated;

                _controlledApp = UiControlledApplication;

                InitializeRibbon();
            }
            catch (Exception ex)
            {
                // Any failure during setup is shown in a dialog and posted to analytics, and Revit
                // receives Failed; the short prefix on the details tells this catch site apart
                // from the others in the file.
                TaskDialog.Show("Error in OnStartup method", ex.ToString());
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString(), AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>()
                {
                    new (EventProperty.details.ToString(), AnalyticsHelper.TrimErrorAndGetLine("a895:" + ex.Message + ex.StackTrace))
                }, true);
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Hides every task button wrapper so the closing document's tasks no longer appear. It
        /// returns early when the pool is null or empty, which is the case before the first view
        /// activation. Neither argument is read, so callers may pass any sender and null args.
        /// </summary>
        public static void OnDocumentClosingRibbonButtons(object sender, DocumentClosingEventArgs args)
        {
            try
            {
                // hide ribbon buttons if ondocumentclosing
                if (RevitState.RibbonButtonsTaskWrappers == null || RevitState.RibbonButtonsTaskWrappers.Any() == false) return;

                foreach (var rb in RevitState.RibbonButtonsTaskWrappers)
                {
                    RibbonButtonTaskWrapper.HideRibbonTaskWrapper(rb);
                }
            }
            catch (Exception e)
            {
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString(), AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>()
        {
            new (EventProperty.details.ToString(), AnalyticsHelper.TrimErrorAndGetLine("926c:" +e.Message + e.StackTrace))
        }, true);
            }
        }

        /// <summary>
        /// Handles every view activation. A switch between two documents saves UI state, hides the
        /// old buttons and reloads items for the new document. Any other activation, such as the
        /// first view after opening, builds the button pool on first use and then loads items for
        /// the active document.
        /// </summary>
        public static void OnViewsActivatedRibbonButtons(object sender, ViewActivatedEventArgs ev)
        {
            try
            {
                // null reference exception check
                if (sender is not UIApplication || ((UIApplication)sender).ActiveUIDocument == null || ((UIApplication)sender).ActiveUIDocument.Document == null) return;

                var previousViewActiveView = ev.PreviousActiveView;
                var currentActiveView = ev.CurrentActiveView;

                // Set before the branch so that even a same-document view switch leaves
                // RevitState.Document current.
                RevitState.Document = ((UIApplication)sender).ActiveUIDocument.Document;

                // if an active document was changed on the fly
                if (previousViewActiveView != null && currentActiveView != null)
                {
                    // Changing views inside the same document needs no reload, so the handler
                    // stops here.
                    if (previousViewActiveView.Document.Equals(currentActiveView.Document)) return;


                    // Saving must happen while RevitState.Document still points at the previous
                    // document, before the buttons are hidden and the state moves on.
                    SaveTasksFromBlazor();


                    // Reuses the closing handler to hide the previous document's task buttons. The
                    // handler ignores its sender and args, so passing the Application and null is
                    // enough.
                    OnDocumentClosingRibbonButtons(previousViewActiveView.Document.Application, null);
                    RevitState.PreviousDocument = previousViewActiveView.Document;

                    RevitState.Document = currentActiveView.Document;

                    // Display units and language are read again for each document, since display
                    // units are a per-document setting.
                    GlyphState.Instance.RevitGlyphUnit = RevitDisplayUnitConverter.ConvertRevitUnitsToGlyphRevitUnits(RevitState.Document.DisplayUnitSystem);
                    GlyphState.Instance.Language = LanguageRevitConverter.ConvertRevitLanguageToGlyphLanguage(RevitState.UiApplication.Application.Language);


                    CreateOrLoadGlyphItemsQueueNotWait(RevitState.Document);
                    return;
                }
                // Otherwise do it normally

                if (RevitState.RibbonButtonsTaskWrappers == null || RevitState.RibbonButtonsTaskWrappers.Any() == false)
                {
                    RevitState.RibbonButtonsTaskWrappers = ConstructRibbonButtonTaskWrappers();

                }

                GlyphState.Instance.RevitGlyphUnit = RevitDisplayUnitConverter.ConvertRevitUnitsToGlyphRevitUnits(RevitState.Document.DisplayUnitSystem);
                GlyphState.Instance.Language = LanguageRevitConverter.ConvertRevitLanguageToGlyphLanguage(RevitState.UiApplication.Application.Language);

                CreateOrLoadGlyphItemsQueueNotWait(RevitState.Document);




            }
            catch (Exception e)
            {
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString(), AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>()
                {
                    new (EventProperty.details.ToString(), AnalyticsHelper.TrimErrorAndGetLine("8d9b:" + e.Message + e.StackTrace))
                }, true);
            }
        }

        /// <summary>
        /// Loads the document's item list into RevitState.GlyphItemList, then binds its ribbon
        /// tasks to buttons. The order matters, because AssignButtons reads the list that
        /// SetDataStorage has just assigned.
        /// </summary>
        public static void CreateOrLoadGlyphItemsQueueNotWait(Document doc)
        {
            SetDataStorage(DocumentStateManager.FindDataStorage(doc));

            AssignButtons();
        }

        /// <summary>
        /// RevitState.GlyphItemList is assigned on every path: to defaults when there is no
        /// storage, no Glyph schema, a null deserialization result or any exception. Otherwise it
        /// gets the list read from the stored JSON. For example, a new project with no DataStorage
        /// takes the first branch and gets default items.
        /// </summary>
        private static void SetDataStorage(DataStorage dataStorage)
        {
            // Set first time defaults if one is not set up in Glyph yet.
            if (dataStorage == null || GlyphExtensibleStorage.HasGlyphSchema(dataStorage) == false)
            {
                RevitState.GlyphItemList = GlyphTaskDocumentBuilder.BuildDefaultDocumentItems();
                return;
            }

            try
            {
                var glyphJson = GlyphExtensibleStorage.GetGlyphItemsField(dataStorage);


                // These converters are passed to DeserializeObject, so the settings, naming unit,
                // command and dimension category parts of the JSON are read through them rather
                // than by Newtonsoft's default handling.
                var serializerSettings = new List<JsonConverter>()
                {
                    new GlyphTaskSettingsJsonConverter(),
                    new NamingUnitJsonConverter(),
                    new GlyphTaskCommandJsonConverter(),
                    new BaseDimensionCategorySettingJsonConverter(),

                };

                var glyphItems = JsonConvert.DeserializeObject<GlyphItemList>(glyphJson, serializerSettings.ToArray());

                if (glyphItems == null)
                {
                    RevitState.GlyphItemList = GlyphTaskDocumentBuilder.BuildDefaultDocumentItems();
                    return;
                }

                RevitState.GlyphItemList = glyphItems;


            }
            catch (Exception ex)
            {

                // The failure is recorded in the Glyph log before the stored items are replaced by
                // defaults. The note tells the user that their bundles and tasks were overwritten.
                RevitBlazorRevitSide.AddGlyphLog(new AppLog()
                {
                    Status = Status.Failed,
                    AppAction = AppAction.LoadingItems,
                    Notes = "Bundles / Tasks overwritten due to serialization failure."
                });


                GlyphState.Instance.AppAnalytics?.PostRevitAnalyticsEvent(
                    EventName.ErrorGlyph.ToString(),
                    AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>
                    {
                        new(EventProperty.details.ToString(), AnalyticsHelper.TrimErrorAndGetLine("e510:" + ex.Message + ex.StackTrace))
                    }, true);


                RevitState.GlyphItemList = GlyphTaskDocumentBuilder.BuildDefaultDocumentItems();
            }
        }

        /// <summary>
        /// Picks the tasks flagged IsTaskInRibbon and binds them to buttons. With no such tasks it
        /// returns before ChangeStateToNewDocument is called. Exceptions from any step are
        /// swallowed, so a failed binding leaves the buttons as they were.
        /// </summary>
        private static void AssignButtons()
        {
            try
            {
                var glyphTasksThatShouldBeInRibbon =
                    RevitState.GlyphItemList.Tasks.Where(x => x.IsTaskInRibbon).ToList();
                if(glyphTasksThatShouldBeInRibbon.Any() == false) return;


                // Document state is switched only when there is at least one ribbon task to show.
                DocumentStateManager.ChangeStateToNewDocument(RevitState.Document);


                AssignSavedTaskToButtons(glyphTasksThatShouldBeInRibbon);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only applies to the web UI: when the ribbon or assistant UI is active, nothing is saved.
        /// When the page window is open, it requests a final save of the items and tells the page
        /// that finalization is set to false.
        /// </summary>
        private static void SaveTasksFromBlazor()
        {
            if (GlyphState.Instance.IsRibbonUI) return;
            if (GlyphState.Instance.IsCopilotUI) return;

            if (GlyphPage.WindowOpen)
            {
                // DO A FINAL SAVE
                OpenUICommand.RequestSavedBlazorGlyphItemsDocumentChanged();

                GlyphPage.SendMessage(new PostMessage(RevitToBlazorFunctions.SetFinalizeInitiation.ToString(),
                    $"{false}"));
            }
        }


        /// <summary>
        /// Builds a fixed pool of fourteen hidden buttons, texted Task0 to Task13, on the panel
        /// named Glyph. Each is wrapped so that a task can later be bound to it. The buttons all
        /// use the pass-through command, so the bound task decides what a click does.
        /// </summary>
        public static List<RibbonButtonTaskWrapper> ConstructRibbonButtonTaskWrappers()
        {
            int numberOfRibbonButtons = 14;
            var glyphRibbonPanel = RibbonHelper.GetOrCreateRibbonPanel("Glyph");

            // CREATING THE BUTTONS AND CONTAINERS
            var ribbonButtonTaskWrappers = new List<RibbonButtonTaskWrapper>();
            string iconResource = "RalveZo.Glyph.Revit.Resources.ChaosGlyph128.png";
            for (int i = 0; i < numberOfRibbonButtons; i++)
            {

                // Create a ribbon button with null as the icon/image - in the future this can be assigned
                var button = new GlyphRibbonButton<RibbonButtonPassThroughCommand>()
                {
                    Text = $"Task{i}",
                    Tooltip = $"Task{i}",
                    HelpUrl = "https://forum.vendor.example/t/glyph-guides/8550",  // temp link
                };

                var ribbonItem = RibbonHelper.AddSingleRibbonButton(glyphRibbonPanel, button);
                // Buttons start hidden and become visible only when UpdateRibbonProperties binds a
                // task to them.
                ribbonItem.Visible = false;
                ribbonButtonTaskWrappers.Add(new RibbonButtonTaskWrapper(ribbonItem));
            }

            return ribbonButtonTaskWrappers;

        }

        /// <summary>
        /// Records which task button was pressed by matching the ribbon element id to a wrapper's
        /// item name. Ids without the task marker are ignored.
        /// </summary>
        private void OnUiElementActivated(object sender, UIElementActivatedEventArgs e)
        {
            try
            {
                if (e.Item != null)
                {
                    if (e.Item.Id.Contains("%Glyph%cmdTask") == false) return;

                    // The text after the last percent sign is kept. For example, an id ending in
                    // "%cmdTask3" yields "cmdTask3", which is then compared with each wrapper's
                    // RibbonItem.Name.
                    var index = e.Item.Id.LastIndexOf("%");

                    var commandName = e.Item.Id.Remove(0, index + 1);

                  // When no wrapper name matches, RibbonButtonClicked becomes null.
                  RevitState.RibbonButtonClicked = RevitState.RibbonButtonsTaskWrappers.FirstOrDefault(x => x.RibbonItem.Name.Equals(commandName));
                }


            }
            catch (Exception ex)
            {
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString(), AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>()
                {
                    new (EventProperty.details.ToString(), AnalyticsHelper.TrimErrorAndGetLine("5591:" + ex.Message + ex.StackTrace))
                }, true);
            }
        }





        /// <summary>
        /// Binds tasks to free wrappers in list order. When FindAvailableRibbonButton returns null,
        /// that task is skipped, so how many tasks appear depends on how many wrappers it still
        /// reports as free.
        /// </summary>
        private static void AssignSavedTaskToButtons(List<GlyphTask> glyphTasksThatShouldBeInRibbon)
        {

            if (RevitState.RibbonButtonsTaskWrappers.Any() == false) return;

            foreach (var glyphTask in glyphTasksThatShouldBeInRibbon)
            {

                var availableButtonTaskWrapper = RibbonButtonTaskWrapper.FindAvailableRibbonButton();

                if (availableButtonTaskWrapper == null) continue;

                UpdateRibbonProperties(glyphTask, availableButtonTaskWrapper);
            }

        }

        /// <summary>
        /// Applies a task's icon, text, identity and command to a wrapper and makes the button
        /// visible. A task with no stored icon gets one derived from its Action and ActionObject,
        /// written back onto the task. Icon errors are swallowed, so the steps after the try still
        /// run.
        /// </summary>
        public static void UpdateRibbonProperties(GlyphTask glyphTask, RibbonButtonTaskWrapper availableButtonTaskWrapper)
        {
            try
            {
                if (string.IsNullOrEmpty(glyphTask.IconPathBase64))
                {
                    glyphTask.IconPathBase64 = IconHelper.GetBase64IconBasedOnTask(glyphTask.Action, glyphTask.ActionObject);
                }

                RibbonHelper.UpdateRibbonItemIcon(glyphTask.IconPathBase64, availableButtonTaskWrapper.RibbonItem.Name,
                    out var updateStatus);
                
                // When the stored icon fails to apply, it is replaced by the icon derived from the
                // task and applied once more. The replacement stays on the task.
                if (!updateStatus)
                {
                    // Try to recover if the icon is invalid by resetting to default
                
                        glyphTask.IconPathBase64 = IconHelper.GetBase64IconBasedOnTask(glyphTask.Action, glyphTask.ActionObject); 
                        RibbonHelper.UpdateRibbonItemIcon(glyphTask.IconPathBase64, availableButtonTaskWrapper.RibbonItem.Name,
                            out updateStatus);
                        


                }
            }
            catch (Exception)
                {
                
            }


            // The same split name serves as both button text and tooltip.
            var itemText = RibbonHelper.SplitButtonNameIntoTwoSentences(glyphTask.Name);
            // The task's GlyphItemId on the wrapper is what ties the button back to its task.
            availableButtonTaskWrapper.TaskGuid = glyphTask.GlyphItemId;
            availableButtonTaskWrapper.RibbonItem.ToolTip = itemText;
            availableButtonTaskWrapper.RibbonItem.ItemText = itemText;
            availableButtonTaskWrapper.RibbonItem.Visible = true;

            // The command is resolved now, at binding time, rather than when the button is
            // clicked.
            availableButtonTaskWrapper.TaskCommand =
                TaskBundleExecuteHelper.FindCommandBasedOnGlyphTask(glyphTask);
        }

        /// <summary>
        /// Ends the licensing heartbeat on shutdown. A failure is shown in a dialog, posted to
        /// analytics and reported to Revit as Failed.
        /// </summary>
        protected override Result Shutdown()
        {
            try
            {
                RevitState.LicenseManager.EndHeartbeatAndRefreshServices();

            }
            catch (Exception ex)
            {
                TaskDialog.Show("Error in OnShutdown method", ex.ToString());
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString(), AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>()
                {
                    new (EventProperty.details.ToString(), AnalyticsHelper.TrimErrorAndGetLine("276d:" +ex.Message + ex.StackTrace))
                }, true);
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// This wll occur prior to shutdown
        /// </summary>
        /// <param name="uiapp"></param>
        /// <param name="args"></param>
        protected override void DocumentClosing(
          UIApplication uiapp,
          Autodesk.Revit.DB.Events.DocumentClosingEventArgs args)
        {
            // ONLY CLOSE IN APPLICATION CLOSING NOT DOCUMENT CLOSING
            bool anyProjects = false;
            // Looks for another open project, meaning one that is not RevitState.Document, not a
            // family and not linked. Note that it compares against the current state document, not
            // the one named in args. For example, with one project and one family open, nothing
            // matches and the close path below runs.
            foreach (Document doc in RevitState.UiApplication.Application.Documents)
            {
                if (!doc.Equals(RevitState.Document) && !doc.IsFamilyDocument && !doc.IsLinked)
                {
                    anyProjects = true;
                    break;
                }
            }

            if (!anyProjects)
            {

                // With no other project left, the closing is treated as closing the application:
                // the close flag is set, an open main window is marked as closing, and the view
                // model's close logic runs.
                GlyphState.Instance.CloseButtonClicked = true;

                if (MainWindow.IsOpen) MainWindow.IsWindowClosing = true;

                MainWindowViewModel.OnClose();


            }
        }

        /// <summary>
        /// Adds the Start button in every case, and the assistant button only when the assistant is
        /// not disabled. Both are passed to RibbonHelper with the names Documentation and Glyph.
        /// </summary>
        private void InitializeRibbon()
        {
            var buttons = new List<RibbonButton>()
            {
                new RibbonButton<OpenUICommand>()
                {
                    Text = "Start",
                    Tooltip = "Glyph is a Revit® plugin that automates and standardizes multiple documentation tasks like view and sheet creation, tagging, dimensioning, and sheet packing.\n Glyph also provides customizable bundles that combine multiple tasks together and synchronizes custom tasks among multiple projects. ",
                    HelpUrl = "https://forum.vendor.example/t/glyph-guides/8550",  // temp link
                },

            };


            if (!GlyphState.Instance.IsCopilotDisabled)
            {
                buttons.Add(new RibbonButton<OpenGlyphCopilotCommand>()
                {
                    Text = "Glyph AI Assistant",
                    Tooltip = "Glyph AI Assistant is your smart assistant in Glyph for automating construction documentation in Revit. Just enter a request, and Glyph AI Assistant handles tasks like view/sheet creation, tagging, and dimensioning.",
                    HelpUrl = "https://forum.vendor.example/t/glyph-copilot-guide/5703",

                });
            }

            RibbonHelper.AddButtons(buttons, "Documentation", "Glyph");

        }
    }

    /// <summary>
    /// One-time setup of shared Revit state, licensing, updater and dependency registrations,
    /// guarded by the initialized flag.
    /// </summary>
    public static class GlyphStartup
    {
        public static bool initialized;

        /// <summary>
        /// A second call returns immediately, so the state set by the first call is kept.
        /// </summary>
        public static void Initialize(UIApplication uiapp)
        {
            if (initialized) return;
            RevitState.UiApplication = uiapp;
            // The license manager receives the product id, Revit's main window handle, this
            // assembly's version and Revit's version number in upper case, and is set to
            // production URLs.
            RevitState.LicenseManager = new(
                 RalveZo.Licensing.DotNet.ProductIds.Glyph,
                 RevitState.UiApplication.MainWindowHandle,
                 Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                 uiapp.Application.VersionNumber.ToUpper()
                 ,
                                       RalveZo.Licensing.DotNet.Models.LicensingUrlType.ProductionUrls
             );

            // The updater is created from the add-in id here; Startup disables it straight after
            // this call returns.
            RevitState.Updater = GlyphUpdater.InitializeUpdater(uiapp.ActiveAddInId);

            RevitExecutionQueue.Enqueue(() =>
            {

            }, ThreadRouter.Main);

            // dependencies can now be globally injected
            Common.DependencyInjection.DependencyInjector.Instance.AddLazy(x => uiapp);
            // Each lambda reads its value only when it is invoked, so the active UI document and
            // document it returns are whatever is current then, not at startup, when no document
            // may be open.
            Common.DependencyInjection.DependencyInjector.Instance.AddLazy(x => uiapp.ActiveUIDocument);
            Common.DependencyInjection.DependencyInjector.Instance.AddLazy(x => uiapp.ActiveUIDocument.Document);
            // CurrentDispatcher and CurrentThread are evaluated on whichever thread invokes the
            // lambda.
            Common.DependencyInjection.DependencyInjector.Instance.AddLazy(x => Dispatcher.CurrentDispatcher);
            Common.DependencyInjection.DependencyInjector.Instance.AddLazy(x => System.Threading.Thread.CurrentThread);
            // Because the list is read at invoke time, this registration returns the list most
            // recently assigned by SetDataStorage.
            Common.DependencyInjection.DependencyInjector.Instance.AddLazy(x => RevitState.GlyphItemList);
            // The flag is set last, so an exception earlier in Initialize leaves it false and a
            // later call runs the setup again.
            initialized = true;


        }
    }
}
