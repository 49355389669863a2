/*
 * Lets the user click to pick a folder starting from the bound device's root path, and writes the
 * chosen path into the data context. The data-context handler caches the context only when it is a
 * SyncFolderVo, and the mouse-down handler needs that cache and Device.RootPath before it opens
 * the dialog.
 */
using System;
using System.Windows;
using System.Windows.Input;
using TalnoRex.Util;
using TalnoRex.ViewModel.Vo;

namespace TalnoRex.View.Controls
{
    #region Using Directives

    #endregion

    public partial class FolderChooserControl
    {
        #region Constructors

        public FolderChooserControl()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        #endregion

        #region Event Handling

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs eventArgs)
        {
            // Any other data context type leaves the previously cached value in place.
            if (!(eventArgs.NewValue is SyncFolderVo)) return;
            _dataContext = (SyncFolderVo)eventArgs.NewValue;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_dataContext == null) throw new NotImplementedException("Datacontext set incorrectly");
            if (Device.RootPath == null) throw new ArgumentException("Not a proper Device binding!");

            // BrowserDialogText and Device.RootPath are passed to the dialog as its first two
            // arguments.
            var result = Dialog.OpenFileDialog(BrowserDialogText, Device.RootPath, false, true);
            // A null result leaves Path unchanged.
            if (result == null) return;

            _dataContext.Path = result;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Null until a SyncFolderVo arrives as data context.
        /// </summary>
        private SyncFolderVo _dataContext;

        #endregion

        #region Properties

        public static readonly DependencyProperty DeviceProperty = DependencyProperty.Register("Device",
            typeof(DeviceVo), typeof(FolderChooserControl), new PropertyMetadata(null));

        public static readonly DependencyProperty BrowserDialogTextProperty = DependencyProperty.Register(
            "BrowserDialogText", typeof(string), typeof(FolderChooserControl), new PropertyMetadata(null));

        public DeviceVo Device
        {
            get { return (DeviceVo)GetValue(DeviceProperty); }
            set { SetValue(DeviceProperty, value); }
        }

        public string BrowserDialogText
        {
            get { return (string)GetValue(BrowserDialogTextProperty); }
            set { SetValue(BrowserDialogTextProperty, value); }
        }

        #endregion
    }
}
