using System.Windows.Controls;

namespace AbGui.Controls.Dialogs.InternalMessageBox
{
    /// <summary>
    /// The in-window message box. A program puts one into its main window; InternalMessageBoxHelper
    /// shows it through its InternalMessageBoxViewModel.
    /// </summary>
    public partial class InternalMessageBox : UserControl
    {
        public InternalMessageBox()
        {
            InitializeComponent();
        }
    }
}
