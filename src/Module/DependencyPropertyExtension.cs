/*
 * Attached properties that set an element's visibility from the nearest IsShowFav value on itself
 * or its visual ancestors. Setting or changing ShowFav on an element runs the callback, which
 * walks up the tree and applies the first non-null IsShowFav it finds. The ShowFav value itself is
 * never read. IsShowFav has no callback, so changing it later does not re-run the walk.
 */
using System.Windows;

namespace DorreTor.Module
{
    public class DependencyPropertyExtension
    {
        public static readonly DependencyProperty ShowFavProperty = DependencyProperty.RegisterAttached(
            "ShowFav", 
            typeof(object),
            typeof(DependencyPropertyExtension),
            new PropertyMetadata(null, (o, args) =>
            {
                // The walk starts at the element itself, so its own IsShowFav wins over any
                // ancestor's. The loop ends without changes when o is not a FrameworkElement or
                // when FindAncestor returns null.
                for (var uiElement = o as FrameworkElement; uiElement != null; uiElement = VisualTreeHelpers.FindAncestor<FrameworkElement>(uiElement))
                {
                    var key = GetIsShowFav(uiElement);
                    // Null means unset at this level, so the search goes on to the next ancestor.
                    if (key != null)
                    {
                        (o as FrameworkElement).Visibility = (bool)key ? Visibility.Visible : Visibility.Hidden;    
                        return;
                    }
                }
            }));
        public static void SetShowFav(DependencyObject sender, object value) { sender.SetValue(ShowFavProperty, value); }
        public static object GetShowFav(DependencyObject sender) { return sender.GetValue(ShowFavProperty); }


        public static readonly DependencyProperty IsShowFavProperty = DependencyProperty.RegisterAttached(
            "IsShowFav",
            typeof(bool?),
            typeof(DependencyPropertyExtension),
            new PropertyMetadata(null));
        public static void SetIsShowFav(DependencyObject sender, bool? value) { sender.SetValue(IsShowFavProperty, value); }
        public static bool? GetIsShowFav(DependencyObject sender) { return (bool?)sender.GetValue(IsShowFavProperty); }
    }
}
