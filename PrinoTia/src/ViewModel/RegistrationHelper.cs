/*
 * Drives the lite-registration flow against the shared RegistrationViewModel.Instance and the
 * static RegistrationApi. RegisterProgram must run first: it stores the app information and
 * callback that every other method reads, records the program, and asks NeedsLiteReg, which checks
 * local records before the server. When registration is still needed it may start the activation
 * poller and opens a modal window. Activation, an offline key, or a resend that finds nothing to
 * do all end in RegistrationSuccess, which records the program and either starts the close timer
 * or runs the success callback. IsChecking serves as a busy counter raised around each check, and
 * _registrationChanges lets AllowChangeToRegistration end a running poll loop.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AbCommons.Helper;
using AbCommons.Models;
using PrinoTia.Model.Api;
using PrinoTia.View.Windows;

namespace PrinoTia.ViewModel
{
  public static class RegistrationHelper
  {
    /// <summary>
    /// Set only by ShowRegistrationWindow; RegistrationSuccessful closes it when it exists.
    /// </summary>
    private static RegistrationWindow _registrationWindow;
    // Counts the changes to the registration; a polling loop ends when it changes.
    private static int _registrationChanges;
    /// <summary>
    /// Callback given to RegisterProgram; after success it runs only if CanExecute(null) is true.
    /// </summary>
    private static ICommand RegistrationSuccessfulCommand { get; set; }

    /// <summary>
    /// Throws ArgumentException on the first missing piece of app information or blank localized
    /// URL, so later code dereferences these without checks. An absent resource key makes
    /// FindResource itself throw instead.
    /// </summary>
    private static void CheckModelParameter()
    {
      if( null == RegistrationViewModel.Instance )
        throw new ArgumentException( @"model - is null" );
      if( null == RegistrationViewModel.Instance.AppInformation )
        throw new ArgumentException( @"AppInformation - is null" );
      if( string.IsNullOrWhiteSpace( RegistrationViewModel.Instance.AppInformation.AppName ) )
        throw new ArgumentException( @"AppInformation - AppName is missing" );
      if( null == RegistrationViewModel.Instance.AppInformation.Features )
        throw new ArgumentException( @"Features - Name is missing" );
      if( string.IsNullOrWhiteSpace( RegistrationViewModel.Instance.AppInformation.Version ) )
        throw new ArgumentException( @"AppInformation - Version is missing" );
      if( string.IsNullOrWhiteSpace( RegistrationViewModel.Instance.AppInformation.Affiliate ) )
        throw new ArgumentException( @"AppInformation - Affiliate is missing" );
      if( string.IsNullOrWhiteSpace( RegistrationViewModel.Instance.AppInformation.Title ) )
        throw new ArgumentException( @"AppInformation - Title is missing" );
      if( string.IsNullOrWhiteSpace( Application.Current.FindResource( "LocalizedInformation.PrivacyPolicyUrl" ) as string ) )
        throw new ArgumentException( @"PrivacyPolicyUrl Resource is missing" );
      if( string.IsNullOrWhiteSpace( Application.Current.FindResource( "LocalizedInformation.TermsUrl" ) as string ) )
        throw new ArgumentException( @"TermsUrl Resource is missing" );
      if( string.IsNullOrWhiteSpace( Application.Current.FindResource( "LocalizedInformation.ContactUrl" ) as string ) )
        throw new ArgumentException( @"ContactUrl Resource is missing" );
    }

    /// <summary>
    /// Returns true when the user still has to lite-register. A disabled feature or a local record
    /// means no; otherwise the online answer decides, inverted. A WebException or
    /// TaskCanceledException counts as needing registration with NoInternet set, so an offline user
    /// still gets the form.
    /// </summary>
    private static async Task<bool> NeedsLiteReg()
    {
      if( !RegistrationViewModel.Instance.AppInformation.Features.LiteRegistration )
        return false;
      // Lowered again on each return below, including the network-failure catch.
      RegistrationViewModel.Instance.IsChecking++;
      CheckModelParameter();
      if( CheckOflineForLiteReg() )
      {
        RegistrationViewModel.Instance.IsChecking--;
        return false;
      }
      try
      {
        bool onlineLiteReg = await CheckOnlineForLiteReg();
        RegistrationViewModel.Instance.IsChecking--;
        return !onlineLiteReg;
      }
      catch( Exception exception ) when( exception is System.Net.WebException || exception is TaskCanceledException )
      {
        RegistrationViewModel.Instance.NoInternet = true;
        RegistrationViewModel.Instance.IsChecking--;
        return true;
      }
    }

    /// <summary>
    /// Returns true at once when no lite registration is needed. Otherwise it prepares the view
    /// state, then returns false when showInNewWindow is false, or the outcome of the modal window.
    /// </summary>
    public static async Task<bool> RegisterProgram(AppInformation appInformation, ICommand registrationSuccessfulCommand = null, bool showInNewWindow = true )
    {
      RegistrationSuccessfulCommand = registrationSuccessfulCommand;
      RegistrationViewModel.Instance.AppInformation = appInformation;
      CheckModelParameter();
      RegistrationApi.RegisterProgram(appInformation.AppName, appInformation.Version);
      // Loads the stored user so the checks below can use its email.
      RegistrationViewModel.Instance.User = RegistrationApi.GetUser();
      if( !await NeedsLiteReg() )
        return true;
      // The view model holds -1 until a value is read here.
      RegistrationViewModel.Instance.DaysSinceActivationLinkWasSent = RegistrationApi.ActivationLinkWasSendForProgram( RegistrationViewModel.Instance.AppInformation.AppName ) ;
      // Starts polling only if a link went out recently and no poll runs; its result is not used
      // here.
      CheckForActivation();
      RegistrationViewModel.Instance.LiteRegistrationVisibility = Visibility.Visible;
      if( !showInNewWindow )
        return false;
      return ShowRegistrationWindow();
    }

    /// <summary>
    /// A valid key goes through the same RegistrationSuccess as online activation; an invalid one
    /// changes nothing and returns false.
    /// </summary>
    public static bool RegisterProgramOfflineByKey( string key )
    {
      CheckModelParameter();
      if( !RegistrationApi.ValidateProgramByKey( RegistrationViewModel.Instance.AppInformation.AppName, key ) )
        return false;
      RegistrationSuccess();
      return true;
    }

    /// <summary>
    /// Starts one background poll when the API reports an activation link was sent for this
    /// program, with 30 as its second argument. Returns whether a new poll started.
    /// IsWatingForActivation is set on the caller's thread before the task starts, which blocks a
    /// second loop.
    /// </summary>
    private static bool CheckForActivation(int activationLinkCheckInternal = 5000)
    {
      CheckModelParameter();
      if( !RegistrationApi.WasActivationLinkSendForProgram( RegistrationViewModel.Instance.AppInformation.AppName, 30 ) )
        return false;
      // don't start new checking
      if( RegistrationViewModel.Instance.IsWatingForActivation )
        return false; 
      RegistrationViewModel.Instance.IsWatingForActivation = true;
      // StartNew with an async lambda does not wait for the loop; the returned task is not kept.
      Task.Factory.StartNew( () => InternalCheckActivationPeriodically(activationLinkCheckInternal) );
      return true;
    }

    /// <summary>
    /// The loop ends when activation is confirmed or the registration is changed.
    /// </summary>
    private static async Task InternalCheckActivationPeriodically(int activationLinkCheckInternal)
    {
      // Consecutive failures: with counter++ > 2, failures one to three pass (0, 1, 2), so
      // NoInternet is set from the fourth failure in a row on; any answer resets it.
      var counter = 0;
      // Snapshot of the change counter; once AllowChangeToRegistration increments the field, the
      // loop ends at its next condition check, at most one interval later, without success.
      var registrationChanges = _registrationChanges;
      while( registrationChanges == _registrationChanges )
      {
        try
        {
          bool activated = await RegistrationApi.CheckActivation(RegistrationViewModel.Instance.AppInformation.AppName, RegistrationViewModel.Instance.User.Email);
          if( !activated ) // not activated so wait
          {
            counter = 0;
            RegistrationViewModel.Instance.NoInternet = false;
            // wait
          }
          else // activated so return
          {
            // Records the program and starts the close path before the loop exits.
            RegistrationSuccess();
            RegistrationViewModel.Instance.IsWatingForActivation = false;
            break;
          }
        }
        catch( Exception )
        {
          if( counter++ > 2 ) 
            RegistrationViewModel.Instance.NoInternet = true;
          // wait
        }
        // Waits between attempts, after failures too; the default interval from CheckForActivation
        // is 5000 ms.
        await Task.Delay(activationLinkCheckInternal);
      }
   }

    /// <summary>
    /// Unless forceResend is set, asks NeedsLiteReg first and treats "not needed" as immediate
    /// success. It then sends the link, retrying only on WebException. With tries = 3 it makes up
    /// to four attempts: the checks 3, 2 and 1 pass, and 0 gives up with NoInternet set.
    /// </summary>
    public static async Task<bool> SendActivationMailIfRequired( bool forceResend = false, int tries = 3 )
    {
      if( !forceResend )
      {
        if( !await NeedsLiteReg() )
        {
          RegistrationSuccess();
          return true;
        }
      }
      // A fixed culture from LCID 1031 is passed, independent of the current UI culture.
      CultureInfo culture = new CultureInfo( 1031 );
      RegistrationViewModel.Instance.IsChecking++;
      while( true )
      {
        try
        {
          bool result = await RegistrationApi.SendActivationLink( RegistrationViewModel.Instance.User, RegistrationViewModel.Instance.AppInformation, culture, WindowsVersionHelper.VersionString, "", forceResend );
          // Runs after every returned send, even when result is false; polling starts only when
          // the API reports a recent link.
          CheckForActivation();
          RegistrationViewModel.Instance.IsChecking--;
          if( result )
          {
            // A fresh link resets the day count shown for the last link.
            RegistrationViewModel.Instance.DaysSinceActivationLinkWasSent = 0;
          }
          return result;
        }
        catch( System.Net.WebException )
        {
          if( tries-- > 0 )
            continue;
          RegistrationViewModel.Instance.IsChecking--;
          RegistrationViewModel.Instance.NoInternet = true;
          return false;
        }
      }
    }

    /// <summary>
    /// Blocks in ShowDialog until the window closes, then saves the user and returns whether the
    /// program now has a local lite registration, so closing without registering yields false.
    /// </summary>
    private static bool ShowRegistrationWindow()
    {
      _registrationWindow = new RegistrationWindow { WindowStartupLocation = WindowStartupLocation.CenterScreen, ShowInTaskbar = true };
      _registrationWindow.Activate();
      _registrationWindow.Focus();
      _registrationWindow.ShowDialog();
      RegistrationApi.UpdateOrRegisterUser(RegistrationViewModel.Instance.User);
      return RegistrationApi.HasLiteReg(RegistrationViewModel.Instance.AppInformation.AppName);
    }

    /// <summary>
    /// Counts the stored email as registered if it is on the affiliate's newsletter or already
    /// activated for this app, and then records the program locally. A blank email returns false
    /// without a request. The &amp;&amp; short-circuits, so the activation query runs only when the
    /// newsletter answer is false.
    /// </summary>
    private static async Task<bool> CheckOnlineForLiteReg( int tries = 3 )
    {
      if( string.IsNullOrWhiteSpace( RegistrationViewModel.Instance.User.Email ) )
        return false;
      bool isRegistred;
      RegistrationViewModel.Instance.IsChecking++;
      while ( true )
        try
        {
          if( !await RegistrationApi.IsUserInNewsletter( RegistrationViewModel.Instance.User.Email, RegistrationViewModel.Instance.AppInformation.Affiliate ) &&
              !await RegistrationApi.IsApplicationActivatedForUser( RegistrationViewModel.Instance.AppInformation.AppName, RegistrationViewModel.Instance.User.Email ) )
          {
            isRegistred = false;
            break;
          }
          isRegistred = true;
          break;
        }
        catch( AggregateException )
        {
          continue;
        }
        catch( TaskCanceledException )
        {
          // With tries = 3 a TaskCanceledException is retried three times (3, 2, 1 pass) and
          // rethrown on the fourth, after lowering IsChecking.
          if( tries-- <= 0 )
          {
            RegistrationViewModel.Instance.IsChecking--;
            throw;
          }
          continue;
        }
        catch( System.Net.WebException )
        {
          // A failed transfer leaves to the caller too, after rebalancing IsChecking.
          RegistrationViewModel.Instance.IsChecking--;
          throw;
        }
      if( isRegistred )
        RegistrationApi.LiteRegProgram( RegistrationViewModel.Instance.AppInformation.AppName, RegistrationViewModel.Instance.AppInformation.Version );
      RegistrationViewModel.Instance.IsChecking--;
      return isRegistred;

    }

    /// <summary>
    /// Local-only check: true if this app already has a lite registration, or if the user
    /// lite-registered any program, in which case this app is recorded as registered too. False
    /// only when neither holds.
    /// </summary>
    private static bool CheckOflineForLiteReg()
    {
      if( RegistrationApi.HasLiteReg( RegistrationViewModel.Instance.AppInformation.AppName ) )
        return true;
      if( !RegistrationApi.HasUserAnyLiteReg() )
        return false;
      RegistrationApi.LiteRegProgram(RegistrationViewModel.Instance.AppInformation.AppName, RegistrationViewModel.Instance.AppInformation.Version);
      return true;
    }

    /// <summary>
    /// Records the program, leaves the waiting state and sets Success, which StateConverter turns
    /// into the success view. With a close timer, finishing is deferred to its single firing
    /// (AutoReset false); otherwise the callback runs at once.
    /// </summary>
    private static void RegistrationSuccess()
    {
      RegistrationApi.LiteRegProgram(RegistrationViewModel.Instance.AppInformation.AppName, RegistrationViewModel.Instance.AppInformation.Version);
      RegistrationViewModel.Instance.IsWatingForActivation = false;
      RegistrationViewModel.Instance.Success = true;
      if( null != RegistrationViewModel.Instance.CloseTimer )
      {
        RegistrationViewModel.Instance.CloseTimer.Elapsed += CloseTimerOnElapsed;
        RegistrationViewModel.Instance.CloseTimer.AutoReset = false;
        RegistrationViewModel.Instance.CloseTimer.Enabled = true;
        RegistrationViewModel.Instance.CloseTimer.Start();
        return;
      }
      ExecuteRegistrationSuccessfulCommand();
    }

    /// <summary>
    /// Runs on a thread-pool thread; Close disposes the timer after its one firing.
    /// </summary>
    private static void CloseTimerOnElapsed(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
    {
      RegistrationViewModel.Instance.CloseTimer.Close();
      RegistrationSuccessful();
    }

    /// <summary>
    /// Finishes at once instead of waiting for the timer; it does nothing when no timer exists.
    /// </summary>
    public static void EndCloseTimer()
    {
      if( null == RegistrationViewModel.Instance.CloseTimer )
        return;
      RegistrationViewModel.Instance.CloseTimer.Stop();
      RegistrationViewModel.Instance.CloseTimer.Close();
      RegistrationSuccessful();
    }

    /// <summary>
    /// Shared ending for the timer and EndCloseTimer: closes the window if one was shown, then runs
    /// the callback.
    /// </summary>
    private static void RegistrationSuccessful()
    {
      if( null != _registrationWindow )
        ViewHelper.ExecuteOnGuiThread( _registrationWindow.Close );
      ExecuteRegistrationSuccessfulCommand();
    }

    private static void ExecuteRegistrationSuccessfulCommand()
    {
      // Saves the user before the callback on each success ending.
      RegistrationApi.UpdateOrRegisterUser(RegistrationViewModel.Instance.User);
      if( RegistrationSuccessfulCommand != null && RegistrationSuccessfulCommand.CanExecute( null ) )
        RegistrationSuccessfulCommand.Execute(null);
    }

    /// <summary>
    /// Clears the waiting state and the stored link date and ends the polling loop, so the form is
    /// shown again and a later CheckForActivation may start a new loop.
    /// </summary>
    public static void AllowChangeToRegistration()
    {
      // Incrementing rather than resetting ensures a running loop's snapshot no longer matches.
      _registrationChanges++;
      RegistrationViewModel.Instance.IsWatingForActivation = false;
      RegistrationApi.ResetActivationLinkDateForProgram(RegistrationViewModel.Instance.AppInformation.AppName);
    }
  }
}
