/*
 * Opens the main Glyph UI and keeps the session flags and close sequence that the Glyph windows
 * share. Execute rejects family and linked active documents and stops early if the main window is
 * already open. Otherwise it initializes startup, verifies the user, queues OpenGlyphUI, deletes
 * stored annotation collision images and creates the analytics poster once.
 * CheckAnalyticsAndEULAAccepted derives the analytics and EULA flags on GlyphState.
 * OnGlyphUICloseButton detaches event handlers, asks the Blazor page to save its items and sets
 * CloseButtonClicked. CloseVisibleUI then reads that flag to close a window, and it always clears
 * the flag and RevitState.GlyphItemList.
 */
using System;
using System.Diagnostics;
using System.Windows;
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
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Revit.Application;
using RalveZo.Revit.CommandQueue;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Controls;
using RalveZo.Glyph.Revit.Commands.AnnotationCollision;
using RalveZo.Glyph.Revit.RibbonManagement;
using RalveZo.Glyph.Revit.State;
using RalveZo.Glyph.UI.Web2.Pages;
using RalveZo.Glyph.UI.ViewModel;
using RalveZo.Glyph.UI.ViewModel.Filters;
using System.Windows.Threading;
using System.Reflection;
using RalveZo.Glyph.UI.GlyphCopilotUI;
using RalveZo.Glyph.UI.RibbonTaskButtons;
using Newtonsoft.Json;
using Task = System.Threading.Tasks.Task;
using RalveZo.Glyph.UI.ViewModel.Revit;
using RalveZo.Glyph.Model.Selection;
using RalveZo.Glyph.UI.Web2.Models;
using RalveZo.Licensing.DotNet;
using RalveZo.Licensing.DotNet.Models;
using Result = Autodesk.Revit.UI.Result;

namespace RalveZo.Glyph.Revit.Commands;

[Transaction(TransactionMode.Manual)]
public partial class OpenUICommand : EvolveRevitCommand
{
    #region implementation of abstract class

    public override string IconPath => "RalveZo.Glyph.Revit.Resources.ChaosGlyph32.png";

    /// <summary>
    /// Bootstraps the plugin and opens the Glyph UI. Family and linked documents are rejected.
    /// </summary>
    public override Result Execute(UIApplication uiapp)
    {
        try
        {
        

            // This checks the active UI document rather than RevitState.Document, with each link
            // guarded against null so that having no open document skips the check. A family or
            // linked document gets a warning dialog and the command ends with Succeeded, not
            // Cancelled.
            if (RevitState.UiApplication != null && RevitState.UiApplication.ActiveUIDocument != null &&
                RevitState.UiApplication.ActiveUIDocument.Document != null)
            {
                if (RevitState.UiApplication.ActiveUIDocument.Document.IsFamilyDocument ||
                    RevitState.UiApplication.ActiveUIDocument.Document.IsLinked)
                {
                    TaskDialog.Show("Glyph warning",
                        " Glyph cannot be used inside a Revit family document.");
                    return Result.Succeeded;
                }
            }


            // An open main window ends the command, so the initialization below runs only when no
            // main window is open.
            if (MainWindow.IsOpen)
            {
                if (RevitState.UiApplication != null && RevitState.UiApplication.ActiveUIDocument != null &&
                    RevitState.UiApplication.ActiveUIDocument.Document != null)
                {
                    if (RevitState.UiApplication.ActiveUIDocument.Document.IsFamilyDocument ||
                        RevitState.UiApplication.ActiveUIDocument.Document.IsLinked)
                    {
                        RevitBlazorRevitSide.OpenSnackBar("Glyph cannot be used in a family document.", ReportType.Notification); 
                    }
                }
                return Result.Succeeded;
            }


            #region Initialize

            // Initialization runs before user verification, so a rejected user still goes through
            // startup.
            GlyphStartup.Initialize(uiapp);

            var verifyGlyphAccessPrivileges = RevitState.VerifyUser();
            if (verifyGlyphAccessPrivileges == false)
            {
                return Result.Cancelled;
            }

            // OpenGlyphUI is queued on the main thread route, and Execute continues with cleanup
            // and analytics without waiting for it.
            RevitExecutionQueue.Enqueue(OpenGlyphUI, ThreadRouter.Main);


            #region analytics


            // Stored annotation collision images are removed on each launch that passes
            // verification.
            AnnotationCollision.AnnotationCollision.DeleteStoredAnnotationCollisionImages();

            var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // The Revit version number is upper-cased before it is passed to the analytics poster.
            var revitVersion = RevitState.UiApplication.Application.VersionNumber.ToUpper();

            // The poster is created only when GlyphState has none, so one instance serves every
            // later command run.
            if (GlyphState.Instance.AppAnalytics == null)
                GlyphState.Instance.AppAnalytics = new RevitAnalyticsPoster(
                        GlyphExtApp.AnalyticsMeasurementId,
                        GlyphExtApp.AnalyticsApiSecrect,
                        "Glyph", version, "client id", "user id",
                        revitVersion,
                        RevitState.UiApplication.Application.VersionBuild.ToString(),
                        RevitState.UiApplication.Application.Language.ToString(),
                        RevitState.LicenseManager?.License?.Status.ToString()
                );
            #endregion
            #endregion
        }
        catch (Exception e)
        {
            TaskDialog.Show("Error in OpenGlyphUI method", e.ToString());
        }

        return Result.Succeeded;
    }

