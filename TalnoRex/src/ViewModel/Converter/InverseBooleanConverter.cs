/*
 * Negates a bool in both Convert and ConvertBack, so two-way bindings round-trip. Null or non-bool
 * input fails the unboxing cast.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using JetBrains.Annotations;

namespace TalnoRex.ViewModel.Converter
{
    public class InverseBooleanConverter : IValueConverter
    {
        [NotNull]
        public object Convert(object value, [NotNull] Type targetType, object parameter, [NotNull] CultureInfo culture)
        {
            return !((bool) value);
        }

        [NotNull]
        public object ConvertBack(object value, [NotNull] Type targetType, object parameter, [NotNull] CultureInfo culture)
        {
            return !((bool) value);
        }
    }
}
