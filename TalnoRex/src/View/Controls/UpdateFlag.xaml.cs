using System.Windows.Input;
using TalnoRex.ViewModel;

namespace TalnoRex.View.Controls
{
    /// <summary>
    /// The flag that the title bar slides in while an update is available; a click updates.
    /// </summary>
    public partial class UpdateFlag
    {
        public UpdateFlag()
        {
            InitializeComponent();
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            MainModel.Instance.Settings.AbApiModel.Update();
        }
    }
}
