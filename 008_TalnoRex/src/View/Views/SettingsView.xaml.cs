namespace TalnoRex.View.Views
{
    /// <summary>
    /// The program's settings.
    /// </summary>
    public partial class SettingsView
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
