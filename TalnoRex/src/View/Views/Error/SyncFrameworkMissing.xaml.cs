/*
 * Code-behind for an error view; it loads its XAML, and its Loaded handler does nothing.
 */
namespace TalnoRex.View.Views.Error
{
    public partial class SyncFrameworkMissing
    {
        public SyncFrameworkMissing()
        {
            InitializeComponent();
        }

        private void SyncFrameworkMissing_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }
    }
}
