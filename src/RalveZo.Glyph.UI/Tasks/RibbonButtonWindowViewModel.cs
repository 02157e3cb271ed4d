/*
 * Supplies the title, message and close command for the window opened from a ribbon button;
 * closing hides that window only when it is open and ignores any error raised while doing so.
 */
using System;
using System.Windows.Input;
using RalveZo.Common.UI.Commands;
using RalveZo.Glyph.UI.RibbonTaskButtons;
using RalveZo.Glyph.UI.ViewModels.Base;

namespace RalveZo.Glyph.UI.Tasks
{
    public class RibbonButtonWindowViewModel : BaseViewModel
    {
        private string _title;
        private string _message;

        public string TitleMessage
        {
            get => _title;
            set
            {
                // Ordinal comparison, so a change in letter case alone still raises a
                // notification.
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;
                _title = value;
                OnPropertyChanged();
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                    return;
                _message = value;
                OnPropertyChanged();
            }
        }

        public ICommand OnCloseCommand { get; }
        /// <summary>
        /// The error text becomes Message, and the close command calls the parameterless OnClose.
        /// </summary>
        public RibbonButtonWindowViewModel(string title, string errorMessage)
        {
            Message = errorMessage;
            TitleMessage = title;

            OnCloseCommand = new RelayCommand(_ => this.OnClose());
        }

        public void OnClose()
        {
            try
            {
                if (RibbonButtonWindow.IsOpen)
                    RibbonButtonWindow.CloseUI();
            }
            catch (Exception)
            {
            }
        }
        private void OnClose(object a)
        {
            OnClose();
        }

    }
}
