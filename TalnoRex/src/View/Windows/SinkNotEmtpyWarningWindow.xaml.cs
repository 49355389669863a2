using System.Windows;

namespace TalnoRex.View.Windows
{
    /// <summary>
    /// Warns that the target folder of a job is not empty; the job is saved only when the user
    /// goes on.
    /// </summary>
    public partial class SinkNotEmtpyWarningWindow
    {
        public SinkNotEmtpyWarningWindow()
        {
            InitializeComponent();
        }

        private void OnContinue(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
