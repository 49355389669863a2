/*
 * Code-behind of the startup splash window. It places itself in the middle of the primary screen
 * using the pixel size of its background image resource. It closes itself as soon as the state
 * model of its MainModel DataContext leaves Initializing. The DataContext handler moves the state
 * subscription from the old model to the new one, so only the current model can close the window.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace TalnoRex.View.Windows
{
    /// <summary>
    /// Interaction logic for SplashScreenWindow.xaml
    /// </summary>
    public partial class SplashScreenWindow : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Has no change notification, so App sets it in the object initializer before any binding
        /// reads it.
        /// </summary>
        public bool IsProVersion { get; set; }

        public SplashScreenWindow()
        {
            InitializeComponent();

            // Registers the window under the name "Self" in its name scope so that markup can
            // reach it by that name.
            RegisterName("Self", this);
            // Example: a screen 1920 wide and an image 600 pixels wide give Left = round(960 -
            // 300) = 660. With no image resource the size is 0 and the left edge sits at the
            // screen centre.
            Left = System.Math.Round((SystemParameters.PrimaryScreenWidth / 2) - (PixelWidth / 2d));
            Top = System.Math.Round((SystemParameters.PrimaryScreenHeight / 2) - (PixelHeight / 2d));

            // App sets DataContext in its object initializer, which fires this handler once with a
            // null old value.
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var oldMainModel = dependencyPropertyChangedEventArgs.OldValue as ViewModel.MainModel;

            if (oldMainModel != null )
            {
                // Detaching from the old model keeps a replaced model from closing this window.
                oldMainModel.StateModel.PropertyChanged -= StateModelOnPropertyChanged;
            }
            var mainModel = dependencyPropertyChangedEventArgs.NewValue as ViewModel.MainModel;
            if (mainModel != null)
            {
                mainModel.StateModel.PropertyChanged += StateModelOnPropertyChanged;
            }
        }

        private BitmapImage BitmapImageBackgroundResource()
        {
            // TryFindResource returns null when the key is missing; a resource of another type
            // makes the cast throw.
            return (BitmapImage)TryFindResource("BitmapImageBackground");
        }

        public int PixelWidth
        {
            get
            {
                // The lookup runs twice per read, and a missing resource yields 0.
                return BitmapImageBackgroundResource() != null ? BitmapImageBackgroundResource().PixelWidth : 0;
            }
        }

        public int PixelHeight
        {
            get
            {
                return BitmapImageBackgroundResource() != null ? BitmapImageBackgroundResource().PixelHeight : 0;
            }
        }

        #region Events

        /// <summary>
        /// Property changed event
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Property changed event emitter
        /// </summary>
        [JetBrains.Annotations.NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Check and show alert
        /// </summary>
        private void StateModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            var myState = (ViewModel.StateModel)sender;
            if (myState == null)
                return;

            if (propertyChangedEventArgs.PropertyName != "AppState")
                return;

            // The splash stays up while the state is Initializing; the first change to any other
            // state closes it.
            if (myState.AppState == ViewModel.StateModel.States.Initializing)
            {
                return;
            }
            // The handler is removed, so the state model neither keeps the closed window nor closes
            // it again.
            myState.PropertyChanged -= StateModelOnPropertyChanged;
            // App creates this window only once, so it is not shown again after closing.
            this.Close();
        }

        #endregion
    }
}
