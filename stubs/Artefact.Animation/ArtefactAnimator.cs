// Replacement for the Artefact animation library, which no registry serves: eases that move a
// dependency property (double or Color) to an end value over a time, on WPF's frame clock.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Artefact.Animation
{
    /// <summary>
    /// Maps the elapsed part of an ease (0 to 1) to the part of the way covered (0 to 1).
    /// </summary>
    public delegate double PercentHandler(double percent);

    public delegate void EaseObjectHandler(EaseObject easeObject, double percent);

    public static class AnimationTransitions
    {
        public static double SineEaseIn(double percent)
        {
            return 1 - Math.Cos(percent * Math.PI / 2);
        }

        public static double SineEaseOut(double percent)
        {
            return Math.Sin(percent * Math.PI / 2);
        }
    }

    /// <summary>
    /// One running ease.
    /// </summary>
    public class EaseObject
    {
        private readonly double _time;
        private readonly double _delay;
        private readonly PercentHandler _ease;
        private readonly object _to;
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private object _from;

        internal EaseObject(DependencyObject target, DependencyProperty property, object to, double time, PercentHandler ease, double delay)
        {
            Target = target;
            Property = property;
            _to = property.PropertyType == typeof(Color) ? to : Convert.ToDouble(to);
            _time = time;
            _delay = delay;
            _ease = ease ?? (percent => percent);
        }

        internal DependencyObject Target { get; }

        internal DependencyProperty Property { get; }

        /// <summary>
        /// Whatever the caller wants to keep with the ease.
        /// </summary>
        public object Data { get; set; }

        public event EaseObjectHandler Update;

        public event EaseObjectHandler Complete;

        /// <summary>
        /// Halts the ease where it is; Complete is not raised.
        /// </summary>
        public void Stop()
        {
            ArtefactAnimator.Remove(this);
        }

        /// <summary>
        /// Moves the property to where the ease is now; true once it has arrived.
        /// </summary>
        internal bool Step()
        {
            var elapsed = _clock.Elapsed.TotalSeconds - _delay;
            if (elapsed < 0) return false;
            _from ??= Target.GetValue(Property);
            var percent = _time <= 0 ? 1 : Math.Min(1, elapsed / _time);
            var way = _ease(percent);
            Target.SetValue(Property, _to is Color to ? Between((Color)_from, to, way) : (double)_from + ((double)_to - (double)_from) * way);
            Update?.Invoke(this, percent);
            if (percent < 1) return false;
            ArtefactAnimator.Remove(this);
            Complete?.Invoke(this, percent);
            return true;
        }

        private static Color Between(Color from, Color to, double way)
        {
            byte Channel(byte a, byte b) => (byte)Math.Clamp(Math.Round(a + (b - a) * way), 0, 255);
            return Color.FromArgb(Channel(from.A, to.A), Channel(from.R, to.R), Channel(from.G, to.G), Channel(from.B, to.B));
        }
    }

    public static class ArtefactAnimator
    {
        private static readonly List<EaseObject> Eases = new List<EaseObject>();

        /// <summary>
        /// Eases the property from its value now to the value over time seconds, after delay
        /// seconds; a new ease of the same property takes over from the running one. A time of 0
        /// sets the value at once.
        /// </summary>
        public static EaseObject AddEase(DependencyObject target, DependencyProperty property, object value, double time,
            PercentHandler ease = null, double delay = 0)
        {
            foreach (var running in Eases.Where(running => running.Target == target && running.Property == property).ToList())
                running.Stop();
            var easeObject = new EaseObject(target, property, value, time, ease, delay);
            if (time <= 0 && delay <= 0 && easeObject.Step()) return easeObject;
            if (Eases.Count == 0) CompositionTarget.Rendering += OnRendering;
            Eases.Add(easeObject);
            return easeObject;
        }

        /// <summary>
        /// Halts every ease of the target.
        /// </summary>
        public static void StopEase(DependencyObject target)
        {
            foreach (var running in Eases.Where(running => running.Target == target).ToList())
                running.Stop();
        }

        internal static void Remove(EaseObject easeObject)
        {
            if (Eases.Remove(easeObject) && Eases.Count == 0) CompositionTarget.Rendering -= OnRendering;
        }

        private static void OnRendering(object sender, EventArgs e)
        {
            foreach (var easeObject in Eases.ToList())
                easeObject.Step();
        }
    }

    /// <summary>
    /// Eases of an element's transform and opacity.
    /// </summary>
    public static class ElementExtensions
    {
        /// <summary>
        /// Gives the element a render transform of scale, skew, rotation and translation, keeping
        /// one it has already.
        /// </summary>
        public static void NormalizeTransformGroup(this UIElement element)
        {
            if (Part<RotateTransform>(element) != null && Part<TranslateTransform>(element) != null) return;
            var group = new TransformGroup();
            group.Children.Add(new ScaleTransform());
            group.Children.Add(new SkewTransform());
            group.Children.Add(new RotateTransform());
            group.Children.Add(new TranslateTransform());
            element.RenderTransform = group;
        }

        public static EaseObject RotateTo(this UIElement element, double angle, double time, PercentHandler ease, double delay = 0)
        {
            element.NormalizeTransformGroup();
            return ArtefactAnimator.AddEase(Part<RotateTransform>(element), RotateTransform.AngleProperty, angle, time, ease, delay);
        }

        public static EaseObject SlideTo(this UIElement element, double x, double y, double time, PercentHandler ease, double delay = 0)
        {
            element.NormalizeTransformGroup();
            var translate = Part<TranslateTransform>(element);
            ArtefactAnimator.AddEase(translate, TranslateTransform.YProperty, y, time, ease, delay);
            return ArtefactAnimator.AddEase(translate, TranslateTransform.XProperty, x, time, ease, delay);
        }

        /// <summary>
        /// Eases the opacity; the element shows while it is above 0 and collapses once it has
        /// reached 0.
        /// </summary>
        public static EaseObject AutoAlphaCollapsedTo(this UIElement element, double alpha, double time, PercentHandler ease, double delay)
        {
            if (alpha > 0) element.Visibility = Visibility.Visible;
            var easeObject = ArtefactAnimator.AddEase(element, UIElement.OpacityProperty, alpha, time, ease, delay);
            if (alpha <= 0)
                easeObject.Complete += (sender, percent) => element.Visibility = Visibility.Collapsed;
            return easeObject;
        }

        private static T Part<T>(UIElement element) where T : Transform
        {
            return element.RenderTransform as T ?? (element.RenderTransform as TransformGroup)?.Children.OfType<T>().FirstOrDefault();
        }
    }

    /// <summary>
    /// Runs its handler once, after the given milliseconds, on the thread that made it.
    /// </summary>
    public class Timeout
    {
        private readonly DispatcherTimer _timer;
        private Action<Timeout> _complete;

        public Timeout(int milliseconds, bool start)
        {
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            _timer.Tick += (sender, args) =>
            {
                _timer.Stop();
                _complete?.Invoke(this);
            };
            if (start) _timer.Start();
        }

        public Timeout OnComplete(Action<Timeout> complete)
        {
            _complete = complete;
            return this;
        }
    }
}
