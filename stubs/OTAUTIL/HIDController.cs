// Stand-in for the maker's HID library (OTAUTIL.HIDController), which cannot be had; see README,
// "stubs". It talks to virtual pedals: each file in the folder that FTSWTOOL_PEDALS names is one
// plugged-in pedal (VirtualPedal.cs), noticed within half a second when it is added or removed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using OTAUTIL.Win32;

namespace OTAUTIL
{
    public class HIDController
    {
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        const ushort VENDOR_ID = 0x07c4;
        const int WM_DEVICECHANGE = 0x0219;
        const int DBT_DEVICEARRIVAL = 0x8000;

        /// <summary>
        /// One open handle. A pedal in keyboard mode has two: its keyboard interface, which never
        /// answers, and its command interface.
        /// </summary>
        class HidHandle
        {
            public VirtualPedal pedal;
            public bool commandInterface;
            public Queue<byte[]> replies = new Queue<byte[]>();
        }

        static readonly object sync = new object();
        static readonly Dictionary<string, VirtualPedal> pedals = new Dictionary<string, VirtualPedal>();
        static readonly Dictionary<IntPtr, HidHandle> handles = new Dictionary<IntPtr, HidHandle>();
        static int lastHandle = 0x100;
        static readonly System.Threading.Timer watchTimer;

        static HIDController()
        {
            Watch(false);
            watchTimer = new System.Threading.Timer(delegate { Watch(true); }, null, 250, 250);
        }

        /// <summary>
        /// Plugs in the pedals whose files appeared and pulls out those whose files are gone.
        /// </summary>
        static void Watch(bool postArrival)
        {
            string folder = Environment.GetEnvironmentVariable("FTSWTOOL_PEDALS");
            List<string> paths = new List<string>();
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                paths.AddRange(Directory.GetFiles(folder));
            }

            bool arrived = false;
            lock (sync)
            {
                foreach (string path in new List<string>(pedals.Keys))
                {
                    if (!paths.Contains(path))
                    {
                        pedals[path].connected = false;
                        pedals.Remove(path);
                        Monitor.PulseAll(sync);
                    }
                }
                foreach (string path in paths)
                {
                    if (!pedals.ContainsKey(path))
                    {
                        VirtualPedal pedal = VirtualPedal.Connect(path);
                        if (pedal != null)
                        {
                            pedals.Add(path, pedal);
                            arrived = true;
                        }
                    }
                }
            }

            if (arrived && postArrival)
            {
                PostDeviceArrival();
            }
        }

        /// <summary>
        /// What Windows sends a window that registered for device notifications.
        /// </summary>
        static void PostDeviceArrival()
        {
            List<Form> forms = new List<Form>();
            try
            {
                foreach (Form form in Application.OpenForms)
                {
                    forms.Add(form);
                }
            }
            catch (InvalidOperationException)
            {
                return;
            }
            foreach (Form form in forms)
            {
                if (form.IsHandleCreated)
                {
                    FTSWTool.Win32API.PostMessage(form.Handle, WM_DEVICECHANGE, (IntPtr)DBT_DEVICEARRIVAL, IntPtr.Zero);
                }
            }
        }

        static IntPtr AddHandle(VirtualPedal pedal, bool commandInterface)
        {
            HidHandle hidHandle = new HidHandle();
            hidHandle.pedal = pedal;
            hidHandle.commandInterface = commandInterface;
            IntPtr hHid = new IntPtr(++lastHandle);
            handles.Add(hHid, hidHandle);
            return hHid;
        }

        public List<IntPtr> CreateHidHandleList(ushort vendorId, ushort productId)
        {
            List<IntPtr> list = new List<IntPtr>();
            if (vendorId != VENDOR_ID)
            {
                return list;
            }
            lock (sync)
            {
                foreach (VirtualPedal pedal in pedals.Values)
                {
                    if (pedal.productId != productId)
                    {
                        continue;
                    }
                    if (!pedal.oldMode)
                    {
                        list.Add(AddHandle(pedal, false));
                    }
                    list.Add(AddHandle(pedal, true));
                }
            }
            return list;
        }

        public void CloseHidHandle(IntPtr hHid)
        {
            lock (sync)
            {
                handles.Remove(hHid);
                Monitor.PulseAll(sync);
            }
        }

        /// <summary>
        /// Blocks until a reply is ready, stop is set or the pedal is pulled out.
        /// </summary>
        public int Read(IntPtr hHid, ref byte[] data, uint size, ref uint bytesRead, ref bool stop)
        {
            lock (sync)
            {
                while (true)
                {
                    HidHandle hidHandle;
                    if (!handles.TryGetValue(hHid, out hidHandle))
                    {
                        return WinError.ERROR_INVALID_HANDLE;
                    }
                    if (!hidHandle.pedal.connected)
                    {
                        return WinError.ERROR_DEVICE_NOT_CONNECTED;
                    }
                    if (hidHandle.replies.Count > 0)
                    {
                        byte[] reply = hidHandle.replies.Dequeue();
                        bytesRead = (uint)Math.Min(size, reply.Length);
                        Array.Copy(reply, data, bytesRead);
                        return WinError.ERROR_SUCCESS;
                    }
                    if (stop)
                    {
                        return WinError.ERROR_OPERATION_ABORTED;
                    }
                    Monitor.Wait(sync, 20);
                }
            }
        }

        /// <summary>
        /// Sends one report to the pedal's command interface. The keyboard interface refuses it.
        /// </summary>
        public bool Write(IntPtr hHid, ref byte[] data, uint size, Int64 timeout)
        {
            lock (sync)
            {
                HidHandle hidHandle;
                if (!handles.TryGetValue(hHid, out hidHandle) || !hidHandle.pedal.connected || !hidHandle.commandInterface)
                {
                    return false;
                }
                byte[] reply = hidHandle.pedal.Execute(data);
                if (!hidHandle.pedal.connected)
                {
                    // Switched to keyboard mode: it comes back under its new id at the next look.
                    pedals.Remove(hidHandle.pedal.path);
                    Monitor.PulseAll(sync);
                }
                if (reply != null)
                {
                    hidHandle.replies.Enqueue(reply);
                    Monitor.PulseAll(sync);
                }
                return true;
            }
        }
    }
}
