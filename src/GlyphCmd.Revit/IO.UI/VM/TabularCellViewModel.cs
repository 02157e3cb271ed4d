/*
 * Holds one cell value of an imported sheet row together with the column it belongs to, and raises
 * a change notice only when a new value actually differs from the old one.
 */
using RalveZo.Glyph.UI.ViewModels.Base;

namespace RalveZo.Glyph.UI.ViewModels.IO
{
    public class TabularCellViewModel : BaseViewModel
    {
        #region Fields

        private object _value;

        #endregion Fields

        #region Properties, Indexers

        public TabularColumnViewModel ParentColumn { get; }

        public object Value
        {
            get { return _value; }
            set
            {
                // The static object Equals handles nulls and compares boxed values by content, so
                // assigning an equal number again raises no notice.
                if (Equals(_value, value)) return;
                _value = value;
                OnPropertyChanged();
            }
        }

        #endregion Properties, Indexers

        #region Constructors

        internal TabularCellViewModel(TabularColumnViewModel parentColumn, object val)
        {
            // This can be null when the sheet factory finds no column with the cell's id.
            ParentColumn = parentColumn;
            Value = val;
        }

        #endregion Constructors

        #region Overridden Methods

        public override string ToString()
        {
            return Value.ToString();
        }

        #endregion Overridden Methods
    }
}
