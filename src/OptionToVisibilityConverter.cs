/*
 * Turns a bound value into Visible when its text equals the converter parameter's text and into
 * Collapsed otherwise, for one-way bindings only.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Omega
{
    public class OptionToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// The comparison is ordinal and case-sensitive: value "Auto" with parameter "Auto" gives
        /// Visible, while "auto" gives Collapsed. A null value or parameter also gives Collapsed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
                return Visibility.Collapsed;
            var str = value.ToString();
            if (str == null)
                return Visibility.Collapsed;

            return str.Equals(parameter.ToString()) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
