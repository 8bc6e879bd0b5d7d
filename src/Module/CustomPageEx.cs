using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace DorreTor.Module
{
    public class CustomPageEx : CustomPage
    {
        public Type DateContexType
        {
            get { return (Type)GetValue(DateContexTypeProperty); }
            set { SetValue(DateContexTypeProperty, value); }
        }
        public static readonly DependencyProperty DateContexTypeProperty =
            DependencyProperty.Register("DateContexType", typeof(Type),
            typeof(CustomPageEx), new PropertyMetadata(null));

        public CustomPageEx()
        {
            Loaded += CustomPageEx_Loaded;
            Unloaded += CustomPageEx_Unloaded;

            // Subscribed per instance on the shared window; the handlers are removed on unload
            // only when the page is not being kept for back navigation, and added again on load
            // when the page is shown again by going forward.
            App.NavigationWindow.Navigated += NavigationWindow_Navigated;
            App.NavigationWindow.Navigating += NavigationWindow_Navigating;
        }

        private void CustomPageEx_Unloaded(
            object sender, RoutedEventArgs e)
        {
            // Navigating runs before Unloaded, so _isNewNavigation already tells whether the page is left
            // for a new page (false passed) or by going back or forward.
            if (DataContext is Data.ViewModel v)
            {
                v.SaveState(!_isNewNavigation);
            }

            if (!_isNewNavigation)
            {
                App.NavigationWindow.Navigated -=
                    NavigationWindow_Navigated;
                App.NavigationWindow.Navigating -=
                    NavigationWindow_Navigating;
            }
        }
        private void CustomPageEx_Loaded(
            object sender, RoutedEventArgs e)
        {
            App.NavigationWindow.Navigated -= NavigationWindow_Navigated;
            App.NavigationWindow.Navigated += NavigationWindow_Navigated;
            App.NavigationWindow.Navigating -= NavigationWindow_Navigating;
            App.NavigationWindow.Navigating += NavigationWindow_Navigating;
            // A view model is created only when none is set and the configured type derives from
            // ViewModel; the type needs a public parameterless constructor.
            if (DataContext == null &&
                DateContexType != null &&
                typeof(Data.ViewModel).IsAssignableFrom(DateContexType))
            {
                DataContext = Activator.CreateInstance(DateContexType);
            }
            if (DataContext is Data.ViewModel v)
            {
                // The extra data passed to navigation may already be collected, so the view model
                // can receive null.
                v.LoadState(_extraData.Target, _isNewNavigation);
            }
        }

        private void NavigationWindow_Navigating(
            object sender, NavigatingCancelEventArgs e)
        {
            _isNewNavigation = e.NavigationMode == NavigationMode.New;
        }
        private void NavigationWindow_Navigated(
            object sender, NavigationEventArgs e)
        {
            if (Equals(e.Content, this))
            {
                // Held weakly so the page does not keep the navigation's extra data alive.
                _extraData = new WeakReference(e.ExtraData);
            }
        }

        private WeakReference _extraData;
        private bool _isNewNavigation;
    }
}
