/*
 * Opens the Glyph AI Assistant window and holds the Revit event handlers that go with it. When the
 * main window is already open, Execute only shows a snackbar message. Otherwise it initializes
 * startup, ensures directories exist, checks the user, queues OpenGlyphUI on the main thread route
 * and creates the shared analytics poster if it does not exist yet. The close handlers detach the
 * event subscriptions and set GlyphState.CloseButtonClicked, a flag that
 * OpenUICommand.CloseVisibleUI later reads and resets.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Revit.Revit.RevitBlazorConnectors;
using RalveZo.Glyph.UI;
using RalveZo.Glyph.Analytics;
using RalveZo.Glyph.Analytics.Enum;
using RalveZo.Glyph.Analytics.Helper;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Selection;
using RalveZo.Glyph.Revit.State;
using RalveZo.Glyph.UI.ViewModel.Revit;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Revit.Application;
using RalveZo.Glyph.UI.GlyphCopilotUI;
using RalveZo.Glyph.UI.Web2.Pages;
using RalveZo.Glyph.Revit.RibbonManagement;
using Task = System.Threading.Tasks.Task;
using System.Threading.Tasks;
using RalveZo.Revit.CommandQueue;
using Newtonsoft.Json;
using RalveZo.Glyph.UI.RibbonTaskButtons;
using RalveZo.Licensing.DotNet;

namespace RalveZo.Glyph.Revit.Commands;

[Transaction(TransactionMode.Manual)]
public partial class OpenGlyphCopilotCommand : EvolveRevitCommand
{

    public override string IconPath => "RalveZo.Glyph.Revit.Resources.Glyph_Copilot32.png";
    /// <summary>
    /// Returns Cancelled only when user verification fails. Every other path, including a caught
    /// exception, returns Succeeded; an exception is shown to the user in a TaskDialog.
    /// </summary>
    public override Result Execute(UIApplication uiapp)
    {
        try
        {
            // An open main window stops the command before any initialization. The message depends
            // only on whether the tracked RevitState.Document is a family document.
            if (MainWindow.IsOpen)
            {
                if (RevitState.Document != null && RevitState.Document.IsFamilyDocument)
                {
                    RevitBlazorRevitSide.OpenSnackBar("Glyph AI Assistant cannot be opened in a family document.", ReportType.Notification);
                }
                else
                {
                    RevitBlazorRevitSide.OpenSnackBar("Please use the tab on the left to open the Glyph AI Assistant UI.", ReportType.Notification);
                }

                return Result.Succeeded;
            }


            #region Initialize
            // Startup initialization and directory creation run before verification, so they
            // happen even for a user who is then rejected.
            GlyphStartup.Initialize(uiapp);
            GlyphState.EnsureDirectoriesExist();
            var verifyGlyphAccessPrivileges = RevitState.VerifyUser();
            if (verifyGlyphAccessPrivileges == false)
            {
                return Result.Cancelled;
            }
            // OpenGlyphUI is queued on the main thread route instead of being called directly, and
            // Execute goes on without waiting for it to run.
            RevitExecutionQueue.Enqueue(OpenGlyphUI, ThreadRouter.Main);

            // The poster is built only when none exists, so later launches reuse the first one.
            // The license status comes through null-conditional access, so it may be passed as
            // null.
            if(GlyphState.Instance.AppAnalytics == null)
                GlyphState.Instance.AppAnalytics = new RevitAnalyticsPoster(
                    GlyphExtApp.AnalyticsMeasurementId,
                    GlyphExtApp.AnalyticsApiSecrect,
                    "Glyph", 
                    Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    "client id",
                    "user id",
                    RevitState.UiApplication.Application.VersionNumber.ToUpper(),
                                RevitState.UiApplication.Application.VersionBuild.ToString(),
                                RevitState.UiApplication.Application.Language.ToString(),
                    RevitState.LicenseManager?.License?.Status.ToString());


            #endregion

        }
        catch (Exception e)
        {
            TaskDialog.Show("Error in OpenGlyphUI method", e.ToString());
        }
        return Result.Succeeded;
    }
    
    protected void ViewActivated(object sender, Autodesk.Revit.UI.Events.ViewActivatedEventArgs e)
    {
        DocumentStateManager.HandleRevitViewChangeEvent(e);
    }


    /// <summary>
    /// Returns early as soon as it finds an open document that is not the tracked document and is
    /// neither a family nor a linked document. For example, with tracked project A and family F
    /// open, the loop finds nothing and the visible UI is closed. If project B is also open, the
    /// handler returns and the UI stays open.
    /// </summary>
    private void OnDocumentClosing(object sender, DocumentClosingEventArgs args)
    {
        try
        {
            Autodesk.Revit.ApplicationServices.Application app = sender as Autodesk.Revit.ApplicationServices.Application;
            if (app == null)
            {
                return;
            }

            foreach (Document doc in app.Documents)
            {
                if (!doc.Equals(RevitState.Document) && !doc.IsFamilyDocument && doc.IsLinked == false)
                {
                    return;
                }
            }
            OpenUICommand.CloseVisibleUI();
        }
        catch (Exception e)
        {
            // Failures are sent to analytics, not shown to the user. The short code prefix on the
            // message tells which handler raised the error.
            GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString(),
                AnalyticsEventStatus.Failed,
                new List<AnalyticsEventParam>()
                {
                    new(EventProperty.details.ToString(),
                        AnalyticsHelper.TrimErrorAndGetLine("127c:" + e.Message + e.StackTrace))
                }, true, false);
        }
    }


    /// <summary>
    /// Removes the view, closing and change handlers and the registry subscriptions, then sets
    /// CloseButtonClicked. CloseVisibleUI uses that flag to decide whether to close a window.
    /// </summary>
    private void OnGlyphUICloseButton()
    {
        try
        {
            RevitState.UiApplication.ViewActivated -= ViewActivated;
            RevitState.UiApplication.Application.DocumentClosing -= OnDocumentClosing;
            RevitState.UiApplication.Application.DocumentChanged -= RevitState.ApplicationOnDocumentChanged;
        
            GlyphRegistry.Instance.UnsubscribeFromEventsAndUpdater();

            GlyphState.Instance.CloseButtonClicked = true;
        }
        catch (Exception e)
        {
            GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString(),
                AnalyticsEventStatus.Failed,
                new List<AnalyticsEventParam>()
                {
                    new(EventProperty.details.ToString(),
                        AnalyticsHelper.TrimErrorAndGetLine("bc8c:" + e.Message + e.StackTrace))
                }, true, false);
        }
    }
}
