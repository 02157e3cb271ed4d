/*
 * Base for Revit external applications. On startup, it stores the UIControlledApplication, reads
 * the UIApplication from one of its private fields by reflection, records the version, window
 * handle and add-in id, runs the subclass's Startup, and attaches view-activated and
 * document-closing handlers. Those handlers keep CurrentUIDocument, CurrentDocument and
 * CurrentActiveView in step with the UI and then call virtual hooks. On shutdown, it runs Shutdown
 * and then removes the handlers from UiControlledApplication's events. Both application references
 * are static, so all instances share them.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using RalveZo.Common.Utils;
using System;
using System.Reflection;

namespace RalveZo.Revit.Application
{
    public abstract class EvolveExternalApplication : IEvolveExternalApplication, IExternalApplication
    {
        public abstract Assembly Assembly { get; protected set; }
        /// <summary>
        /// Both this and AppVersion read Assembly, which the subclass must set before either is
        /// used.
        /// </summary>
        public string AssemblyPath => Assembly.Location;
        public Guid AppGuid { get; private set; }

        public string AppName { get; private set; }

        public string AppVersion => AssemblyUtil.GetAssemblyVersionStr(Assembly);
        public virtual string BugSubmittalFormLink => "https://vendor.example";
        protected internal static UIControlledApplication UiControlledApplication { get; set; }
        protected internal static UIApplication UiApplication { get; set; }
        /// <summary>
        /// Static, set by StartupSetup, and exposed through RevitWindowHandle.
        /// </summary>
        private static nint revitHandle;

        public nint RevitWindowHandle => revitHandle;
        /// <summary>
        /// Stays 0 when VersionNumber does not parse as an integer.
        /// </summary>
        public int RevitVersion { get; private set; }
        public UIDocument CurrentUIDocument { get; internal set; }
        public Document CurrentDocument { get; internal set; }
        public View CurrentActiveView { get; internal set; }
        protected abstract Result Startup();

        public Result OnStartup(UIControlledApplication uiControlApp)
        {
            try
            {
                // Stored first because RegisterDockablePane and OnShutdown read this static.
                UiControlledApplication = uiControlApp;
                UiApplication = ReflectExtractUIApplication(UiControlledApplication);
                return StartupSetup(this, UiApplication);
            }
            catch (Exception ex)
            {
                TaskDialog.Show("Error in Startup method", ex.ToString());

                // For a type-load failure, a second dialog shows only the first loader exception's
                // message.
                if (ex is ReflectionTypeLoadException)
                {
                    TaskDialog.Show("Loader Exceptions",
                        ((ReflectionTypeLoadException) ex).LoaderExceptions[0].Message);
                }

                // Any startup exception is shown to the user and turned into Failed instead of
                // propagating.
                return Result.Failed;
            }
        }

        /// <summary>
        /// Must be called after OnStartup has stored UiControlledApplication.
        /// </summary>
        public static void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider viewWindow)
        {
            UiControlledApplication.RegisterDockablePane(id, title, viewWindow);
        }

        protected abstract Result Shutdown();

        public Result OnShutdown(UIControlledApplication application)
        {
            try
            {
                // If Shutdown throws, the handler removals below are skipped and Failed is
                // returned.
                Result result = Shutdown();
                UiControlledApplication.ViewActivated -= OnViewActivated;
                UiControlledApplication.ControlledApplication.DocumentClosing -= OnDocumentClosing;
                return result;
            }
            catch (Exception ex)
            {
                TaskDialog.Show("Error in Shutdown method", ex.ToString());
                return Result.Failed;
            }
        }

        protected virtual void ViewActivated(UIApplication uiapp, ViewActivatedEventArgs e)
        {
        }

        private void OnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            UIApplication uiApp = sender as UIApplication;
            // Document references are refreshed only on the first activation or when the document
            // changes. Switching views within one document keeps them.
            if (e.PreviousActiveView is null || !e.CurrentActiveView.Document.Equals(e.PreviousActiveView.Document))
            {
                CurrentUIDocument = uiApp.ActiveUIDocument;
                CurrentDocument = CurrentUIDocument.Document;
            }

            // The active view updates on every activation, before the subclass hook runs.
            CurrentActiveView = e.CurrentActiveView;
            ViewActivated(uiApp, e);
        }


        protected virtual void DocumentClosing(UIApplication app, DocumentClosingEventArgs args)
        {
        }


        private void OnDocumentClosing(object sender, DocumentClosingEventArgs args)
        {
            UIApplication app = sender as UIApplication;
            // State is cleared only when the tracked document is the one closing, but the hook
            // runs for every closing document.
            if (CurrentDocument is not null && CurrentDocument.Equals(args.Document))
            {
                CurrentDocument = null;
                CurrentUIDocument = null;
                CurrentActiveView = null;
            }

            DocumentClosing(app, args);
        }

        public static Result StartupSetup(EvolveExternalApplication app, UIApplication uiapp)
        {
            string buildValue = uiapp.Application.VersionNumber;
            // For example, a VersionNumber of "2017" sets RevitVersion to 2017, while a
            // non-numeric value leaves it at 0.
            bool isInt = int.TryParse(buildValue, out int revitBuild);
            if (isInt)
            {
                app.RevitVersion = revitBuild;
            }

            revitHandle = uiapp.MainWindowHandle;
            app.AppGuid = uiapp.ActiveAddInId.GetGUID();
            app.AppName = uiapp.ActiveAddInId.GetAddInName();
            // Startup runs after the version, handle and add-in id are set, so it can read them.
            // The handlers attach even when Startup returns Failed.
            Result res = app.Startup();
            uiapp.ViewActivated += app.OnViewActivated;
            uiapp.Application.DocumentClosing += app.OnDocumentClosing;
            return res;
        }

        private static UIApplication ReflectExtractUIApplication(UIControlledApplication uiControlledApplication)
        {
            string appInfoBuildStr = uiControlledApplication.ControlledApplication.VersionNumber;
            // Version 2017 or later selects "m_uiapplication", while lower or non-numeric versions
            // select "m_application". If that field is missing, GetField returns null and GetValue
            // throws, which OnStartup reports.
            string isGe2017Str = int.TryParse(appInfoBuildStr, out int version) && version >= 2017
                ? "m_uiapplication"
                : "m_application";
            FieldInfo fi = uiControlledApplication.GetType().GetField(isGe2017Str,
                BindingFlags.NonPublic | BindingFlags.Instance);
            UIApplication revit = (UIApplication) fi.GetValue(uiControlledApplication);
            return revit;
        }
    }
}
