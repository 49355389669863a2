namespace TalnoRex.View.Views
{
    /// <summary>
    /// The error screen; it shows the main model's shutdown container.
    /// </summary>
    public partial class ErrorView
    {
        public ErrorView()
        {
            InitializeComponent();
        }
    }
}
