/*
 * Drives a USB HID foot switch through 64-byte command reports and keeps its settings in a
 * Template that holds one TemplateDevice. A command goes out on the first handle in hHidList while
 * a background read thread loops on that same handle. The thread parses each reply into the
 * template, then clears waitCmdRsp, which the caller polls until a timeout. InitializeFootSwitch
 * must open the device and start the thread before any command. ResetDeviceSettings reloads the
 * serial ID, pedal shortcuts and default USB mode, WriteShortCutKey and WriteDefaultUsbMode send
 * the template back, and a disconnect posts a message to the window given at initialization.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Diagnostics;
using OTAUTIL;
using OTAUTIL.Win32;

namespace FTSWTool
{
    class FootSwitch
    {
        static readonly string className = "FootSwitch";

        /// <summary>
        /// Passed with productId to CreateHidHandleList to find the matching device handles.
        /// </summary>
        const ushort MINOZA_VENDORID = 0x07c4;

        /// <summary>
        /// Only these three names pass IsSupportedDeviceName, and GetDeviceName returns one of them
        /// only for the matching H model type.
        /// </summary>
        public static readonly string DEVICENAME_RS27H = "RS27H";
        public static readonly string DEVICENAME_RS28H = "RS28H";
        public static readonly string DEVICENAME_RS31H = "RS31H";

        /* Window message posted when the device is removed */
        const uint IPM_DEVICE_STATUS_CHANGED = 0x0403;

        /* ReportData[4] Message */
        const byte MESSAGE_NO_MESSAGE = 0x00;
        /// <summary>
        /// Values of the reply's message byte. WaitCommandResponse succeeds only on
        /// COMMAND_ACCEPTED, and ParseReadData parses a payload only for an accepted read.
        /// </summary>
        const byte MESSAGE_COMMAND_ACCEPTED = 0x01;
        const byte MESSAGE_COMMAND_IGNORED = 0x02;
        /* ReportData[0] Command */
        const byte COMMAND_READ_RECORDER_ITEM = 0xe0;
        /// <summary>
        /// Placed in byte 0 of every request report; the reply echoes the command at byte 8.
        /// </summary>
        const byte COMMAND_WRITE_RECORDER_ITEM = 0xe1;
        const byte COMMAND_RECORDER_MODE_CHANGE = 0xe2;
        const byte COMMAND_RESTORE_DEFAULT = 0xe3;
        /* ReportData[1] Item ID */
        const byte ITEMID_DEVICE_STATUS = 0x01;
        /// <summary>
        /// Sent in byte 1 of a read or write request and echoed at byte 9 of the reply, where
        /// ParseReadResponseData dispatches on it.
        /// </summary>
        const byte ITEMID_RECORDER_SERIAL_ID = 0x06;
        const byte ITEMID_SHORTCUT_KEY = 0x17;
        const byte ITEMID_DEFAULT_USB_MODE = 0x18;
        /* Write data */
        const int OFFSET_WRITE_COMMAND = 0x00;                       //  ReportData[0]
        /// <summary>
        /// Request layout: command at byte 0, item ID or mode at byte 1, and the caller's data
        /// block copied from byte 11. The block's first byte is therefore a transfer length at byte
        /// 11, and its payload starts at byte 12.
        /// </summary>
        const int OFFSET_WRITE_ITEMID = 0x01;                        //  ReportData[1]
        const int OFFSET_WRITE_TRANSFER_LENGTH = 0x0b;               //  ReportData[11]
        const int OFFSET_WRITE_DATA = 0x0c;                          //  ReportData[12]
        /* Read data */
        const int OFFSET_READ_MESSAGE = 0x04;                        //  ReportData[4]
        /// <summary>
        /// Reply layout: message at byte 4, echoed command at byte 8, echoed item ID at byte 9, and
        /// payload from byte 10.
        /// </summary>
        const int OFFSET_READ_COMMAND = 0x08;                        //  ReportData[8]
        const int OFFSET_READ_ITEMID = 0x09;                         //  ReportData[9]
        const int OFFSET_READ_DATA = 0x0A;                           //  ReportData[10]

        /* Item:Shortcut Key(COMMAND_READ_RECORDER_ITEM, COMMAND_WRITE_RECORDER_ITEM) */
        const byte ITEMDATA_SHORTCUT_KEY_TRANSFER_LENGTH = 0x00;
        /// <summary>
        /// Offsets inside the shortcut-key data block. The block is copied to report byte 11, so
        /// the pedal ID ends up at byte 12 and the six key-code slots at bytes 17 to 22.
        /// </summary>
        const byte ITEMDATA_SHORTCUT_KEY_PEDALID = 0x01;
        const byte ITEMDATA_SHORTCUT_KEY_PAGE = 0x02;
        const byte ITEMDATA_SHORTCUT_KEY_TYPE = 0x03;
        const byte ITEMDATA_SHORTCUT_KEY_MODIFIER_KEYS = 0x04;
        const byte ITEMDATA_SHORTCUT_KEY_KEY_CODE = 0x06;
        /* Item:Default USB mode(COMMAND_READ_RECORDER_ITEM, COMMAND_WRITE_RECORDER_ITEM) */
        public const byte USBMODE_HID_VENDOR = 0x08;
        public const byte USBMODE_HID_KEYBOARD = 0x10;

        /// <summary>
        /// Pedal IDs as the template uses them. For RS28H they are rotated against the device's own
        /// IDs when reading and writing shortcuts.
        /// </summary>
        public const byte FS_ID_LEFT = 0x00;
        public const byte FS_ID_RIGHT = 0x01;
        public const byte FS_ID_CENTER = 0x02;
        public const byte FS_ID_TOP = 0x03;

        /// <summary>
        /// On the keyboard page the parser keeps up to six nonzero key codes; on the consumer page
        /// it keeps two raw bytes.
        /// </summary>
        public const byte FS_PAGE_KEYBOARD = 0x07;
        public const byte FS_PAGE_CONSUMER = 0x0c;

        public const byte FS_ST_TYPE0 = 0x00;
        public const byte FS_ST_TYPE1 = 0x01;
        public const byte FS_ST_TYPE2 = 0x02;

        /// <summary>
        /// One bit per modifier key, combined with OR into a shortcut's modifierKeys byte.
        /// </summary>
        public const byte MODIFIERKEYS_LEFTCTRL = 0x01;
        public const byte MODIFIERKEYS_LEFTSHIFT = 0x02;
        public const byte MODIFIERKEYS_LEFTALT = 0x04;
        public const byte MODIFIERKEYS_LEFTGUI = 0x08;
        public const byte MODIFIERKEYS_RIGHTCTRL = 0x10;
        public const byte MODIFIERKEYS_RIGHTSHIFT = 0x20;
        public const byte MODIFIERKEYS_RIGHTALT = 0x40;
        public const byte MODIFIERKEYS_RIGHTGUI = 0x80;

        //Keyboard usage
        public const int MAX_NUMOFKEYCODE = 6;

        /// <summary>
        /// Set from footSwitchType in the constructor; it is 0 for NULL, and OpenFootSwitch
        /// searches for it.
        /// </summary>
        ushort productId;

        /// <summary>
        /// Null whenever no read thread exists, which lets StartReadThread and StopReadThread act
        /// as no-ops when called twice.
        /// </summary>
        Thread readThread = null;
        /// <summary>
        /// Command handshake flag. WriteCommandData sets it before writing, and the read thread
        /// clears it after a reply; volatile because it is written on one thread and polled on
        /// another.
        /// </summary>
        volatile bool waitCmdRsp = false;
        /// <summary>
        /// Message byte of the last reply. It is stored before waitCmdRsp is cleared, so
        /// WaitCommandResponse reads the value belonging to the reply it waited for.
        /// </summary>
        volatile byte cmdRspMsg = 0;

        HIDController hidController = new HIDController();
        /// <summary>
        /// Handles for every matching device found; only index 0 is used for commands and for the
        /// read thread. An empty list means the switch is closed.
        /// </summary>
        List<IntPtr> hHidList = new List<IntPtr>();
        /// <summary>
        /// True while no read loop should run. ReadThread checks it on each pass, and it is also
        /// passed by reference into hidController.Read.
        /// </summary>
        bool stopReadThread = true;

        /// <summary>
        /// Target window for the device-status message; it stays Zero until InitializeFootSwitch
        /// sets it.
        /// </summary>
        IntPtr hWindow = IntPtr.Zero;

        public FootSwitchType footSwitchType = FootSwitchType.NULL;

        public string deviceName = string.Empty;
        public string serialId = string.Empty;
        /// <summary>
        /// Replaced by ResetTemplate, so a reference taken earlier keeps the old settings rather
        /// than the newly read ones.
        /// </summary>
        public Template template = new Template();
        /// <summary>
        /// The single device entry of template. Reply parsing adds to it, and WriteShortCutKey and
        /// WriteDefaultUsbMode read from it.
        /// </summary>
        TemplateDevice templateDevice;

        /// <summary>
        /// Maps each model to its USB product ID; NULL or any unmatched value yields 0, which
        /// OpenFootSwitch then searches for.
        /// </summary>
        ushort GetProductId(FootSwitchType footSwitchType)
        {
            ushort productId = 0;

            if (footSwitchType == FootSwitchType.RS27_28)
            {
                productId = 0x0218;
            }
            if (footSwitchType == FootSwitchType.RS31)
            {
                productId = 0x025F;
            }
            if (footSwitchType == FootSwitchType.RS27H)
            {
                productId = 0x0292;
            }
            if (footSwitchType == FootSwitchType.RS28H)
            {
                productId = 0x0293;
            }
            if (footSwitchType == FootSwitchType.RS31H)
            {
                productId = 0x0294;
            }

            return productId;
        }

        /// <summary>
        /// Only the three H models get a name; RS27_28, RS31 and NULL yield an empty string.
        /// </summary>
        string GetDeviceName(FootSwitchType footSwitchType)
        {
            string product = string.Empty;

            if (footSwitchType == FootSwitchType.RS27H)
            {
                product = DEVICENAME_RS27H;
            }
            if (footSwitchType == FootSwitchType.RS28H)
            {
                product = DEVICENAME_RS28H;
            }
            if (footSwitchType == FootSwitchType.RS31H)
            {
                product = DEVICENAME_RS31H;
            }

            return product;
        }

        /// <summary>
        /// Builds a fresh Template with exactly one TemplateDevice and repoints templateDevice at
        /// it. The constructor calls it, so the parser always has a device entry to fill.
        /// </summary>
        void ResetTemplate()
        {
            template = new Template();

            TemplateDevice templateDevice = new TemplateDevice();
            template.deviceList.Add(templateDevice);

            this.templateDevice = templateDevice;
        }

        /// <summary>
        /// Runs on the read thread for accepted replies to a read command, and dispatches on the
        /// echoed item ID at byte 9.
        /// </summary>
        void ParseReadResponseData(byte[] data, uint dataSize)
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            if (data[OFFSET_READ_ITEMID] == ITEMID_RECORDER_SERIAL_ID)
            {
                // Byte 10 holds the string length and the text follows from byte 11. For example,
                // a length of 8 decodes bytes 11 to 18 as UTF-8.
                serialId = Encoding.UTF8.GetString(data, OFFSET_READ_DATA + 1, data[OFFSET_READ_DATA]);
                DebugLog.TraceDbg(serialId);
            }
            else if (data[OFFSET_READ_ITEMID] == ITEMID_SHORTCUT_KEY)
            {
                // Payload from byte 10: pedal ID, page, type and modifiers, then one skipped byte,
                // then key codes starting at byte 15.
                int offset = OFFSET_READ_DATA;

                TemplateButton templateButton = new TemplateButton();

                templateButton.id = data[offset];
                offset++;

                TemplateShortCut templateShortCut = new TemplateShortCut();

                templateShortCut.page = data[offset];
                offset++;

                templateShortCut.type = data[offset];
                offset++;

                templateShortCut.modifierKeys = data[offset];
                offset++;
                offset++;   //not use

                // Keyboard page: six slots are scanned and zeros are skipped, so a shortcut
                // holding two keys produces a list of two.
                if (templateShortCut.page == FS_PAGE_KEYBOARD)
                {
                    for (int i = 0; i < MAX_NUMOFKEYCODE; i++)
                    {
                        if (data[offset] != 0)
                        {
                            templateShortCut.keyCodeList.Add(data[offset]);
                        }
                        offset++;
                    }
                }
                else if (templateShortCut.page == FS_PAGE_CONSUMER)
                {
                    // Consumer page: the two bytes at 15 and 16 are kept as they are, zeros
                    // included. Any other page leaves the key-code list empty.
                    templateShortCut.keyCodeList.Add(data[offset]);
                    offset++;
                    templateShortCut.keyCodeList.Add(data[offset]);
                    offset++;
                }

                //FS_ST_TYPE2 left pedal id
                if (footSwitchType == FootSwitchType.RS28H)
                {
                    // For RS28H the device's pedal IDs are rotated into template IDs: 0 becomes 2,
                    // 1 becomes 0, and 2 becomes 1. WriteShortCutKey applies the inverse, so a
                    // read followed by a write sends each shortcut back to the pedal it came from.
                    if (templateButton.id == FS_ID_LEFT)
                    {
                        templateButton.id = FS_ID_CENTER;
                    }
                    else if (templateButton.id == FS_ID_RIGHT)
                    {
                        templateButton.id = FS_ID_LEFT;
                    }
                    else if (templateButton.id == FS_ID_CENTER)
                    {
                        templateButton.id = FS_ID_RIGHT;
                    }
                }

                // Only the shortcut contents are copied into the button's own shortCut; the
                // temporary object is not kept.
                templateButton.shortCut.CopyTemplateShortCut(templateShortCut);

                // Each reply appends a button and re-sorts the list, so the final order does not
                // depend on read order. Reading again without ResetTemplate adds a second button
                // with the same ID.
                templateDevice.buttonList.Add(templateButton);
                templateDevice.SortTemplateButtonList();
            }
            else if (data[OFFSET_READ_ITEMID] == ITEMID_DEFAULT_USB_MODE)
            {
                // The default USB mode is the single byte at offset 10.
                templateDevice.defaultUsbMode = data[OFFSET_READ_DATA];
            }
            else
            {
                //NOP
            }
        }

        /// <summary>
        /// Every completed read lands here. A report is ignored unless a command is pending and
        /// more than 9 bytes arrived, enough to reach the echoed item ID.
        /// </summary>
        void ParseReadData(byte[] data, uint dataSize)
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            if ((waitCmdRsp == true) && (dataSize > OFFSET_READ_ITEMID))
            {
                DebugLog.TraceDbg(string.Format("Received response {0,0:X2} {1,0:X2} {2,0:X2}", data[OFFSET_READ_MESSAGE], data[OFFSET_READ_COMMAND], data[OFFSET_READ_ITEMID]));

                byte message = data[OFFSET_READ_MESSAGE];

                // Only accepted replies to a read command are parsed; replies to writes, mode
                // changes or ignored commands just update cmdRspMsg.
                if ((message == MESSAGE_COMMAND_ACCEPTED) && (data[OFFSET_READ_COMMAND] == COMMAND_READ_RECORDER_ITEM))
                {
                    ParseReadResponseData(data, dataSize);
                }

                // The message is stored before the flag is cleared, because the waiting thread
                // reads cmdRspMsg as soon as it sees waitCmdRsp false.
                cmdRspMsg = message;
                waitCmdRsp = false;
            }
        }

        /// <summary>
        /// Loops on the first handle, with a fresh 256-byte buffer each pass, until stopReadThread
        /// is set or a read fails.
        /// </summary>
        void ReadThread()
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(string.Format("{0} start", subName));

            IntPtr hHid = HIDController.INVALID_HANDLE_VALUE;

            // With no handle the thread ends at once; StartReadThread has already reported success
            // by then.
            if (hHidList.Count <= 0)
            {
                DebugLog.TraceErr(string.Format("{0} No hHid", subName));
                return;
            }

            hHid = hHidList[0];

            while (stopReadThread == false)
            {
                uint readDataSize = 256;
                byte[] readData = new byte[readDataSize];
                uint bytesRead = 0;
                int ret;

                DebugLog.TraceDbg(string.Format("{0} read start", subName));
                ret = hidController.Read(hHid, ref readData, readDataSize, ref bytesRead, ref stopReadThread);

                if (ret != WinError.ERROR_SUCCESS)
                {
                    DebugLog.TraceErr(string.Format("{0} Failed to read", subName));

                    // A disconnect posts IPM_DEVICE_STATUS_CHANGED to hWindow so the window's own
                    // thread can react. Any read failure ends the loop, and the thread does not
                    // restart itself.
                    if (ret == WinError.ERROR_DEVICE_NOT_CONNECTED)
                    {
                        Win32API.PostMessage(hWindow, IPM_DEVICE_STATUS_CHANGED, IntPtr.Zero, IntPtr.Zero);
                    }

                    break;
                }
                else
                {
                    DebugLog.TraceDbg(string.Format("{0} read end, {1}", subName, bytesRead));

                    ParseReadData(readData, bytesRead);
                }
                // A 1 ms pause between reads keeps the loop from spinning.
                Thread.Sleep(1);
            }

            DebugLog.TraceDbg(string.Format("{0} end", subName));
        }

        /// <summary>
        /// Starts a thread only when none exists and always returns true. stopReadThread is cleared
        /// before Start so the new loop does not exit on its first check.
        /// </summary>
        bool StartReadThread()
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            if (readThread == null)
            {
                readThread = new Thread(new ThreadStart(ReadThread));
                stopReadThread = false;
                readThread.Start();
            }
            return true;
        }

        /// <summary>
        /// Sets the stop flag and then blocks in Join until ReadThread returns. Called from the
        /// read thread itself, Join would wait forever.
        /// </summary>
        void StopReadThread()
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            if (readThread != null)
            {
                stopReadThread = true;
                readThread.Join();
                readThread = null;
            }
        }

        /// <summary>
        /// waitCmdRsp is set before the write so a reply arriving before Write returns is still
        /// accepted by ParseReadData. The flag is reset if the write fails, so no pending state is
        /// left behind.
        /// </summary>
        bool WriteCommandData(byte[] data, uint dataSize, Int64 timeout)
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            IntPtr hHid = HIDController.INVALID_HANDLE_VALUE;

            if (hHidList.Count <= 0)
            {
                DebugLog.TraceErr(string.Format("{0} No hHid", subName));
                return false;
            }

            hHid = hHidList[0];

            waitCmdRsp = true;

            DebugLog.TraceDbg(string.Format("{0} write start", subName));
            bool ret = hidController.Write(hHid, ref data, dataSize, timeout);

            if (ret == false)
            {
                DebugLog.TraceErr(string.Format("{0} Failed to write", subName));
                waitCmdRsp = false;
                return false;
            }

            DebugLog.TraceDbg(string.Format("{0} write end", subName));
            return true;
        }

        /// <summary>
        /// Busy-polls the flag against a Stopwatch for up to timeout milliseconds. It returns true
        /// only if a reply arrived and its message was COMMAND_ACCEPTED. After a timeout the flag
        /// stays set, so a late reply is still consumed by ParseReadData.
        /// </summary>
        bool WaitCommandResponse(Int64 timeout)
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            bool received = false;

            Stopwatch sw = Stopwatch.StartNew();
            do
            {
                if (waitCmdRsp == false)
                {
                    DebugLog.TraceErr(string.Format("{0} received response", subName));
                    received = true;
                    break;
                }
            } while (sw.ElapsedMilliseconds < timeout);

            if (received == false)
            {
                DebugLog.TraceErr(string.Format("{0} timeout", subName));
                return false;
            }

            if (cmdRspMsg != MESSAGE_COMMAND_ACCEPTED)
            {
                DebugLog.TraceErr(string.Format("{0} Not accepted", subName));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a zeroed 64-byte request with the read command, item ID and optional data block,
        /// writes it, and waits 500 ms. The read thread parses the reply before clearing the flag,
        /// so on true the template already holds the result.
        /// </summary>
        bool ReadRecorderItem(byte itemId, byte[] data, uint dataSize)
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            uint size = 64;
            byte[] options = new byte[size];

            options[OFFSET_WRITE_COMMAND] = COMMAND_READ_RECORDER_ITEM;         //ReportData[0]
            options[OFFSET_WRITE_ITEMID] = itemId;                      //ReportData[1]

            if ((data != null) && (dataSize > 0) && (data.Length > 0))
            {
                // The block is copied to byte 11. Array.Copy throws if data holds fewer than
                // dataSize bytes or if dataSize exceeds the 53 bytes left in the report.
                Array.Copy(data, 0, options, OFFSET_WRITE_TRANSFER_LENGTH, dataSize);
            }

            if (WriteCommandData(options, size, 500) == false)
            {
                DebugLog.TraceErr(string.Format("{0} Failed to write command data", subName));
                return false;
            }

            if (WaitCommandResponse(500) == false)
            {
                DebugLog.TraceErr(string.Format("{0} Failed to wait command response", subName));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same request shape as ReadRecorderItem but with the write command; the reply is only
        /// checked for acceptance and its payload is not parsed.
        /// </summary>
        bool WriteRecorderItem(byte itemId, byte[] data, uint dataSize)
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            uint size = 64;
            byte[] options = new byte[size];

            options[OFFSET_WRITE_COMMAND] = COMMAND_WRITE_RECORDER_ITEM;        //ReportData[0]
            options[OFFSET_WRITE_ITEMID] = itemId;                      //ReportData[1]

            if ((data != null) && (dataSize > 0) && (data.Length > 0))
            {
                Array.Copy(data, 0, options, OFFSET_WRITE_TRANSFER_LENGTH, dataSize);
            }

            if (WriteCommandData(options, size, 500) == false)
            {
                DebugLog.TraceErr(string.Format("{0} Failed to write command data", subName));
                return false;
            }

            if (WaitCommandResponse(500) == false)
            {
                DebugLog.TraceErr(string.Format("{0} Failed to wait command response", subName));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Puts the mode in byte 1 and returns once the report is written. No response is awaited,
        /// so waitCmdRsp stays set until some reply arrives.
        /// </summary>
        bool RecorderModeChange(byte mode)
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            uint size = 64;
            byte[] options = new byte[size];

            options[OFFSET_WRITE_COMMAND] = COMMAND_RECORDER_MODE_CHANGE;     //ReportData[0]
            options[OFFSET_WRITE_ITEMID] = mode;                      //ReportData[1]

            if (WriteCommandData(options, size, 500) == false)
            {
                DebugLog.TraceErr(string.Format("{0} Failed to write command data", subName));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends the restore command with every other byte zero and waits for acceptance. The
        /// template is not reloaded, so ResetDeviceSettings is needed to see the restored values.
        /// </summary>
        bool RestoreDefault()
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            uint size = 64;
            byte[] options = new byte[size];

            options[OFFSET_WRITE_COMMAND] = COMMAND_RESTORE_DEFAULT;      //ReportData[0]

            if (WriteCommandData(options, size, 500) == false)
            {
                DebugLog.TraceErr(string.Format("{0} Failed to write command data", subName));
                return false;
            }

            if (WaitCommandResponse(500) == false)
            {
                DebugLog.TraceErr(string.Format("{0} Failed to wait command response", subName));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Data block [1, pedalId] puts transfer length 1 at report byte 11 and the pedal ID at
        /// byte 12. The ID is sent without RS28H rotation; only the reply's ID is rotated.
        /// </summary>
        bool ReadShortCutKey(byte pedalId)
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            byte[] data = new byte[2];

            data[ITEMDATA_SHORTCUT_KEY_TRANSFER_LENGTH] = 0x01;
            data[ITEMDATA_SHORTCUT_KEY_PEDALID] = pedalId;

            return ReadRecorderItem(ITEMID_SHORTCUT_KEY, data, (uint)data.Length);
        }

        /// <summary>
        /// Finds the template button with this ID. If none exists it returns false without sending
        /// anything, so the template must already contain every pedal being written.
        /// </summary>
        bool WriteShortCutKey(byte pedalId)
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            TemplateButton templateButton = null;

            for (int i = 0; i < templateDevice.buttonList.Count; i++)
            {
                if (templateDevice.buttonList[i].id == pedalId)
                {
                    templateButton = templateDevice.buttonList[i];
                    break;
                }
            }

            if (templateButton == null)
            {
                DebugLog.TraceErr(string.Format("{0} Invalid pedal id {1}", subName, pedalId));
                return false;
            }

            //FS_ST_TYPE2 left pedal id
            if (footSwitchType == FootSwitchType.RS28H)
            {
                // Inverse of the rotation in ParseReadResponseData for RS28H: template 0 goes to
                // device 1, 1 to 2, and 2 to 0.
                if (pedalId == FS_ID_LEFT)
                {
                    pedalId = FS_ID_RIGHT;
                }
                else if (pedalId == FS_ID_RIGHT)
                {
                    pedalId = FS_ID_CENTER;
                }
                else if (pedalId == FS_ID_CENTER)
                {
                    pedalId = FS_ID_LEFT;
                }
            }

            // Size is 6 + 6 = 12 bytes, so the transfer length byte is 11. Byte 5 stays zero,
            // matching the byte the parser skips.
            uint size = ITEMDATA_SHORTCUT_KEY_KEY_CODE + MAX_NUMOFKEYCODE;
            byte[] data = new byte[size];

            data[ITEMDATA_SHORTCUT_KEY_TRANSFER_LENGTH] = (byte)(size - 1);
            data[ITEMDATA_SHORTCUT_KEY_PEDALID] = pedalId;
            data[ITEMDATA_SHORTCUT_KEY_PAGE] = templateButton.shortCut.page;
            data[ITEMDATA_SHORTCUT_KEY_TYPE] = templateButton.shortCut.type;
            data[ITEMDATA_SHORTCUT_KEY_MODIFIER_KEYS] = templateButton.shortCut.modifierKeys;

            int offset = ITEMDATA_SHORTCUT_KEY_KEY_CODE;

            // Slots beyond the list's count stay zero, and any key codes past the sixth are
            // dropped.
            for (int i = 0; i < MAX_NUMOFKEYCODE; i++)
            {
                if (i < templateButton.shortCut.keyCodeList.Count)
                {
                    data[offset] = templateButton.shortCut.keyCodeList[i];
                }
                offset++;
            }

            return WriteRecorderItem(ITEMID_SHORTCUT_KEY, data, size);
        }

        /// <summary>
        /// Only derives the product ID and name and starts an empty template; the device is not
        /// touched until InitializeFootSwitch or OpenFootSwitch.
        /// </summary>
        public FootSwitch(FootSwitchType footSwitchType)
        {
            this.footSwitchType = footSwitchType;
            productId = GetProductId(footSwitchType);
            deviceName = GetDeviceName(footSwitchType);
            ResetTemplate();
        }

        /// <summary>
        /// Opens the handles, then stores hWindow before the thread starts so a disconnect seen by
        /// the new thread has a target. If the thread cannot start, the handles are closed again.
        /// </summary>
        public bool InitializeFootSwitch(IntPtr hWindow)
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            if (OpenFootSwitch() == false)
            {
                DebugLog.TraceErr(string.Format("{0} Failed to open foot switch", subName));
                return false;
            }
            this.hWindow = hWindow;

            if (StartReadThread() == false)
            {
                DebugLog.TraceErr(string.Format("{0} Failed to start read thread", subName));

                CloseFootSwitch();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true without searching if handles are already open. Otherwise it keeps every
        /// handle matching the vendor and product ID; if none match, the list is left unchanged and
        /// false is returned.
        /// </summary>
        public bool OpenFootSwitch()
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            if (hHidList.Count > 0)
            {
                return true;
            }

            List<IntPtr> readHidList = hidController.CreateHidHandleList(MINOZA_VENDORID, productId);
            if ((readHidList == null) || (readHidList.Count <= 0))
            {
                DebugLog.TraceErr(string.Format("{0} Failed to create HID handle", subName));
                return false;
            }

            hHidList = readHidList;
            return true;
        }

        /// <summary>
        /// Joins the read thread before closing the handles, so it is no longer reading from one
        /// that is about to close. Does nothing when no handle is open.
        /// </summary>
        public void CloseFootSwitch()
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            if (hHidList.Count <= 0)
            {
                return;
            }

            StopReadThread();

            foreach (IntPtr hHid in hHidList)
            {
                hidController.CloseHidHandle(hHid);
            }
            hHidList.Clear();
        }

        /// <summary>
        /// Closes handle 0 and, if another remains, restarts the read thread on it; subsequent
        /// commands then go to that next device.
        /// </summary>
        public void RemoveFirstHidHandle()
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            if (hHidList.Count <= 0)
            {
                return;
            }

            StopReadThread();

            hidController.CloseHidHandle(hHidList[0]);
            hHidList.RemoveAt(0);

            if (hHidList.Count > 0)
            {
                StartReadThread();
            }
        }

        /// <summary>
        /// Keeps only the first handle. The read thread is left running because it uses index 0
        /// alone.
        /// </summary>
        public void RemoveOtherHidHandle()
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            while (hHidList.Count > 1)
            {
                hidController.CloseHidHandle(hHidList[1]);
                hHidList.RemoveAt(1);
            }
        }

        public int GetHidListCount()
        {
            return hHidList.Count;
        }

        /// <summary>
        /// Sends no data block; on success serialId holds the decoded text.
        /// </summary>
        public bool ReadRecorderSerialId()
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            return ReadRecorderItem(ITEMID_RECORDER_SERIAL_ID, null, 0);
        }

        /// <summary>
        /// Reads left, right and center, plus top only for RS31H, stopping at the first failure.
        /// Each accepted reply adds one button to templateDevice.
        /// </summary>
        public bool ReadShortCutKey()
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            byte pedalId = FS_ID_LEFT;
            if (ReadShortCutKey(pedalId) == false)
            {
                DebugLog.TraceErr(string.Format("{0} Failed to read SHORTCUT KEY {1}", subName, pedalId));
                return false;
            }

            pedalId = FS_ID_RIGHT;
            if (ReadShortCutKey(pedalId) == false)
            {
                DebugLog.TraceErr(string.Format("{0} Failed to read SHORTCUT KEY {1}", subName, pedalId));
                return false;
            }

            pedalId = FS_ID_CENTER;
            if (ReadShortCutKey(pedalId) == false)
            {
                DebugLog.TraceErr(string.Format("{0} Failed to read SHORTCUT KEY {1}", subName, pedalId));
                return false;
            }

            pedalId = FS_ID_TOP;
            if (footSwitchType == FootSwitchType.RS31H)
            {
                if (ReadShortCutKey(pedalId) == false)
                {
                    DebugLog.TraceErr(string.Format("{0} Failed to read SHORTCUT KEY {1}", subName, pedalId));
                    return false;
                }
            }

            return true;
        }

        public bool ReadDefaultUsbMode()
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            return ReadRecorderItem(ITEMID_DEFAULT_USB_MODE, null, 0);
        }

        /// <summary>
        /// Writes the pedals in the same order as the read, stopping at the first failure. For
        /// RS31H the template must also contain a top pedal.
        /// </summary>
        public bool WriteShortCutKey()
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            byte pedalId = FS_ID_LEFT;
            if (WriteShortCutKey(pedalId) == false)
            {
                DebugLog.TraceErr(string.Format("{0} Failed to write SHORTCUT KEY {1}", subName, pedalId));
                return false;
            }

            pedalId = FS_ID_RIGHT;
            if (WriteShortCutKey(pedalId) == false)
            {
                DebugLog.TraceErr(string.Format("{0} Failed to write SHORTCUT KEY {1}", subName, pedalId));
                return false;
            }

            pedalId = FS_ID_CENTER;
            if (WriteShortCutKey(pedalId) == false)
            {
                DebugLog.TraceErr(string.Format("{0} Failed to write SHORTCUT KEY {1}", subName, pedalId));
                return false;
            }

            pedalId = FS_ID_TOP;
            if (footSwitchType == FootSwitchType.RS31H)
            {
                if (WriteShortCutKey(pedalId) == false)
                {
                    DebugLog.TraceErr(string.Format("{0} Failed to write SHORTCUT KEY {1}", subName, pedalId));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Data block [1, mode] gives transfer length 1 at report byte 11 and the mode at byte 12.
        /// </summary>
        public bool WriteDefaultUsbMode()
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            byte[] data = new byte[2];

            data[0] = 0x01;
            data[1] = templateDevice.defaultUsbMode;

            return WriteRecorderItem(ITEMID_DEFAULT_USB_MODE, data, (uint)data.Length);
        }

        public bool SetHidKeyboardMode()
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            // The combined value is 0x08 | 0x10 = 0x18.
            return RecorderModeChange(USBMODE_HID_VENDOR | USBMODE_HID_KEYBOARD);
        }

        public bool RestoreDefaultSettings()
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            return RestoreDefault();
        }

        /// <summary>
        /// Clears the template and serialId, names the device, then reads serial ID, shortcuts and
        /// USB mode in that order. On the first failure it returns false and leaves the template
        /// partly filled.
        /// </summary>
        public bool ResetDeviceSettings()
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            ResetTemplate();
            serialId = string.Empty;
            templateDevice.name = deviceName;

            if (ReadRecorderSerialId() == false)
            {
                DebugLog.TraceErr(string.Format("{0} Failed to read RECORDER SERIAL ID", subName));
                return false;
            }

            if (ReadShortCutKey() == false)
            {
                DebugLog.TraceErr(string.Format("{0} Failed to read SHORTCUT KEY", subName));
                return false;
            }

            if (ReadDefaultUsbMode() == false)
            {
                DebugLog.TraceErr(string.Format("{0} Failed to read DEFAULT USB MODE", subName));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Exact, case-sensitive comparison against the three H model names; null or any other
        /// string yields false.
        /// </summary>
        public static bool IsSupportedDeviceName(string deviceName)
        {
            if ((deviceName != DEVICENAME_RS27H) &&
                (deviceName != DEVICENAME_RS28H) &&
                (deviceName != DEVICENAME_RS31H))
            {
                return false;
            }

            return true;
        }
    }
}
