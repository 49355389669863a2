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
         // A change of WindowState does not refresh CanExecute on its own: each change of the
         // main window's state, restoring it from the taskbar too, raises CanExecuteChanged.
         Application.Current.MainWindow.StateChanged -= MainWindowOnStateChanged;
         Application.Current.MainWindow.StateChanged += MainWindowOnStateChanged;
         Application.Current.MainWindow.WindowState = WindowState.Minimized;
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
