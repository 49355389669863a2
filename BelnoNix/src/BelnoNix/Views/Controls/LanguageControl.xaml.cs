/*
 * Hosts the language selection view. The control creates its own LanguageViewModel and starts it
 * listening, and only then builds the markup, so the view model is already listening when the
 * markup is built. EntryPadding is a dependency property that sets the padding of each language
 * entry and defaults to zero thickness.
 */
namespace BelnoNix.Views.Controls {
    using System.Windows;
    using System.Windows.Controls;
    using LordaNia;
    using LordaNia.Model;
    using LordaNia.ViewModels;

    /// <summary>
    /// Interaction logic for LanguageControl.xaml
    /// </summary>
    public partial class LanguageControl : UserControl {
        /// <summary>EntryPadding Dependency</summary>
        public static readonly DependencyProperty EntryPaddingProperty = DependencyProperty.Register("EntryPadding", typeof(Thickness), typeof(LanguageControl), new PropertyMetadata(default(Thickness)));

        /// <summary>Padding of the language entries</summary>
        public Thickness EntryPadding {
            get { return(Thickness)GetValue(EntryPaddingProperty); }
            set { SetValue(EntryPaddingProperty, value); }
        }

        /// <summary>ViewModel</summary>
        public LanguageViewModel LanguageViewModel { get; set; }

        /// <summary>Constructor</summary>
        public LanguageControl() {
            LanguageViewModel = new LanguageViewModel();
            LanguageViewModel.Listen();
            InitializeComponent();
        }
    }
}
