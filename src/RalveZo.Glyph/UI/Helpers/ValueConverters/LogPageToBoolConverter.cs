/*
 * Yields true only when the bound status report page equals the page given as the converter
 * parameter, so a binding can mark the selected tab. Any other value or parameter type gives
 * false.
 */
#nullable enable
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using RalveZo.Glyph.UI.State;

namespace RalveZo.Glyph.UI.Helpers.ValueConverters
{
    [ValueConversion(typeof(StatusReportPage), typeof(bool))]
    public class LogPageToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is StatusReportPage newValue && parameter is StatusReportPage currentValue)
            {
                return newValue == currentValue;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue tells WPF to leave the source value unchanged.
            return DependencyProperty.UnsetValue;
        }
    }
}
