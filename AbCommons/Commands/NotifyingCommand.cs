using System;
using System.ComponentModel;
using System.Windows.Input;

namespace AbCommons.Commands
{
    /// <summary>
    /// Base of commands that also tell about their own changes. On Windows, CanExecute is asked
    /// again whenever WPF suggests it.
    /// </summary>
    public abstract class NotifyingCommand : ICommand, INotifyPropertyChanged
    {
        public abstract void Execute(object parameter);

        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        public virtual event PropertyChangedEventHandler PropertyChanged;

#if WINDOWS
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
#else
        public event EventHandler CanExecuteChanged;
#endif
    }
}
