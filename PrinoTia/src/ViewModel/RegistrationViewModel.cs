/*
 * Process-wide singleton holding the registration UI state that RegistrationHelper writes and
 * StateConverter reads. Each property setter skips equal values and otherwise raises a change
 * notification through the NotifyingValueObject base. UseOnlineLiteReg, IsChecking,
 * IsWatingForActivation, DaysSinceActivationLinkWasSent and Success have internal setters, so only
 * this assembly changes them; User, TermsAndPrivacyPolicyChecked, NoInternet and
 * LiteRegistrationVisibility are publicly settable.
 */
using System.Windows;
using System.Timers;
using AbCommons.Models;
using AbCommons.ViewModels;
using PrinoTia.Model.DataTransferObjects;

namespace PrinoTia.ViewModel
{
  public class RegistrationViewModel : NotifyingValueObject
  {
    private int _isChecking;
    private bool _isWatingForActivation;
    private User _user;
    private bool _useOnlineLiteReg;
    private bool _termsAndPrivacyPolicyChecked;
    private bool _noInternet;
    private int _daysSinceActivationLinkWasSent;
    private bool _success;
    private Visibility _liteRegistrationVisibility;
    public Timer CloseTimer{ get; set; }
    public string UnlockCode { get; set; }

    public AppInformation AppInformation { get; set; }
    
    /// <summary>
    /// Private, so Instance is the only object. Defaults: online registration on, -1 days since a
    /// link, and a 5000 ms close timer that RegistrationSuccess uses to delay finishing.
    /// </summary>
    private RegistrationViewModel()
    {
      UseOnlineLiteReg = true;
      NoInternet = false;
      DaysSinceActivationLinkWasSent = -1;
      CloseTimer = new Timer( 5000 );
      LiteRegistrationVisibility = Visibility.Hidden;
    }

    /// <summary>
    /// True when there is nothing to check (no app information or a blank name) or the API already
    /// has a lite registration for the app. It queries the API on every read and raises no change
    /// notification.
    /// </summary>
    public bool IsValid
    {
        get
        {
        return null==AppInformation || string.IsNullOrWhiteSpace( AppInformation.AppName ) || Model.Api.RegistrationApi.HasLiteReg( AppInformation.AppName );
      }
    }

    public bool UseOnlineLiteReg
    {
      get { return _useOnlineLiteReg; }
      internal set
      {
        if( value.Equals( _useOnlineLiteReg ) )
          return;
        _useOnlineLiteReg = value;
        OnPropertyChanged();
      }
    }

    public User User
    {
      get { return _user; }
      set
      {
        if( Equals( value, _user ) )
          return;
        _user = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// A counter, not a flag: nested checks each add one, so NeedsLiteReg plus
    /// CheckOnlineForLiteReg read 2 and return to 0 when both finish.
    /// </summary>
    public int IsChecking
    {
      get { return _isChecking; }
      internal set
      {
        if( value.Equals( _isChecking ) )
          return;
        _isChecking = value;
        OnPropertyChanged();
      }
    }
    
    /// <summary>
    /// StateConverter shows the waiting view when this is true, unless success, offline mode or no
    /// internet comes first.
    /// </summary>
    public bool IsWatingForActivation
    {
      get { return _isWatingForActivation; }
      internal set
      {
        if( value.Equals( _isWatingForActivation ) )
          return;
        _isWatingForActivation = value;
        OnPropertyChanged();
      }
    }

    public bool TermsAndPrivacyPolicyChecked
    {
      get { return _termsAndPrivacyPolicyChecked; }
      set
      {
        if( value.Equals( _termsAndPrivacyPolicyChecked ) )
          return;
        _termsAndPrivacyPolicyChecked = value;
        OnPropertyChanged();
      }
    }

    public bool NoInternet
    {
      get { return _noInternet; }
      set
      {
        if( value.Equals( _noInternet ) )
          return;
        _noInternet = value;
        OnPropertyChanged();
      }
    }

    public int DaysSinceActivationLinkWasSent
    {
      get { return _daysSinceActivationLinkWasSent; }
      internal set
      {
        if( value.Equals( _daysSinceActivationLinkWasSent ) )
          return;
        _daysSinceActivationLinkWasSent = value;
        OnPropertyChanged();
      }
    }

    public bool Success
    {
      get { return _success; }
      internal set
      {
        if( value.Equals( _success ) )
          return;
        _success = value;
        OnPropertyChanged();
      }
    }

    public Visibility LiteRegistrationVisibility
    {
      get { return _liteRegistrationVisibility; }
      set
      {
        if( value == _liteRegistrationVisibility )
          return;
        _liteRegistrationVisibility = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Created when the type initializes, so it exists before any RegistrationHelper call.
    /// </summary>
    public static readonly RegistrationViewModel Instance = new RegistrationViewModel();
  }
}
