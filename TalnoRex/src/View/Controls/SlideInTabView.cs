/*
 * A WPF canvas that shows one named child at a time and swaps between children with a sliding
 * animation. Setting View looks up a child by name, and the property-changed callback runs
 * UpdateView. The first child shown only slides in. Later ones go through ShowContent, which
 * slides the current child out to one side while the new child slides in from the other.
 * _currentSlide, set only by Show, is the state these steps share. Children start hidden as they
 * are added, layout stretches every child over the whole canvas, and movement comes only from each
 * child's TranslateTransform.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TalnoRex.Annotations;
using Artefact.Animation;

namespace TalnoRex.View.Controls
{
    internal class SlideInTabView : Canvas
    {
        #region Enums

        /// <summary>
        /// The side the incoming view enters from; the outgoing view leaves toward the opposite
        /// side.
        /// </summary>
        public enum Direction
        {
            Top = 0,
            Left = 1,
            Bottom = 2,
            Right = 3
        }

        /// <summary>
        /// Mapped to Panel z-index values by GetPosition, so the foreground (4) draws above the
        /// background (2) and the incoming slide covers the outgoing one.
        /// </summary>
        private enum Position
        {
            Mask = 0,
            Foreground = 1,
            Background = 2,
            Inactive = 3
        }

        #endregion Enums

        #region Properties

        public Direction SlideDirection
        {
            get { return _slideDirection; }
            set { _slideDirection = value; }
        }

        /// <summary>
        /// Extra distance beyond the canvas size used for off-screen positions; with width 300 and
        /// Offset 20, a Right slide-in starts at x = 320.
        /// </summary>
        public double Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        /// <summary>
        /// Name of the child to show, resolved with FindName; a name that resolves to null changes
        /// nothing.
        /// </summary>
        [Category("Binding Orientation")]
        public string View
        {
            get { return (string) GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }

        #endregion Properties

        /// <summary>
        /// Null until the first view is shown; ShowContent slides this element out.
        /// </summary>
        private UIElement _currentSlide;
        private double _offset;
        private Direction _slideDirection;

        #region DependencyProperties

        // Using a DependencyProperty as the backing store for View.  This enables animation, styling, binding, etc...
        [UsedImplicitly]
        public static readonly DependencyProperty ViewProperty =
            DependencyProperty.Register("View", typeof(string), typeof(SlideInTabView),
                new PropertyMetadata(null, PropertyChangedCallback));

        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var slideInTabView = dependencyObject as SlideInTabView;
            if (slideInTabView == null)
            {
                throw new Exception();
            }

            if (dependencyPropertyChangedEventArgs.Property == ViewProperty)
            {
                slideInTabView.UpdateView();
            }
        }

        #endregion DependencyProperties

        /// <summary>
        /// Right by default, so new views enter from the right and old ones leave to the left.
        /// </summary>
        public SlideInTabView()
        {
            SlideDirection = Direction.Right;
        }

        #region UpdateView

        private void UpdateView()
        {
            var frameworkElement = (UIElement) FindName(View);
            if (frameworkElement != null)
            {
                // On the first show there is nothing to slide out, so the element only slides in.
                if (_currentSlide == null)
                {
                    Show(frameworkElement);
                    SlideIn(frameworkElement, SlideDirection, 0.4);
                }
                else
                {
                    ShowContent(frameworkElement);
                }
            }
        }

        #endregion UpdateView

        #region ReplaceContent

        public void ShowContent(UIElement element)
        {
            // Order matters here. SlideOut must read _currentSlide before SlideIn calls Show,
            // which makes the new element the current slide. SlideOut takes the direction the new
            // view enters from and moves the old one to the other side.
            SlideOut(_currentSlide, SlideDirection, 0.4);
            SlideIn(element, SlideDirection, 0.4);
        }

        /// <summary>
        /// Moves the element to z-index 2 and eases its existing TranslateTransform off the canvas.
        /// The element is stored in the ease's Data so the completion handler knows what to hide.
        /// </summary>
        private void SlideOut(UIElement element, Direction direction, double time)
        {
            SetZIndex(element, GetPosition(Position.Background));

            EaseObject slide;
            switch (direction)
            {
                case Direction.Top:
                    // With height 400 and Offset 0, the old view moves down to y = 400, opposite
                    // to a new view entering from the top.
                    slide = ArtefactAnimator.AddEase(element.RenderTransform, TranslateTransform.YProperty, ActualHeight + Offset, time, GetTransitionType());
                    break;

                case Direction.Right:
                    slide = ArtefactAnimator.AddEase(element.RenderTransform, TranslateTransform.XProperty, -ActualWidth - Offset, time, GetTransitionType());
                    break;

                case Direction.Bottom:
                    slide = ArtefactAnimator.AddEase(element.RenderTransform, TranslateTransform.YProperty, -ActualHeight - Offset, time, GetTransitionType());
                    break;

                case Direction.Left:
                    slide = ArtefactAnimator.AddEase(element.RenderTransform, TranslateTransform.XProperty, ActualWidth + Offset, time, GetTransitionType());
                    break;
                default:
                    throw new NotImplementedException("No GetStoryboard for " + direction);
            }

            slide.Data = element;
            // Collapsing waits until the animation ends, so the old view stays visible while it
            // leaves.
            slide.Complete += OnSlideOutComplete;
        }

        private void OnSlideOutComplete(EaseObject easeObject, double percent)
        {
            Hide(easeObject.Data as UIElement);
        }

        private void SlideIn(UIElement element, Direction direction, double time)
        {
            // Stops any ease still running on the element's current transform, such as an
            // unfinished slide-out, before that transform is replaced below.
            ArtefactAnimator.StopEase(element.RenderTransform);
            Show(element);
            SetZIndex(element, GetPosition(Position.Foreground));
            switch (direction)
            {
                case Direction.Top:
                    // A new transform starts the element one canvas height plus Offset above the
                    // canvas, then it eases down to 0.
                    element.RenderTransform = new TranslateTransform(0, -ActualHeight - Offset);
                    ArtefactAnimator.AddEase(element.RenderTransform, TranslateTransform.YProperty, 0, time, GetTransitionType());
                    break;
                case Direction.Right:
                    // With width 300 and Offset 20, the element starts at x = 320 and eases to x =
                    // 0.
                    element.RenderTransform = new TranslateTransform(ActualWidth + Offset, 0);
                    ArtefactAnimator.AddEase(element.RenderTransform, TranslateTransform.XProperty, 0, time, GetTransitionType());
                    break;
                case Direction.Bottom:
                    element.RenderTransform = new TranslateTransform(0, ActualHeight + Offset);
                    ArtefactAnimator.AddEase(element.RenderTransform, TranslateTransform.YProperty, 0, time, GetTransitionType());
                    break;
                case Direction.Left:
                    element.RenderTransform = new TranslateTransform(-ActualWidth - Offset, 0);
                    ArtefactAnimator.AddEase(element.RenderTransform, TranslateTransform.XProperty, 0, time, GetTransitionType());
                    break;
                default:
                    throw new NotImplementedException("No GetStoryboard for " + direction);
            }
        }

        /// <summary>
        /// Higher values draw on top; any value outside the switch gives 0.
        /// </summary>
        private static int GetPosition(Position position)
        {
            switch (position)
            {
                case Position.Mask:
                    return 3;
                case Position.Foreground:
                    return 4;
                case Position.Background:
                    return 2;
                case Position.Inactive:
                    return 1;
            }
            return 0;
        }

        #endregion ReplaceContent

        #region Layout Event Handling

        /// <summary>
        /// Each child is measured with the full available size, and the panel asks for all of the
        /// space it is offered.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            base.MeasureOverride(availableSize);
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(availableSize);
            }
            return availableSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            base.ArrangeOverride(finalSize);
            // Every child is placed at the origin with the panel's full size; sliding is done only
            // by RenderTransform, which layout ignores.
            foreach (FrameworkElement child in InternalChildren)
            {
                child.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            }
            return finalSize;
        }

        #endregion Layout Event Handling

        #region Utilities

        /// <summary>
        /// Each added child gets a TranslateTransform that pushes it far off the canvas and is
        /// hidden, so it stays unseen until SlideIn gives it a fresh transform. This also gives
        /// SlideOut a TranslateTransform to animate. Removals, where visualAdded is null, return
        /// early.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            if (!(visualAdded is UIElement))
            {
                return;
            }
            (visualAdded as UIElement).RenderTransform = new TranslateTransform(0, double.MaxValue);
            Hide(visualAdded as UIElement);
        }

        /// <summary>
        /// Every slide uses the same sine ease-in curve.
        /// </summary>
        private static PercentHandler GetTransitionType()
        {
            return AnimationTransitions.SineEaseIn;
        }

        private void Show(UIElement element)
        {
            if (element == null)
            {
                return;
            }
            element.IsHitTestVisible = true;
            element.Visibility = Visibility.Visible;
            // This is the only place _currentSlide changes, so showing an element always makes it
            // the current slide.
            _currentSlide = element;
        }

        /// <summary>
        /// Collapses the element and turns off hit testing; _currentSlide is left unchanged.
        /// </summary>
        private static void Hide(UIElement element)
        {
            if (element == null)
            {
                return;
            }
            element.IsHitTestVisible = false;
            element.Visibility = Visibility.Collapsed;
        }

        #endregion Utilities
    }
}
