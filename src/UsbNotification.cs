/*
 * Registers a window to receive WM_DEVICECHANGE messages for device interfaces of the HID class,
 * with the GUID taken from Win32API.HidD_GetHidGuid as the filter. The public constants give the
 * message number and the arrival and removal event codes a window procedure can match. A non-zero
 * handle from RegisterUsbDeviceNotification must later be passed to
 * UnregisterUsbDeviceNotification.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace FTSWTool
{
    class UsbNotification
    {
        private static readonly string className = nameof(UsbNotification);
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_DEVICEINTERFACE = 0x05;
        public const int WM_DEVICECHANGE = 0x0219;

        private static readonly Guid GuidDevinterfaceUSBDevice = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");

        /// <summary>
        /// Sequential layout matches the Win32 DEV_BROADCAST_DEVICEINTERFACE structure. The name is
        /// an inline 256-character buffer, so it is counted in Marshal.SizeOf.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public uint dbcc_size;
            public uint dbcc_devicetype;
            public uint dbcc_reserved;
            public Guid dbcc_classguid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string dbcc_name;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter, uint Flags);

        [DllImport("user32.dll")]
        private static extern bool UnregisterDeviceNotification(IntPtr Handle);

        public static IntPtr RegisterUsbDeviceNotification(IntPtr hWindow)
        {
            string tracePrefix = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod().Name);
            DebugLog.TraceDbg(tracePrefix);

            DEV_BROADCAST_DEVICEINTERFACE devBroadcastDeviceInterface = new DEV_BROADCAST_DEVICEINTERFACE();
            Guid hidGuid = new Guid();

            // Because the filter uses the HID class GUID, notifications cover HID device
            // interfaces rather than every USB device.
            Win32API.HidD_GetHidGuid(ref hidGuid);

            devBroadcastDeviceInterface.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
            devBroadcastDeviceInterface.dbcc_reserved = 0 ;
            devBroadcastDeviceInterface.dbcc_classguid = hidGuid;
            // dbcc_size must hold the full marshalled size, including the inline name buffer; it
            // is set after the other fields.
            devBroadcastDeviceInterface.dbcc_size = (uint)Marshal.SizeOf(devBroadcastDeviceInterface);

            IntPtr devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(devBroadcastDeviceInterface));
            Marshal.StructureToPtr(devBroadcastDeviceInterface, devBroadcastDeviceInterfaceBuffer, true);

            // Flags 0 means hRecipient is a window handle. The call returns IntPtr.Zero on
            // failure; a non-zero handle is later passed to UnregisterUsbDeviceNotification.
            // The filter is only read during the call, so its buffer is freed after it.
            IntPtr hNotification = RegisterDeviceNotification(hWindow, devBroadcastDeviceInterfaceBuffer, 0);
            Marshal.FreeHGlobal(devBroadcastDeviceInterfaceBuffer);
            return hNotification;
        }

        public static void UnregisterUsbDeviceNotification(IntPtr hNotification)
        {
            string tracePrefix = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod().Name);
            DebugLog.TraceDbg(tracePrefix);

            // A zero handle, as returned by a failed registration, is logged and not passed to
            // Windows.
            if (hNotification == IntPtr.Zero)
            {
                DebugLog.TraceDbg(string.Format("{0} parameter error", tracePrefix));
                return;
            }

            // The result of the call is not checked.
            UnregisterDeviceNotification(hNotification);
        }
    }
}
