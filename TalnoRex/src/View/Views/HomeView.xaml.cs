/*
 * Shows an intro panel only while there are no sync jobs and hides it as soon as one exists. The
 * Loaded handler hooks the shared sync job collection, sets the panel's initial visibility and
 * refreshes the start command. The collection change handler then keeps the visibility in step
 * with the job count.
 */
#region

using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using AbCommons.Collections;
using TalnoRex.ViewModel;
using TalnoRex.ViewModel.Commands;
using JetBrains.Annotations;
using TalnoRex.ViewModel.Vo;

#endregion

namespace TalnoRex.View.Views
{
	/// <summary>
	///     Interaktionslogik für HomeView.xaml
	/// </summary>
	public partial class HomeView : UserControl, INotifyPropertyChanged
	{
		#region Constructors (1) 

		public HomeView()
		{
			InitializeComponent();
			// In the designer the view skips the Self name registration, which is only needed at
			// runtime.
			if (DesignerProperties.GetIsInDesignMode(this))
			{
				return;
			}

			RegisterName("Self", this);
		}

		#endregion Constructors 

		#region Methods

	    private void HomeView_OnLoaded(object sender, RoutedEventArgs e)
	    {
	        if (DesignerProperties.GetIsInDesignMode(this))
	        {
	            return;
	        }

	        // Loaded can fire more than once, for example when the view is re-shown, so removing
	        // the handler first keeps it subscribed only once.
	        MainModel.Instance.SyncJobsModel.SyncJobs.CollectionChanged -= SyncJobsOnCollectionChanged;
	        MainModel.Instance.SyncJobsModel.SyncJobs.CollectionChanged += SyncJobsOnCollectionChanged;

            IntroGrid.Visibility = MainModel.Instance.SyncJobsModel.SyncJobs.Count > 0 ? Visibility.Collapsed : Visibility.Visible;

            //update the start property once for current states and force refresh
            Commands.StartSyncJobCommand.ForceUpdate();
        }

        private void SyncJobsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // The handler expects the sender to be the sync job collection; any other sender type
            // ends in an ArgumentException rather than being ignored.
            var col = sender as ThreadSafeObservableCollection<SyncJobVo>;

            if (col == null)
            {
                throw new System.ArgumentException("SyncJobsOnCollectionChanged : type error for " + sender.GetType());
            }

            IntroGrid.Visibility = col.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        #region Properties (2) 

        public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Copying the delegate to a local means a subscriber removed between the null check
			// and the call cannot cause a null reference.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion Properties
		#endregion Methods
	}
}
