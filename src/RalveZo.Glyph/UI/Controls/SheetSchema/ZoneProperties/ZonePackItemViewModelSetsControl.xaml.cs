/*
 * Code-behind that repairs the selection of two kinds of combo boxes, one for legends and one for
 * schedules. When a box reports no selected index but still holds a selected value, the handler
 * makes that value the selected item and looks up its index in the matching list of the shared
 * RevitStateViewModel instance. Both handlers drop any exception, while the constructor catches
 * nothing, so a failed XAML load propagates.
 */
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.State;
using RalveZo.Glyph.UI.ViewModel.SheetSchema.Zones;
using RalveZo.Glyph.UI.ViewModel.Revit.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using RalveZo.Glyph.UI.State;

namespace RalveZo.Glyph.UI.Controls.SheetSchema.ZoneProperties
{
    public partial class ZonePackItemViewModelSetControl : ItemsControl
    {
        #region Constructor

        public ZonePackItemViewModelSetControl()
        {
            this.InitializeComponent();
        }

        #endregion
        #region Event Handlers

        private void LegendsSheetPackingComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (sender is ComboBox comboBox)
                {
                    if (comboBox.SelectedIndex == -1 && comboBox.SelectedValue != null)
                    {
                        comboBox.SelectedItem = comboBox.SelectedValue;
                        // The index comes from the shared Legends list, so it is right only when
                        // the box's items are in the same order; a value at position 2 there gives
                        // index 2, while a value that is not an ElementViewModel or not in the
                        // list gives -1.
                        comboBox.SelectedIndex = RevitStateViewModel.Instance.Legends.IndexOf(comboBox.SelectedValue as ElementViewModel);
                    }
                }
            }
            catch (Exception)
            {
                //ignored
            }
        }

        private void SchedulesSheetPackingComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (sender is ComboBox comboBox)
                {
                    if (comboBox.SelectedIndex == -1 && comboBox.SelectedValue != null)
                    {
                        comboBox.SelectedItem = comboBox.SelectedValue;
                        comboBox.SelectedIndex = RevitStateViewModel.Instance.Schedules.IndexOf(comboBox.SelectedValue as ElementViewModel);
                    }
                }
            }
            catch (Exception)
            {
                //ignored
            }
        }

        #endregion
    }
}
