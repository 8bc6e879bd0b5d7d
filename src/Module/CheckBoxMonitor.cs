using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorreTor.Module
{
    /// <summary>
    /// Attached behavior for CheckBox: once a command is set, ticking the box runs it with the
    /// box's IsChecked value. Unticking never runs it, since only the Checked event is handled.
    /// </summary>
    public class CheckBoxMonitor
    {
        /// <summary>
        /// Register a custom attached property to CheckBox
        /// Attached by ICommand implement class
        /// </summary>
        public static readonly DependencyProperty CheckChangedProperty = DependencyProperty.RegisterAttached("CheckChanged", typeof(ICommand), typeof(CheckBoxMonitor), new PropertyMetadata(null, CheckChangedPropertyChanged));

        /// <summary>
        /// using the object that attached the custom attached property
        /// </summary>
        public static ICommand GetCheckChanged(CheckBox obj)
        {
            return (ICommand)obj.GetValue(CheckChangedProperty);
        }

        /// <summary>
        /// using the object that attached the custom attached property
        /// </summary>
        public static void SetCheckChanged(CheckBox obj, ICommand value)
        {
            obj.SetValue(CheckChangedProperty, value);
        }

        /// <summary>
        /// Handles events that fire when the attached property values change.
        /// </summary>
        private static void CheckChangedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {            
            CheckBox check = d as CheckBox;
            // Each change removes the handler and adds it again only for a command, so a tick runs
            // the command once and a cleared command leaves no handler. The cast assumes the
            // property is only attached to a CheckBox.
            check.Checked -= new RoutedEventHandler(check_Checked);
            if (e.NewValue != null) check.Checked += new RoutedEventHandler(check_Checked);            
        }

        /// <summary>
        /// Handles checked events of the CheckBox and runs the attached command.
        /// </summary>
        static void check_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox check = sender as CheckBox;
            ICommand checkCommand = GetCheckChanged(check);
            // The command reads the value stored when the event fires; clearing it to null
            // removes the handler.
            if (checkCommand.CanExecute(check.IsChecked))
            {
                checkCommand.Execute(check.IsChecked);
            }
        }
    }
}
