/*
 * Brings the main window to the front on the UI thread. The first time, it creates the window with
 * MainModel.Instance as its DataContext. In silent mode it does nothing unless the parameter
 * forces it. The parameter can be a bool or a string that bool.Parse accepts. CanExecute always
 * allows the command.
 */
using System;
using System.Windows;
using TalnoRex.ViewModel.Vo;

namespace TalnoRex.ViewModel.Commands
{
    public class ShowApplicationCommand : System.Windows.Input.ICommand
    {
        public void Execute(object parameter)
        {
            if (System.Windows.Application.Current == null) return;
            BugReportVo.LastLocation = "Before Application.Current.Dispatcher.BeginInvoke in class type: " + GetType();
            // All the work, including reading the parameter, runs later on the dispatcher, so a
            // parse error surfaces there and not in the caller of Execute.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                                                                  {
                                                                                      // A true bool, or the strings "true" or "True",
                                                                                      // force the window; false, null and other types do
                                                                                      // not. A string such as "yes" makes bool.Parse throw
                                                                                      // a FormatException.
                                                                                      bool force = parameter is bool
                                                                                                   ? (bool) parameter
                                                                                                   : parameter is string &&
                                                                                                     bool.
                                                                                                         Parse(
                                                                                                             parameter as string);
                                                                                      // Silent mode only suppresses unforced calls. For
                                                                                      // example, with SilentMode true and the parameter
                                                                                      // "false", the method returns without showing
                                                                                      // anything or raising CanExecuteChanged.
                                                                                      if (MainModel.Instance.SilentMode &&
                                                                                          !force)
                                                                                          return;
                                                                                      // An existing MainWindow is reused. Only when none
                                                                                      // is set is a new View.Windows.MainWindow created,
                                                                                      // and it becomes the application's MainWindow for
                                                                                      // later calls.
                                                                                      System.Windows.
                                                                                          Application.
                                                                                          Current.
                                                                                          MainWindow =
                                                                                          System.Windows.
                                                                                              Application.
                                                                                              Current
                                                                                              .
                                                                                              MainWindow ??
                                                                                          new
                                                                                              View.Windows
                                                                                              .
                                                                                              MainWindow
                                                                                          {
                                                                                              DataContext
                                                                                                  =
                                                                                                  MainModel
                                                                                                  .
                                                                                                  Instance
                                                                                          };

                                                                                      // Show alone leaves a minimized window minimized, so
                                                                                      // its state is set back to Normal before Activate
                                                                                      // brings it forward.
                                                                                      System.Windows.Application.Current.MainWindow.Show();
                                                                                      if (System.Windows.Application.
                                                                                          Current.
                                                                                          MainWindow.WindowState ==
                                                                                          WindowState.Minimized)
                                                                                          System.Windows.
                                                                                              Application.
                                                                                              Current.
                                                                                              MainWindow
                                                                                              .WindowState =
                                                                                              WindowState
                                                                                                  .Normal;
                                                                                      System.Windows.Application.
                                                                                          Current.
                                                                                          MainWindow.
                                                                                          Activate();

                                                                                      // Raised only after the window steps have run; the
                                                                                      // silent-mode return above skips it.
                                                                                      if (CanExecuteChanged != null)
                                                                                          CanExecuteChanged(this,
                                                                                                            EventArgs.
                                                                                                                Empty);
                                                                                  }));
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}
