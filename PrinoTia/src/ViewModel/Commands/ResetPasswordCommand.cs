/*
 * Starts a password reset for the email passed as parameter on a background task. It then disables
 * itself for a 5000 Timeout and re-enables when that completes, raising CanExecuteChanged at both
 * points.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Artefact.Animation;
using PrinoTia.Model.Api;

namespace PrinoTia.ViewModel.Commands
{
  public class ResetPasswordCommand : ICommand
  {
    /// <summary>
    /// Static, so one execution disables every instance, while only the executing instance raises
    /// CanExecuteChanged.
    /// </summary>
    private static bool _canExecuteAgain = true;
    public bool CanExecute(object parameter)
    {
      return _canExecuteAgain;
    }

    public void Execute(object parameter)
    {
      string email = parameter as string;
      // Non-string parameters, including null, are ignored and leave the command enabled.
      if( null == email )
        return;
      Task.Factory.StartNew( () => RegistrationApi.ResetPassword( email ) );
      _canExecuteAgain = false;
      new Timeout(5000, true).OnComplete(timeout =>
      {
        _canExecuteAgain = true;
        CanExecuteChanged?.Invoke( this, EventArgs.Empty );
      });
      CanExecuteChanged?.Invoke( this, EventArgs.Empty );
    }

    public event EventHandler CanExecuteChanged;
  }
}
