using System;
using System.Drawing;
using System.Windows.Forms;

namespace DorreTor.Module
{
    /// <summary>
    /// A tray icon that also tells when the pointer leaves it: NotifyIcon itself reports only
    /// MouseMove. While the pointer rests on the icon each move is reported with its position, so
    /// a pointer found elsewhere without a new MouseMove has left the icon.
    /// </summary>
    public class ExtendedNotifyIcon : IDisposable
    {
        public delegate void MouseMoveHandler();

        public delegate void MouseLeaveHandler();

        /// <summary>
        /// 托盘图标（已显示）
        /// </summary>
        public NotifyIcon targetNotifyIcon { get; private set; }

        public event MouseMoveHandler MouseMove;

        public event MouseLeaveHandler MouseLeave;

        private readonly Timer _timer;
        private Point _position;

        public ExtendedNotifyIcon()
        {
            this.targetNotifyIcon = new NotifyIcon { Visible = true };
            this.targetNotifyIcon.MouseMove += this.targetNotifyIcon_MouseMove;
            this._timer = new Timer { Interval = 200 };
            this._timer.Tick += this.timer_Tick;
        }

        private void targetNotifyIcon_MouseMove(object sender, MouseEventArgs e)
        {
            this._position = Control.MousePosition;
            this._timer.Start();
            if (this.MouseMove != null)
            {
                this.MouseMove();
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (Control.MousePosition != this._position)
            {
                this._timer.Stop();
                if (this.MouseLeave != null)
                {
                    this.MouseLeave();
                }
            }
        }

        public void Dispose()
        {
            this._timer.Stop();
            this._timer.Dispose();
            this.targetNotifyIcon.Visible = false;
            this.targetNotifyIcon.Dispose();
        }
    }
}
