/*
 * Reports a saved error. It reads ErrorInfomation from a temp file and closes at once when there
 * is none or no internet connection; otherwise it sends the report and closes when sending
 * completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Media.Animation;

using DorreTor.Api;
using DorreTor.Data;
using DorreTor.Module;
using System.Windows.Resources;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Microsoft.Win32;
using Marshal = System.Runtime.InteropServices.Marshal;
using SRJSON = System.Runtime.Serialization.Json;

namespace DorreTor
{
    public partial class Error : Window
    {
        public Error()
        {
            InitializeComponent();

            var info = ErrorInfomation.FromTempFile();
            if (info == null||!Win32Api.IsInternetConnected)
            {
                Close();
            }
            else
            {
                info.SendMessageAsync(new RunWorkerCompletedEventHandler((s, e) =>
                {
                    // BeginInvoke runs Close on the window's dispatcher thread, whichever thread
                    // raises the completion.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Close();
                    }));
                }));
            }
        }
    }
}
