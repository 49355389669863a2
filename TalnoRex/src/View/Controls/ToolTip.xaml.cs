/*
 * Shows a tooltip with a Label and an extra part that appears only while the settings value
 * ToolTipCounter is above zero.
 */
using System.ComponentModel;
using System.Windows.Controls;
using TalnoRex.ViewModel;
using JetBrains.Annotations;
using System.Windows;

namespace TalnoRex.View.Controls {
    /// <summary>
    /// Interaction logic for ToolTip.xaml
    /// </summary>
    public partial class ToolTip {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof (ToolTip), new PropertyMetadata(null));

        public string Label {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public ToolTip() {
            InitializeComponent();
            this.RegisterName("Self", this);

            if( DesignerProperties.GetIsInDesignMode(this) )
                return;

            if( MainModel.Instance.Settings.ToolTipCounter > 0) {
                IsVisibleChanged += OnIsVisibleChanged;
                ExtraToolTip.Visibility = Visibility.Visible;
            }
            else
                ExtraToolTip.Visibility = Visibility.Collapsed;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs) {
            // Every visibility change, showing or hiding, decrements the shared counter; once it
            // reaches 0 the extra part collapses and the handler detaches. A counter of 2 lasts
            // for two changes.
            if( --MainModel.Instance.Settings.ToolTipCounter > 0 )
                return;
            IsVisibleChanged -= OnIsVisibleChanged;
            
            ExtraToolTip.Visibility = Visibility.Collapsed;
        }
    }
}
