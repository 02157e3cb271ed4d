/*
 * View model for a message window that shows a title and a message and exposes a close command.
 * Each string property raises PropertyChanged only when the new value differs under ordinal
 * comparison, which keeps bound views from refreshing needlessly. The close command calls OnClose
 * and ignores its parameter.
 */
using RalveZo.Common.UI.Commands;
using RalveZo.Glyph.UI.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RalveZo.Glyph.UI.Tasks
{
    public partial class RibbonButtonWindowViewModel : BaseViewModel
    {
        public string TitleMessage
        {
            get
            {
                return _titleMessage;
            }
            set
            {
                // Ordinal equality treats two nulls as equal and compares case-sensitively, so
                // "Error" and "error" still notify.
                if (string.Equals(_titleMessage, value, StringComparison.Ordinal))
                {
                    return;
                }
                _titleMessage = value;
                OnPropertyChanged(nameof(TitleMessage));
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                {
                    return;
                }
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// The constructor does not set this, so it stays null until assigned.
        /// </summary>
        public string TaskIdToRun
        {
            get
            {
                return _taskIdToRun;
            }
            set
            {
                if (string.Equals(_taskIdToRun, value, StringComparison.Ordinal))
                {
                    return;
                }
                _taskIdToRun = value;
                OnPropertyChanged(nameof(TaskIdToRun));
            }
        }

        public ICommand OnCloseCommand { get; }

        /// <summary>
        /// errorMessage becomes Message; Message is set before TitleMessage, and each raises its
        /// own PropertyChanged as it changes from null.
        /// </summary>
        public RibbonButtonWindowViewModel(string title, string errorMessage)
        {
            Message = errorMessage;
            TitleMessage = title;
            // No predicate is passed, so the command can always execute.
            OnCloseCommand = new RelayCommand(_ => OnClose());
        }

        public void OnClose()
        {
        }
    }
}
