/*
 * Turns imported workbook data into sheet view models and pre-maps each sheet's columns to
 * parameters by position. The first column maps to the sheet number parameter, the second to the
 * sheet name parameter, and every later column to the parameter named "None". Without any
 * parameters no workbook is built and null is returned.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalveZo.Glyph.Model.LanguageConverter;
using RalveZo.Glyph.Model.Utilities;
using RalveZo.Glyph.UI.ViewModel.Revit;
using RalveZo.Common.IO;

namespace RalveZo.Glyph.UI.ViewModel.ImportSheetsViewModels
{
    public partial class TabularWorkbookViewModel : BaseViewModel
    {


        public static TabularWorkbookViewModel CreateTabularWorkbookViewModelFromData(TabularWorkbookData data, IList<ParameterViewModel> paramVms)
        {
            // A null or empty list returns null before data is read, so callers must handle a null
            // workbook.
            if (paramVms == null || paramVms.Count == 0)
                return null;


            var worksheets = new ObservableCollection<TabularSheetViewModel>();

            foreach (var wData in data.Worksheets)
            {
                var w = TabularSheetViewModel.CreateTabularSheetViewModel(wData);

                DebugLogger.Log($"CreateTabularWorkbookViewModelFromData WorksheetName {w.WorksheetName}");
                DebugLogger.Log($"CreateTabularWorkbookViewModelFromData Columns.Count {w.Columns.Count}");

                worksheets.Add(w);

                // The position counter restarts for each worksheet, so every sheet gets the same
                // mapping.
                var index = 0;

                foreach (var col in w.Columns)
                {
                    ParameterViewModel paramVm;
                    // With columns A, B, C and D, A gets the number parameter, B the name
                    // parameter, and C and D "None". If a matching name is missing from the list,
                    // the column's Parameter is null.
                    if (index == 0)
                        paramVm = paramVms.FirstOrDefault(p => p.ParameterName.Equals(LanguageConverter.SheetNumberParameterString()));
                    else if (index == 1)
                        paramVm = paramVms.FirstOrDefault(p => p.ParameterName.Equals(LanguageConverter.SheetNameParameterString()));
                    else
                        paramVm = paramVms.FirstOrDefault(p => p.ParameterName.Equals("None"));

                    col.Parameter = paramVm;
                    index++;
                }
            }

            // The workbook name is used as both the file name and the file path.
            return new TabularWorkbookViewModel(data.WorkbookName, data.WorkbookName, worksheets);
        }


        /// <summary>
        /// Leaves every property at its default value.
        /// </summary>
        private TabularWorkbookViewModel()
        {

        }

        private TabularWorkbookViewModel(string fileName, string filePath, ObservableCollection<TabularSheetViewModel> worksheets)
        {
            FileName = fileName;
            FilePath = filePath;
            Worksheets = worksheets;
        }
    }
}
