/*
 * WPF value converter whose forward direction hands the value back unchanged, while the backward
 * direction turns edited text into a double where it can. It first parses the whole text, then
 * tries again after stripping every character except digits and dots.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace RalveZo.Revit.ValueConverters
{
    [ValueConversion(typeof(double), typeof(String))]
    public class DecimalToFracInchesConverter : IValueConverter
    {
        public static DecimalToFracInchesConverter Instance = new DecimalToFracInchesConverter();

        #region IValueConverter Members

        public static object Convert(object value)
        {
            // Goes through the instance Convert, so it also returns its input as is.
            return new DecimalToFracInchesConverter().Convert(value, typeof(double), null, CultureInfo.CurrentCulture);
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool canConvert = double.TryParse(value?.ToString(), out double valueDouble);

            if(canConvert)
            {
                return double.Parse(value?.ToString());
            }

            // For example, "12 in" fails the first parse, strips to "12" and returns 12.0. A null
            // value reaches Regex.Replace, which throws ArgumentNullException.
            string onlyNumbers = Regex.Replace(
                value?.ToString(), @"[^0-9.]", "");

            bool canConvertOnlyNumbers = double.TryParse(onlyNumbers, out double valueDouble2);

            if (canConvertOnlyNumbers)
            {
                return double.Parse(onlyNumbers);
            }

            // Text that still cannot be parsed after stripping, such as "a.b.c" reduced to "..",
            // is returned as that stripped string, not as a double.
            return onlyNumbers;

            #endregion
        }
    }
}
