using System;
using System.Globalization;
using Xamarin.Forms;

namespace TouchPoint.Components.Converters
{
    /// <summary>
    /// For a field bound to a number: an emptied field gives 0, the value the page takes as missing
    /// (the binding itself cannot turn "" into a number and would keep the last value typed). Any
    /// other text is converted by the binding as before.
    /// </summary>
    public class EmptyToZeroConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrWhiteSpace(value as string) ? 0d : value;
        }
    }
}
