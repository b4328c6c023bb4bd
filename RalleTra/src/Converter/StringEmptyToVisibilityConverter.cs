/*
 * A WPF binding converter that shows an element only when the bound value is a non-empty string.
 * It supports one-way binding only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace RalleTra.Converter
{
    public class StringEmptyToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any non-string value, such as a number, becomes null here and collapses the element.
            string sVal = value as string;
            if (string.IsNullOrEmpty(sVal))
                return Visibility.Collapsed;
            else
                return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        { 
            throw new NotImplementedException("Two-way binding not supported");
        }
    }
}
