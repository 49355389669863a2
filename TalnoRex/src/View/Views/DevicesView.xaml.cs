namespace TalnoRex.View.Views
{
    /// <summary>
    /// The drives of this machine.
    /// </summary>
    public partial class DevicesView
    {
        public DevicesView()
        {
            InitializeComponent();
        }
    }
}
