using System.Collections.ObjectModel;
using RalveZo.Glyph.UI.ViewModel.Revit;

namespace RalveZo.Glyph.UI.ViewModel.Revit.Elements
{
    /// <summary>
    /// The filters of a schedule, as the schedule settings show them.
    /// </summary>
    public class ScheduleFilterSetViewModel : BaseViewModel
    {
        public ObservableCollection<ScheduleFilterViewModel> ExistingScheduleFilters { get; set; } = new ObservableCollection<ScheduleFilterViewModel>();
    }

    /// <summary>
    /// One filter of a schedule: its field, how it compares and its value. A room filter takes each room's own value.
    /// </summary>
    public class ScheduleFilterViewModel : BaseViewModel
    {
        public string ParameterFilterSelectedName { get; set; }
        public string Evaluator { get; set; }
        public string Value { get; set; }
        public bool RoomValuesChecked { get; set; }
        public bool IsValueTextBoxEnabled { get; set; }
        public bool IsReadOnly { get; set; }
        /// <summary>The room parameter the filter reads.</summary>
        public ParameterViewModel ParameterSelected { get; set; }
    }
}
