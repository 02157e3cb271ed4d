/*
 * Backs the settings page of a task that creates sheets from an Excel workbook. ImportExcelCommand
 * stores a chosen file path and turns on EnableParse. ParseExcelDataCommand then reads the
 * workbook, asks which worksheets and start cells to use, and lets the user map columns to sheet
 * parameters in a second dialog. It finishes by replacing the task's selection lists with one list
 * of new sheet view models, all preselected. The mapped workbook is kept in workbookViewModel so
 * that GetCommandSettings can later pack it into SheetImportSettings with the path and title
 * block, and failures in either command are logged against the associated task and shown in a
 * snackbar.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RalveZo.Common.DependencyInjection;
using RalveZo.Common.IO;
using RalveZo.Common.UI.Commands;
using RalveZo.Glyph.Core.CommandSettings;
using RalveZo.Glyph.Core.CommandSettings.Sheets;
using RalveZo.Glyph.Core.Enums;
using RalveZo.Glyph.Core.Exceptions;
using RalveZo.Glyph.Core.Logger;
using RalveZo.Glyph.Revit.Convert.UI;
using RalveZo.Glyph.UI.Controls.Selection;
using RalveZo.Glyph.UI.Extensions;
using RalveZo.Glyph.UI.State;
using RalveZo.Glyph.UI.ToolWindows.ViewModel;
using RalveZo.Glyph.UI.ToolWindows.XAML;
using RalveZo.Glyph.UI.ViewModels.IO;
using RalveZo.Glyph.UI.ViewModels.Revit;
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;
using RalveZo.Glyph.UI.ViewModels.Revit.Views;

namespace RalveZo.Glyph.UI.Tasks.TaskSettingCollections.Sheets
{
    public class TaskSheetImportSettingsViewModel : BaseCommandSettingViewModel
    {
        /// <summary>
        /// Task that receives the parsed sheets and whose id and name label every failure log
        /// entry; set once in the constructor and used by both commands.
        /// </summary>
        public GlyphTaskViewModel AssociatedGlyphTaskViewModel;

        /// <summary>
        /// Assigned after the worksheets are read and before the column-mapping dialog opens, so it
        /// keeps the last mapping even if that dialog is cancelled; null until a parse gets that
        /// far.
        /// </summary>
        private TabularWorkbookViewModel workbookViewModel;

        #region BINDABLE PROPERTIES

        private string filePath;
        public string FilePathForImport
        {
            get => filePath;
            set
            {
                // The ordinal comparison skips the change notification when the same path is
                // assigned again, for example when the constructor restores a saved path.
                if (string.Equals(filePath, value, StringComparison.Ordinal)) return;
                filePath = value;
                OnPropertyChanged(nameof(FilePathForImport));
            }
        }

        /// <summary>
        /// Owner window for the two dialogs opened while parsing; it is marked for injection and is
        /// not set by the constructor.
        /// </summary>
        [InjectDependency] private MainWindow mainWindowInstance;

        private TitleBlockTypeViewModel titleBlockType;

        public TitleBlockTypeViewModel TitleBlockType
        {
            get => titleBlockType;
            set
            {
                if (Equals(titleBlockType, value)) return;
                titleBlockType = value;
                OnPropertyChanged(nameof(TitleBlockType));
            }
        }

        #endregion

        public ICommand ImportExcelCommand { get; }

        private bool enableParse;
        /// <summary>
        /// Tracks whether a non-blank path is available: the constructor sets it from the saved
        /// path, and ImportExcel sets or clears it after the file dialog.
        /// </summary>
        public bool EnableParse
        {
            get => enableParse;
            set
            {
                if (enableParse == value) return;
                enableParse = value;
                OnPropertyChanged(nameof(EnableParse));
            }
        }


        public ICommand ParseExcelDataCommand { get; }

        public TaskSheetImportSettingsViewModel(ObservableCollection<ElementViewModelSelectionList> selectionLists, SheetImportSettings importSettings, GlyphTaskViewModel glyphTaskViewModel) 
        {
            AssociatedGlyphTaskViewModel = glyphTaskViewModel;

            var path = importSettings.FilePath;
            FilePathForImport = path;

            // A saved path from earlier settings enables parsing at once, without reopening the
            // file dialog.
            if (!string.IsNullOrWhiteSpace(path)) EnableParse = true;

            // Restores the saved title block by matching unique ids; a null or stale saved id
            // matches nothing.
            TitleBlockType = RevitStateViewModel.Instance.TitleBlocks
                .Cast<TitleBlockTypeViewModel>()
                .FirstOrDefault(x => x.UniqueId.Equals(importSettings.TitleBlockTypeUniqueId));

            // Falls back to the first title block when nothing matched; stays null when there are
            // no title blocks or the first item is not a TitleBlockTypeViewModel.
            if(TitleBlockType == null) TitleBlockType = RevitStateViewModel.Instance.TitleBlocks.FirstOrDefault() as TitleBlockTypeViewModel;

            // Both lambdas ignore the command parameter.
            ImportExcelCommand = new RelayCommand(x => ImportExcel());
            ParseExcelDataCommand = new RelayCommand(x => ParseExcelDataToSheetData());
          }

        private void ImportExcel()
        {
            try
            {
                var input = new Microsoft.Win32.OpenFileDialog
                {
                    Title = "Import Excel File for Sheet Creation",
                    Filter = "Excel Files|*.xls;*.xlsx;*.xlsm"
                };

                // The dialog result is not checked; a cancelled dialog leaves FileName empty,
                // which the blank check below handles.
                input.ShowDialog();

                var path = input.FileName;
                if (string.IsNullOrWhiteSpace(path))
                {
                    // Cancelling disables parsing but leaves the previous path in
                    // FilePathForImport.
                    EnableParse = false;
                    return;
                }

                FilePathForImport = path;
                EnableParse = true;
            }
            catch (Exception e1)
            {
                // The logger's task id, timestamp and item name are set before Log is called, so
                // the failure entry is tied to this task.
                GlyphLogger.CurrentTaskLogId = (AssociatedGlyphTaskViewModel.Task.GlyphTaskId.ToString(), DateTime.Now);
                GlyphLogger.CurrentItemName = AssociatedGlyphTaskViewModel.Name;
                GlyphLogger.Log(new TaskLog
                {
                    Status = Status.Failed,
                    ElementAction = ElementAction.CreateSheet,
                    Notes = $"{e1.ToString()}"
                });

                MainWindow.OpenSnackBar($"{AssociatedGlyphTaskViewModel.Name} failed. See report for more details.", ReportType.Fail);
            }
        }

        private void ParseExcelDataToSheetData()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(FilePathForImport)) return;
                var workbook = IO.GetWorkbookFromFile(FilePathForImport);

                var worksheets = IO.GetWorksheetsFromWorkbook(workbook);
                IList<TabularSheetImportViewModel> importOptions = new List<TabularSheetImportViewModel>();
                foreach (var worksheet in worksheets)
                {
                    // Each option records the worksheet's workbook index, name and physical row
                    // count; the index is what CreateDataFromUserSelection later uses to match
                    // choices back to worksheets.
                    importOptions.Add(new TabularSheetImportViewModel(workbook.GetSheetIndex(worksheet), worksheet.SheetName, worksheet.PhysicalNumberOfRows));
                }

                var importViewModel = new WorksheetImportSelectionViewModel(importOptions);

            // Fails when no worksheet has a physical row, and also when the workbook has no
            // worksheets, since Any on an empty list is false; the exception goes to the catch
            // below and is logged.
            if (!importViewModel.SheetImportOptions.Any(s => s.NumberRows > 0))
            {
                throw new GlyphException("Imported sheet doesn't contains any valid arrows");
            }

            var importToolWindow = new GenericToolWindow(mainWindowInstance, "Select Worksheets", importViewModel, 400, 600, ResizeMode.NoResize);
           // Cancelling the worksheet picker ends the command without touching the task.
           if (importToolWindow.ShowDialog().IsSameAs(false)) return;

           if (!importViewModel.SheetImportOptions.Any(s => s.IsSelected))
           {
                MainWindow.OpenSnackBar("Please select at least one worksheet.", ReportType.Notification);
                return;
           }

           // Builds data from only the ticked worksheets; a null result is treated here as a bad
           // start-cell entry, as the message below shows.
           var workbookData = CreateDataFromUserSelection(importViewModel, worksheets, workbook);
        
            if(workbookData == null)
            {
                MainWindow.OpenSnackBar("Start cells can only contain letters and numbers. Ex: A1", ReportType.Fail);
                return;
            }

            // Add columns using the sheet parameters
            var sheetCategoryEnum = EnumToIntConverter.SheetCategoryEnum;
            var availableParameters = new ObservableCollection<ParameterViewModel>(
                ParameterViewModelBuilder.GetParameterViewModelsForCategory(sheetCategoryEnum, true));
            // Index 0 gets a "<None>" entry with id -1 so a column can stay unmapped;
            // CreateFromUserInputs skips any column mapped to that name.
            availableParameters.Insert(0, new ParameterViewModel(-1, "<None>", -1, true, false, true, Autodesk.Revit.DB.StorageType.ElementId));

            // Create the Workbook view model
            workbookViewModel = TabularWorkbookViewModel.CreateTabularWorkbookViewModelFromData(workbookData, availableParameters);

            var createSheetsWindow =
                new CreateSheetsFromExcelToolViewModel(workbookViewModel, availableParameters);

            var createSheetsFromExcelToolWindow = new GenericToolWindow(mainWindowInstance, "Create Sheets in Revit",
                createSheetsWindow, 800, 600, ResizeMode.CanResize);
            if (createSheetsFromExcelToolWindow.ShowDialog().IsSameAs(false)) return;

            // Reached only after the mapping dialog is confirmed; yields one sheet view model per
            // row across all worksheets, e.g. worksheets with 10 and 5 rows give 15 sheets.
            var newSheetViewModels = CreateSheetViewModelsFromTabularData(workbookViewModel.Worksheets);

            // The category is found by matching element id against the sheet category; if none
            // matches, null is passed.
            var elementViewModelSelectionList = new ElementViewModelSelectionList(
                "1",
                false,
                true,
                RevitStateViewModel.Instance.Categories.FirstOrDefault(c => c.ElementId.Equals(sheetCategoryEnum)) as CategoryViewModel,
                AssociatedGlyphTaskViewModel.DeleteElementViewModelSelectionList,
                AssociatedGlyphTaskViewModel.ElementSelectionListSelectionChange,
                true);
            elementViewModelSelectionList.UpdateElementsForSelection(sheetCategoryEnum,
                new ObservableCollection<ElementViewModel>(newSheetViewModels));
            // Every new sheet starts selected; the cast requires each element view model to be a
            // SelectionWrapperViewModel.
            foreach (var thing in elementViewModelSelectionList.ElementViewModels)
            {
                ((SelectionWrapperViewModel)thing).IsSelected = true;
            }

            // Existing selection lists are replaced, not merged, so a second parse drops the
            // sheets from the first.
            AssociatedGlyphTaskViewModel.SelectableElementsLists.Clear();
            AssociatedGlyphTaskViewModel.SelectableElementsLists.Add(elementViewModelSelectionList);

            // The task is told the selection changed before it switches to the Selection page.
            AssociatedGlyphTaskViewModel.ElementSelectionListSelectionChange();
            
            AssociatedGlyphTaskViewModel.UpdateDisplayedTaskPage(TaskPage.Selection);
            
            }
            catch (Exception e)
            {
                GlyphLogger.CurrentTaskLogId = (AssociatedGlyphTaskViewModel.Task.GlyphTaskId.ToString(), DateTime.Now);
                GlyphLogger.CurrentItemName = AssociatedGlyphTaskViewModel.Name;
                GlyphLogger.Log(new TaskLog
                {
                    Status = Status.Failed,
                    ElementAction = ElementAction.CreateSheet,
                    Notes = $"{e.ToString()}"
                });

                MainWindow.OpenSnackBar($"{AssociatedGlyphTaskViewModel.Name} failed. See report for more details.",
                    ReportType.Fail);
            }
        }
        
        private IList<SheetViewModel> CreateSheetViewModelsFromTabularData(IList<TabularSheetViewModel> worksheets)
        {
            IList<SheetViewModel> ret = new List<SheetViewModel>();
            foreach (var sheetViewModel in worksheets)
            {
                foreach (var row in sheetViewModel.Rows)
                {
                    // Cells are found by the name of the parameter their column is mapped to.
                    var sheetNum = row.Cells
                        .FirstOrDefault(c => c.ParentColumn.Parameter.ParameterName.Equals(Core.LanguageConverter.LanguageConverter.SheetNameParameterString()));
                    var sheetName = row.Cells
                        .FirstOrDefault(c => c.ParentColumn.Parameter.ParameterName.Equals(Core.LanguageConverter.LanguageConverter.SheetNumberParameterString()));
                    SheetViewModel sheetVM;
                    // Real values are used only when a row has cells mapped to both sheet
                    // parameters; otherwise placeholder texts are used, so every row still
                    // produces one sheet view model.
                    if (sheetNum != null && sheetName != null)
                    {
                        sheetVM = new SheetViewModel(sheetNum.Value.ToString(), sheetName.Value.ToString(),
                            -1, "");
                    }
                    else
                    {
                        sheetVM = new SheetViewModel("NO NAME FOUND", "NO NUMBER FOUND", -1, "");
                    }


                    ret.Add(sheetVM);
                }
            }

            return ret;
        }

        private TabularWorkbookData CreateDataFromUserSelection(WorksheetImportSelectionViewModel importViewModel,
            IList<NPOI.XSSF.UserModel.XSSFSheet> worksheets, NPOI.XSSF.UserModel.XSSFWorkbook workbook)
        {
            // Start cells are taken from the ticked options in option order, and worksheets are
            // matched to those options by workbook index rather than by name.
            var selectedWorksheets = importViewModel.SheetImportOptions.Where(w => w.IsSelected).ToList();
            var selectedStartCells = selectedWorksheets.Select(w => w.StartingCell).ToList();
            var selectedWorksheetIndices = selectedWorksheets.Select(w => w.WorkbookIndex);
            var selectedSheets = worksheets.Where(ws => selectedWorksheetIndices.Contains(workbook.GetSheetIndex(ws)))
                .ToList();
            // Only the file name, not the full path, is passed on as the workbook's name.
            return TabularWorkbookData.CreateTabularWorkbookData(Path.GetFileName(FilePathForImport), selectedSheets, selectedStartCells);
        }

        protected override IGlyphTaskSettings GetCommandSettings()
        {
            // CreationData is null when no parse reached the mapping step, and
            // TitleBlockTypeUniqueId is null when no title block is set.
            return new SheetImportSettings
            {
                FilePath = FilePathForImport,
                CreationData = CreateFromUserInputs(workbookViewModel),
                TitleBlockTypeUniqueId = TitleBlockType?.UniqueId
            };
        }

        /// <summary>
        /// Collects each worksheet's data plus a column-id to parameter-id pair for every mapped
        /// column; e.g. three columns mapped to two sheet parameters and "&lt;None&gt;" add two
        /// pairs. Returns null when no workbook has been parsed.
        /// </summary>
        private SheetImportData CreateFromUserInputs(TabularWorkbookViewModel wbViewModel)
        {
            if (wbViewModel != null)
            {
                var userData = new SheetImportData();
                foreach (var sheetViewModel in wbViewModel.Worksheets)
                {
                    try
                    {
                        userData.WorkbookData.Add(sheetViewModel.GetSheetData());
                    foreach (var tabularColumnViewModel in sheetViewModel.Columns)
                    {
                        // Columns left on the "<None>" entry added in ParseExcelDataToSheetData
                        // carry no parameter and are skipped.
                        if (tabularColumnViewModel.Parameter.ParameterName == "<None>") continue;
                        userData.AddColumnParameterKeyValuePair(tabularColumnViewModel.ColumnId,tabularColumnViewModel.Parameter.ParameterId);
                    }
                    }
                    catch (Exception)
                    {
                    }
                    
                }

                return userData;
            }

            return null;
        }
    }
}
