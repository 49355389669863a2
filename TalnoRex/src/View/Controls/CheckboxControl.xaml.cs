/*
 * A selectable row that eases its background brush colour and a highlight element's width between
 * a resting and a hover look, and grows or shrinks an attached panel when its selection changes.
 * IsSelected and Container share one static change callback, but only IsSelected changes act: the
 * look snaps instantly, then the panel eases open or closed. Mouse enter and leave drive the hover
 * look, and leaving keeps the hover look while selected. Normal and Hover animate the Color of
 * whatever brush BackgroundColor holds, and the BackgroundColorNormal setter replaces that brush.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Artefact.Animation;
using JetBrains.Annotations;

namespace TalnoRex.View.Controls
{
    #region Using Directives

    #endregion

    public partial class CheckboxControl : INotifyPropertyChanged
    {
        #region Constructors

        public CheckboxControl()
        {
            InitializeComponent();

            // In the designer the name registration is skipped; at run time "Self" resolves to
            // this control in its own namescope.
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            this.RegisterName("Self", this);
        }

        #endregion

        #region Functions

        /// <summary>
        /// Eases to the resting look over time seconds; the selection callback passes 0 to jump
        /// straight there.
        /// </summary>
        public void Normal(double time = 0.3)
        {
            ArtefactAnimator.AddEase(BackgroundColor, SolidColorBrush.ColorProperty, BackgroundColorNormal, time,
                GetTransitionType());
            ArtefactAnimator.AddEase(Highlight, FrameworkElement.WidthProperty, 0, time, GetTransitionType());
        }

        /// <summary>
        /// Same as Normal but targets the hover colour and a highlight width of 5.
        /// </summary>
        public void Hover(double time = 0.3)
        {
            ArtefactAnimator.AddEase(BackgroundColor, SolidColorBrush.ColorProperty, BackgroundColorHover, time,
                GetTransitionType());
            ArtefactAnimator.AddEase(Highlight, FrameworkElement.WidthProperty, 5, time, GetTransitionType());
        }

        public void Expand(double time = 0.3)
        {
            if (Container == null) return;

            // Measuring with unbounded space makes DesiredSize report the panel's full natural
            // height, not its current one, so a panel whose content needs 120 units eases
            // ContainerHeight from its present value to 120.
            Container.Measure(new Size(double.MaxValue, double.MaxValue));
            // The height ease targets this control's ContainerHeight property, not Container
            // itself.
            ArtefactAnimator.AddEase(this, ContainerHeightProperty, Container.DesiredSize.Height, time,
                GetTransitionType());
            // The alpha uses a sine ease-out while the height uses GetTransitionType's ease-in.
            ContainerGrid.AutoAlphaCollapsedTo(1.0d, time, AnimationTransitions.SineEaseOut, 0d);
        }

        public void Collapse(double time = 0.3)
        {
            // Without a Container, selection changes only affect the colour and highlight.
            if (Container == null) return;

            ArtefactAnimator.AddEase(this, ContainerHeightProperty, 0, time, GetTransitionType());
            ContainerGrid.AutoAlphaCollapsedTo(0.0d, time, AnimationTransitions.SineEaseIn, 0d);
        }

        /// <summary>
        /// Every colour, width and height ease in this class shares this one curve, so changing it
        /// changes all of them.
        /// </summary>
        private static PercentHandler GetTransitionType()
        {
            return AnimationTransitions.SineEaseIn;
        }

        #endregion

        #region Properties

        public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register(
            "BackgroundColor", typeof(SolidColorBrush), typeof(CheckboxControl), new PropertyMetadata(null));

        public static readonly DependencyProperty HighlightColorProperty = DependencyProperty.Register("HighlightColor",
            typeof(SolidColorBrush), typeof(CheckboxControl), new PropertyMetadata(null));

        /// <summary>
        /// Changes run PropertyChangedCallback, which plays the selection animations.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected",
            typeof(bool), typeof(CheckboxControl), new PropertyMetadata(false, PropertyChangedCallback));

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string),
            typeof(CheckboxControl), new PropertyMetadata(null));

        /// <summary>
        /// Shares the callback, yet the callback ignores this property, so assigning a panel does
        /// not expand it to match the current selection.
        /// </summary>
        public static readonly DependencyProperty ContainerProperty = DependencyProperty.Register("Container",
            typeof(Panel), typeof(CheckboxControl), new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// The default is cast to double because a dependency property's default must match its
        /// registered type exactly; expand and collapse ease this value.
        /// </summary>
        public static readonly DependencyProperty ContainerHeightProperty = DependencyProperty.Register("ContainerHeight",
            typeof(double), typeof(CheckboxControl), new PropertyMetadata((double)(0)));

        private Color _backgroundColorNormal;
        private Color _backgroundColorHover;

        public Color BackgroundColorNormal
        {
            get { return _backgroundColorNormal; }
            set
            {
                // An equal colour returns early, so the brush is not replaced and no notification
                // is raised.
                if (value.Equals(_backgroundColorNormal)) return;
                _backgroundColorNormal = value;
                // Normal and Hover then animate this new brush, starting from the resting colour.
                BackgroundColor = new SolidColorBrush(value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only stored; the brush changes to this colour when Hover next runs.
        /// </summary>
        public Color BackgroundColorHover
        {
            get { return _backgroundColorHover; }
            set
            {
                if (value.Equals(_backgroundColorHover)) return;
                _backgroundColorHover = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying to a local keeps the null check and the call on the same delegate if a
            // handler unsubscribes in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public SolidColorBrush BackgroundColor
        {
            get { return (SolidColorBrush)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public SolidColorBrush HighlightColor
        {
            get { return (SolidColorBrush)GetValue(HighlightColorProperty); }
            set { SetValue(HighlightColorProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public Panel Container
        {
            get { return (Panel)GetValue(ContainerProperty); }
            set { SetValue(ContainerProperty, value); }
        }

        public double ContainerHeight
        {
            get { return (double)GetValue(ContainerHeightProperty); }
            set { SetValue(ContainerHeightProperty, value); }
        }

        #endregion

        #region Event Handling

        private static void PropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var checkboxControl = dependencyObject as CheckboxControl;
            if (checkboxControl == null) throw new NotImplementedException("");

            if (dependencyPropertyChangedEventArgs.Property == IsSelectedProperty)
            {
                var isSelected = (bool)dependencyPropertyChangedEventArgs.NewValue;
                // Deselected with the mouse away gives the resting look; deselected while hovered,
                // or selected, gives the hover look, both instantly.
                if (isSelected == false && !checkboxControl.IsMouseOver)
                {
                    checkboxControl.Normal(0.0);
                }
                else checkboxControl.Hover(0.0d);

                // The panel then eases with the default 0.3 seconds.
                if (isSelected) checkboxControl.Expand();
                else checkboxControl.Collapse();
            }
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            Hover();
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // A selected control keeps its hover look after the mouse leaves.
            if (IsSelected) return;
            Normal();
        }

        #endregion
    }
}
