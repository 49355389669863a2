/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrinoTia.View.Controls
{
    public partial class TermsControl : UserControl
    {
        public TermsControl()
        {
            InitializeComponent();
        }
    }
}
