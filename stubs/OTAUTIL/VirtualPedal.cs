// Part of the stand-in for the maker's HID library (see HIDController.cs): one virtual pedal, kept
// in a plain text file that every accepted write rewrites. Example:
//   RS31H
//   old-mode                     (only while it still answers under the old id)
//   serial 12345678
//   usb-mode 0x18
//   pedal 0 page 0x07 type 0x01 modifier 0x03 keys 0x04
// The pedal ids are the device's own. A file with only the model gets factory settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace OTAUTIL
{
    class VirtualPedal
    {
        const byte MESSAGE_COMMAND_ACCEPTED = 0x01;
        const byte MESSAGE_COMMAND_IGNORED = 0x02;
        const byte COMMAND_READ_RECORDER_ITEM = 0xe0;
        const byte COMMAND_WRITE_RECORDER_ITEM = 0xe1;
        const byte COMMAND_RECORDER_MODE_CHANGE = 0xe2;
        const byte COMMAND_RESTORE_DEFAULT = 0xe3;
        const byte ITEMID_RECORDER_SERIAL_ID = 0x06;
        const byte ITEMID_SHORTCUT_KEY = 0x17;
        const byte ITEMID_DEFAULT_USB_MODE = 0x18;
        const byte USBMODE_HID_KEYBOARD = 0x10;
        const byte FACTORY_USB_MODE = 0x18;
        const byte FACTORY_TYPE = 0x01;
        const byte PAGE_KEYBOARD = 0x07;
        const int NUMOFKEYCODE = 6;
        const string OLD_MODE = "old-mode";

        public string path;
        public bool connected = true;
        public bool oldMode;
        public ushort productId;

        string model = string.Empty;
        string serial = string.Empty;
        byte usbMode = FACTORY_USB_MODE;
        /// <summary>
        /// Per pedal: page, type, modifier byte, then the key codes.
        /// </summary>
        byte[][] shortCuts;

        static ushort GetProductId(string model, bool oldMode)
        {
            if (model == "RS27H")
            {
                return oldMode ? (ushort)0x0218 : (ushort)0x0292;
            }
            if (model == "RS28H")
            {
                return oldMode ? (ushort)0x0218 : (ushort)0x0293;
            }
            if (model == "RS31H")
            {
                return oldMode ? (ushort)0x025F : (ushort)0x0294;
            }
            return 0;
        }

        static byte ParseByte(string text)
        {
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return Convert.ToByte(text.Substring(2), 16);
            }
            return Byte.Parse(text);
        }

        /// <summary>
        /// Null while the file cannot be read or names no model.
        /// </summary>
        public static VirtualPedal Connect(string path)
        {
            VirtualPedal pedal = new VirtualPedal();
            pedal.path = path;
            if (!pedal.Load())
            {
                return null;
            }
            pedal.productId = GetProductId(pedal.model, pedal.oldMode);
            return pedal;
        }

        void RestoreDefault()
        {
            usbMode = FACTORY_USB_MODE;
            shortCuts = new byte[model == "RS31H" ? 4 : 3][];
            for (int i = 0; i < shortCuts.Length; i++)
            {
                shortCuts[i] = new byte[3 + NUMOFKEYCODE];
                shortCuts[i][0] = PAGE_KEYBOARD;
                shortCuts[i][1] = FACTORY_TYPE;
            }
        }

        /// <summary>
        /// The file is the pedal's memory, so it is read again before each command: an edit by
        /// hand is what the next read sees.
        /// </summary>
        bool Load()
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }

            model = string.Empty;
            oldMode = false;
            serial = Path.GetFileNameWithoutExtension(path);
            try
            {
                foreach (string line in lines)
                {
                    string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0)
                    {
                        continue;
                    }
                    if (model.Length == 0)
                    {
                        model = words[0];
                        RestoreDefault();
                    }
                    else if (words[0] == OLD_MODE)
                    {
                        oldMode = true;
                    }
                    else if (words[0] == "serial" && words.Length > 1)
                    {
                        serial = words[1];
                    }
                    else if (words[0] == "usb-mode" && words.Length > 1)
                    {
                        usbMode = ParseByte(words[1]);
                    }
                    else if (words[0] == "pedal" && words.Length >= 8)
                    {
                        int id = ParseByte(words[1]);
                        if (id >= shortCuts.Length)
                        {
                            continue;
                        }
                        byte[] shortCut = new byte[3 + NUMOFKEYCODE];
                        shortCut[0] = ParseByte(words[3]);
                        shortCut[1] = ParseByte(words[5]);
                        shortCut[2] = ParseByte(words[7]);
                        for (int i = 9; i < words.Length && i - 9 < NUMOFKEYCODE; i++)
                        {
                            shortCut[3 + i - 9] = ParseByte(words[i]);
                        }
                        shortCuts[id] = shortCut;
                    }
                }
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
            return GetProductId(model, false) != 0;
        }

        void Save()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine(model);
            if (oldMode)
            {
                text.AppendLine(OLD_MODE);
            }
            text.AppendLine("serial " + serial);
            text.AppendLine(string.Format("usb-mode 0x{0:X2}", usbMode));
            for (int id = 0; id < shortCuts.Length; id++)
            {
                byte[] shortCut = shortCuts[id];
                text.Append(string.Format("pedal {0} page 0x{1:X2} type 0x{2:X2} modifier 0x{3:X2} keys", id, shortCut[0], shortCut[1], shortCut[2]));
                for (int i = 3; i < shortCut.Length; i++)
                {
                    if (shortCut[i] != 0 || (shortCut[0] != PAGE_KEYBOARD && i < 5))
                    {
                        text.Append(string.Format(" 0x{0:X2}", shortCut[i]));
                    }
                }
                text.AppendLine();
            }
            File.WriteAllText(path, text.ToString());
        }

        /// <summary>
        /// Carries out one 64-byte report: command at [0], item at [1], transfer length at [11],
        /// data from [12]. The reply has the message at [4], command at [8], item at [9] and data
        /// from [10]. A mode change has no reply.
        /// </summary>
        public byte[] Execute(byte[] report)
        {
            byte[] reply = new byte[64];
            reply[4] = MESSAGE_COMMAND_IGNORED;
            reply[8] = report[0];
            reply[9] = report[1];

            if (!Load())
            {
                return reply;
            }

            if (report[0] == COMMAND_READ_RECORDER_ITEM)
            {
                if (report[1] == ITEMID_RECORDER_SERIAL_ID)
                {
                    byte[] serialBytes = Encoding.UTF8.GetBytes(serial);
                    reply[10] = (byte)Math.Min(serialBytes.Length, reply.Length - 11);
                    Array.Copy(serialBytes, 0, reply, 11, reply[10]);
                    reply[4] = MESSAGE_COMMAND_ACCEPTED;
                }
                else if (report[1] == ITEMID_SHORTCUT_KEY && report[12] < shortCuts.Length)
                {
                    byte[] shortCut = shortCuts[report[12]];
                    reply[10] = report[12];
                    Array.Copy(shortCut, 0, reply, 11, 3);
                    Array.Copy(shortCut, 3, reply, 15, NUMOFKEYCODE);
                    reply[4] = MESSAGE_COMMAND_ACCEPTED;
                }
                else if (report[1] == ITEMID_DEFAULT_USB_MODE)
                {
                    reply[10] = usbMode;
                    reply[4] = MESSAGE_COMMAND_ACCEPTED;
                }
            }
            else if (report[0] == COMMAND_WRITE_RECORDER_ITEM)
            {
                if (report[1] == ITEMID_SHORTCUT_KEY && report[12] < shortCuts.Length)
                {
                    byte[] shortCut = new byte[3 + NUMOFKEYCODE];
                    Array.Copy(report, 13, shortCut, 0, 3);
                    Array.Copy(report, 17, shortCut, 3, NUMOFKEYCODE);
                    shortCuts[report[12]] = shortCut;
                    reply[4] = MESSAGE_COMMAND_ACCEPTED;
                }
                else if (report[1] == ITEMID_DEFAULT_USB_MODE)
                {
                    usbMode = report[12];
                    reply[4] = MESSAGE_COMMAND_ACCEPTED;
                }
            }
            else if (report[0] == COMMAND_RESTORE_DEFAULT)
            {
                RestoreDefault();
                reply[4] = MESSAGE_COMMAND_ACCEPTED;
            }
            else if (report[0] == COMMAND_RECORDER_MODE_CHANGE)
            {
                // Switched to keyboard mode, the pedal drops off and comes back under its new id.
                if (oldMode && (report[1] & USBMODE_HID_KEYBOARD) != 0)
                {
                    oldMode = false;
                    Save();
                    connected = false;
                }
                return null;
            }

            if (reply[4] == MESSAGE_COMMAND_ACCEPTED && report[0] != COMMAND_READ_RECORDER_ITEM)
            {
                Save();
            }
            return reply;
        }
    }
}
