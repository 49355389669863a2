namespace TalnoRex.View.Views.Wizard
{
    /// <summary>
    /// The wizard step that makes and edits the current job.
    /// </summary>
    public partial class DeviceStep
    {
        public DeviceStep()
        {
            InitializeComponent();
        }
    }
}
