using System;

namespace RalveZo.Glyph.UI
{
    public partial class MainWindowViewModel
    {
        private string _title;
        private bool _isMinimizeButtonClicked;

        /// <summary>What closing the main window does; the window in use sets it.</summary>
        private static Action OnCloseAction { get; set; }
    }
}
