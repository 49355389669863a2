/*
 * Receives the MessageBoxResult of the button clicked in an internal message box.
 */
using System.Windows;

namespace AbGui.Controls.Dialogs.InternalMessageBox
{
    public delegate void ReadyFunc(MessageBoxResult result);
}
