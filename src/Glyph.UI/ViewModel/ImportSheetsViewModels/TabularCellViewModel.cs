/*
 * One value from an imported worksheet, linked to the column it belongs to.
 */
namespace RalveZo.Glyph.UI.ViewModel.ImportSheetsViewModels
{
    public partial class TabularCellViewModel : BaseViewModel
    {
        /// <summary>
        /// parentColumn is null when the sheet builder finds no column with the cell's id.
        /// </summary>
        internal TabularCellViewModel(TabularColumnViewModel parentColumn, object val)
        {
            ParentColumn = parentColumn;
            Value = val;
        }


        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
