using System.Windows;
using System.Windows.Media;

namespace DorreTor.Module
{
    public static class VisualTreeHelpers
    {
        /// <summary>
        /// The nearest element above child (child itself not counted) that is a T, or null.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject child) where T : DependencyObject
        {
            var parent = GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = GetParent(parent);
            }
            return parent as T;
        }

        /// <summary>
        /// The visual parent; an element outside the visual tree (a content element) falls back
        /// to its logical parent.
        /// </summary>
        private static DependencyObject GetParent(DependencyObject child)
        {
            if (child is Visual)
            {
                return VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child);
            }
            return LogicalTreeHelper.GetParent(child);
        }
    }
}
