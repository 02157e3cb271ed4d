/*
 * Builds the sheet-import task's settings from a spreadsheet file: the constructor restores the
 * file path and title block, then the UI calls these methods in turn.
 * CreateWorkSheetImportSelectionViewModel reads the workbook and lists its worksheets for the user
 * to pick from. CreateDataFromUserSelection turns the picked worksheets into tabular data and view
 * models, keeping them in fields. CreateSheetViewModelsFromTabularData lists the rows to be placed
 * as sheets. GetCommandSettings and CreateFromUserInputs read those fields back when saving, so
 * those fields stay null until the user has made a selection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Sheets;
using RalveZo.Glyph.Model.LanguageConverter;
using RalveZo.Glyph.Model.Utilities;
using RalveZo.Glyph.UI.ViewModel.ImportSheetsViewModels;
using RalveZo.Glyph.UI.ViewModel.Revit;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.State;
using NPOI.XSSF.UserModel;
using RalveZo.Common.IO;

namespace RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Sheets
{
    public partial class TaskSheetImportSettingsViewModel : BaseCommandSettingViewModel
    {
        public TaskSheetImportSettingsViewModel(SheetImportSettings importSettings, GlyphTaskViewModel glyphTaskViewModel)
        {
            AssociatedGlyphTaskViewModel = glyphTaskViewModel;

            var filepath = importSettings.FilePath;
            FilePathForImport = filepath;

            // Parsing is enabled only when a path was stored; a blank or whitespace path leaves
            // EnableParse at its default.
            if (!String.IsNullOrWhiteSpace(filepath))
                this.EnableParse = true;

            // The stored title block is matched by UniqueId; if it no longer exists, the first
            // title block is used, and TitleBlockType stays null only when the project has none.
            TitleBlockType = ViewModel.State.RevitStateViewModel.Instance.TitleBlocks.FirstOrDefault(x => x.UniqueId.Equals(importSettings.TitleBlockTypeUniqueId));
            
            if (TitleBlockType == null)
                TitleBlockType = ViewModel.State.RevitStateViewModel.Instance.TitleBlocks.FirstOrDefault();
        }

        #region IO to ViewModel Creation
        public WorksheetImportSelectionViewModel CreateWorkSheetImportSelectionViewModel()
        {
            // The workbook and worksheet list are kept in fields so later steps can resolve the
            // user's choices against the same loaded workbook.
            workbook = IO.GetWorkbookFromFile(FilePathForImport);
            worksheets = IO.GetWorksheetsFromWorkbook(workbook);

            IList<TabularSheetImportViewModel> sheetImportViews = new List<TabularSheetImportViewModel>();
             
            foreach (var sh in worksheets)
            {
                // Each entry carries the worksheet's index in the workbook, which
                // CreateDataFromUserSelection later uses to find the worksheet again, plus its
                // name and physical row count.
                sheetImportViews.Add(new TabularSheetImportViewModel(
                    workbook.GetSheetIndex(sh),
                    sh.SheetName,
                    sh.PhysicalNumberOfRows));
            }

            return new WorksheetImportSelectionViewModel(sheetImportViews);
        }

        public List<ElementViewModel> CreateSheetViewModelsFromTabularData(
            TabularSheetViewModel selectedSheet,
            IList<TabularRowViewModel> selectedRows)
        {
            var sheetViewModels = new List<ElementViewModel>();

            foreach (var row in selectedRows)
            {
                // A row's name and number cells are found by the parameter assigned to their
                // column, compared with the localized sheet name and sheet number parameter names.
                TabularCellViewModel sheetNameCell = row.Cells
                .FirstOrDefault(c => c.ParentColumn.Parameter.ParameterName
                .Equals(LanguageConverter.SheetNameParameterString()));

                TabularCellViewModel sheetNumberCell = row.Cells
                .FirstOrDefault(c => c.ParentColumn.Parameter.ParameterName
                .Equals(LanguageConverter.SheetNumberParameterString()));

                ElementViewModel rowItem = null;
                if (sheetNameCell != null && sheetNumberCell != null)
                {
                    // Rows with an empty name or number produce no entry at all, unlike rows with
                    // no name or number column, which get a placeholder below.
                    if(string.IsNullOrEmpty(sheetNameCell.Value.ToString()) || string.IsNullOrEmpty(sheetNumberCell.Value.ToString()))
                    {
                        continue; //check if the cell value is empty
                    }

                    // The UniqueId is the row's position in selectedSheet.Rows, so a row not in
                    // that list is skipped. For example, index 3 with number "A101" and name
                    // "Plan" gives UniqueId "3" and the name "A101 - Plan".
                    int index = selectedSheet.Rows.IndexOf(row);
                    if(index == -1)
                    {
                        DebugLogger.Log("row is not in selectedSheet.Rows");
                        continue; //this sheet is not selected for placement
                    }

                    Console.Write($"Index row {index}");

                    rowItem = new ElementViewModel(
                        RevitStateViewModel.Instance.CurrentProjectName,
                        -1,
                        $"{index}",                 //UniqueId
                        $"{sheetNumberCell.Value} - {sheetNameCell.Value.ToString()}",
                        false);                     //Is not yet placed
                }
                else
                {
                    // When either column is unassigned, every row gets a placeholder with an empty
                    // UniqueId.
                    rowItem = new ElementViewModel(
                        RevitStateViewModel.Instance.CurrentProjectName,
                        -1,
                        "",
                        $"NO NAME FOUND",
                        false);
                }

                sheetViewModels.Add(rowItem);
            }

            return sheetViewModels;
        }

        public TabularWorkbookData CreateDataFromUserSelection(
            WorksheetImportSelectionViewModel importViewModel,
            IList<XSSFSheet> worksheets,
            XSSFWorkbook workbook)
        {
            //this gets the indicies out of the WorksheetImportSelectionViewModel
            var selectedWorksheets = importViewModel.SheetImportOptions.Where(w => w.IsSelected).ToList();
            // Start cells are taken in the order the selected options are listed, while
            // selectedSheets below keeps the order of the worksheets argument.
            var selectedStartRows = selectedWorksheets.Select(w => w.StartingCell).ToList();
            var selectedWorksheetIndices = selectedWorksheets.Select(w => w.WorkbookIndex);

            // Worksheets are matched by their index in the workbook, not by name.
            var selectedSheets = worksheets
                .Where(ws => selectedWorksheetIndices
                .Contains(workbook.GetSheetIndex(ws)))
                .ToList();//actually the sheets from the XSSWookbook where the Index is one of the indicies in the selectedWorksheetIndices

            DebugLogger.Log($"IList<XSSFSheet> selectedSheets {selectedSheets.Count}");

            var data = TabularWorkbookData.CreateTabularWorkbookData(
                        Path.GetFileName(this.FilePathForImport),
                        selectedSheets,
                        selectedStartRows);

            // Only parameters of the Revit Sheets category are offered for column mapping.
            var sheetParameters = RevitStateViewModel.Instance.CategoryAndParameters.FirstOrDefault(c => c.CategoryId == (int)Autodesk.Revit.DB.BuiltInCategory.OST_Sheets).Parameters;
            workbookViewModel = TabularWorkbookViewModel.CreateTabularWorkbookViewModelFromData(data, sheetParameters);
            // A null parameter list becomes an empty collection, so the tool view model always
            // gets a collection.
            createSheetsViewModel = new CreateSheetsFromExcelToolViewModel(workbookViewModel, new System.Collections.ObjectModel.ObservableCollection<ParameterViewModel>(sheetParameters ?? new List<ParameterViewModel>()));
            // Only the first selected worksheet's starting cell is kept for saving.
            startingCell = selectedStartRows.FirstOrDefault();
            return data;
        }
        #endregion

        /// <summary>
        /// The settings with the user's choice saved in them (worksheet, starting cell, each column's parameter), so that the task
        /// reads its workbook again when it runs from the page.
        /// </summary>
        protected override IGlyphTaskSettings GetCommandSettings()
        {
            // The saved worksheet is the one in workbookViewModel whose name matches the first
            // selected sheet. It is null if nothing was imported or selected.
            var worksheet = workbookViewModel?.Worksheets.FirstOrDefault(x => x.WorksheetName == WorkSheet.SelectedSheet?.FirstOrDefault()?.WorksheetName);
            return new SheetImportSettings
            {
                FilePath = this.FilePathForImport,
                CreationData = this.CreateFromUserInputs(this.workbookViewModel),
                TitleBlockTypeUniqueId = this.TitleBlockType == null ? null : this.TitleBlockType.UniqueId,
                WorksheetName = worksheet?.WorksheetName,
                StartingCell = startingCell ?? "A2",
                ColumnParameterIds = (worksheet?.Columns ?? new System.Collections.ObjectModel.ObservableCollection<TabularColumnViewModel>())
                    .Select((c, i) => (i, c.Parameter)).Where(c => c.Parameter != null && c.Parameter.ParameterName != "<None>")
                    .ToDictionary(c => c.i, c => c.Parameter.ParameterId)
            };
        }

        #region Saving to SheetData
        /// <summary>
        /// Returns null when no workbook view model exists, empty data when no sheet is selected,
        /// and otherwise the first selected sheet's data with its column-to-parameter pairs.
        /// </summary>
        public SheetImportData CreateFromUserInputs(TabularWorkbookViewModel wbViewModel)
        {
            if(wbViewModel != null)
            {
                SheetImportData newData = new SheetImportData();

                // An empty selection still returns a non-null, empty object, unlike a null
                // workbook view model.
                if(WorkSheet.SelectedSheet == null || !WorkSheet.SelectedSheet.Any()) //handle no selection
                {
                    return newData;
                }
                

                //match track the same sheet from the selected exctive worksheet imports
                TabularSheetViewModel selected = createSheetsViewModel.LoadedWorkbook.Worksheets
                    .FirstOrDefault(x => x.WorksheetName.Equals(WorkSheet.SelectedSheet.FirstOrDefault().WorksheetName));

                // Any exception while reading the sheet or mapping its columns is logged, and the
                // data built so far is still returned.
                try
                {
                    //TabularSheetData should have rows
                    TabularSheetData tabularSheetData = selected.GetSheetData();
                    DebugLogger.Log($"tabularSheetData.Rows {tabularSheetData.Rows.Count}");

                    newData.WorkbookData.Add(selected.GetSheetData());

                    
                    foreach (TabularColumnViewModel col in selected.Columns)
                    {
                        // Columns set to "<None>" are not mapped; the rest are keyed by ColumnId.
                        if (col.Parameter.ParameterName != "<None>")
                            newData.AddColumnParameterKeyValuePair(col.ColumnId, col.Parameter.ParameterId);
                    }


                }
                catch (Exception e)
                {
                    DebugLogger.Log("catch CreateFromUserInputs " + e.StackTrace);
                }

                return newData;

            }
            DebugLogger.Log("TabularWorkbookViewModel is null");
            return null;
        }



        #endregion
    }
}
