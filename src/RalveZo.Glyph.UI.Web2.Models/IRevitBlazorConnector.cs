/*
 * Declares the calls the web page makes into the Revit side: reading the active or picked views
 * and sheets, starting element picks, pressing Revit's finish or cancel button, running tasks,
 * bundles and assistant prompts, saving task lists with or without a model change, adding or
 * removing ribbon buttons, and reading filtered elements, category parameters, schedule filters
 * and sheet-import rows.
 */
using System.Collections.Generic;
using RalveZo.Glyph.Model.CommandSettings.Sheets;
using RalveZo.Glyph.Model.Selection;
using RalveZo.Glyph.Model.Settings.NamingScheme;
using RalveZo.Glyph.Model.Task;

namespace RalveZo.Glyph.UI.Web2.Models
{
    /// <summary>
    /// What the web page asks of Revit.
    /// </summary>
    public interface IRevitBlazorConnector
    {
        List<ElementSelection> GetActiveViewOrSheet();
        List<ElementSelection> GetPickViewsOrSheets(int viewOrSheetMode);
        void PickElements(int viewOrSheetMode, string category);
        void FinishOrCancelButtonRevit(string button);
        void RunTask(GlyphTask task);
        void RunBundle(GlyphBundle bundle);
        void RunCopilotTask(string prompt);
        void CancelCopilotRun();
        void SaveTasks(GlyphItemList glyphItemList);
        void SaveTasksAndChangeModel(GlyphItemList glyphItemList);
        void AddOrDeleteTaskToRibbon(GlyphTask task);
        List<string> GetFilteredElements(ElementSelectionList elementSelectionList);
        string GetParametersFromCategory(int categoryId);
        List<RoomScheduleFilter> GetFiltersFromSchedule(string scheduleUniqueId);
        List<ElementSelection> GetSheetImportRows(SheetImportSettings settings);
        void ClearCopilotConversationHistory();
        void SetTrialAssistantUsage(string usage);
        void SetActiveMode(string mode);
    }
}
