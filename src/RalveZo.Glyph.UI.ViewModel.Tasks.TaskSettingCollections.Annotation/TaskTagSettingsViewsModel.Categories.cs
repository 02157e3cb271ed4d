using System.Collections.ObjectModel;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;

namespace RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Annotation
{
    public partial class TaskTagSettingsViewsModel
    {
        /// <summary>The categories the task tags, each with its tag type and placement.</summary>
        public ObservableCollection<TagCategoryViewModel> CategoriesSelected { get; set; }
    }
}
