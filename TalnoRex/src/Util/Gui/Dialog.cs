/*
 * Shows a folder picker and returns the chosen path, or null when the user cancels. OpenFileDialog
 * chooses one of three routes. When a root folder is given, it calls Shell.Application
 * BrowseForFolder through late-bound COM. By default, or where the common dialog is unsupported,
 * it uses the Windows Forms FolderBrowserDialog. Otherwise it uses the API Code Pack common dialog
 * in folder mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.WindowsAPICodePack.Dialogs;
using Application = System.Windows.Forms.Application;

namespace TalnoRex.Util.Gui
{
    public class Dialog
    {
        public static string OpenFileDialog(string title, string rootFolder = null, bool newFolderButton = false, bool forceXp = true)
        {
            if (rootFolder != null)
            {
                return OpenFileDialogWithRootFolder(title, rootFolder, newFolderButton);
            }

            // forceXp defaults to true, so the common dialog appears only when the caller passes
            // false and the platform supports it; newFolderButton is used only on the root-folder
            // route.
            if(forceXp || !CommonFileDialog.IsPlatformSupported)
            {
                return OpenFileDialogXp(title);
            }

            return OpenFileDialogVista(title);
        }

        private static string OpenFileDialogWithRootFolder(string title, string rootFolder, bool newFolderButton)
        {
            // Only the drive or share root of rootFolder is passed to the shell, and that root is
            // also the start of the returned path.
            var result = Path.GetPathRoot(rootFolder);

            if(string.IsNullOrEmpty(result))
            {
                throw new ArgumentException("Root path not found");
            }

            var folders = new List<string>();

            // Walks from the selected folder upward through ParentFolder until it returns null, so
            // names are collected from the selection toward the top; a cancelled dialog yields
            // null at once and leaves the list empty.
            for(var folder = BrowseForFolder(title, result, newFolderButton);
                    folder != null;
                    folder = GetParentFolder(folder))
            {
                folders.Add(GetFolderName(folder));
            }

            if(folders.Count == 0)
            {
                return null;
            }

            // Appends names from the top down while leaving out the three topmost. With five
            // names, indexes 1 and 0 are appended; with three or fewer, only the root is returned.
            for(var index = folders.Count - 4; index >= 0; index--)
            {
                result = Path.Combine(result, folders[index]);
            }

            return result;
        }

        private static object BrowseForFolder(string title, string rootFolder, bool newFolderButton)
        {
            const int newFolderButtonFlags = 0;
            const int noNewFolderButtonFlags = 512;

            var type = Type.GetTypeFromProgID("Shell.Application");
            var shell = Activator.CreateInstance(type);

            return type.InvokeMember("BrowseForFolder", BindingFlags.InvokeMethod, null, shell, new object[] { 0, title, newFolderButton ? newFolderButtonFlags : noNewFolderButtonFlags, rootFolder });
        }

        private static string GetFolderName(object folder)
        {
            return folder.GetType().InvokeMember("Title", BindingFlags.GetProperty, null, folder, null).ToString();
        }

        private static object GetParentFolder(object child)
        {
            return child.GetType().InvokeMember("ParentFolder", BindingFlags.GetProperty, null, child, null);
        }

        private static string OpenFileDialogVista(string title)
        {
            using (var dialog = new CommonOpenFileDialog())
            {
                dialog.EnsurePathExists = true;
                dialog.IsFolderPicker = true;
                dialog.Title = title;
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.History);
                if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    return dialog.FileName;
                }
            }

            return null;
        }

        private static string OpenFileDialogXp(string title)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { ShowNewFolderButton = false })
            {
                dialog.Description = title;
                dialog.RootFolder = Environment.SpecialFolder.MyComputer;
                dialog.ShowNewFolderButton = true;
                
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    return dialog.SelectedPath;
                }
            }

            return null;
        }
    }
}
