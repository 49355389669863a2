namespace TalnoRex.View.Views.Navigation
{
    /// <summary>
    /// The wizard's navigation: back or cancel, and save.
    /// </summary>
    public partial class FullNavigation
    {
        public FullNavigation()
        {
            InitializeComponent();
        }
    }
}
