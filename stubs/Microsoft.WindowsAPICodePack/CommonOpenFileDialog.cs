// Replacement for the Windows API Code Pack's common file dialog, which no registry serves: the
// folder choice is handed on to WinForms' FolderBrowserDialog.
using System;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public abstract class CommonFileDialog : IDisposable
    {
        public static bool IsPlatformSupported => OperatingSystem.IsWindows();

        public string Title { get; set; }

        public string InitialDirectory { get; set; }

        /// <summary>
        /// Only a folder that exists can be chosen.
        /// </summary>
        public bool EnsurePathExists { get; set; }

        public string FileName { get; protected set; }

        public abstract CommonFileDialogResult ShowDialog();

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// Lets the user choose a folder.
    /// </summary>
    public class CommonOpenFileDialog : CommonFileDialog
    {
        /// <summary>
        /// The program always picks folders; the stand-in shows the folder dialog either way.
        /// </summary>
        public bool IsFolderPicker { get; set; }

        public override CommonFileDialogResult ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog
                   {
                       Description = Title,
                       UseDescriptionForTitle = true,
                       InitialDirectory = InitialDirectory ?? string.Empty,
                       ShowNewFolderButton = !EnsurePathExists
                   })
            {
                if (dialog.ShowDialog() != DialogResult.OK || (EnsurePathExists && !Directory.Exists(dialog.SelectedPath)))
                    return CommonFileDialogResult.Cancel;
                FileName = dialog.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
