using System.Windows;

namespace Lorvalor.Platform.Common.Shared.Ui
{
    /// <summary>
    /// Finds where an element stands in its window.
    /// </summary>
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The window that hosts the element, or null when it is in none.
        /// </summary>
        public static Window GetParentWindow(this DependencyObject dependencyObject)
        {
            return Window.GetWindow(dependencyObject);
        }

        /// <summary>
        /// The element's offset in its window's client area, or null when the element is not in a
        /// window's visual tree.
        /// </summary>
        public static Vector? GetVisualOffset(this UIElement element)
        {
            var window = element.GetParentWindow();
            if (window == null || !window.IsAncestorOf(element))
                return null;

            return (Vector)element.TransformToAncestor(window).Transform(new Point(0, 0));
        }
    }
}
