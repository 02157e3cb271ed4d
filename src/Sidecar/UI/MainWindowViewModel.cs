/*
 * Backs MainWindow with a document title and a minimize-clicked flag, each raising property change
 * notifications only when its value changes. The constructor stores the close callback in
 * OnCloseAction, which the static OnClose reads, so each new view model replaces the callback for
 * every caller. OnClose, reached through OnCloseCommand, hands that callback to the Revit
 * execution queue for the main thread instead of invoking it directly. Failures are reported to
 * both the app log and analytics.
 */
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Revit;
using RalveZo.Revit.CommandQueue;
using System;
using System.Windows.Input;
using RalveZo.Glyph.Analytics;
using RalveZo.Glyph.Analytics.Enum;
using RalveZo.Glyph.Analytics.Helper;
using RalveZo.Common.UI.Commands;
using RalveZo.Glyph.UI.ViewModel;

namespace RalveZo.Glyph.UI;

public partial class MainWindowViewModel : BaseViewModel
{
    public string Title
    {
        get => _title;
        set
        {
            // The comparison is ordinal, so titles that differ only in letter case still count as
            // a change and notify.
            if (string.Equals(_title, value, StringComparison.Ordinal))
            {
                return;
            }
            _title = value;
            OnPropertyChanged();
        }
    }
    public ICommand OnCloseCommand { get; }
    public bool IsMinimizeButtonClicked
    {
        get => _isMinimizeButtonClicked;
        set
        {
            if (_isMinimizeButtonClicked == value)
            {
                return;
            }
            _isMinimizeButtonClicked = value;
            OnPropertyChanged();
        }
    }
    public MainWindowViewModel(Action onClose, string title)
    {
        _isMinimizeButtonClicked = false;
        OnCloseAction = onClose;
        Title = title;
        // The command ignores its parameter and routes to the static OnClose.
        OnCloseCommand = new RelayCommand(_ => OnClose());
    }
    public static void OnClose()
    {
        try
        {
            // The callback is queued only while a window instance exists; once Window_Closing has
            // cleared it, nothing is enqueued.
            if (MainWindow.IsInstanceNull() == false)
            {
                RevitExecutionQueue.Enqueue(OnCloseAction, ThreadRouter.Main);
            }
        }
        catch (Exception exception)
        {
            // The failure is logged as a failed MainWindowClose action with the full exception
            // text, then posted to analytics.
            RevitBlazorRevitSide.AddGlyphLog(new AppLog()
            {
                Status = Status.Failed,
                AppAction = AppAction.MainWindowClose,
                Notes = exception.ToString()
            });

            GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString(), AnalyticsEventStatus.Failed, new System.Collections.Generic.List<AnalyticsEventParam>
            {
                new(EventProperty.details.ToString(), AnalyticsHelper.TrimErrorAndGetLine("fcc8:" + exception.Message + exception.StackTrace)),
            }, true, false);

        }

    }
}
