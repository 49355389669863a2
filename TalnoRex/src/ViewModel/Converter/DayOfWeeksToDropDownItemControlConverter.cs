/*
 * Turns DayOfWeek values into KeyValue items for a drop-down control, and back again. The key is
 * the day's enum name. The label is the application resource named "Days" plus that name, or that
 * resource key itself when the lookup fails. A static map, shared by all instances, records each
 * day that has been converted, and ConvertBack finds the day by key there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;
using AbCommons.Collections;
using static TalnoRex.View.Controls.DropDownControl;
using TalnoRex.ViewModel.Vo;

namespace TalnoRex.ViewModel.Converter
{
    public class DayOfWeeksToDropDownItemControlConverter : IValueConverter
    {
        /// <summary>
        /// Filled only by Convert and keyed by the day name, so ConvertBack only knows days that
        /// Convert has already seen.
        /// </summary>
        private static readonly Dictionary<string, DayOfWeek> HashMap = new Dictionary<string, DayOfWeek>();


        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;
            // The exact type is checked, so a boxed DayOfWeek is converted on its own.
            if (value.GetType() == typeof (DayOfWeek))
                return ConvertDayOfWeekToKeyValue((DayOfWeek) value);
            // Any array is accepted, but each element is cast to DayOfWeek, so an array of another
            // element type throws InvalidCastException inside the loop.
            if (value is Array)
            {
                Array days = value as Array;
                var values = new ThreadSafeObservableCollection<KeyValue>();
                foreach (DayOfWeek day in days)
                {
                    values.Add(ConvertDayOfWeekToKeyValue(day));
                }
                return values;
            }
            // Any other value type throws.
            throw new ArgumentException("DayOfWeeksToDropDownItemControlConverter convert - wrong argument: " + value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;
            // Only the exact KeyValue type is accepted; a subclass would throw.
            if (value.GetType() == typeof(KeyValue))
                return ConvertKeyValueToDayOfWeek(value as KeyValue);
            throw new ArgumentException("DayOfWeeksToDropDownItemControlConverter convertBack - wrong argument: " + value);
        }



        private static KeyValue ConvertDayOfWeekToKeyValue(DayOfWeek day)
        {
            // Adding only when the key is missing keeps repeated conversions from throwing in
            // Dictionary.Add.
            if (!HashMap.ContainsKey(day.ToString()))
                HashMap.Add(day.ToString(), day);
            var label = "Days" + day;
            // FindResource throws for a missing key. The exception is swallowed, so the label
            // stays the key, such as "DaysMonday". string.Concat turns the found resource into
            // text.
            try
            {
                label = string.Concat(Application.Current.FindResource(label));
            }
            catch (Exception)
            {
            }
            return new KeyValue
            {
                Key = day.ToString(),
                Value = label
            };
        }
        private static DayOfWeek ConvertKeyValueToDayOfWeek(KeyValue keyValue)
        {
            DayOfWeek day;
            // A key that was never converted leaves day at its default, which is Sunday.
            HashMap.TryGetValue(keyValue.Key, out day);
            
            return day;
        }
    }
}
