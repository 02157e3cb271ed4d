using System;
using System.Windows;
using System.Windows.Controls;

namespace RalveZo.Glyph.UI.Controls.StatusReport {
        /// <summary>
        /// Interaction logic for StatusReportControl.xaml
        /// </summary>
        public partial class StatusReportControl : UserControl {

                /// <summary>
                /// Gets our main glyph ui window
                /// </summary>
                private Window mainWindow { get; }


                /// <summary>
                /// Creating this control also widens the main glyph window to 1000 as a side
                /// effect.
                /// </summary>
                public StatusReportControl() {

                        try {
                                // intialize our component
                                InitializeComponent();

                                // set our main window
                                this.mainWindow = MainWindow.GetWindow();
                                // Clear any width cap first, so an earlier, smaller MaxWidth
                                // cannot hold back the 1000 set below.
                                this.mainWindow.MaxWidth = Double.PositiveInfinity;
                                this.mainWindow.Width = 1000;

                        }
                        catch(Exception ex) {

                        }

                }

        }
}
