/*
 * Looks up a string as an application resource key and returns the resource as text, for one-way
 * bindings.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;

namespace TalnoRex.ViewModel.Converter
{
    public class TranslationConverter : IValueConverter
    {
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters")]
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value shows as an empty string.
            if (value == null) return "";
            // Only exact strings are accepted; any other type throws a plain Exception.
            if (value.GetType() != typeof(string))
                throw new Exception("TranslationConverter");

            var result = value + "";
            try
            {
                // A missing key makes FindResource throw, and the exception is swallowed, so the
                // key text itself is shown; for example, an unresolved "Save" shows "Save".
                result = string.Concat(Application.Current.FindResource(result));
            }
            catch (Exception)
            {
            }
            // Blank or whitespace keys give an empty string even if a resource with that key
            // exists.
            return !string.IsNullOrWhiteSpace(value as string) ? result : "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
