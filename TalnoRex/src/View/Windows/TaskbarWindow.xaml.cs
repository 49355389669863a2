/*
 * Puts the program's tray icon up when the window is made, with a menu to show or close the
 * program and show on double-click. Both actions go through shared commands and run only when
 * CanExecute allows.
 */
using System;
using System.Windows.Forms;
using TalnoRex.ViewModel.Commands;

namespace TalnoRex.View.Windows
{
    /// <summary>
    /// Holds the tray icon, which stays while the main window is hidden: it shows the program and
    /// closes it.
    /// </summary>
    public partial class TaskbarWindow
    {
        private readonly NotifyIcon _notifyIcon;

        public TaskbarWindow()
        {
            InitializeComponent();
            _notifyIcon = new NotifyIcon
            {
                Icon = System.Drawing.Icon.ExtractAssociatedIcon(Environment.ProcessPath),
                Text = App.AppInformation.Title,
                ContextMenuStrip = new ContextMenuStrip(),
                Visible = true
            };
            _notifyIcon.ContextMenuStrip.Items.Add((string)FindResource("TrayShow"), null, OnShow);
            _notifyIcon.ContextMenuStrip.Items.Add((string)FindResource("TrayClose"), null, OnClose);
            _notifyIcon.DoubleClick += OnShow;
            // Disposing on exit takes the icon out of the tray instead of leaving it behind after
            // the process ends.
            System.Windows.Application.Current.Exit += (sender, args) => _notifyIcon.Dispose();
        }

        private static void OnShow(object sender, EventArgs e)
        {
            if (Commands.ShowApplicationCommand.CanExecute(true))
                Commands.ShowApplicationCommand.Execute(true);
        }

        private static void OnClose(object sender, EventArgs e)
        {
            if (Commands.CloseApplication.CanExecute(true))
                Commands.CloseApplication.Execute(true);
        }
    }
}
