/*
 * Describes one column of an imported sheet by an id and the NPOI cell type taken from the sheet
 * data, plus the parameter the user links it to. The workbook factory fills Parameter after
 * construction, so it starts out null. Two columns count as equal when their ids match, whatever
 * parameter each is linked to.
 */
using System;
using NPOI.SS.UserModel;
using RalveZo.Glyph.UI.ViewModels.Base;
using RalveZo.Glyph.UI.ViewModels.Revit;

namespace RalveZo.Glyph.UI.ViewModels.IO
{
    public class TabularColumnViewModel : BaseViewModel
    {
        #region Fields

        private ParameterViewModel _parameter;

        #endregion Fields

        #region Properties, Indexers

        public Guid ColumnId { get; }
        /// <summary>
        /// NPOI's CellType as reported for this column; it is fixed at construction.
        /// </summary>
        public CellType DataType { get; }

        public ParameterViewModel Parameter
        {
            get { return _parameter; }
            set
            {
                if (Equals(_parameter, value)) return;
                _parameter = value;
                OnPropertyChanged();
            }
        }

        #endregion Properties, Indexers

        #region Constructors

        internal TabularColumnViewModel(Guid columnId, CellType dataType)
        {
            ColumnId = columnId;
            DataType = dataType;
        }

        #endregion Constructors

        #region Overridden Methods

        /// <summary>
        /// Only ColumnId is compared, so a column with a different linked Parameter still matches,
        /// and GetHashCode uses the same id so hash sets and dictionaries stay consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            var vm = obj as TabularColumnViewModel;
            if (vm != null)
                return vm.ColumnId.Equals(ColumnId);
            return false;
        }

        public override int GetHashCode()
        {
            return ColumnId.GetHashCode();
        }

        #endregion Overridden Methods
    }
}
