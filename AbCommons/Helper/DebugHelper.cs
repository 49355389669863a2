/*
 * Returns true under a WPF designer, which overrides the IsInDesignMode default, and false at run
 * time.
 */
using System.ComponentModel;
using System.Windows;

namespace AbCommons.Helper
{
    public static class DebugHelper
    {
        public static bool IsDesignTime()
        {
            return (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue;
        }
    }
}
