/*
 * Animates the control's image with the "waiting" storyboard as a busy indicator. IsAction starts
 * or pauses it, Image_Loaded starts it once the image exists, and Stop pauses it and hides the
 * control through the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DorreTor.Module
{
    /// <summary>
    /// WaitingProgress.xaml 的交互逻辑
    /// </summary>
    public partial class WaitingProgress : UserControl
    {
        private Storyboard story;

        public WaitingProgress()
        {
            InitializeComponent();

            // Looked up after InitializeComponent so the XAML resources exist.
            story = Resources["waiting"] as Storyboard;
        }

        public bool IsAction
        {
            get { return (bool)GetValue(IsActionProperty); }
            set { SetValue(IsActionProperty, value); }
        }

        public static readonly DependencyProperty IsActionProperty =
            DependencyProperty.Register("IsAction", typeof(bool), typeof(WaitingProgress), new PropertyMetadata(true,IsActionPropertyChanged));

        private static void IsActionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WaitingProgress wait = d as WaitingProgress;

            if (wait.IsAction)
            {
                // Begun as controllable (true), which Pause needs in order to take effect.
                wait.story.Begin(wait.image, true);
            }
            else
            {
                wait.story.Pause(wait.image);
            }
        }

        public void Stop()
        {
            // Queued on the UI thread, so callers on other threads can stop the indicator.
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    story.Pause(image);
                    Visibility = Visibility.Collapsed;
                }));
        }

        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            // IsAction defaults to true, and a default value raises no change callback, so the
            // animation starts here.
            if (IsAction)
            {
                story.Begin(image, true);
            }
        }
    }
}
