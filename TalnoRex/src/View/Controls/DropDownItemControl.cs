/*
 * Renders a single drop-down row whose background color and side highlight bar animate between a
 * normal and a hover state. Pointer entry animates to hover, and pointer exit returns to normal
 * unless the row is selected. Changes to IsSelected switch the background color at once, keeping
 * the hover styling while the row is selected or under the pointer. The background brush is
 * exposed with change notification, and the control names itself Self for element-name bindings.
 */
using System;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Artefact.Animation;
using JetBrains.Annotations;

namespace TalnoRex.View.Controls
{
    /// <summary>
    /// Interaction logic for DropDownItemControl.xaml
    /// </summary>
    public partial class DropDownItemControl : INotifyPropertyChanged
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(DropDownItemControl), new PropertyMetadata(false, PropertyChangedCallback));

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(DropDownItemControl), new PropertyMetadata(null));

        public static readonly DependencyProperty LabelMarginProperty = DependencyProperty.Register("LabelMargin", typeof(Thickness), typeof(DropDownItemControl), new PropertyMetadata(new Thickness()));
        
        /// <summary>
        /// The default Color has every channel at zero, which is fully transparent.
        /// </summary>
        public static readonly DependencyProperty NormalColorProperty = DependencyProperty.Register("NormalColor", typeof(Color), typeof(DropDownItemControl), new PropertyMetadata(new Color()));
        
        public static readonly DependencyProperty HoverColorProperty = DependencyProperty.Register("HoverColor", typeof(Color), typeof(DropDownItemControl), new PropertyMetadata(new Color()));
        
        /// <summary>
        /// Reacts only to IsSelected. Passing 0 makes the background color change at once, though
        /// the highlight width still eases over 0.3 s. A row that is deselected while the pointer
        /// is over it keeps its hover look.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var control = dependencyObject as DropDownItemControl;
            if (control == null)
            {
                throw new NotImplementedException("");
            }
            if (ReferenceEquals(dependencyPropertyChangedEventArgs.Property, IsSelectedProperty))
            {
                if ((bool) dependencyPropertyChangedEventArgs.NewValue || control.IsMouseOver)
                {
                    control.Hover(0);
                }
                else
                {
                    control.Normal(0);
                }
            }
        }
        
        public SolidColorBrush HighlightColorBrush { get; set; }

        private SolidColorBrush _backgroundColorBrush;
        
        public DropDownItemControl()
        {
            InitializeComponent();
            // Registered before the design-mode check, so Self bindings also resolve in the
            // designer; the brushes are created only at run time.
            RegisterName("Self", this);

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            HighlightColorBrush = new SolidColorBrush(Colors.Green);
            BackgroundColorBrush = new SolidColorBrush(Colors.Transparent);
        }

        /// <summary>
        /// Eases the background to NormalColor over time seconds and shrinks the Highlight element
        /// to zero width; the width ease always takes 0.3 s.
        /// </summary>
        public void Normal(double time = 0.3)
        {
            ArtefactAnimator.AddEase(BackgroundColorBrush, SolidColorBrush.ColorProperty, NormalColor, time, GetTransitionType());
            ArtefactAnimator.AddEase(Highlight, WidthProperty, 0, 0.3, GetTransitionType());
        }

        /// <summary>
        /// Counterpart of Normal: eases the background to HoverColor and widens Highlight to 5.
        /// </summary>
        public void Hover(double time = 0.3)
        {
            ArtefactAnimator.AddEase(BackgroundColorBrush, SolidColorBrush.ColorProperty, HoverColor, time, GetTransitionType());
            ArtefactAnimator.AddEase(Highlight, WidthProperty, 5, 0.3, GetTransitionType());
        }

        private static PercentHandler GetTransitionType()
        {
            return AnimationTransitions.SineEaseIn;
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            Hover();
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // A selected row keeps its hover styling after the pointer leaves.
            if (IsSelected)
            {
                return;
            }
            Normal();
        }

        /// <summary>
        /// Notifies on replacement so bindings pick up a new brush; Normal and Hover animate the
        /// Color of whichever brush is current.
        /// </summary>
        public SolidColorBrush BackgroundColorBrush
        {
            get { return _backgroundColorBrush; }
            set
            {
                if (Equals(value, _backgroundColorBrush))
                {
                    return;
                }
                _backgroundColorBrush = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public Color HoverColor
        {
            get { return (Color) GetValue(HoverColorProperty); }
            set
            {
                SetValue(HoverColorProperty, value);
            }
        }

        public Color NormalColor
        {
            get { return (Color)GetValue(NormalColorProperty); }
            set
            {
                SetValue(NormalColorProperty, value);
            }
        }

        public string Label
        {
            get { return (string) GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public Thickness LabelMargin
        {
            get { return (Thickness) GetValue(LabelMarginProperty); }
            set
            {
                SetValue(LabelMarginProperty, value);
            }
        }

        public bool IsSelected
        {
            get { return (bool) GetValue(IsSelectedProperty); }
            set
            {
                SetValue(IsSelectedProperty, value);
            }
        }
    }
}
