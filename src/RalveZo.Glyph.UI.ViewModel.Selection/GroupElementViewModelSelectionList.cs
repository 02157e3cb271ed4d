using System.Collections.ObjectModel;

namespace RalveZo.Glyph.UI.ViewModel.Selection
{
    /// <summary>
    /// A dimension group: selection lists of categories that are dimensioned together.
    /// </summary>
    public partial class GroupElementViewModelSelectionList
    {
        public GroupElementViewModelSelectionList(string groupName)
        {
            GroupName = groupName;
        }

        public string GroupName { get; set; }
        public ObservableCollection<ElementViewModelSelectionList> ElementSelectionViewModelsListInsideGroup { get; } = new ObservableCollection<ElementViewModelSelectionList>();
    }
}
