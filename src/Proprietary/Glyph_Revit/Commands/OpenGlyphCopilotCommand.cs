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
using RalveZo.Glyph.Revit.Revit.RevitParameterUpdate;
using RalveZo.Glyph.UI;
using RalveZo.Glyph.Analytics;
using RalveZo.Glyph.Analytics.Enum;
using RalveZo.Glyph.Analytics.Helper;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Revit.Revit.Bundles;
using RalveZo.Glyph.Model.Selection;
using RalveZo.Glyph.Revit.Revit.RevitGlyphElementCreation.Revit.Elements.Creation;
using RalveZo.Glyph.Revit.Revit.RevitSharedParameters;
using RalveZo.Glyph.Revit.State;
using RalveZo.Glyph.UI.ViewModel.Revit;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Revit.Application;
using RalveZo.Revit.Application.DynamicModelUpdate;
using RalveZo.Revit.Application.ExternalEvents;
using RalveZo.Glyph.UI.GlyphCopilotUI;
using RalveZo.Glyph.Model.GlyphAI.Models;
using RalveZo.Glyph.Model.GlyphAI.Services;
using RalveZo.Glyph.Model.GlyphAI.Diagnostics;
using RalveZo.Glyph.UI.Web2.Pages;
using RalveZo.Glyph.Model.GlyphAI.Providers.OpenAI.PromptCatalog;
using RalveZo.Glyph.Revit.RibbonManagement;
using RalveZo.Glyph.Model.GlyphAI.Services.Interfaces;
using RalveZo.Glyph.Model.GlyphAI.Services.Materials;
using RalveZo.Glyph.Model.GlyphAI.Providers.OpenAI.PromptCatalog.Services;
using Task = System.Threading.Tasks.Task;
using RalveZo.Glyph.Model.GlyphAI.Services.Threads;
using RalveZo.Glyph.Revit.RevitGlyphAI.RevitGlyphBootstrap;
using System.Threading.Tasks;
using RalveZo.CommonRevit.ModelTransfer.Data;
using RalveZo.Glyph.Model.GlyphAI.Models.Enums;
using RalveZo.Glyph.Model.GlyphAI.Providers.OpenAI;
using RalveZo.Glyph.Model.GlyphAI.Providers.OpenAI.StructuredResponse;
using RalveZo.Glyph.Model.GlyphAI.Services.Shared;
using RalveZo.Glyph.Revit.RevitGlyphAI.RevitToolsSchema;
using RalveZo.Glyph.Revit.RevitGlyphAI.RevitToolsSchema.Tools;
using RalveZo.Glyph.UI.ViewModel.GlyphAI;
using RalveZo.CommonRevit.ModelTransfer.V2.Data;
using RalveZo.CommonRevit.ModelTransfer.V2.Elements;
using RalveZo.CommonRevit.ModelTransfer.V2.GeometryData;
using RalveZo.CommonRevit.ModelTransfer.V2.Materials;
using RalveZo.CommonRevit.ModelTransfer.V2.NamedSpatialContainers;
using RalveZo.CommonRevit.ModelTransfer.V2.Parameters;
using RalveZo.Revit.CommandQueue;
using Newtonsoft.Json;
using RalveZo.Glyph.Model.GlyphAI.Schemas;
using RalveZo.Glyph.Model.GlyphAI.Serializable.Plans;
using RalveZo.Glyph.Model.GlyphAI.Providers;
using RalveZo.Glyph.Model.GlyphAI.Schemas.PlanVALIDATEandEXECUTE;
using RalveZo.Glyph.Model.GlyphAI.Services.Testing;
using RalveZo.Glyph.Revit.Revit.RevitBundleBootstrapping;
using RalveZo.Glyph.Revit.Revit.RevitParameterGet;
using RalveZo.Glyph.Revit.Revit.RevitSelectionHandling;
using RalveZo.Glyph.Revit.Revit.RevitSharedParameters;
using RalveZo.Glyph.Revit.State.Parameters;
using RalveZo.Glyph.Revit.State.SelectionServices.Previews;
using RalveZo.Glyph.UI.GlyphCopilotUI.GlyphCopilotUI;
using RalveZo.Glyph.UI.GlyphCopilotUI.GlyphCopilotUI.WebUIConnections;
using RalveZo.Glyph.UI.RibbonTaskButtons;
using RalveZo.Glyph.UI.ViewModel.GlyphAI.Library;
using RalveZo.Glyph.UI.ViewModel.GlyphAI.Services.Revit;
using RalveZo.Licensing.DotNet;

namespace RalveZo.Glyph.Revit.Commands;

[Transaction(TransactionMode.Manual)]
public partial class OpenGlyphCopilotCommand : EvolveRevitCommand
{

    public override string IconPath => "RalveZo.Glyph.Revit.Resources.Glyph_Copilot32.png";
    public override Result Execute(UIApplication uiapp)
    {
        try
        {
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
            GlyphStartup.Initialize(uiapp);
            GlyphState.EnsureDirectoriesExist();
            var verifyGlyphAccessPrivileges = RevitState.VerifyUser();
            if (verifyGlyphAccessPrivileges == false)
            {
                return Result.Cancelled;
            }
            RevitExecutionQueue.Enqueue(OpenGlyphUI, ThreadRouter.Main);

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
            GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString(),
                AnalyticsEventStatus.Failed,
                new List<AnalyticsEventParam>()
                {
                    new(EventProperty.details.ToString(),
                        AnalyticsHelper.TrimErrorAndGetLine("127c:" + e.Message + e.StackTrace))
                }, true, false);
        }
    }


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
