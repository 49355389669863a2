/*
 * Maps SyncJobVo.Automations values to drop-down KeyValue items and back for WPF bindings. Convert
 * turns a single value, or an ArrayList of values such as SyncJobVo.AutomationList, into one
 * KeyValue or a ThreadSafeObservableCollection of them. Each value it sees is recorded in a static
 * map keyed by its enum name. ConvertBack looks the KeyValue's Key up in that same map, so it can
 * only recover values that Convert has already handled in this process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using AbCommons.Collections;
using static TalnoRex.View.Controls.DropDownControl;
using TalnoRex.ViewModel.Vo;
using JetBrains.Annotations;

namespace TalnoRex.ViewModel.Converter
{
    /// <summary>
    /// The static HashMap is shared by every instance of this converter, and entries are added by
    /// Convert and never removed.
    /// </summary>
    public class AutomationToDropDownItemControlConverter : IValueConverter
    {
        // support a best case Reverse Look-Up
        [NotNull]
        private static readonly Dictionary<string, SyncJobVo.Automations> HashMap = new Dictionary<string, SyncJobVo.Automations>();

        public object Convert(object value, [NotNull] Type targetType, object parameter, [NotNull] CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // The type tests are exact GetType comparisons, so only a boxed Automations value or a
            // plain ArrayList matches, and anything else ends in the ArgumentException below.
            if (value.GetType() == typeof(SyncJobVo.Automations))
            {
                return ConvertAutomationToKeyValue((SyncJobVo.Automations)value);
            }
            if (value.GetType() == typeof(ArrayList))
            {
                var valueIterableType = value as ArrayList;
                if (!(value is ArrayList)) throw new InvalidCastException("LocationToDropDownItemControlConverter convert: " + value);
                var result = new ThreadSafeObservableCollection<KeyValue>();
                // Each element is cast to Automations, so a list holding any other type throws
                // InvalidCastException part-way through.
                foreach (var valueIterable in valueIterableType)
                {
                    result.Add(ConvertAutomationToKeyValue((SyncJobVo.Automations)valueIterable));
                }
                return result;
            }
            throw new ArgumentException("LocationToDropDownItemControlConverter convert - wrong argument: " + value);
        }

        public object ConvertBack(object value, [NotNull] Type targetType, object parameter, [NotNull] CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            if (value.GetType() == typeof(KeyValue))
            {
                return ConvertKeyValueToAutomations(value as KeyValue);
            } 
            throw new ArgumentException("LocationToDropDownItemControlConverter convertBack - wrong argument: " + value);
        }
        
        private static KeyValue ConvertAutomationToKeyValue(SyncJobVo.Automations automation)
        {
            //This have to be executed first in order to be able to order it by key but show value

            if (!HashMap.ContainsKey(automation.ToString()))
            {
                // Keys are enum names, so each member gets one entry, and later conversions of the
                // same member find it already present.
                HashMap.Add(automation.ToString(), automation);
            }

            // For example, Automations.Daily gives the resource key "AutomationsDaily".
            var description = "Automations" + automation;
            try
            {
                // FindResource throws when the key is missing, and the empty catch swallows that,
                // so the resource key itself stays as the shown text. string.Concat turns a found
                // resource into its string form.
                description = string.Concat(Application.Current.FindResource(description));
            }
            catch (Exception)
            {
            }
            return new KeyValue { Key = automation.ToString(), Value = description };
        }

        [NotNull]
        private static SyncJobVo.Automations ConvertKeyValueToAutomations(KeyValue keyValue)
        {
            SyncJobVo.Automations result;
            // A key that is not in the map leaves result at its default, Automations.None, the
            // enum's first member.
            HashMap.TryGetValue(keyValue.Key, out result);
            return result;
        }
    }
}
