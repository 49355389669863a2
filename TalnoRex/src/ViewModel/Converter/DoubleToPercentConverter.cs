/*
 * Formats a double as a whole-number percent string for display, so 42.6 becomes "43%". The value
 * is not scaled, which means 0.5 becomes "0%", and the conversion works in one direction only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using JetBrains.Annotations;

namespace TalnoRex.ViewModel.Converter
{
    public class DoubleToPercentConverter : IValueConverter
    {
        [NotNull]
        public object Convert(object value, [NotNull] Type targetType, object parameter, [NotNull] CultureInfo culture)
        {
            // A null value throws NullReferenceException at GetType.
            if (value.GetType() != typeof(double))
            {
                throw new NotImplementedException();
            }
            // Math.Round rounds half to even by default, so 2.5 shows as "2%" and 3.5 as "4%". The
            // number is formatted with the binding's culture.
            return Math.Round((double) value).ToString(culture) + "%";
        }

        [NotNull]
        public object ConvertBack(object value, [NotNull] Type targetType, object parameter, [NotNull] CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
