/*
 * Navigation of the buy screen; its buy button opens the localized buy link in the browser.
 */
using System.Windows;
using AbCommons.Helper;

namespace TalnoRex.View.Views.Navigation
{
    /// <summary>
    /// The buy screen's navigation.
    /// </summary>
    public partial class BuyNavigation
    {
        public BuyNavigation()
        {
            InitializeComponent();
        }

        private void OnBuy(object sender, RoutedEventArgs e)
        {
            InternetHelper.OpenUrl((string)FindResource("LocalizedInformation.BuyLink"));
        }
    }
}
