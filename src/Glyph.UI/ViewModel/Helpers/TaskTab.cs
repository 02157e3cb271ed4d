/*
 * Tab view model whose display name comes from the constructor argument.
 */
namespace RalveZo.Glyph.UI.ViewModel.Helpers
{
    public partial class TaskTab : BaseViewModel
    {
        public TaskTab(string tabName)
        {
            TabName = tabName;
        }
    }
}
