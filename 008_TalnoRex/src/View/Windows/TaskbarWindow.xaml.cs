namespace TalnoRex.View.Windows
{
    /// <summary>
    /// Holds the tray icon, which stays while the main window is hidden.
    /// </summary>
    public partial class TaskbarWindow
    {
        public TaskbarWindow()
        {
            InitializeComponent();
        }
    }
}
