/*
 * Maps DeviceVo objects and SyncJobVo.Automations values to drop-down KeyValue items and back,
 * singly or as collections. Devices are keyed by Id and recorded in a static map that ConvertBack
 * reads, so only devices that have passed through Convert can be recovered. Automations need no
 * map, because the Key is the enum name and ConvertBack parses it. Convert picks its branch by the
 * value's runtime type, while ConvertBack picks by the binding's targetType.
 */
using System;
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
    /// HashMap is public and static, so all instances and any other code share it. The first
    /// DeviceVo seen for an Id stays, and later objects with the same Id do not replace it.
    /// </summary>
    public class DeviceVoToDropDownItemControlConverter : IValueConverter
    {
        // support a best case Reverse Look-Up
        [NotNull]
        public static Dictionary<string, DeviceVo> HashMap = new Dictionary<string, DeviceVo>();

        [NotNull]
        public object Convert(object value, [NotNull] Type targetType, object parameter, [NotNull] CultureInfo culture)
        {
            // No device chosen yet gives no item, as in the sibling converters.
            if (value == null)
            {
                return null;
            }
            if (value.GetType() == typeof (DeviceVo))
            {
                return ConvertDeviceVoToKeyValue(value as DeviceVo);
            }
            // This is an exact type match, so any other collection type falls through to the
            // Automations branches and throws NotImplementedException there.
            if (value.GetType() == typeof (ThreadSafeObservableCollection<DeviceVo>))
            {
                var valueIterableType = value as ThreadSafeObservableCollection<DeviceVo>;
                if (!(value is ThreadSafeObservableCollection<DeviceVo>)) throw new NotImplementedException();
                var result = new ThreadSafeObservableCollection<KeyValue>();
                foreach (var valueIterable in valueIterableType)
                {
                    // A device with DeviceType.NotSet adds a null entry to the result.
                    result.Add(ConvertDeviceVoToKeyValue(valueIterable));
                }
                return result;
            }
            if (value.GetType() == typeof (SyncJobVo.Automations))
            {
                SyncJobVo.Automations result;
                // This round-trips the boxed value through its enum name. A number with no named
                // member gives a null name, the parse fails, and a NullReferenceException is
                // thrown.
                if (!Enum.TryParse(Enum.GetName(typeof(SyncJobVo.Automations), value), out result))
                {
                    throw new NullReferenceException();
                }
                return ConvertAutomationToKeyValue(result);
            }
            // Any other IEnumerable of Automations, such as a List or an array, is handled here,
            // and every remaining type throws.
            var valueIterableAutomation = value as IEnumerable<SyncJobVo.Automations>;
            if (!(value is IEnumerable<SyncJobVo.Automations>)) throw new NotImplementedException();
            var resultAutomation = new ThreadSafeObservableCollection<KeyValue>();
            foreach (var valueIterable in valueIterableAutomation)
            {
                resultAutomation.Add(ConvertAutomationToKeyValue(valueIterable));
            }
            return resultAutomation;
        }
        
        private static KeyValue ConvertDeviceVoToKeyValue(DeviceVo device)
        {

            // NotSet devices give no item and are not stored in the map.
            if (device.DeviceType == DeviceType.NotSet)
                return null;

            //This have to be executed first in order to be able to order it by key but show value

            if (!HashMap.ContainsKey(device.Id))
            {
                HashMap.Add(device.Id, device);
            }
            
            return new KeyValue { Key = device.Id, Value = device.ToString() };
        }

        private static KeyValue ConvertAutomationToKeyValue(SyncJobVo.Automations automation)
        {
            // Unlike AutomationToDropDownItemControlConverter, the resource key here is the bare
            // enum name, for example "Weekly". If that resource is missing, FindResource throws
            // and the name itself stays as the text.
            var description = "" + automation;
            try
            {
                description = string.Concat(Application.Current.FindResource(description));
            }
            catch (Exception)
            {
            }
            return new KeyValue { Key = automation.ToString(), Value = description };
        }

        [NotNull]
        public object ConvertBack(object value, [NotNull] Type targetType, object parameter, [NotNull] CultureInfo culture)
        {
            // The branch follows targetType, so the same KeyValue becomes a DeviceVo or an
            // Automations depending on the type the bound property expects.
            if (targetType == typeof (DeviceVo))
            {
                return ConvertKeyValueToDeviceVo(value as KeyValue);
            }
            if (targetType == typeof (ThreadSafeObservableCollection<DeviceVo>))
            {
                var values = value as ThreadSafeObservableCollection<KeyValue>;
                if (!(value is ThreadSafeObservableCollection<KeyValue>)) throw new NotImplementedException();
                var returns = new ThreadSafeObservableCollection<DeviceVo>();
                foreach (var keyValue in values)
                {
                    // Keys not found in the map add null entries, so the result keeps the input's
                    // length.
                    returns.Add(ConvertKeyValueToDeviceVo(keyValue));
                }
                return returns;
            }
            if (targetType == typeof (SyncJobVo.Automations))
            {
                return ConvertKeyValueToAutomations(value as KeyValue);
            }
            if (targetType == typeof (IEnumerable<SyncJobVo.Automations>))
            {
                var values = value as ThreadSafeObservableCollection<KeyValue>;
                if (!(value is ThreadSafeObservableCollection<KeyValue>)) throw new NotImplementedException();
                // This returns a List of Automations, which fits a target typed exactly as
                // IEnumerable of Automations.
                return values.Select(ConvertKeyValueToAutomations).ToList();
            }
            throw new NotImplementedException();
        }

        [NotNull]
        private static DeviceVo ConvertKeyValueToDeviceVo(KeyValue keyValue)
        {
            // A cleared selection and keys that were never converted return null.
            if (keyValue == null)
                return null;
            DeviceVo deviceVo;
            HashMap.TryGetValue(keyValue.Key, out deviceVo);
            return deviceVo;
        }

        [NotNull]
        private static SyncJobVo.Automations ConvertKeyValueToAutomations(KeyValue keyValue)
        {
            if (keyValue == null)
                return SyncJobVo.Automations.None;
            // Enum.Parse is called case-sensitively, so "Weekly" gives Automations.Weekly, while a
            // key that names no member throws ArgumentException.
            return (SyncJobVo.Automations) Enum.Parse(typeof (SyncJobVo.Automations), keyValue.Key);
        }
    }
}
