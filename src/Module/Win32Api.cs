/*
 * Wraps a few user32 and wininet calls: reading and writing window long values such as the
 * extended style, turning the monitors off, and asking whether the system reports an internet
 * connection. The window-long wrappers call the Ptr entry points in a 64-bit process and the
 * 32-bit ones otherwise, because 32-bit user32 does not export the Ptr names.
 */
using System;
using System.Runtime.InteropServices;

namespace DorreTor.Module
{
    /// <summary>
    /// The Windows calls the program makes directly.
    /// </summary>
    public static class Win32Api
    {
        public enum GetWindowLongFields
        {
            /// <summary>
            /// Cast to int and passed as nIndex to read or change the extended window style.
            /// </summary>
            GWL_EXSTYLE = -20
        }

        [Flags]
        public enum ExtendedWindowStyles
        {
            /// <summary>
            /// A tool window is left off the taskbar and out of Alt+Tab.
            /// </summary>
            WS_EX_TOOLWINDOW = 0x00000080,
            /// <summary>
            /// A window with this style does not become the foreground window when it is clicked.
            /// </summary>
            WS_EX_NOACTIVATE = 0x08000000
        }

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern IntPtr GetWindowLong32(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
        private static extern IntPtr GetWindowLongPtr64(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong32(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
        private static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int description, int reserved);

        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MONITORPOWER = 0xF170;
        private const int MONITOR_OFF = 2;

        /// <summary>
        /// GetWindowLong, or GetWindowLongPtr in a 64-bit process.
        /// </summary>
        public static IntPtr GetWindowLong(IntPtr hWnd, int nIndex)
        {
            return IntPtr.Size == 8 ? GetWindowLongPtr64(hWnd, nIndex) : GetWindowLong32(hWnd, nIndex);
        }

        public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            // In a 32-bit process IntPtr is 4 bytes, so ToInt32 loses nothing, and the int result
            // is widened back to IntPtr.
            return IntPtr.Size == 8 ? SetWindowLongPtr64(hWnd, nIndex, dwNewLong) : new IntPtr(SetWindowLong32(hWnd, nIndex, dwNewLong.ToInt32()));
        }

        /// <summary>
        /// Turns the monitors off, as the system does after the power-saving timeout; hWnd is any
        /// window of the program.
        /// </summary>
        public static void CloseMonitors(IntPtr hWnd)
        {
            // SendMessage waits until the window procedure has handled the message. An lParam of 2
            // asks for power off; 1 would mean low power and -1 on.
            SendMessage(hWnd, WM_SYSCOMMAND, (IntPtr)SC_MONITORPOWER, (IntPtr)MONITOR_OFF);
        }

        public static bool IsInternetConnected
        {
            get
            {
                int description;
                // True means only that the system reports some connection, not that any server can
                // be reached; the description flags are ignored.
                return InternetGetConnectedState(out description, 0);
            }
        }
    }
}
