namespace TalnoRex.View.Views.Navigation
{
    /// <summary>
    /// The error screen's navigation.
    /// </summary>
    public partial class ShutdownNavigation
    {
        public ShutdownNavigation()
        {
            InitializeComponent();
        }
    }
}
