/*
 * Holds a loaded workbook and the candidate sheet parameters for creating sheets from a
 * spreadsheet, both supplied by the caller and fixed once constructed.
 */
using System.Collections.ObjectModel;
using RalveZo.Glyph.UI.ViewModels.Base;
using RalveZo.Glyph.UI.ViewModels.Revit;
using RalveZo.Glyph.UI.ViewModels.IO;
using RalveZo.Glyph.UI.Utility.Commands;

namespace RalveZo.Glyph.UI.ToolWindows.ViewModel
{
	public class CreateSheetsFromExcelToolViewModel : BaseViewModel
	{
		public TabularWorkbookViewModel LoadedWorkbook { get; }
		public ObservableCollection<ParameterViewModel> PossibleParameters { get; }

		public CreateSheetsFromExcelToolViewModel(
			TabularWorkbookViewModel loadedWorkbook,
			ObservableCollection<ParameterViewModel> sheetParams)

		{
			// A null workbook skips both assignments, leaving both get-only properties null
			// permanently.
			if (loadedWorkbook == null)
			{
				return;
			}
			this.LoadedWorkbook = loadedWorkbook;
			this.PossibleParameters = sheetParams;
		}


	}
}