    #endregion

    protected void ViewActivated(object sender, Autodesk.Revit.UI.Events.ViewActivatedEventArgs e)
    {
        DocumentStateManager.HandleRevitViewChangeEvent(e);
    }

    /// <summary>
    /// The stored opt-in values are read only once per session, guarded by AreAnalyticsValuesSet.
    /// AreAnalyticsEnabled is read only when analytics were accepted; otherwise it keeps its
    /// previous value. The company override and the EULA check run on every call.
    /// </summary>
    public static void CheckAnalyticsAndEULAAccepted()
    {
        // Subsequent run session, check if analytics opt-in values were set via opt-in service        
        if (!GlyphState.Instance.AreAnalyticsValuesSet)
        {
            GlyphState.Instance.AreAnalyticsAccepted = GlyphState.AreGlyphAnalyticsAccepted();

            if (GlyphState.Instance.AreAnalyticsAccepted)
            {
                GlyphState.Instance.AreAnalyticsEnabled = GlyphState.AreGlyphAnalyticsEnabled();
            }
        }
        // This is set whether or not the values were read, so later calls skip the stored opt-in
        // lookup.
        GlyphState.Instance.AreAnalyticsValuesSet = true;

        // Company overrides and disables analytics
        if (GlyphState.Instance.AreCompanyAnalyticsDisabled)
        {
            // The company setting wins over the user choice and is applied on every call, even
            // after the opt-in values are cached.
            GlyphState.Instance.AreAnalyticsEnabled = false;
        }

        //Check EULA Acceptance
        GlyphState.Instance.IsTheEULAAccepted = GlyphState.HasEULABeenAcceptedOrSeen();
        // Three outcomes are possible. If the EULA was accepted and not updated, IsTheEULAAccepted
        // stays true and IsUpdateEULAAvailable is untouched. If it was accepted but then updated,
        // acceptance becomes false and an update is flagged. If it was never accepted, an update
        // is flagged. IsUpdateEULAAvailable is never set back to false here.
        if (GlyphState.Instance.IsTheEULAAccepted)
        {
            var isNewerVersionOfEULAAvailable =GlyphState.HasTheEULABeenUpdated();

            if (isNewerVersionOfEULAAvailable)
            {
                GlyphState.Instance.IsUpdateEULAAvailable = true;
                GlyphState.Instance.IsTheEULAAccepted = false;
            }
        }
        else
        {
            GlyphState.Instance.IsUpdateEULAAvailable = true;
        }


    }


    /// <summary>
    /// Closes the UI only when every open document is the tracked one, a family document or a
    /// linked document. With tracked project A plus a linked model, closing proceeds; with another
    /// project B open, the handler returns early.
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
                if (!doc.Equals(RevitState.Document) && !doc.IsFamilyDocument && !doc.IsLinked)
                {
                    return;
                }
            }
            // Windows are closed only if the close button flag was set. Otherwise this call just
            // clears the flag and the item list.
            CloseVisibleUI();
        }
        catch (Exception e)
        {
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
    /// Detaches the view, closing and change handlers and the registry subscriptions, then requests
    /// a save from the page. It sets CloseButtonClicked last, so a later CloseVisibleUI will close
    /// a window.
    /// </summary>
    public void OnGlyphUICloseButton()
    {
        try
        {
            RevitState.UiApplication.ViewActivated -= ViewActivated;
            RevitState.UiApplication.Application.DocumentClosing -= OnDocumentClosing;
            RevitState.UiApplication.Application.DocumentChanged -= RevitState.ApplicationOnDocumentChanged;
        
      

            GlyphRegistry.Instance.UnsubscribeFromEventsAndUpdater();

            // The save request is sent as a message to the Blazor page, and this method does not
            // wait for any reply.
            RequestSavedBlazorGlyphItems();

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

    /// <summary>
    /// When the flag is set, the checks run in a fixed order: main window, then copilot window,
    /// then ribbon selection window. Only the first open one is closed per call, so with the main
    /// and copilot windows both open, only the main window closes.
    /// </summary>
    public static void CloseVisibleUI()
    {
        if (GlyphState.Instance.CloseButtonClicked)
        {
            if (MainWindow.IsOpen)
            {
                MainWindow.CloseUI();
            }
            else if (CopilotUIWindow.IsOpen)
            {
                CopilotUIWindow.CloseUI();
            }
            else if (RibbonButtonSelectionWindow.IsOpen)
            {
                RibbonButtonSelectionWindow.CloseUI();
            }
        }

        // The flag is reset and the item list cleared whether or not any window was closed.
        GlyphState.Instance.CloseButtonClicked = false;
        RevitState.GlyphItemList = null;
    }

    /// <summary>
    /// Sends the RequestSaveItems function name with an empty payload.
    /// </summary>
    public static void RequestSavedBlazorGlyphItems()
    {
        GlyphPage.SendMessage(new PostMessage(RevitToBlazorFunctions.RequestSaveItems.ToString(), ""));
    }

    /// <summary>
    /// Same as RequestSavedBlazorGlyphItems but with the RequestSaveItemsDocumentChanged function
    /// name, so the page can tell a document change apart from a close.
    /// </summary>
    public static void RequestSavedBlazorGlyphItemsDocumentChanged()
    {
        GlyphPage.SendMessage(new PostMessage(RevitToBlazorFunctions.RequestSaveItemsDocumentChanged.ToString(), ""));
    }
}
