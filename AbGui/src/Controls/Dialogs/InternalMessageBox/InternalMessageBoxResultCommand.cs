/*
 * Adapts a MessageBoxResult callback and an optional predicate to WPF's ICommand, so a bound
 * button can invoke it with a MessageBoxResult parameter.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace AbGui.Controls.Dialogs.InternalMessageBox
{
    public class InternalMessageBoxResultCommand : ICommand
    {
        readonly Action<MessageBoxResult> _execute;
        readonly Predicate<MessageBoxResult> _canExecute;

        public InternalMessageBoxResultCommand(Action<MessageBoxResult> execute): this(execute, null)
        {
        }

        public InternalMessageBoxResultCommand(Action<MessageBoxResult> execute, Predicate<MessageBoxResult> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");
            _execute = execute;
            _canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always executable and the parameter is not cast;
            // otherwise, and in Execute, a parameter that is not a MessageBoxResult throws on the
            // cast.
            return _canExecute == null || _canExecute((MessageBoxResult)parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Without a predicate the answer never changes, so handlers are not hooked to
            // CommandManager.RequerySuggested at all.
            add { if (_canExecute != null) CommandManager.RequerySuggested += value; }
            remove { if (_canExecute != null) CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute((MessageBoxResult)parameter);
        }
    }
}
