namespace TalnoRex.View.Views.Navigation
{
    /// <summary>
    /// The navigation back from an edit screen.
    /// </summary>
    public partial class EditNavigation
    {
        public EditNavigation()
        {
            InitializeComponent();
        }
    }
}
