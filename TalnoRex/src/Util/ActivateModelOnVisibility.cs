/*
 * Attached property that ties an AbstractModel's activation to an element's visibility. Setting
 * the model activates it if the element is visible, and later visibility changes activate or
 * deactivate it. The change callback subscribes to IsVisibleChanged when a model first appears and
 * unsubscribes when the model is cleared. The handler looks up the current model through GetModel.
 */
using System.Windows;
using TalnoRex.ViewModel;

namespace TalnoRex.Util
{
    public static class ActivateModelOnVisibility
    {
        public static readonly DependencyProperty ModelProperty;

        static ActivateModelOnVisibility()
        {
            var propertyMetadata = new PropertyMetadata(OnModelInvalidated);
            ModelProperty = DependencyProperty.RegisterAttached("Model", typeof(AbstractModel), typeof(ActivateModelOnVisibility), propertyMetadata);
        }

        public static AbstractModel GetModel(DependencyObject sender)
        {
            return (AbstractModel)sender.GetValue(ModelProperty);
        }

        public static void SetModel(DependencyObject sender, AbstractModel model)
        {
            sender.SetValue(ModelProperty, model);
        }

        private static void OnModelInvalidated(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // The property may only be set on a FrameworkElement; any other target makes this cast
            // throw.
            var frameworkElement = (FrameworkElement)dependencyObject;

            // Replacing one model with another keeps the existing subscription, so the handler is
            // never added twice.
            if(e.OldValue == null && e.NewValue != null)
            {
                frameworkElement.IsVisibleChanged += ElementOnIsVisibleChanged;
            }

            if (e.OldValue != null && e.NewValue == null)
            {
                frameworkElement.IsVisibleChanged -= ElementOnIsVisibleChanged;
            }

            var newModel = e.NewValue as AbstractModel;
            var oldModel = e.OldValue as AbstractModel;

            if (oldModel != null)
            {
                oldModel.Deactivate();
            }

            if (newModel == null)
            {
                return;
            }

            if(frameworkElement.Visibility != Visibility.Visible)
            {
                newModel.Deactivate();
                return;
            }

            newModel.Activate();
        }

        private static void ElementOnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (!(sender is FrameworkElement element))
            {
                return;
            }

            var model = GetModel(element);

            // Tests Visibility, not IsVisible. When a hidden parent makes IsVisible false, the
            // element's own Visibility stays Visible, so the model is activated rather than
            // deactivated.
            if(element.Visibility == Visibility.Visible)
            {
                model.Activate();
                return;
            }

            model.Deactivate();
        }
    }
}
