using System.Windows;

namespace AbGui.Util
{
    /// <summary>
    /// A handle on a control, kept by the control so that its styles and resources can be reached
    /// through it.
    /// </summary>
    public class MagicStyleReference
    {
        public MagicStyleReference(FrameworkElement element)
        {
            Element = element;
        }

        public FrameworkElement Element { get; }
    }
}
