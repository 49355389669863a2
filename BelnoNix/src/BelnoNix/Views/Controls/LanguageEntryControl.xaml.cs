/*
 * A user control whose constructor wraps the element named Ref from its markup in a
 * MagicStyleReference, exposed read-only as Reference.
 */
namespace BelnoNix.Views.Controls {
    using AbGui.Util;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LanguageEntryControl.xaml
    /// </summary>
    public partial class LanguageEntryControl : UserControl {
        public MagicStyleReference Reference { get; }

        public LanguageEntryControl() {
            InitializeComponent();
            // This line must follow InitializeComponent, which is where Ref gets assigned.
            Reference = new MagicStyleReference(Ref);
        }
    }
}
