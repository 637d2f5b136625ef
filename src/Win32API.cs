using System;
using System.Windows.Forms;

namespace FTSWTool
{
    /// <summary>
    /// The Windows calls the program makes, written in managed code so that they also run under
    /// Mono.
    /// </summary>
    static class Win32API
    {
        /// <summary>
        /// Device interface class GUID of HID devices.
        /// </summary>
        static readonly Guid HidGuid = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030");

        public static void HidD_GetHidGuid(ref Guid hidGuid)
        {
            hidGuid = HidGuid;
        }

        /// <summary>
        /// Queues the message for the window's WndProc on the window's own thread and returns at
        /// once. False when no window has that handle.
        /// </summary>
        public static bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null || control.IsDisposed)
            {
                DebugLog.TraceErr(string.Format("(Win32API:PostMessage) No window 0x{0:X}", hWnd.ToInt64()));
                return false;
            }

            Message m = Message.Create(hWnd, (int)msg, wParam, lParam);
            try
            {
                control.BeginInvoke(new MethodInvoker(delegate { control.WindowTarget.OnMessage(ref m); }));
            }
            catch (InvalidOperationException e)
            {
                DebugLog.TraceErr(string.Format("(Win32API:PostMessage) {0}", e.Message));
                return false;
            }
            return true;
        }
    }
}
