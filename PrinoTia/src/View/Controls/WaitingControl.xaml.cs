/*
 * Spins LoadingIcon while the control is visible. Each turn runs to 360 with a linear ease over a
 * 1.5 duration, and its completion calls Rotate again for the next turn. A visibility change also
 * calls Rotate; once hidden, the icon is only snapped back to 0 and no new turn is queued.
 */
using System.Windows;
using System.Windows.Controls;
using Artefact.Animation;
using AbCommons.Helper;

namespace PrinoTia.View.Controls
{
    public partial class WaitingControl : UserControl
    {
        public WaitingControl()
        {
            InitializeComponent();
            // In the designer none of the animation is wired up.
            if (DebugHelper.IsDesignTime())
            {
                return;
            }
            IsVisibleChanged += OnIsVisibleChanged;
            LoadingIcon.NormalizeTransformGroup();
            // Rotation pivots around the icon's center.
            LoadingIcon.RenderTransformOrigin = new Point(0.5, 0.5);
            Rotate();
        }

        private void Rotate()
        {
            // A zero-length rotation back to 0, so every turn starts from the same angle.
            LoadingIcon.RotateTo(0, 0, LinearEase);
            if (IsVisible)
            {
                LoadingIcon.RotateTo(360, 1.5, LinearEase).Complete += (eo, p) => Rotate();
            }
        }

        /// <summary>
        /// Identity easing: progress equals elapsed fraction, giving constant speed.
        /// </summary>
        private static double LinearEase(double elapsedTime)
        {
          return elapsedTime;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            Rotate();
        }
    }
}
