using System.Collections.ObjectModel;
using RalveZo.Glyph.Model.Enums;

namespace RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Dimension
{
    public partial class TaskDimViewCategorySettingsViewModel
    {
        /// <summary>The categories and groups the task dimensions, in order.</summary>
        public ObservableCollection<BaseDimensionCategoryViewModel> SelectedDimensionCategoryOrGroupSettings { get; set; }

        /// <summary>Dimension by view, or along a line drawn in the view.</summary>
        public SelectionModeEnum SelectionModeSelected { get; set; }
    }
}
