/*
 * Exposes the caller's worksheet import options as an observable collection for binding.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalveZo.Glyph.UI.Utility.Commands;
using RalveZo.Glyph.UI.ViewModels.Base;
using RalveZo.Glyph.UI.ViewModels.IO;

namespace RalveZo.Glyph.UI.ToolWindows.ViewModel
{
	public class WorksheetImportSelectionViewModel : BaseViewModel
	{
		public WorksheetImportSelectionViewModel(IEnumerable<TabularSheetImportViewModel> options)
		{
			// Copies the items, so later changes to the source sequence aren't seen; null options
			// throws.
			SheetImportOptions = new ObservableCollection<TabularSheetImportViewModel>(options);
		}

		public ObservableCollection<TabularSheetImportViewModel> SheetImportOptions { get; }
	}
}
