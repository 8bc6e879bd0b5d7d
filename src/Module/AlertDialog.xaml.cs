/*
 * User control exposing one dependency property, Alert, which holds a FrameworkElement, defaults
 * to null and can be bound or styled like any WPF property.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorreTor.Module
{
    /// <summary>
    /// Alert dialog.
    /// </summary>
    public partial class AlertDialog : UserControl
    {
        public AlertDialog()
        {
            InitializeComponent();
        }

        public FrameworkElement Alert
        {
            get { return (FrameworkElement)GetValue(AlertProperty); }
            set { SetValue(AlertProperty, value); }
        }

        public static readonly DependencyProperty AlertProperty =
            DependencyProperty.Register("Alert", typeof(FrameworkElement), typeof(AlertDialog), new PropertyMetadata(null));
    }
}
