/*
 * Lets the first process to register a name own a named auto-reset event and run the command, with
 * true as its parameter, each time a later process sets that event. Register returns false for the
 * first process, which waits repeatedly on the thread pool with no timeout. A later process that
 * opens the event sets it and gets true.
 */
using System.Threading;
using System.Windows.Input;

namespace TalnoRex.Util.Gui
{
    public class SingleInstance
    {
        public static bool Register(string name, ICommand command)
        {
            EventWaitHandle eventWaitHandle = null;

            var createdNew = false;

            try
            {
                eventWaitHandle = EventWaitHandle.OpenExisting(name);
            }
            catch
            {
                // Any failure to open the event, not only its absence, counts as being first.
                createdNew = true;
            }

            if (createdNew)
            {
                eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, name);
                ThreadPool.RegisterWaitForSingleObject(eventWaitHandle, WaitOrTimerCallback, command, -1, false);
                eventWaitHandle.Close();

                return false;
            }

            eventWaitHandle.Set();
            return true;
        }

        private static void WaitOrTimerCallback(object command, bool timedOut)
        {
            if (((ICommand)command).CanExecute(true))
            {
                ((ICommand)command).Execute(true);
            }
        }
    }
}
