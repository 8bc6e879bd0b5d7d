using System;
using GalaSoft.MvvmLight.Command;

namespace ScrollViewerMonitor
{
    /// <summary>
    /// A command that runs an action with the command parameter; the view models bind it to
    /// ScrollViewerMonitor.AtEndCommand.
    /// </summary>
    public class DelegateCommand : RelayCommand<object>
    {
        public DelegateCommand(Action<object> execute)
            : base(execute)
        {
        }
    }
}
