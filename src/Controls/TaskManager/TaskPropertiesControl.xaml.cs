/*
 * Code-behind for a task properties user control whose only logic is loading its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace RalveZo.Glyph.UI.Controls {
        /// <summary>
        /// Interaction logic for TaskPropertiesControl.xaml
        /// </summary>
        public partial class TaskPropertiesControl : UserControl {

                public TaskPropertiesControl() {
                        // Builds the elements declared in the XAML, so named elements are
                        // unavailable before this call.
                        InitializeComponent();
                }

        }
}
