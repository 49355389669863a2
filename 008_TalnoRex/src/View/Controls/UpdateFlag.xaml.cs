namespace TalnoRex.View.Controls
{
    /// <summary>
    /// The flag that the title bar slides in while an update is available.
    /// </summary>
    public partial class UpdateFlag
    {
        public UpdateFlag()
        {
            InitializeComponent();
        }
    }
}
