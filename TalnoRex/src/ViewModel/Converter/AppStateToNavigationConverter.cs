/*
 * Maps an application state to the name of a navigation layout, returned as a string. The value
 * can be any enum whose member name matches a StateModel.States name, because it is converted by
 * name. Only DeviceStep also reads MainModel's current job.
 */
using System;
using System.Windows.Data;
using TalnoRex.ViewModel.Vo;

namespace TalnoRex.ViewModel.Converter
{
    public class AppStateToNavigationConverter : IValueConverter
    {
        public enum Navigation
        {
            FullNavigation, HomeNavigation, EditNavigation, BuyNavigation, ShutdownNavigation
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            StateModel.States state;
            // A name that is not in States throws NotImplementedException, and a null value throws
            // on GetType. For example, a value named Home parses to States.Home.
            if (!Enum.TryParse(Enum.GetName(value.GetType(), value), out state))
                throw new NotImplementedException();

            switch (state)
            {
                case StateModel.States.Home:
                    return Navigation.HomeNavigation.ToString();
                case StateModel.States.Settings:
                    return Navigation.EditNavigation.ToString();
                // Shutdown maps to BuyNavigation and ErrorScreen maps to ShutdownNavigation.
                case StateModel.States.Shutdown:
                    return Navigation.BuyNavigation.ToString();
                case StateModel.States.ErrorScreen:
                    return Navigation.ShutdownNavigation.ToString();
                case StateModel.States.DeviceStep:
                    // A new job gets the full navigation and an existing one gets the edit
                    // navigation. CurrentJob must be set in this state.
                    if (MainModel.Instance.SyncJobsModel.CurrentJob.IsNewEntry)
                        return Navigation.FullNavigation.ToString();
                    return Navigation.EditNavigation.ToString();
            }
            // Every state not listed above gets FullNavigation.
            return Navigation.FullNavigation.ToString();
        }

        /// <summary>
        /// One-way only: converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
