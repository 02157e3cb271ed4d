/*
 * Builds clickable status messages and queues them on the control's snackbar. The constructor
 * loads the XAML and parses a bare button template once. Each call to EnqueueSnackBarMessage then
 * wraps a coloured dot and the message text in a button that uses that template, and hands the
 * button to the snackbar's message queue. Clicking a message runs the command bound to
 * ShowStatusReport, with the status report page as its parameter.
 */
#nullable enable
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using MaterialDesignThemes.Wpf;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.UI.State;

namespace RalveZo.Glyph.UI.Controls
{
    /// <summary>
    /// Interaction logic for StatusSnackBar.xaml
    /// </summary>
    public partial class StatusSnackBar : UserControl
    {
        /// <summary>
        /// Every message button shares this template, so the XAML is parsed once rather than on
        /// each enqueue.
        /// </summary>
        private ControlTemplate blankButtonControlTemplate;
        /// <summary>
        /// The default is null, so until a command is bound the message buttons do nothing when
        /// clicked.
        /// </summary>
        public static readonly DependencyProperty ShowStatusReportProperty = DependencyProperty.Register(nameof(ShowStatusReport), typeof(ICommand), typeof(StatusSnackBar), new PropertyMetadata(null));
        public ICommand ShowStatusReport
        {
            get { return (ICommand)GetValue(ShowStatusReportProperty); }
            set { SetValue(ShowStatusReportProperty, value); }
        }

        public StatusSnackBar()
        {
            InitializeComponent();
            blankButtonControlTemplate = MakeContext();
        }

        public void EnqueueSnackBarMessage(string message, ReportType reportType)
        {
            // If no queue is assigned to the snackbar, there is nowhere to post and the message is
            // dropped without notice.
            if (snackbarMessage.MessageQueue is not { } messageQueue) return;

            // Success is green and Notification yellow; Fail and any other value fall back to
            // pink.
            var iconColor = reportType switch
            {
                ReportType.Success => new SolidColorBrush(Colors.LightGreen),
                ReportType.Notification => new SolidColorBrush(Colors.LightGoldenrodYellow),
                ReportType.Fail => new SolidColorBrush(Colors.Pink),
                _ => new SolidColorBrush(Colors.Pink)
            };

            var stackPanel = new StackPanel
            {
                Name = "snackPanel",
                Orientation = Orientation.Horizontal
            };

            var snackIcon = new PackIcon
            {
                Kind = PackIconKind.Circle,
                Foreground = iconColor,
                Margin = new Thickness(0.0, 0.0, 5.0, 0.0)
            };

            var snackText = new TextBlock
            {
                Text = message
            };

            stackPanel.Children.Add(snackIcon);
            stackPanel.Children.Add(snackText);

            var notificationButton = new Button
            {
                Content = stackPanel,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(0.0),
                Command = ShowStatusReport,
                CommandParameter = AppPage.StatusReport,
                Foreground = new SolidColorBrush(Colors.WhiteSmoke),
                Template = blankButtonControlTemplate
            };

            // neverConsiderToBeDuplicate lets identical text be queued again, and promote false
            // keeps the message behind those already waiting. Each message shows for 2.75 seconds,
            // and the action handler ignores its argument.
            messageQueue.Enqueue(
                content: notificationButton,
                actionContent: "❌",
                actionHandler: param => { },
                actionArgument: message,
                promote: false,
                neverConsiderToBeDuplicate: true,
                durationOverride: TimeSpan.FromSeconds(2.75)
                );
        }

        private ControlTemplate MakeContext()
        {
            // A Grid around a ContentPresenter draws only the button's content, without the
            // default button chrome.
            const string xaml = @"<ControlTemplate TargetType=""Button""><Grid VerticalAlignment=""Center""><ContentPresenter/></Grid></ControlTemplate>";
            var context = new ParserContext();

            // The empty prefix must map to the WPF presentation schema, or the unprefixed
            // ControlTemplate, Grid and ContentPresenter elements would not resolve.
            context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
            context.XmlnsDictionary.Add("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
            context.XmlnsDictionary.Add("sys", "clr-namespace:System;assembly=mscorlib");

            return XamlReader.Parse(xaml, context) as ControlTemplate;
        }

    }
}
