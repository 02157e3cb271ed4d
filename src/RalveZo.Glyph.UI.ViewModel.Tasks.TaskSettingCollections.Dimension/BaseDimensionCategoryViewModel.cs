namespace RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Dimension
{
    /// <summary>
    /// A row of the dimension settings: one category, or a group of categories dimensioned together.
    /// </summary>
    public abstract class BaseDimensionCategoryViewModel : BaseViewModel
    {
        public bool IsExpanded { get; set; }
    }
}
