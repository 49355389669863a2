/*
 * Converts a bool to Visibility the inverse way: true hides the element (Collapsed) and false
 * shows it. ConvertBack maps Visible to false and Hidden or Collapsed to true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using JetBrains.Annotations;

namespace TalnoRex.ViewModel.Converter
{
    public class BooleanToInverseVisibilityConverter : IValueConverter
    {
        [NotNull]
        public object Convert(object value, [NotNull] Type targetType, object parameter, [NotNull] CultureInfo culture)
        {
            // The unboxing cast throws for null or for any value that is not a bool.
            return (bool) value ? Visibility.Collapsed : Visibility.Visible;
        }

        [NotNull]
        public object ConvertBack(object value, [NotNull] Type targetType, object parameter, [NotNull] CultureInfo culture)
        {
            if (value is Visibility)
                return ((Visibility)value) != Visibility.Visible;
            // Any value that is not a Visibility ends here.
            throw new NotImplementedException();
        }
    }
}
