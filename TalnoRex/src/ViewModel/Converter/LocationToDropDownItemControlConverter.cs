/*
 * Converts LocationVo objects, alone or in an ArrayList, into KeyValue items for a drop-down
 * control, and back again. Each item's key is the location's FolderId. Its label is the location's
 * ToString, replaced by a localized resource for Windows special folders. A static map holds the
 * first LocationVo seen for each FolderId, and ConvertBack returns that object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Data;
using AbCommons.Collections;
using static TalnoRex.View.Controls.DropDownControl;
using TalnoRex.ViewModel.Vo;

namespace TalnoRex.ViewModel.Converter
{
    public class LocationToDropDownItemControlConverter : IValueConverter
    {
        /// <summary>
        /// Holds the first object seen for each FolderId; later objects with the same id never
        /// replace it.
        /// </summary>
        private static readonly Dictionary<string, LocationVo> HashMap = new Dictionary<string, LocationVo>();


        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;
            // The exact type is checked, so a subclass of LocationVo falls through to the
            // exception.
            if (value.GetType() == typeof (LocationVo))
                return ConvertLocationVoToKeyValue(value as LocationVo);
            // Only an ArrayList is accepted; other collections throw ArgumentException.
            if (value.GetType() == typeof (ArrayList))
            {
                var locations = value as ArrayList;
                if (locations == null)
                    throw new InvalidCastException("LocationToDropDownItemControlConverter convert: " + value);

                var values = new ThreadSafeObservableCollection<KeyValue>();
                // Elements are cast to LocationVo, so other element types throw. Null elements are
                // skipped, but a location with a blank FolderId still adds a null item.
                foreach (LocationVo location in locations)
                {
                    if (location == null) continue;
                    values.Add(ConvertLocationVoToKeyValue(location));
                }
                return values;
            }

            throw new ArgumentException("LocationToDropDownItemControlConverter convert - wrong argument: " + value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;
            if (value.GetType() == typeof (KeyValue))
                return ConvertKeyValueToLocationVo(value as KeyValue);
            throw new ArgumentException("LocationToDropDownItemControlConverter convertBack - wrong argument: " + value);
        }



        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static KeyValue ConvertLocationVoToKeyValue(LocationVo location)
        {
            // A blank FolderId gives no item, and the location is not recorded in the map.
            if (string.IsNullOrWhiteSpace(location.FolderId))
                return null;

            if (!HashMap.ContainsKey(location.FolderId))
                HashMap.Add(location.FolderId, location);

            // The default label is the location's ToString; it is replaced only when its path is
            // a Windows special folder's path.
            var id = location.ToString();

                // With a blank path, no special-folder check is made and ToString stays as the
                // label.
                if (!string.IsNullOrWhiteSpace(location.Path))
                {
                    foreach (Environment.SpecialFolder windowsSpecialFolder in LocationModel.WindowsSpecialFolders)
                    {
                        // The first matching special folder wins, giving a resource key such as
                        // "SpecialFolderDesktop".
                        if (!LocationModel.IsSpecialFolder(windowsSpecialFolder, location)) continue;
                        id = "SpecialFolder" + windowsSpecialFolder;
                        // Either way the loop stops at the first match. If the lookup fails, the
                        // label is the resource key and not the location's ToString.
                        try
                        {
                            id = string.Concat(System.Windows.Application.Current.FindResource(id));
                            break;
                        }
                        catch (Exception)
                        {
                            break;
                        }
                    }
                }
            return new KeyValue
            {
                Key = location.FolderId,
                Value = id
            };
        }
        private static LocationVo ConvertKeyValueToLocationVo(KeyValue keyValue)
        {
            LocationVo location;
            // A key that is not in the map returns null.
            HashMap.TryGetValue(keyValue.Key, out location);
            
            return location;
        }
    }
}
