/*
 * Holds the list of schedule filters, starting empty. Replacing the whole collection raises a
 * notice, while adding or removing filters is reported by the collection itself.
 */
using RalveZo.Glyph.UI.ViewModels.Base;
using System.Collections.ObjectModel;

namespace RalveZo.Glyph.UI.ViewModels.Revit.Elements
{
    public class ScheduleFilterSetViewModel : BaseViewModel
    {
        #region Getters/Setters

        public ObservableCollection<ScheduleFilterViewModel> ExistingScheduleFilters
        {
            get { return _existingScheduleFilters; }
            set
            {
                // ObservableCollection compares by reference, so a different collection holding
                // the same filters still counts as a change.
                if (Equals(ExistingScheduleFilters, value)) return;
                _existingScheduleFilters = value;
                OnPropertyChanged();
            }
        }

        #endregion Getters/Setters

        #region Fields

        private ObservableCollection<ScheduleFilterViewModel> _existingScheduleFilters = new ObservableCollection<ScheduleFilterViewModel>();

        #endregion Fields

        #region Constructors

        public ScheduleFilterSetViewModel() { }

        #endregion Constructors
    }
}
