/*
 * Turns TabularWorkbookData into a workbook view model whose worksheet columns are linked to
 * parameters by position. The factory builds each sheet through TabularSheetViewModel, then walks
 * its columns, linking the first to the sheet-number parameter name, the second to the sheet-name
 * parameter name and every later one to a parameter named "None". Each name is looked up in the
 * supplied list. File name, path and sheet list are set once in the private constructor and cannot
 * be changed afterwards.
 */
using RalveZo.Common.IO;
using RalveZo.Glyph.Core.LanguageConverter;
using RalveZo.Glyph.UI.ViewModels.Base;
using RalveZo.Glyph.UI.ViewModels.Revit;
using RalveZo.Glyph.UI.ViewModels.Revit.Sheets;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RalveZo.Glyph.UI.ViewModels.IO
{
    public class TabularWorkbookViewModel : BaseViewModel
    {
        #region Properties, Indexers

        public string FileName { get; }

        public string FilePath { get; }

        public ObservableCollection<TabularSheetViewModel> Worksheets { get; }

        #endregion Properties, Indexers

        #region SheetData Conversion

        /// <summary>
        /// Returns null rather than an empty workbook when the parameter list is null or empty, so
        /// callers must check the result. A name with no match leaves that column's Parameter null.
        /// Example: three columns and a list holding only the two sheet parameters give the first
        /// two columns links and leave the third null.
        /// </summary>
        public static TabularWorkbookViewModel CreateTabularWorkbookViewModelFromData(TabularWorkbookData data, IList<ParameterViewModel> paramVms)
        {
            if (paramVms == null || paramVms.Count == 0)
                return null;

            var wsVms = new ObservableCollection<TabularSheetViewModel>();
            foreach(var wsData in data.Worksheets)
            {
                var wsVm = TabularSheetViewModel.CreateTabularSheetViewModel(wsData);
                wsVms.Add(wsVm);
                //Auto link the parameters to SheetNumber and SheetName
                int i = 0;
                foreach(TabularColumnViewModel column in wsVm.Columns)
                {
                    ParameterViewModel linkedParam;
                    if (i == 0)
                    {
                        // Matching uses string Equals, an exact case-sensitive comparison against
                        // whatever text LanguageConverter returns.
                        linkedParam = paramVms.FirstOrDefault((p) => p.ParameterName.Equals(LanguageConverter.SheetNumberParameterString()));
                    }
                    else if (i == 1)
                    {
                        linkedParam = paramVms.FirstOrDefault((p) => p.ParameterName.Equals(LanguageConverter.SheetNameParameterString()));
                    }
                    else
                    {
                        linkedParam = paramVms.FirstOrDefault((p) => p.ParameterName.Equals("None"));
                    }
                    column.Parameter = linkedParam;
                    i++;
                }
            }
            // FileName and FilePath both receive the workbook name from the data.
            return new TabularWorkbookViewModel(data.WorkbookName, data.WorkbookName, wsVms);
        }

        #endregion SheetData Conversion

        #region Constructors

        private TabularWorkbookViewModel() : base() { }

        private TabularWorkbookViewModel(string fileName, string filePath, ObservableCollection<TabularSheetViewModel> worksheets)
        {
            FileName = fileName;
            FilePath = filePath;
            Worksheets = worksheets;
        }

        #endregion Constructors
    }

}
