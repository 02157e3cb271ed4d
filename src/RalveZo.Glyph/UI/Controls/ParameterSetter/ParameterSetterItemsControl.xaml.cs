/*
 * Code-behind for an items control whose delete button runs the delete command of the
 * ParameterSetViewModel bound to that button. Both the constructor and the click handler catch and
 * drop every exception.
 */
using RalveZo.Glyph.UI.ViewModel.ParameterSetter;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RalveZo.Glyph.UI.Controls.ParameterSetter
{
    public partial class ParameterSetterItemsControl : ItemsControl
    {
        #region Contructor

        public ParameterSetterItemsControl()
        {
            try
            {
                InitializeComponent();
            }
            catch
            {
                // ignored
            }
        }
        #endregion
        #region Event Handlers
        private void DeleteParameterSetButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clicks from anything other than a button bound to a ParameterSetViewModel do
                // nothing; the command is run with a null parameter.
                if (sender is Button button)
                {
                    if (button.DataContext is ParameterSetViewModel parameterSet)
                    {
                        parameterSet.DeleteParameterSetFactoryCommand.Execute(null);

                        if (parameterSet.ParentSet.ParameterSets.Any())
                        {

                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        #endregion
    }
}
