/*
 * Names the messages between Revit and the hosted Blazor page: one enum lists the calls Revit
 * makes into the page, and the other lists the calls the page makes to Revit.
 */
namespace RalveZo.Glyph.UI.Web2.Models
{
    /// <summary>The page functions Revit calls.</summary>
    public enum RevitToBlazorFunctions
    {
        ConsoleLog,
        SetGlyphState,
        SetAnalyticsPosterProperties,
        SetAnalyticsProperties,
        SetRevitState,
        SetGlyphItemList,
        SetIsRibbonUI,
        SetSelectedGlyphItemForRibbonUI,
        /// <summary>
        /// Unlike the other members, this one starts with a lower-case letter.
        /// </summary>
        setIsCopilotUI,
        SetFinalizeInitiation,
        ReceiveActiveView,
        ReceivePickViewsOrSheets,
        ReceiveFilteredElementsOnly,
        ReceiveNewParametersFromCategory,
        ReceiveScheduleFilters,
        ReceiveSheetImportRows,
        RequestSaveItems,
        RequestSaveItemsDocumentChanged,
        OpenSnackBar,
        ReceiveCopilotAnswer
    }

    /// <summary>The calls the page makes to Revit; a message the page names otherwise reads as <see cref="None"/>.</summary>
    public enum BlazorToRevitFunction
    {
        /// <summary>
        /// As the first member, this is the enum's default value, which a message naming no known
        /// call reads as.
        /// </summary>
        None,
        MainWindowReady,
        SendActiveView,
        PickViewsOrSheets,
        PickElements,
        FinishOrCancel,
        ExecuteTask,
        ExecuteBundle,
        ExecuteGlyphCopilotTask,
        CancelGlyphCopilotRun,
        SaveItems,
        SaveItemsChangeModel,
        SaveOrDeleteTaskToRibbon,
        GetFilteredElements,
        SaveAnalyticsChoice,
        SaveEULAAcceptedVersionAndAnalytics,
        GetParametersFromCategory,
        BuildScheduleFilterSetViewModels,
        GetSheetImportRows,
        ClearCopilotConversationHistory,
        SetTrialAssistantUsage,
        SetActiveMode
    }
}
