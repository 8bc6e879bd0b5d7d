/*
 * Runs a background thread that waits on a registry key and raises an event each time a value or a
 * subkey name changes. Start creates the thread only when none is running and clears the terminate
 * signal. Stop sets that signal and joins the thread, so RegChanged is not raised after Stop
 * returns. The key given to the constructor is used by the thread but is not disposed here.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace DorreTor.RegistryUtils
{
    /// <summary>
    /// Watches a registry key and its subkeys (RegNotifyChangeKeyValue on a thread of its own) and
    /// raises RegChanged, on that thread, whenever a value or subkey changes.
    /// </summary>
    public class RegistryMonitor
    {
        [DllImport("advapi32.dll")]
        private static extern int RegNotifyChangeKeyValue(SafeRegistryHandle hKey, bool bWatchSubtree, int dwNotifyFilter, SafeWaitHandle hEvent, bool fAsynchronous);

        /// <summary>
        /// Filter bits for RegNotifyChangeKeyValue: NAME reports subkeys added or deleted and
        /// LAST_SET reports changed values; the thread ORs them into 0x5.
        /// </summary>
        private const int REG_NOTIFY_CHANGE_NAME = 0x1;
        private const int REG_NOTIFY_CHANGE_LAST_SET = 0x4;

        public event EventHandler RegChanged;

        private readonly RegistryKey _key;
        private readonly ManualResetEvent _terminate = new ManualResetEvent(false);
        private Thread _thread;

        public RegistryMonitor(RegistryKey key)
        {
            this._key = key;
        }

        public void Start()
        {
            // Calling Start while the thread runs does nothing.
            if (this._thread == null)
            {
                // A previous Stop left the event set, and without Reset a restarted thread would
                // end at once.
                this._terminate.Reset();
                this._thread = new Thread(this.MonitorThread) { IsBackground = true, Name = "RegistryMonitor" };
                this._thread.Start();
            }
        }

        public void Stop()
        {
            if (this._thread != null)
            {
                this._terminate.Set();
                // Stop must not be called from a RegChanged handler: the handler runs on this
                // thread, so Join would wait for itself.
                this._thread.Join();
                this._thread = null;
            }
        }

        private void MonitorThread()
        {
            // A nonzero result from RegNotifyChangeKeyValue also ends the loop, and the thread
            // then stops without raising any event.
            using (AutoResetEvent notify = new AutoResetEvent(false))
            {
                WaitHandle[] handles = new WaitHandle[] { notify, this._terminate };
                // The notification is asked for again after each change: it fires only once.
                while (RegNotifyChangeKeyValue(this._key.Handle, true, REG_NOTIFY_CHANGE_NAME | REG_NOTIFY_CHANGE_LAST_SET, notify.SafeWaitHandle, true) == 0)
                {
                    // WaitAny returns the index of the signalled handle: 0 is a change and 1 is
                    // the terminate request.
                    if (WaitHandle.WaitAny(handles) != 0)
                    {
                        break;
                    }
                    if (this.RegChanged != null)
                    {
                        this.RegChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
    }
}
