namespace TalnoRex.View.Views.Navigation
{
    /// <summary>
    /// The home screen's navigation.
    /// </summary>
    public partial class HomeNavigation
    {
        public HomeNavigation()
        {
            InitializeComponent();
        }
    }
}
