using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ScrollViewerMonitor
{
    /// <summary>
    /// Attached behaviour: runs AtEndCommand when the element's scroll viewer reaches the end, so
    /// a list loads its next page. It runs once for each length of the list; Reset lets it run again
    /// after the list was emptied and refilled.
    /// </summary>
    public static class ScrollViewerMonitor
    {
        public static readonly DependencyProperty AtEndCommandProperty =
            DependencyProperty.RegisterAttached("AtEndCommand", typeof(ICommand), typeof(ScrollViewerMonitor), new PropertyMetadata(null, OnAtEndCommandChanged));

        public static ICommand GetAtEndCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(AtEndCommandProperty);
        }

        public static void SetAtEndCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(AtEndCommandProperty, value);
        }

        /// <summary>
        /// The extent height at which the command last ran; -1 while it has not run.
        /// </summary>
        private static readonly DependencyProperty ExtentProperty =
            DependencyProperty.RegisterAttached("Extent", typeof(double), typeof(ScrollViewerMonitor), new PropertyMetadata(-1.0));

        /// <summary>
        /// Forgets where the command last ran, so reaching the end runs it again.
        /// </summary>
        public static void Reset(DependencyObject obj)
        {
            obj.ClearValue(ExtentProperty);
        }

        private static void OnAtEndCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element == null)
            {
                return;
            }

            // ScrollChanged bubbles up from the ScrollViewer inside the element's template.
            element.RemoveHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged));
            if (e.NewValue != null)
            {
                element.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged));
            }
        }

        private static void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var element = (DependencyObject)sender;
            var scroll = e.OriginalSource as ScrollViewer;
            // Only the element's own scroll viewer counts, not those of nested lists.
            if (scroll == null || (scroll != element && scroll.TemplatedParent != element))
            {
                return;
            }

            if (scroll.VerticalOffset < scroll.ScrollableHeight - 1 || (double)element.GetValue(ExtentProperty) == scroll.ExtentHeight)
            {
                return;
            }

            var command = GetAtEndCommand(element);
            if (command != null && command.CanExecute(null))
            {
                element.SetValue(ExtentProperty, scroll.ExtentHeight);
                command.Execute(null);
            }
        }
    }
}
