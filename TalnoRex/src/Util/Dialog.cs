/*
 * Lets the user pick a folder and returns its full path, or null when nothing is chosen.
 * OpenFileDialog picks one of three ways: with a root folder it drives the Shell.Application COM
 * object through late binding; otherwise it shows the WinForms FolderBrowserDialog, or the Code
 * Pack's CommonOpenFileDialog in folder-picker mode when forceXp is false and the platform
 * supports it. The shell way does not read a path from the chosen folder: it climbs ParentFolder
 * links, collecting titles, and rebuilds a path under the drive root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Dialogs;
using SysEnv=System.Environment;

namespace TalnoRex.Util
{
   public class Dialog
   {
      public static string OpenFileDialog(string title, string rootFolder = null, bool newFolderButton = false, bool forceXp = true)
      {
         // A root folder takes precedence, so forceXp is ignored whenever rootFolder is given.
         if (rootFolder != null)
         {
            return OpenFileDialogWithRootFolder(title, rootFolder, newFolderButton);
         }
         if (forceXp || !CommonFileDialog.IsPlatformSupported)
         {
            return OpenFileDialogXp(title);
         }
         return OpenFileDialogVista(title);
      }

      private static string OpenFileDialogWithRootFolder(string title, string rootFolder, bool newFolderButton)
      {
         // Only the drive part of rootFolder is passed to the shell, so "D:\Data" opens the
         // browser at "D:\"; a relative path yields an empty root and throws.
         string drive = Path.GetPathRoot(rootFolder);
         if (string.IsNullOrEmpty(drive))
         {
            throw new ArgumentException("Root path not found");
         }

         var names = new List<string>();
         // Titles are collected from the chosen folder upward, so names[0] is the selection and
         // the last entry is the topmost shell folder; a null from BrowseForFolder leaves the list
         // empty.
         for (var folder = BrowseForFolder(title, drive, newFolderButton); folder != null; folder = GetParentFolder(folder))
         {
            names.Add(GetFolderName(folder));
         }

         if (names.Count == 0)
         {
            return null;
         }
         // The three titles nearest the top are left out and the rest are appended top-down; with
         // five titles, i runs 1 then 0, giving drive + names[1] + names[0].
         for (int i = names.Count - 4; i >= 0; i--)
         {
            drive = Path.Combine(drive, names[i]);
         }

         return drive;
      }

      private static object BrowseForFolder(string title, string rootFolder, bool newFolderButton)
      {
         var typeShell = Type.GetTypeFromProgID("Shell.Application");
         var instance = Activator.CreateInstance(typeShell);
         // The third argument is an option value that changes with newFolderButton; all members
         // here are invoked by name, so no interop types are needed.
         return typeShell.InvokeMember("BrowseForFolder", BindingFlags.InvokeMethod, null, instance, new object[]
            {
               0, title, newFolderButton ? 0 : 0x0200, rootFolder
            });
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
         using (var folderBrowserDialog = new CommonOpenFileDialog())
         {
            folderBrowserDialog.EnsurePathExists = true;
            folderBrowserDialog.IsFolderPicker = true;
            folderBrowserDialog.Title = title;
            folderBrowserDialog.InitialDirectory = SysEnv.GetFolderPath(SysEnv.SpecialFolder.History);
            if (folderBrowserDialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
               return folderBrowserDialog.FileName;
            }
         }
         return null;
      }

      private static string OpenFileDialogXp(string title)
      {
         using (var folderBrowserDialog = new FolderBrowserDialog {ShowNewFolderButton = false})
         {
            folderBrowserDialog.Description = title;
            folderBrowserDialog.RootFolder = SysEnv.SpecialFolder.MyComputer;
            folderBrowserDialog.ShowNewFolderButton = true;
            DialogResult result = folderBrowserDialog.ShowDialog();

            if (result == DialogResult.OK)
            {
               return folderBrowserDialog.SelectedPath;
            }
         }
          return null;
      }
   }
}
