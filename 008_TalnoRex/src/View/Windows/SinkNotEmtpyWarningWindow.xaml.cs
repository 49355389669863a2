namespace TalnoRex.View.Windows
{
    /// <summary>
    /// Warns that the target folder of a job is not empty.
    /// </summary>
    public partial class SinkNotEmtpyWarningWindow
    {
        public SinkNotEmtpyWarningWindow()
        {
            InitializeComponent();
        }
    }
}
