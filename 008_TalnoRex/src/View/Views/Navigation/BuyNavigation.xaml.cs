namespace TalnoRex.View.Views.Navigation
{
    /// <summary>
    /// The buy screen's navigation.
    /// </summary>
    public partial class BuyNavigation
    {
        public BuyNavigation()
        {
            InitializeComponent();
        }
    }
}
