/*
 * Builds a drop-down selector that reveals its list by animating an opacity mask over a popup
 * panel. It can also link several instances so that an option chosen in one is hidden from the
 * others. Opening and closing animate the MaskHeight dependency property. Each animation step
 * copies that height into the Mask rectangle, which the popup's opacity mask is bound to, and
 * slides the bottom border down by the same amount plus the button height. Layout passes recompute
 * Mask so an open list never extends past the space below the button. Controls sharing a GroupId
 * are kept in a static map and subscribe to each other's selection events, so a change in one
 * makes every other member recalculate which of its own items stay visible.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using AbCommons.Collections;
using Artefact.Animation;
using JetBrains.Annotations;
using Microsoft.Expression.Media.Effects;

#endregion

namespace TalnoRex.View.Controls
{
    /// <summary>
    /// Interaction logic for DropDownControl.xaml
    /// </summary>
    public partial class DropDownControl : INotifyPropertyChanged
    {
        #region Static

        /// <summary>
        /// Shared by every instance in the process: maps each group id to the controls currently in
        /// that group. An entry is removed once its last member leaves, so a lookup for an
        /// abandoned id yields null.
        /// </summary>
        private static readonly Dictionary<string, ArrayList> HashMap = new Dictionary<string, ArrayList>(); 

        public static readonly DependencyProperty NoSelectionLabelProperty = DependencyProperty.Register("NoSelectionLabel", typeof (string), typeof (DropDownControl), new PropertyMetadata(null));
        
        public static readonly DependencyProperty ButtonHeightProperty = DependencyProperty.Register("ButtonHeight", typeof(double), typeof(DropDownControl), new PropertyMetadata(0.0));
        
        public static readonly DependencyProperty MaskHeightProperty = DependencyProperty.Register("MaskHeight", typeof(double), typeof(DropDownControl), new PropertyMetadata(0.0));
        
        /// <summary>
        /// Options are key/value pairs; their Visibility is what group filtering toggles.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(ThreadSafeObservableCollection<KeyValue>), typeof(DropDownControl), new PropertyMetadata(null));
        
        /// <summary>
        /// Only this property has a change callback, which keeps IsNothingSelected in sync and
        /// closes the list whenever the selection is replaced from code or a binding.
        /// </summary>
        public static readonly DependencyProperty SelectedProperty = DependencyProperty.Register("Selected", typeof(KeyValue), typeof(DropDownControl), new PropertyMetadata(null, PropertyChangedCallback));

        public static readonly DependencyProperty BottomContainerProperty = DependencyProperty.Register("BottomContainer", typeof(Panel), typeof(DropDownControl), new PropertyMetadata(null));

        public string NoSelectionLabel
        {
            get { return (string)GetValue(NoSelectionLabelProperty); }
            set
            {
                SetValue(NoSelectionLabelProperty, value);
            }
        }

        public Panel BottomContainer
        {
            get { return (Panel) GetValue(BottomContainerProperty); }
            set 
            {
                SetValue(BottomContainerProperty, value);
            }
        }

        /// <summary>
        /// Runs on every change of Selected. A null new value marks nothing selected and clears the
        /// list box selection. A value whose Key matches an item in Items is left as is. A value
        /// not found in Items, or any value when Items is null, clears the list box selection and
        /// is assigned to Selected again. In every case the highlight fades and the list closes.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var control = dependencyObject as DropDownControl;
            if (control == null)
            {
                // Throws when the callback is invoked for any object other than a DropDownControl.
                throw new NotImplementedException("DropDownControl");
            }

            if (!ReferenceEquals(dependencyPropertyChangedEventArgs.Property, SelectedProperty))
            {
                return;
            }

            control.IsNothingSelected = dependencyPropertyChangedEventArgs.NewValue == null;

            if (control.IsNothingSelected)
            {
                control.ListBox.UnselectAll();
            }

            var select = true;
            var newValue = dependencyPropertyChangedEventArgs.NewValue as KeyValue;
            if (newValue != null && control.Items != null)
            {
                // Comparison is by Key only, so a distinct KeyValue instance with the same key
                // counts as present.
                if (control.Items.Any(item => newValue.Key == item.Key))
                {
                    // ITEM IS IN LIST
                    // DON'T RESELECT
                    select = false;
                }
            }

            if (select)
            {
                // ITEM IS NOT IN LIST
                // RESELECT
                control.ListBox.UnselectAll();
                control.Selected = newValue;
            }
     
            // Runs after every selection change, including a change to null.
            control.Highlight(false);
            control.Close();
        }

        /// <summary>
        /// Assigning a group id registers the control under the new id, and assigning null just
        /// leaves the current group. Reassigning the same id removes the control and adds it back,
        /// rebuilding the same subscriptions.
        /// </summary>
        public string GroupId
        {
            get { return _groupId; }
            set
            {
                // Leaving the old group: unhook this control and the other members from each
                // other's events before joining the new one.
                if (_groupId != null)
                {
                    ArrayList groupControls;
                    HashMap.TryGetValue(_groupId, out groupControls);
                    if (groupControls != null)
                    {
                        groupControls.Remove(this);
                        if (groupControls.Count == 0)
                        {
                            // Drops the emptied group so the static map keeps no ids without
                            // members.
                            HashMap.Remove(_groupId);
                        }
                        else
                        {
                            foreach (var otherControl in groupControls.Cast<DropDownControl>().Where(control => !Equals(control, this)))
                            {
                                otherControl.SelectionsChanged -= SelectionChangedInGroup;
                                SelectionsChanged -= otherControl.SelectionChangedInGroup;
                            }
                        }
                    }
                }

                _groupId = value;

                if (_groupId == null)
                {
                    return;
                }

                ArrayList controls;
                HashMap.TryGetValue(_groupId, out controls);
                if (controls == null)
                {
                    controls = new ArrayList();
                    // value equals _groupId at this point, so the new list is stored under the id
                    // just assigned.
                    HashMap.Add(value, controls);
                }
                controls.Add(this);

                // Wires the joining control with every other member in both directions, once each,
                // so leaving can unhook every subscription again.
                foreach (var otherControl in controls.Cast<DropDownControl>().Where(otherControl => !Equals(this, otherControl)))
                {
                    otherControl.SelectionsChanged += SelectionChangedInGroup;
                    SelectionsChanged += otherControl.SelectionChangedInGroup;
                }
                
            }
        }

        /// <summary>
        /// Called when another member of this control's group changes its selection. It first makes
        /// every one of its own items visible, then collapses each item whose Key equals the
        /// selection of any other member. For example, with members A, B and C, where B picked key
        /// x and C picked key y, A shows everything except x and y. The sender is ignored and the
        /// state is rebuilt from all members, so hides left over from earlier selections are
        /// cleared.
        /// </summary>
        private void SelectionChangedInGroup(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            ArrayList controls;
            HashMap.TryGetValue(_groupId, out controls);
            if (controls == null)
            {
                return;
            }

            if (Items == null)
            {
                return;
            }

            foreach (var item in Items)
            {
                item.Visibility = Visibility.Visible;
            }
            
            foreach (var otherControl in controls.Cast<DropDownControl>().Where(control => !Equals(control, this)))
            {
                if (otherControl.Selected == null)
                {
                    continue;
                }
                foreach (var item in Items)
                {
                    if (otherControl.Selected.Key == item.Key)
                    {
                        item.Visibility = Visibility.Collapsed;
                    }
                }
            }

        }

        /// <summary>
        /// One option in the list. Key identifies it for equality, group filtering and selection
        /// matching, and Value is the display text returned by ToString. Visibility raises change
        /// notifications so a bound list item can collapse when a grouped sibling selects the same
        /// key.
        /// </summary>
        public class KeyValue : INotifyPropertyChanged
        {
            private Visibility _visibility;

            public Visibility Visibility
            {
                get { return _visibility; }
                set
                {
                    if (value == _visibility)
                    {
                        return;
                    }
                    _visibility = value;
                    OnPropertyChanged();
                }
            }

            public string Key { get; set; }

            public string Value { get; set; }

            public override string ToString()
            {
                return Value;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            [NotifyPropertyChangedInvocator]
            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as KeyValue);
            }

            /// <summary>
            /// Two options are equal when they have the same runtime type and the same Key,
            /// regardless of Value or Visibility; two null keys compare equal.
            /// </summary>
            public bool Equals(KeyValue p)
            {
                if (ReferenceEquals(p, null))
                {
                    return false;
                }

                // Optimization for a common success case.
                if (ReferenceEquals(this, p))
                {
                    return true;
                }
                
                // If run-time types are not exactly the same, return false.
                if (GetType() != p.GetType())
                {
                    return false;
                }
                
                return Key == p.Key;
            }

            public override int GetHashCode()
            {
                // Hashes Key alone, consistent with Equals; a null Key hashes to 0.
                return Key != null ? Key.GetHashCode() : 0;
            }

            /// <summary>
            /// Both null is equal and exactly one null is not; otherwise it defers to Equals, so ==
            /// compares keys rather than references.
            /// </summary>
            public static bool operator ==(KeyValue lhs, KeyValue rhs)
            {
                if (!ReferenceEquals(lhs, null))
                {
                    return lhs.Equals(rhs);
                }
                return ReferenceEquals(rhs, null);
            }

            public static bool operator !=(KeyValue lhs, KeyValue rhs)
            {
                return !(lhs == rhs);
            }
        }
        #endregion

        /// <summary>
        /// Selection event used only for group wiring; the GroupId setter subscribes other members'
        /// SelectionChangedInGroup here.
        /// </summary>
        private event PropertyChangedEventHandler SelectionsChanged;

        protected virtual void OnSelectionsChanged([CallerMemberName] string propertyName = null)
        {
            var handler = SelectionsChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Target color that Highlight eases the foreground brush to.
        /// </summary>
        public Color HoverColor { get; set; }
        
        private SolidColorBrush _foregroundColorBrush;
        private SolidColorBrush _backGroundColorBrush;
        private Color _normalColor;
        private string _groupId;
        
        private Rect _mask;

        /// <summary>
        /// Read by the mouse handlers and by layout to decide whether to open, keep the highlight
        /// or size the mask.
        /// </summary>
        private bool _isOpen;

        /// <summary>
        /// In design mode it stops after InitializeComponent, leaving the brushes, the mask and the
        /// translate transform unset. Otherwise RegisterName must run before the effect setup and
        /// SetMask, because both create bindings that find this control by the name Self.
        /// </summary>
        public DropDownControl()
        {
            InitializeComponent();

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            HoverColor = Colors.Green;
            _normalColor = Colors.Green;
            _foregroundColorBrush = new SolidColorBrush(Colors.Green);
            _backGroundColorBrush = new SolidColorBrush(Colors.Green);

            RegisterName("Self", this);
           
            ImageContainer.Effect = ColorToneEffect;

            SetMask();

            // UpdateBottomBorder expects a TranslateTransform here and throws without one.
            Border.RenderTransform = new TranslateTransform();

            // Selected starts at its null default, which does not fire the change callback, so the
            // empty state is set directly.
            IsNothingSelected = true;
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            Highlight(true);
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // While open, the highlight stays on after the pointer leaves; a selection change
            // clears it when it closes the list.
            if (_isOpen)
            {
                return;
            }
            Highlight(false);
        }

        private void Highlight(bool highlight)
        {
            // Eases the Color of the current ForegroundColorBrush over 0.2 s; the image tint
            // follows because the effect is bound to that brush's Color.
            ArtefactAnimator.AddEase(ForegroundColorBrush, SolidColorBrush.ColorProperty, highlight ? HoverColor : NormalColor, 0.2, GetTransitionType());
        }

        private static PercentHandler GetTransitionType()
        {
            return AnimationTransitions.SineEaseIn;
        }

        /// <summary>
        /// After the base layout, recomputes Mask. When open, it spans the full width and the
        /// smaller of the popup's desired height and the space left under the button. For example,
        /// a final height of 300 with a 40-high button and a 500-high popup gives 260. When closed,
        /// the height is 0. UpdateMask then applies that height at once, so resizing while open
        /// does not wait for an ease.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var value = base.ArrangeOverride(finalSize);

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return value;
            }

            Mask = _isOpen ? 
                new Rect(0, 0, finalSize.Width, Math.Min(PopupInnerContainer.DesiredSize.Height, finalSize.Height-Button.ActualHeight)) : 
                new Rect(0, 0, finalSize.Width, 0);

            UpdateMask();

            return value;
        }

        /// <summary>
        /// Marking the event handled stops it from bubbling to parents. A press opens the list only
        /// when the list is closed and the press did not come from Container; a press while open,
        /// or any press on Container, closes it.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (!_isOpen && !ReferenceEquals(sender, Container))
            {
                Open();
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Enables hit testing so the list can be clicked. Then it eases the mask to the smaller of
        /// the inner container's desired and actual heights minus one; for example, 200 and 180
        /// give 179.
        /// </summary>
        private void Open()
        {
            _isOpen = true;
            Popup.IsHitTestVisible = true;

            ChangeHeightTo(Math.Min(PopupInnerContainer.DesiredSize.Height,PopupInnerContainer.ActualHeight) - 1);
        }

        /// <summary>
        /// Disables hit testing so the hidden popup stops taking clicks, then eases the mask to 0.
        /// </summary>
        private void Close()
        {
            _isOpen = false;
            Popup.IsHitTestVisible = false;
            ChangeHeightTo(0);
        }

        /// <summary>
        /// Each call starts a new 0.2 s ease on MaskHeight and attaches per-step and completion
        /// handlers, which push each value into Mask and the border position.
        /// </summary>
        private void ChangeHeightTo(double height)
        {
            var easeObject = ArtefactAnimator.AddEase(this, MaskHeightProperty, height, 0.2, GetTransitionType());
            easeObject.Update += TransitionOnUpdate;
            easeObject.Complete += TransitionOnComplete;
        }

        /// <summary>
        /// Detaches both handlers so the finished ease stops calling into this control, then
        /// applies the final height once more. Any exception is only logged at debug level.
        /// </summary>
        private void TransitionOnComplete(EaseObject easeObject, double percent)
        {
            try
			{
				easeObject.Update -= TransitionOnUpdate;
				easeObject.Complete -= TransitionOnComplete;
				UpdateMaskHeight(MaskHeight);
			}
			catch (Exception e)
			{
				AbLog.Log.Instance.Debug("TransitionOnComplete: " + e);
			}
        }

        private void TransitionOnUpdate(EaseObject easeObject, double percent)
        {
            UpdateMaskHeight(MaskHeight);
        }

        private void UpdateMask()
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            if (_isOpen)
            {
                // Jumps straight to the final height without animating; ArrangeOverride calls this
                // after layout, having capped Mask at the space below the button.
                UpdateMaskHeight(Math.Min(Mask.Height,
                Math.Min(PopupInnerContainer.DesiredSize.Height, PopupInnerContainer.ActualHeight) - 1))
                ;
            }
            else
            {
                // When closed, the mask and border collapse to zero height at once.
                UpdateMaskHeight(0);
            }
        }

        /// <summary>
        /// Places the bottom border below the button plus the revealed height; for example, a
        /// 40-high button with 120 revealed puts it at 160. Then it resizes Mask's height while
        /// keeping its position and width.
        /// </summary>
        private void UpdateMaskHeight(double height)
        {
            UpdateBottomBorder(height + Button.ActualHeight);
            Mask = new Rect(Mask.X, Mask.Y, Mask.Width, height);
        }

        private void UpdateBottomBorder(double height)
        {
            var translateTransform = Border.RenderTransform as TranslateTransform;
            if (translateTransform == null)
            {
                throw new NullReferenceException();
            }
            translateTransform.Y = height;
        }

        /// <summary>
        /// Builds the popup's opacity mask from a single opaque rectangle. Both the rectangle
        /// geometry and the brush viewport are bound to Mask, in absolute units with no stretching
        /// or tiling. As a result, only the area inside Mask shows and everything below it is
        /// transparent.
        /// </summary>
        private void SetMask()
        {
            var binding = new Binding("Mask")
            {
                ElementName = "Self"
            };
            
            var opacityMask = new GeometryDrawing
            {
                Brush = new SolidColorBrush(Colors.Green)
            };
            
            var rectangleGeometry = new RectangleGeometry();
            BindingOperations.SetBinding(rectangleGeometry, RectangleGeometry.RectProperty, binding);
            opacityMask.Geometry = rectangleGeometry;

            var brush = new DrawingBrush(opacityMask)
            {
                TileMode = TileMode.None,
                Stretch = Stretch.None,
                ViewportUnits = BrushMappingMode.Absolute
            };
            BindingOperations.SetBinding(brush, DrawingBrush.ViewportProperty, binding);

            Popup.OpacityMask = brush;
        }

        /// <summary>
        /// Creates a new effect each time it is read, with tone amount and desaturation at zero.
        /// Its light color is bound to ForegroundColorBrush.Color on the control named Self, so the
        /// image tint follows the highlight animation and any brush that NormalColor swaps in.
        /// </summary>
        private static ColorToneEffect ColorToneEffect
        {
            get
            {
                var toneEffect = new ColorToneEffect
                {
                    Desaturation = 0.0,
                    ToneAmount = 0.0
                };
                var toneBinding = new Binding("ForegroundColorBrush.Color")
                {
                    ElementName = "Self"
                };

                BindingOperations.SetBinding(toneEffect, ColorToneEffect.LightColorProperty, toneBinding);
                return toneEffect;
            }
        }

        /// <summary>
        /// Raises PropertyChanged for Selected and then the group event, which makes every other
        /// group member refilter its items. Then it fades the highlight and closes the list.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnPropertyChanged("Selected");
            OnSelectionsChanged("Selected");
            Highlight(false);
            Close();
        }

        /// <summary>
        /// SetMask binds this to the popup mask's rectangle and viewport; the equality check avoids
        /// repeat notifications during animation steps.
        /// </summary>
        public Rect Mask
        {
            get { return _mask; }
            set
            {
                if (value.Equals(_mask))
                {
                    return;
                }

                _mask = value;
                OnPropertyChanged();
            }
        }

        public SolidColorBrush ForegroundColorBrush
        {
            get { return _foregroundColorBrush; }
            set
            {
                if (Equals(value, _foregroundColorBrush))
                {
                    return;
                }

                _foregroundColorBrush = value; 
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Swaps in a new brush rather than recoloring the old one, which notifies bindings to
        /// ForegroundColorBrush, including the image tint.
        /// </summary>
        public Color NormalColor
        {
            get { return _normalColor; }
            set
            {
                _normalColor = value;
                ForegroundColorBrush = new SolidColorBrush(value);
            }
        }

        public KeyValue Selected
        {
            get { return (KeyValue) GetValue(SelectedProperty); }
            set
            {
                SetValue(SelectedProperty, value);
            }
        }

        public ThreadSafeObservableCollection<KeyValue> Items
        {
            get { return (ThreadSafeObservableCollection<KeyValue>) GetValue(ItemsProperty); }
            set
            {
                SetValue(ItemsProperty, value);
            }
        }

        public double MaskHeight
        {
            get { return (double) GetValue(MaskHeightProperty); }
            set
            {
                SetValue(MaskHeightProperty, value);
            }
        }

        public double ButtonHeight
        {
            get { return (double)GetValue(ButtonHeightProperty); }
            set
            {
                SetValue(ButtonHeightProperty, value);
            }
        }

        private bool _isNothingSelected;

        /// <summary>
        /// Only the constructor and the Selected change callback set it, and it notifies only on an
        /// actual change.
        /// </summary>
        public bool IsNothingSelected
        {
            get { return _isNothingSelected; }
            private set
            {
                if (value.Equals(_isNothingSelected))
                {
                    return;
                }

                _isNothingSelected = value;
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
    }
}
