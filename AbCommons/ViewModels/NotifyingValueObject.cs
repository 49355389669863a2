using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AbCommons.ViewModels
{
    /// <summary>
    /// Base of value objects that tell bindings about their changes.
    /// </summary>
    public abstract class NotifyingValueObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
