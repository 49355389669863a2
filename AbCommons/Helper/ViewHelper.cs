using System;
using System.Windows;
using System.Windows.Input;

namespace AbCommons.Helper
{
    public static class ViewHelper
    {
        /// <summary>
        /// Runs the action on the GUI thread and waits for it; without an application it runs
        /// here.
        /// </summary>
        public static void ExecuteOnGuiThread(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        /// <summary>
        /// Lets every command on screen ask CanExecute again.
        /// </summary>
        public static void InvalidateCommands()
        {
            ExecuteOnGuiThread(CommandManager.InvalidateRequerySuggested);
        }
    }
}
