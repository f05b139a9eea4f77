/*
 * Adds class-wide PreviewMouseWheel handlers so that every ComboBox and Slider passes wheel input
 * up the tree instead of acting on it. Both handlers end in ForwardToParent, which marks the
 * preview event handled and raises a new MouseWheel event on the parent element.
 * RegisterClassHandlers must run before this takes effect.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace IRIS.Helpers
{
	/// <summary>
    /// Общие помощники для колёсика мыши в XAML: ComboBox и Slider не должны перехватывать
    /// прокрутки — пузырёк отдаётся родительскому элементу, чтобы страница или панель прокручивалась целиком.
    /// </summary>
    public static class MouseWheelHelper
    {
        public static void RegisterClassHandlers()
        {
            EventManager.RegisterClassHandler(typeof(ComboBox), UIElement.PreviewMouseWheelEvent,
                new MouseWheelEventHandler(OnComboBoxPreviewMouseWheel));

            EventManager.RegisterClassHandler(typeof(Slider), UIElement.PreviewMouseWheelEvent,
                new MouseWheelEventHandler(OnIgnoreAndForwardPreviewMouseWheel));
        }

        private static void OnComboBoxPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!(sender is ComboBox cb))
                return;
            // While the drop-down is open, the wheel is left alone so it scrolls the item list.
            if (cb.IsDropDownOpen)
                return;
            ForwardToParent(cb, e);
        }

        private static void OnIgnoreAndForwardPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ForwardToParent(sender as UIElement, e);
        }

        public static void ForwardToParent(UIElement element, MouseWheelEventArgs e)
        {
            if (element == null)
                return;

            // Handled is set before the parent lookup, so the control never acts on the wheel,
            // even when it has no parent.
            e.Handled = true;

            // Falls back to the logical parent when there is no visual parent or it is not a
            // UIElement.
            var parent = VisualTreeHelper.GetParent(element) as UIElement
                ?? (element as FrameworkElement)?.Parent as UIElement;
            if (parent == null)
                return;

            // The new event keeps the original delta and reports the control as its source.
            var args = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = UIElement.MouseWheelEvent,
                Source = element
            };
            parent.RaiseEvent(args);
        }
    }
}
