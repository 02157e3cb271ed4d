/*
 * One column of an imported worksheet, identified by a Guid and carrying the NPOI cell type of its
 * data.
 */
using System;
using NPOI.SS.UserModel;

namespace RalveZo.Glyph.UI.ViewModel.ImportSheetsViewModels
{
    public partial class TabularColumnViewModel : BaseViewModel
    {
        internal TabularColumnViewModel(Guid columnId, CellType dataType)
        {
            ColumnId = columnId;
            DataType = dataType;
        }



        /// <summary>
        /// Two columns are equal when their Guids match, whatever their data type. GetHashCode uses
        /// the same Guid, so equal columns hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is TabularColumnViewModel t)
                return t.ColumnId.Equals(ColumnId);
            return false;
        }

        public override int GetHashCode()
        {
            return ColumnId.GetHashCode();
        }
    }
}
