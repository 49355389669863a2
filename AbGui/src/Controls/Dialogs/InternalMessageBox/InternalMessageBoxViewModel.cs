/*
 * Holds the state an InternalMessageBox binds to: whether the box shows, its title, text, icon and
 * which buttons appear, plus the command run on a click. Setters raise PropertyChanged for
 * themselves and for every value computed from them, so the view refreshes derived values such as
 * button visibility and ImageSource. InternalMessageBoxHelper fills these properties to open a
 * box, and the click command it installs calls Clean to hide it again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AbCommons.Helper;

namespace AbGui.Controls.Dialogs.InternalMessageBox
{
    public enum InternalMessageBoxImage
    {
        Ok,
        Warning,
        Error,
        Question,
        Info,
        None
    }

    public class InternalMessageBoxViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts Collapsed so nothing shows until Show sets Visible; the other Visibility fields
        /// start at the enum's default, Visible.
        /// </summary>
        private Visibility _visibility = Visibility.Collapsed;
        private Visibility _backgroundRectangleVisibility;

        private MessageBoxButton _buttons; 
        private InternalMessageBoxImage _image = InternalMessageBoxImage.Info;
        private string _text;
        private string _title;
        private Visibility _titleVisibility;
        private InternalMessageBoxResultCommand _buttonClickedCommand;

        public InternalMessageBoxViewModel()
        {
            // In the designer the box is shown while the backdrop and title row stay hidden.
            if (DebugHelper.IsDesignTime())
            {
                _visibility = Visibility.Visible;
                _backgroundRectangleVisibility = Visibility.Collapsed;
                _titleVisibility = Visibility.Collapsed;
            }
        }

        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                OnPropertyChanged("Visibility");
            }
        }

        public Visibility TitleVisibility
        {
            get { return _titleVisibility; }
            set
            {
                _titleVisibility = value;
                OnPropertyChanged("TitleVisibility");
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                OnPropertyChanged("Text");
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                // Derived from the title: null, empty or whitespace collapses the row, so the
                // empty titles passed by the text-only Show overloads hide it.
                TitleVisibility = String.IsNullOrWhiteSpace(_title) ? Visibility.Collapsed : Visibility.Visible;
                OnPropertyChanged("Title");
            }
        }

        public MessageBoxButton Buttons
        {
            get { return _buttons; }
            set
            {
                _buttons = value;
                OnPropertyChanged("Buttons");
                // The four button visibilities are computed from _buttons, so each needs its own
                // notification when the buttons change.
                OnPropertyChanged("IsOkButtonVisible");
                OnPropertyChanged("IsCancelButtonVisible");
                OnPropertyChanged("IsYesButtonVisible");
                OnPropertyChanged("IsNoButtonVisible");
            }
        }

        public InternalMessageBoxImage Image
        {
            get { return _image; }
            set
            {
                _image = value;
                OnPropertyChanged("Image");
                OnPropertyChanged("ImageSource");
            }
        }

        public Visibility BackgroundRectangleVisibility
        {
            get { return _backgroundRectangleVisibility; }
            set
            {
                _backgroundRectangleVisibility = value;
                OnPropertyChanged("BackgroundRectangleVisibility");
            }
        }

        /// <summary>
        /// Button sets map as follows: OK shows OK; OKCancel shows OK and Cancel; YesNo shows Yes
        /// and No; YesNoCancel shows Yes, No and Cancel.
        /// </summary>
        public Visibility IsOkButtonVisible
        {
            get
            {
                return _buttons == MessageBoxButton.OK || _buttons == MessageBoxButton.OKCancel ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility IsCancelButtonVisible
        {
            get
            {
                return _buttons == MessageBoxButton.YesNoCancel || _buttons == MessageBoxButton.OKCancel ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility IsYesButtonVisible
        {
            get
            {
                return _buttons == MessageBoxButton.YesNo || _buttons == MessageBoxButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility IsNoButtonVisible
        {
            get
            {
                return _buttons == MessageBoxButton.YesNo || _buttons == MessageBoxButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Looks up application resources on each read; FindResource throws when a key is missing,
        /// and the as cast yields null if the resource is not a BitmapImage.
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                switch (_image)
                {
                    case InternalMessageBoxImage.Ok:
                        return Application.Current.FindResource("OkImage") as BitmapImage;
                    case InternalMessageBoxImage.Warning:
                        return Application.Current.FindResource("WarningImage") as BitmapImage;
                    case InternalMessageBoxImage.Error:
                        return Application.Current.FindResource("ErrorImage") as BitmapImage;
                    case InternalMessageBoxImage.Question:
                        return Application.Current.FindResource("QuestionImage") as BitmapImage;
                    case InternalMessageBoxImage.Info:
                        return Application.Current.FindResource("InfoImage") as BitmapImage;
                    case InternalMessageBoxImage.None:
                        return null;
                    // A value outside the enum, such as (InternalMessageBoxImage)42, gets the Info
                    // image, while None alone gives no icon.
                    default:
                        return Application.Current.FindResource("InfoImage") as BitmapImage;

                }
            }
        }

        public InternalMessageBoxResultCommand ButtonClickedCommand
        {
            get { return _buttonClickedCommand; }
            set
            {
                _buttonClickedCommand = value;
                OnPropertyChanged("ButtonClickedCommand");
            }
        }

        /// <summary>
        /// Hides the box and clears the text, and restores TitleVisibility while leaving Title
        /// unchanged. It writes the button and image fields directly, so no notifications are
        /// raised for them; the next Show sets Buttons again, and the text overloads set Image too.
        /// </summary>
        public void Clean()
        {
            Visibility = Visibility.Collapsed;
            TitleVisibility = Visibility.Visible;
            Text = null;
            _buttons = MessageBoxButton.OK;
            _image = InternalMessageBoxImage.Info;
        }


        // INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first keeps it from becoming null between the check and the
            // call if the last handler unsubscribes meanwhile.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
