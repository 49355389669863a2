using System;
using System.Collections.Generic;
using AbCommons.Helper;
using TalnoRex.ViewModel.Vo;

namespace TalnoRex.ViewModel.Commands
{
    public class BugReportCommand : System.Windows.Input.ICommand
    {
        private const string Url = "https://bugreports.example/report.php";


        public void Execute(object parameter)
        {
            // Anything other than a BugReportVo is ignored.
            var report = parameter as BugReportVo;
            if (report == null) return;
            try
            {
                var message = report.ToString();

                var parameters = new Dictionary<string, string> {{"message", message}};
                // The email is sent only when given.
                if (!string.IsNullOrEmpty(report.Email))
                    parameters.Add("em", report.Email);

                // Waits for the request, bounded by the helper's 15000 ms timeout, so the program
                // does not end before it is sent; only WebException is caught, so other errors
                // still reach the caller.
                InternetHelper.GetRequest(Url, parameters, 15000).GetAwaiter().GetResult();
            }
            catch (System.Net.WebException)
            {
                // an exception can be expected during an exception report
            }
            // Raised after every attempt, whether it worked or failed.
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return (parameter is BugReportVo);
        }

        public event EventHandler CanExecuteChanged;
    }
}
