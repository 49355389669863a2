using System.Windows;
using TalnoRex.ViewModel;

namespace TalnoRex.View.Views
{
    /// <summary>
    /// The program's settings; the settings model keeps them when the program closes.
    /// </summary>
    public partial class SettingsView
    {
        public SettingsView()
        {
            InitializeComponent();
        }

        private void OnUpdate(object sender, RoutedEventArgs e)
        {
            MainModel.Instance.Settings.AbApiModel.Update();
        }
    }
}
