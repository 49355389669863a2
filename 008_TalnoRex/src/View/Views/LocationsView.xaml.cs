namespace TalnoRex.View.Views
{
    /// <summary>
    /// The locations that jobs sync.
    /// </summary>
    public partial class LocationsView
    {
        public LocationsView()
        {
            InitializeComponent();
        }
    }
}
