using System.Collections.Generic;
using NPOI.XSSF.UserModel;
using RalveZo.Glyph.UI.ViewModel.ImportSheetsViewModels;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;

namespace RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Sheets
{
    public partial class TaskSheetImportSettingsViewModel
    {
        private XSSFWorkbook workbook;
        private IList<XSSFSheet> worksheets;
        private TabularWorkbookViewModel workbookViewModel;
        private CreateSheetsFromExcelToolViewModel createSheetsViewModel;
        private string startingCell;

        /// <summary>The task the import belongs to, whose selection lists get the sheets to make.</summary>
        public GlyphTaskViewModel AssociatedGlyphTaskViewModel { get; set; }
        public string FilePathForImport { get; set; }
        /// <summary>A workbook is chosen, so it can be read.</summary>
        public bool EnableParse { get; set; }
        public ElementViewModel TitleBlockType { get; set; }
        /// <summary>The worksheet picked for the sheets' data.</summary>
        public WorksheetSelection WorkSheet { get; set; } = new WorksheetSelection();

        public class WorksheetSelection
        {
            public List<TabularSheetViewModel> SelectedSheet { get; set; }
        }
    }
}
