using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DorreTor.Module
{
    /// <summary>
    /// 附加属性.命令关注类
    /// 思路:
    /// 1.修改列表选择
    /// 2.转移命令执行
    /// 3.选择归位
    /// </summary>
    public class ListItemClickCommand
    {

        public static object GetItemClickCommand(DependencyObject obj)
        {
            return obj.GetValue(ItemClickCommandProperty);
        }

        public static void SetItemClickCommand(DependencyObject obj, object value)
        {
            obj.SetValue(ItemClickCommandProperty, value);
        }

        public static readonly DependencyProperty ItemClickCommandProperty =
           DependencyProperty.RegisterAttached("ItemClickCommand", typeof(object), typeof(ListItemClickCommand), new PropertyMetadata(null, new PropertyChangedCallback(OnCommandPropertyChanged)));

        /// <summary>
        /// Each change of the property removes the handler and adds it again only for a command, so a
        /// click runs the command once and a cleared command leaves the selection alone.
        /// </summary>
        private static void OnCommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selector = d as Selector;
            if (selector != null)
            {
                selector.SelectionChanged -= OnItemClick;
                if (e.NewValue != null) selector.SelectionChanged += OnItemClick;
            }
        }

        private static void OnItemClick(object sender, SelectionChangedEventArgs e)
        {
            Selector selector = sender as Selector;
            // Resetting the selection below raises SelectionChanged again with index -1; this
            // return stops that second call from re-running the command.
            if (selector.SelectedIndex == -1)//IndexOutOfBound
            {
                return;
            }
            object command = GetItemClickCommand(selector);
            ICommand selectCommand = command as ICommand;
            if (selectCommand != null && selectCommand.CanExecute(selector.SelectedItem))
            {
                selectCommand.Execute(selector.SelectedItem);
            }
            // Clearing the selection lets the same item be clicked again, since a selector only
            // raises SelectionChanged when the selection changes.
            selector.SelectedIndex = -1;
        }
    }
}
