/*
 * Turns a bool into an opacity, full (1.0) for true and dimmed (0.4) for false, and works in one
 * direction only, as ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using JetBrains.Annotations;

namespace TalnoRex.ViewModel.Converter
{
    public class BooleanToOpacityConverter : IValueConverter
    {
        [NotNull]
        public object Convert(object value, [NotNull] Type targetType, object parameter, [NotNull] CultureInfo culture)
        {
            // Null or non-bool input fails the unboxing cast.
            return (bool) value ? 1d : 0.4d;
        }

        [NotNull]
        public object ConvertBack(object value, [NotNull] Type targetType, object parameter, [NotNull] CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
