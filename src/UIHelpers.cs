/*
 * Walks the WPF visual tree in two directions: one helper searches down from a parent,
 * depth-first, for the first descendant of a type and optional Name. The other climbs visual
 * parents from an element to the first ancestor of a type.
 */
using System.Windows;
using System.Windows.Media;

namespace RestaurantPOS
{
    public static class UIHelpers
    {
        public static T? FindChild<T>(DependencyObject parent, string childName = null) where T : DependencyObject
        {
            if (parent == null) return null;
            T foundChild = null;
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // A name filter only matches FrameworkElements; a child is tested before its own
                // subtree.
                if (child is T t && (childName == null || (child is FrameworkElement el && el.Name == childName)))
                    return t;
                // Finishes a child's whole subtree before trying its next sibling.
                foundChild = FindChild<T>(child, childName);
                if (foundChild != null) break;
            }
            return foundChild;
        }

        public static T? TryFindParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null)
            {
                // The starting element is tested first, so it can be returned itself.
                if (child is T parent) return parent;
                child = VisualTreeHelper.GetParent(child);
            }
            return null;
        }
    }
}
