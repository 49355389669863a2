/*
 * Switches the main window between maximized and normal; from any state but Maximized, including
 * Minimized, it maximizes. CanExecute is always true.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace TalnoRex.ViewModel.Commands
{
   public class ToggleApplicationSizeCommand : ICommand
   {
      public void Execute(object parameter)
      {
         Application.Current.MainWindow.WindowState = Application.Current.MainWindow.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
         if (CanExecuteChanged != null)
         {
            CanExecuteChanged(this, EventArgs.Empty);
         }
      }

      public bool CanExecute(object parameter)
      {
         return true;
      }

      public event EventHandler CanExecuteChanged;
   }
}
