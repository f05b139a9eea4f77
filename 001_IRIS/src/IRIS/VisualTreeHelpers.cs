/*
 * Walks up the visual tree from a child, one VisualTreeHelper.GetParent call per recursion, and
 * returns the nearest ancestor of type T, excluding the child itself, or null at the root.
 */
using System.Windows;
using System.Windows.Media;

namespace IRIS.Helpers
{
    class VisualTreeHelpers
    {
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);
            if (parentObject == null)
                return null;
            T parent = parentObject as T;
            if (parent != null)
                return parent;
            return FindParent<T>(parentObject);
        }
    }
}
