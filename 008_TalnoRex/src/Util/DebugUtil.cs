using System.ComponentModel;
using System.Windows;

namespace TalnoRex.Util
{
    public static class DebugUtil
    {
        public static bool IsDesignTime()
        {
            // The default of this property is true only inside a XAML designer. No element
            // instance is needed.
            return (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue;
        }
    }
}
