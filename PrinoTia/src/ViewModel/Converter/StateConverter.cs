/*
 * Maps the registration view model to the name of the view to show. The checks run in a fixed
 * priority: success first, then offline registration when online registration is off, then no
 * internet, then waiting for activation, otherwise the online form.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using AbCommons.Helper;

namespace PrinoTia.ViewModel.Converter
{

  public class StateConverter : IValueConverter
  {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture )
    {
      const string successView = "SuccessView";
      const string noInternetView = "NoInternetView";
      const string onlineLitRegView = "OnlineLitRegView";
      const string offlineLitRegView = "OfflineLitRegView";
      const string waitingForActivation = "WaitingForActivation";
      if( DebugHelper.IsDesignTime() )
        return onlineLitRegView;

      // A direct cast: a value of another type throws InvalidCastException here, so only null
      // reaches the ArgumentException.
      RegistrationViewModel reg = (RegistrationViewModel) value;
      if( null == reg )
        throw new ArgumentException( value + " must ne a RegistrationViewModel!" );
      // Order decides: Success with NoInternet also true still yields SuccessView.
      if( reg.Success )
        return successView;
      if( !reg.UseOnlineLiteReg )
        return offlineLitRegView;
      if( reg.NoInternet )
        return noInternetView;
      if( reg.IsWatingForActivation )
        return waitingForActivation;
      return onlineLitRegView;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture )
    {
      throw new NotSupportedException();
    }

  }
}
