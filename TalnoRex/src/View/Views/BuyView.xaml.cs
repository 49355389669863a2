/*
 * Shows how long the current licence has left and opens a purchase link when clicked. The
 * constructor fills the expiry text once and then subscribes to the shared settings object, so the
 * text is rebuilt whenever the language or the remaining day count changes. The text comes from
 * application resources looked up by key, and a missing resource shows up as empty text rather
 * than an exception.
 */
#region

using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AbCommons.Helper;
using TalnoRex.ViewModel;
using BelnoNix.ViewModel;
using System.Globalization;
using System.ComponentModel;
#endregion

namespace TalnoRex.View.Views
{
	/// <summary>
	///     Interaktionslogik für BuyView.xaml
	/// </summary>
	public partial class BuyView : UserControl
	{
		#region Constructors (1) 

		public BuyView()
		{
			InitializeComponent();
			// In the designer the view returns before the name registration and the settings
			// subscription, which need the running application's MainModel.
			if (DesignerProperties.GetIsInDesignMode(this))
			{
				return;
			}

			RegisterName("Self", this);

			UpdateExpiresRun();

          
			MainModel.Instance.Settings.PropertyChanged += OnPropertyChanged;
		}

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
	    {
            //happens when more than day is left and 
            //then next day app started and days were smaller count changes
            //so we need to update display
	        if (propertyChangedEventArgs.PropertyName != "LanguageChanged" &&
	            propertyChangedEventArgs.PropertyName != "ExpiresInDays")
	            return;

	        // Any other property name is ignored above, so only these two changes rebuild the
	        // text.
	        UpdateExpiresRun();
	    }

        private void UpdateExpiresRun()
        {
            string expireString = "";

            int expiresDays = MainModel.Instance.Settings.ExpiresInDays;

            // Days map to resources: 5 gives ExpireExpiresIndays with "{0}" replaced by "5", 1
            // gives the tomorrow text, 0 gives the today text, and a negative count leaves the
            // text empty.
            if (expiresDays > 1)
            {
                expireString = GetString(ExpireExpiresIndays);
                expireString = expireString.Replace("{0}", expiresDays.ToString(CultureInfo.InvariantCulture));
            }
            else if (expiresDays == 1)
            {
                expireString = GetString(ExpireExpiresTomorow);
            }
            else if (expiresDays == 0)
            {
                expireString = GetString(ExpireExpiresToday);
            }

            ExpiresRun.Text = expireString;
        }

        private string GetString(string resource)
	    {
	        string retVal = "";
	        try
            {
                // FindResource throws when the key is missing, and the catch below turns that into
                // an empty string; string.Concat also turns a null resource into "".
                retVal = string.Concat(Application.Current.FindResource(resource));
	        }
	        catch (Exception)
	        {   
	        }

            return retVal;
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
		private void OnMouseDown(object sender, MouseButtonEventArgs e)
		{

			// The link is looked up on this control rather than on Application.Current, so it is
			// not guarded like GetString and a missing key throws here.
			InternetHelper.OpenUrl((string)FindResource("LocalizedInformation.BuyLink"));
		}

		#endregion Methods

        /// <summary>
        /// Resource keys for the three expiry texts; they must match the keys in the resource
        /// dictionaries exactly.
        /// </summary>
        private const string ExpireExpiresIndays = "ExpireExpiresIndays";
        private const string ExpireExpiresToday = "ExpireExpiresToday";
        private const string ExpireExpiresTomorow = "ExpireExpiresTomorow";


	}
}
