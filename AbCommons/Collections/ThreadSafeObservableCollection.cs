using System;
using System.Collections.ObjectModel;
using System.Threading;

namespace AbCommons.Collections
{
    /// <summary>
    /// An observable collection that worker threads may change while the screen shows it: each
    /// change runs on the thread that made the collection, where its synchronization context
    /// allows, so bindings hear of it there.
    /// </summary>
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private readonly Thread _thread = Thread.CurrentThread;
        private readonly object _lock = new object();

        protected override void InsertItem(int index, T item) => Change(() => base.InsertItem(index, item));

        protected override void RemoveItem(int index) => Change(() => base.RemoveItem(index));

        protected override void SetItem(int index, T item) => Change(() => base.SetItem(index, item));

        protected override void MoveItem(int oldIndex, int newIndex) => Change(() => base.MoveItem(oldIndex, newIndex));

        protected override void ClearItems() => Change(base.ClearItems);

        private void Change(Action change)
        {
            if (_context == null || Thread.CurrentThread == _thread)
                lock (_lock)
                    change();
            else
                _context.Send(_ =>
                {
                    lock (_lock)
                        change();
                }, null);
        }
    }
}
