/*
 * Keeps three strings: a title message, a message and a task id.
 */
namespace RalveZo.Glyph.UI.Tasks
{
    public partial class RibbonButtonWindowViewModel
    {
        private string _titleMessage;
        private string _message;
        private string _taskIdToRun;
    }
}
