/*
 * A window bound to the shared RegistrationViewModel that shows the one child view named by
 * StateConverter for the model's state. It redraws whenever the model raises a change or the
 * e-mail text changes. The buttons hand their work to RegistrationHelper or set flags on the
 * model, and ShowState reads the model afresh on every call.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Navigation;
using AbCommons.Helper;
using PrinoTia.Model.Api;
using PrinoTia.ViewModel;
using PrinoTia.ViewModel.Converter;

namespace PrinoTia.View.Windows
{
    /// <summary>
    /// Shows the view of the lite registration that StateConverter names for the registration
    /// model, and the waiting sign while it checks.
    /// </summary>
    public partial class RegistrationWindow : Window
    {
        private static readonly StateConverter StateConverter = new StateConverter();

        public RegistrationWindow()
        {
            InitializeComponent();
            DataContext = RegistrationViewModel.Instance;
            RegistrationViewModel.Instance.PropertyChanged += OnModelChanged;
            // The model is a shared instance, so the handler is dropped on close; otherwise the
            // model would keep the closed window alive and keep redrawing it.
            Closed += (sender, args) => RegistrationViewModel.Instance.PropertyChanged -= OnModelChanged;
            ShowState();
        }

        private void OnModelChanged(object sender, PropertyChangedEventArgs e)
        {
            // ShowState touches controls, so it is run on the GUI thread, whichever thread raised
            // the change.
            ViewHelper.ExecuteOnGuiThread(ShowState);
        }

        private void ShowState()
        {
            var model = RegistrationViewModel.Instance;
            var view = (string)StateConverter.Convert(model, typeof(string), null, CultureInfo.CurrentCulture);
            // Only the child whose Name equals the converter's text is shown; if none matches,
            // every view is collapsed.
            foreach (FrameworkElement child in Views.Children)
                child.Visibility = child.Name == view ? Visibility.Visible : Visibility.Collapsed;
            // The waiting sign shows while IsChecking is above zero.
            Checking.Visibility = model.IsChecking > 0 ? Visibility.Visible : Visibility.Collapsed;
            // Send is enabled only when the terms box is ticked and the address passes the API's
            // check; a missing user gives a null address to that check.
            Send.IsEnabled = model.TermsAndPrivacyPolicyChecked && RegistrationApi.IsValidEmail(model.User?.Email);
        }

        private void OnEmailChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            ShowState();
        }

        private void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            InternetHelper.OpenUrl(e.Uri.AbsoluteUri);
            // Marking it handled keeps the hyperlink from navigating inside the window as well.
            e.Handled = true;
        }

        private async void OnSend(object sender, RoutedEventArgs e)
        {
            await RegistrationHelper.SendActivationMailIfRequired();
        }

        private async void OnResend(object sender, RoutedEventArgs e)
        {
            await RegistrationHelper.SendActivationMailIfRequired(true);
        }

        private void OnChangeAddress(object sender, RoutedEventArgs e)
        {
            RegistrationHelper.AllowChangeToRegistration();
        }

        private void OnUseUnlockCode(object sender, RoutedEventArgs e)
        {
            RegistrationViewModel.Instance.UseOnlineLiteReg = false;
        }

        private void OnBackToOnline(object sender, RoutedEventArgs e)
        {
            RegistrationViewModel.Instance.UseOnlineLiteReg = true;
        }

        private void OnUnlock(object sender, RoutedEventArgs e)
        {
            // A rejected code shows the error text; an accepted one hides it again.
            UnlockCodeWrong.Visibility = RegistrationHelper.RegisterProgramOfflineByKey(RegistrationViewModel.Instance.UnlockCode)
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        private void OnRetry(object sender, RoutedEventArgs e)
        {
            RegistrationViewModel.Instance.NoInternet = false;
        }

        private void OnContinue(object sender, RoutedEventArgs e)
        {
            RegistrationHelper.EndCloseTimer();
        }
    }
}
