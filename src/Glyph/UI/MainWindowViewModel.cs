/*
 * Backs the main window. It starts navigation on the item inventory view and exposes the current
 * license status, including a text for the trial end date. Closing unsubscribes from Revit events
 * and the updater, then queues the supplied close action to run on the main thread.
 */
using System;
using System.Windows.Input;
using RalveZo.Common.Licensing;
using RalveZo.Common.UI.Commands;
using RalveZo.Glyph.Core;
using RalveZo.Glyph.Core.Logger;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.UI.Controls;
using RalveZo.Glyph.UI.State;
using RalveZo.Glyph.UI.ViewModels.Base;
using RalveZo.Revit.CommandQueue;

namespace RalveZo.Glyph.UI
{
    public class MainWindowViewModel : BaseViewModel
    {
        private static string version;
        private readonly Action onClose;
        private bool _isMinimized;

        public Navigator Navigator { get; }
        public ICommand OnCloseCommand { get; }

        public SubscriptionStatus CurrentSubscriptionStatus => RevitState.LicenseManager.CurrentUserStatus;

        public string TrialEndDate
        {
            get
            {
                if (CurrentSubscriptionStatus.LicenseStatus != LicenseStatus.TRIALING) return "";
                // `TrialEnd` is read as Unix seconds in a string; `int.Parse` throws if it is not
                // numeric. The value is shown in local time as month/day/year without zero
                // padding.
                var unixEndDate = int.Parse(CurrentSubscriptionStatus.TrialEnd);
                var offsetEndDate = DateTimeOffset.FromUnixTimeSeconds(unixEndDate);
                var endDateString = offsetEndDate.LocalDateTime;
                return $"Expires {endDateString.Month}/{endDateString.Day}/{endDateString.Year}";
            }
        }

        public bool IsMinimizeButtonClicked
        {
            get => _isMinimized;
            set
            {
                if (_isMinimized == value) return;
                _isMinimized = value;
                OnPropertyChanged();
            }
        }

        public MainWindowViewModel(Action onClose)
        {
            Navigator = new Navigator();
            this.onClose = onClose;
            // The window always opens on the shared inventory view model instance.
            Navigator.CurrentViewModel = ItemInventoryControlViewModel.Instance;
            this.OnCloseCommand = new RelayCommand(x => OnClose());
        }

        public void OnClose()
        {
            try
            {
                // Unsubscribing happens first; the close action is queued rather than run at once,
                // routed to the main thread.
                RevitStateViewModel.Instance.UnsubscribeFromEventsAndUpdater();
                RevitExecutionQueue.Enqueue(onClose, ThreadRouter.Main);
            }
            catch (Exception ex)
            {
                // If unsubscribing or queuing throws, the close action is never queued; the error
                // is only logged and the window stays open.
                GlyphLogger.Log(new AppLog()
                {
                    Status = Status.Failed,
                    AppAction = AppAction.MainWindowClose,
                    Notes = ex.ToString()
                });
            }
        }
    }
}
