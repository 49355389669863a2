/*
 * Shows a message inside the application's main window rather than as a separate dialog. It does
 * this by finding the first InternalMessageBox in that window's visual tree and filling in its
 * InternalMessageBoxViewModel. Every public overload ends in one of two workers: the text worker
 * sets title, text, image and buttons, and the control worker puts a caller's control in place of
 * the text. Command overloads wrap the command in a ReadyFunc that runs it only when CanExecute
 * allows. The calls return at once, and the result arrives later through the ButtonClickedCommand
 * that each worker installs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AbGui.Controls.Dialogs.InternalMessageBox
{
    public class InternalMessageBoxHelper
    {
        /// <summary>
        /// Shorthand with no title, the Info image and a single OK button; the empty title makes
        /// the view model collapse the title row.
        /// </summary>
        public static void Show(string text, ReadyFunc func = null)
        {
            Show(string.Empty, text, InternalMessageBoxImage.Info, MessageBoxButton.OK, func);
        }

        public static void Show(string text, InternalMessageBoxResultCommand command)
        {
            Show(string.Empty, text, InternalMessageBoxImage.Info, MessageBoxButton.OK, command);
        }


        public static void Show(string title, string text, ReadyFunc func = null)
        {
            Show(title, text, InternalMessageBoxImage.Info, MessageBoxButton.OK, func);
        }

        public static void Show(string title, string text, InternalMessageBoxResultCommand command)
        {
            Show(title, text, InternalMessageBoxImage.Info, MessageBoxButton.OK, command);
        }

        public static void Show(string text, InternalMessageBoxImage image, MessageBoxButton buttons, ReadyFunc func = null)
        {
            Show(string.Empty, text, image, buttons, func);
        }

        /// <summary>
        /// Throws ApplicationException when the main window holds no InternalMessageBox or its
        /// DataContext is not the view model. A second call before a click overwrites the fields
        /// and replaces the pending command, so the earlier callback is never run.
        /// </summary>
        public static void Show(string title, string text, InternalMessageBoxImage image, MessageBoxButton buttons, ReadyFunc func = null)
        {
            var messageBox = GetInternalMessageBox();
            if (messageBox == null)
            {
                throw new ApplicationException("InternalMessageBox control has to be added to VisualTree");
            }
            var vm = messageBox.DataContext as InternalMessageBoxViewModel;
            if (vm == null)
            {
                throw new ApplicationException("This error should not occur. InternalMessageBoxViewModel not set as InternalMessageBox DataContext!");
            }

            // A control shown before without a click gives way to the standard layout.
            messageBox.ExtendedControlGrid.Visibility = Visibility.Collapsed;
            messageBox.ExtendedControlGrid.Children.Clear();
            messageBox.StandardGrid.Visibility = Visibility.Visible;
            vm.Title = title;
            vm.Text = text;
            vm.Image = image;
            vm.Buttons = buttons;
            // Clean runs before the callback so the box is already hidden; a callback that calls
            // Show again therefore opens a new box instead of having it collapsed straight after.
            vm.ButtonClickedCommand = new InternalMessageBoxResultCommand((result) => {
                vm.Clean();
                if (func != null)
                {
                    func(result);
                }
            });
            vm.Visibility = Visibility.Visible;
        }

        public static void Show(string text, InternalMessageBoxImage image, MessageBoxButton buttons, InternalMessageBoxResultCommand command)
        {
            // The wrapper checks CanExecute with the clicked result, so a predicate can ignore
            // some buttons; the box is hidden either way because Clean has already run.
            Show(string.Empty, text, image, buttons, (result) => { if (command != null && command.CanExecute(result)) command.Execute(result); });
        }

        public static void Show(string title, string text, InternalMessageBoxImage image, MessageBoxButton buttons, InternalMessageBoxResultCommand command)
        {
            Show(title, text, image, buttons, (result) => { if (command != null && command.CanExecute(result)) command.Execute(result); });
        }

        /// <summary>
        /// Throws ArgumentNullException for a null control before looking up the box; title, text
        /// and image are not set here, only the buttons are.
        /// </summary>
        public static void Show(Control control, MessageBoxButton buttons, ReadyFunc func = null)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            var messageBox = GetInternalMessageBox();
            if (messageBox == null)
            {
                throw new ApplicationException("InternalMessageBox control has to be added to VisualTree");
            }
            var vm = messageBox.DataContext as InternalMessageBoxViewModel;
            if (vm == null)
            {
                throw new ApplicationException("This error should not occur. InternalMessageBoxViewModel not set as InternalMessageBox DataContext!");
            }

            // Swaps the standard text layout for the caller's control. The control is added as a
            // panel child, so it must not already have a parent; a control shown before without a
            // click is removed.
            messageBox.StandardGrid.Visibility = Visibility.Collapsed;
            messageBox.ExtendedControlGrid.Children.Clear();
            messageBox.ExtendedControlGrid.Children.Add(control);
            messageBox.ExtendedControlGrid.Visibility = Visibility.Visible;

            vm.Buttons = buttons;
            vm.ButtonClickedCommand = new InternalMessageBoxResultCommand((result) => {
                vm.Clean();
                messageBox.ExtendedControlGrid.Visibility = Visibility.Collapsed;
                // Removing the control frees it from the panel, so the same instance can be passed
                // to Show again after a click.
                messageBox.ExtendedControlGrid.Children.Remove(control);
                messageBox.StandardGrid.Visibility = Visibility.Visible;

                if (func != null)
                {
                    func(result);
                }
            });
            vm.Visibility = Visibility.Visible;
        }

        public static void Show(Control control, MessageBoxButton buttons, InternalMessageBoxResultCommand command)
        {
            Show(control, buttons, (result) => { if (command != null && command.CanExecute(result)) command.Execute(result); });
        }


        //private functions
        private static InternalMessageBox GetInternalMessageBox()
        {
            // Looks only under Application.Current.MainWindow; with no main window the null return
            // makes the callers throw.
            Window window = Application.Current.MainWindow;
            if (window != null)
            {
                return GetChildOfType<InternalMessageBox>(window);
            }
            return null;
        }

        /// <summary>
        /// Depth-first search in child order: each child is tested before its own subtree and
        /// before later siblings, so the first match in that order wins; a null root yields null.
        /// </summary>
        private static T GetChildOfType<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null) return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }
    }
}
