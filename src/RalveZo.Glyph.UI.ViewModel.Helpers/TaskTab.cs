/*
 * Holds the name of a task tab as a settable string.
 */
namespace RalveZo.Glyph.UI.ViewModel.Helpers
{
    public partial class TaskTab
    {
        public string TabName { get; set; }
    }
}
