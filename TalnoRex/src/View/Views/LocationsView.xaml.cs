using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TalnoRex.Util;
using TalnoRex.ViewModel;
using TalnoRex.ViewModel.Vo;

namespace TalnoRex.View.Views
{
    /// <summary>
    /// The locations that jobs sync, and a way to add a folder of the disk as one.
    /// </summary>
    public partial class LocationsView
    {
        public LocationsView()
        {
            InitializeComponent();
        }

        private void OnAddLocation(object sender, RoutedEventArgs e)
        {
            var path = Dialog.OpenFileDialog((string)FindResource("LocationsAdd"));
            if (path == null || LocationModel.CreateNewLocation(new LocationVo { Path = path }) == null) return;
            BindingOperations.GetBindingExpression(LocationList, ItemsControl.ItemsSourceProperty)?.UpdateTarget();
        }
    }
}
