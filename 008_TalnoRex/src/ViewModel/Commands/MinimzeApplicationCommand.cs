using System;
using System.Windows;
using System.Windows.Input;

namespace TalnoRex.ViewModel.Commands
{
   /// <summary>
   /// Disabled while the main window is already minimised.
   /// </summary>
   public class MinimzeApplicationCommand : ICommand
   {
      public void Execute(object parameter)
      {
         // Restoring the window from the taskbar raises CanExecuteChanged too, so the command
         // turns enabled again.
         Application.Current.MainWindow.StateChanged -= MainWindowOnStateChanged;
         Application.Current.MainWindow.StateChanged += MainWindowOnStateChanged;
         Application.Current.MainWindow.WindowState = WindowState.Minimized;
         // Raised by hand because a change of WindowState does not refresh CanExecute on its own.
         if (CanExecuteChanged != null)
         {
            CanExecuteChanged(this, EventArgs.Empty);
         }
      }

      private void MainWindowOnStateChanged(object sender, EventArgs e)
      {
         if (CanExecuteChanged != null)
         {
            CanExecuteChanged(this, EventArgs.Empty);
         }
      }

      public bool CanExecute(object parameter)
      {
         return !(Application.Current.MainWindow.WindowState == WindowState.Minimized);
      }

      public event EventHandler CanExecuteChanged;
   }
}
