/*
 * A WPF popup that, when a text box inside it is about to get keyboard focus, makes the popup's
 * own window the active window so that typing reaches it.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace DorreTor.Controls
{
    public class HdtPopup:Popup
    {
        static HdtPopup()
        {
            // Registered with handledEventsToo set to true, so the handler still runs after
            // another handler has marked the event handled.
            EventManager.RegisterClassHandler(typeof(HdtPopup), PreviewGotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(OnPreviewGotKeyboardFocus), true);
        }

        private static void OnPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.NewFocus is TextBoxBase)
            {
                if (PresentationSource.FromVisual((Visual)e.NewFocus) is HwndSource)
                {
                    SetActiveWindow(((HwndSource)PresentationSource.FromVisual((Visual)e.NewFocus)).Handle);
                }
            }
        }

        [DllImport("user32.dll")]
        private static extern System.IntPtr SetActiveWindow(System.IntPtr hWnd);
    }
}
