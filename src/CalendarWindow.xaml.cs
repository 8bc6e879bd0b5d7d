/*
 * Shows a small calendar window that remembers its screen position in application settings. The
 * constructor places the window at the bottom-right of the work area the first time, then keeps
 * the saved position inside the work area. It binds Left and Top two-way to the MainWndLeft and
 * MainWndTop dependency properties, whose change callbacks copy each move back into settings. Once
 * loaded, the window is restyled through Win32 calls, its topmost state is read from the registry
 * helper, and a timer starts refreshing the calendar every fifteen minutes. Settings are saved and
 * the timer stopped on close.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using DorreTor.Module;
using Math = System.Math;

namespace DorreTor
{
    public partial class CalendarWindow
    {
        public static readonly DependencyProperty MainWndLeftProperty =
            DependencyProperty.Register("MainWndLeft", typeof (double), typeof (CalendarWindow),
                                        new PropertyMetadata(0.0,
                                                             (o, args) =>
                                                             {
                                                                 var wnd = o as CalendarWindow;
                                                                 // Changes made while the window is hidden, such as
                                                                 // the initial assignment in the constructor, are not
                                                                 // written back to settings.
                                                                 if (wnd != null && wnd.IsVisible)
                                                                     Properties.Settings.Default.CalendarWndLeft =
                                                                         wnd.MainWndLeft;
                                                             }));

        public static readonly DependencyProperty MainWndTopProperty =
            DependencyProperty.Register("MainWndTop", typeof (double), typeof (CalendarWindow),
                                        new PropertyMetadata(0.0,
                                                             (o, args) =>
                                                             {
                                                                 var wnd = o as CalendarWindow;
                                                                 if (wnd != null && wnd.IsVisible)
                                                                     Properties.Settings.Default.CalendarWndTop =
                                                                         wnd.MainWndTop;
                                                             }));

        private readonly DispatcherTimer _timer;

        public CalendarWindow()
        {
            InitializeComponent();

            Loaded += Window_Loaded;

            // The CalendarWnd flag asks for a one-time default placement; clearing and saving it
            // keeps the default from overriding later user moves. Example: a 1920x1040 work area,
            // a 200x180 window and a 150-high Weather window give left 1720 and top
            // 1040-180-150=710.
            if (Properties.Settings.Default.CalendarWnd)
            {
                Properties.Settings.Default.CalendarWndLeft = SystemParameters.WorkArea.Width - Width;
                Properties.Settings.Default.CalendarWndTop = SystemParameters.WorkArea.Height - Height -
                                                             (App.CurrentApp.Weather != null
                                                                  ? App.CurrentApp.Weather.Height
                                                                  : 0);
                Properties.Settings.Default.CalendarWnd = false;
                Properties.Settings.Default.Save();
            }

            // Clamps the saved position into the work area. Example: a saved left of 2000 with a
            // limit of 1720 becomes 1720, and -30 becomes 0. If the window is wider than the work
            // area, the limit is negative and Max still yields 0.
            Properties.Settings.Default.CalendarWndLeft = Math.Max(0,
                                                                   Math.Min(
                                                                       SystemParameters.WorkArea.Width - Width,
                                                                       Properties.Settings.Default.CalendarWndLeft));
            Properties.Settings.Default.CalendarWndTop = Math.Max(0,
                                                                  Math.Min(
                                                                      SystemParameters.WorkArea.Height - Height,
                                                                      Properties.Settings.Default.CalendarWndTop));
            MainWndLeft = Properties.Settings.Default.CalendarWndLeft;
            MainWndTop = Properties.Settings.Default.CalendarWndTop;

            // With a TwoWay binding, a drag that changes Left also updates MainWndLeft, which runs
            // the callback that stores the new value.
            SetBinding(LeftProperty, new Binding("MainWndLeft")
                                         {
                                             Source = this,
                                             Mode = BindingMode.TwoWay
                                         });
            SetBinding(TopProperty, new Binding("MainWndTop")
                                        {
                                            Source = this,
                                            Mode = BindingMode.TwoWay
                                        });

            // The tick handler runs on this window's dispatcher, so RefreshInfo can touch the
            // calendar control directly.
            _timer = new DispatcherTimer(TimeSpan.FromMinutes(15), DispatcherPriority.Normal,
                                         (s, a) => { RefreshInfo(); }, Dispatcher);
        }

        private void RefreshInfo()
        {
            // Runs the control's template setup again, so its displayed content is rebuilt on each
            // timer tick.
            calendar.OnApplyTemplate();
        }

        public double MainWndLeft
        {
            get { return (double)GetValue(MainWndLeftProperty); }
            set { SetValue(MainWndLeftProperty, value); }
        }

        public double MainWndTop
        {
            get { return (double)GetValue(MainWndTopProperty); }
            set { SetValue(MainWndTopProperty, value); }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var helper = new WindowInteropHelper(this);
            // Reads the current extended style and ORs new flags into it, so styles that are
            // already set are kept.
            int exStyle = (int) Win32Api.GetWindowLong(helper.Handle, (int) Win32Api.GetWindowLongFields.GWL_EXSTYLE);
            //Exclude taskbar
            exStyle |= (int) Win32Api.ExtendedWindowStyles.WS_EX_TOOLWINDOW;
            //Keep the window from taking activation
            exStyle |= (int) Win32Api.ExtendedWindowStyles.WS_EX_NOACTIVATE;
            Win32Api.SetWindowLong(helper.Handle, (int) Win32Api.GetWindowLongFields.GWL_EXSTYLE, (IntPtr) exStyle);

            // Runs after the handle exists, because WindowInteropHelper.Handle is only valid once
            // the window has been created.
            Refresh();
            _timer.Start();
        }

        public void Refresh()
        {
            Topmost = RegistryHelper.IsShowCalendarTopmost;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Saves the position values that the move callbacks stored while the window was
            // visible.
            Properties.Settings.Default.Save();
            _timer.Stop();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Lets the user drag the window from any point; the resulting Left and Top changes
            // reach settings through the bindings.
            DragMove();
        }

        private void ToolTip_Opened(object sender, RoutedEventArgs e)
        {
        }
    }
}
