/*
 * Builds one fixed table of keys at class load and looks entries up by Keys value, scan code,
 * keyboard-page usage or consumer-page usage. Each lookup returns the first match in insertion
 * order, or null. Entries go mostly in rising usage order, then come the keypad's Num Lock-off
 * twins, the modifiers and the consumer keys. That order decides which entry wins when a Keys
 * value or usage repeats. GetKeyName falls back to the enum name for keys the table lacks.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace FTSWTool
{
    /// <summary>
    /// The keys a pedal can send, with their HID usages and display names. Scan codes are PC set 1
    /// codes, with 0xE000 added for the extended (E0) keys.
    /// </summary>
    class ShortCutKeyList
    {
        /// <summary>
        /// Built once when the class is first used. Add and AddConsumer are called only from the
        /// constructor, so the table does not change afterwards.
        /// </summary>
        private static ShortCutKeyList instance = new ShortCutKeyList();

        /// <summary>
        /// Insertion order matters, because every lookup walks the list from the start and stops at
        /// the first match.
        /// </summary>
        List<KeyInfo> keyInfoList = new List<KeyInfo>();

        /// <summary>
        /// Makes a keyboard-page entry. Scan code 0 means the Keys value alone identifies the key,
        /// and GetKeyInfo(uint) skips such entries.
        /// </summary>
        void Add(Keys winKey, uint scanCode, byte usageId, string name)
        {
            KeyInfo keyInfo = new KeyInfo();
            keyInfo.winKey = winKey;
            keyInfo.scanCode = scanCode;
            keyInfo.usagePage = KeyInfo.HID_USAGE_PAGE_KEYBOARD;
            keyInfo.usageIds.Add(usageId);
            keyInfo.name = name;
            keyInfoList.Add(keyInfo);
        }

        /// <summary>
        /// Makes a consumer-page entry with no scan code. The 16-bit usage is split low byte first,
        /// so 0xE9 becomes the bytes 0xE9 and 0x00.
        /// </summary>
        void AddConsumer(Keys winKey, short usageId, string name)
        {
            KeyInfo keyInfo = new KeyInfo();
            keyInfo.winKey = winKey;
            keyInfo.usagePage = KeyInfo.HID_USAGE_PAGE_CONSUMER;
            keyInfo.usageIds.Add((byte)(usageId & 0xFF));
            keyInfo.usageIds.Add((byte)(usageId >> 8));
            keyInfo.name = name;
            keyInfoList.Add(keyInfo);
        }

        private ShortCutKeyList()
        {
            // Letters start at usage 0x04, so i=25 gives Z at 0x1D.
            for (int i = 0; i < 26; i++)
            {
                Add(Keys.A + i, 0, (byte)(0x04 + i), ((char)('A' + i)).ToString());
            }
            // Digits 1-9 take 0x1E-0x26 (i=1 gives 0x1E), and 0 follows at 0x27, because HID puts
            // 0 after 9.
            for (int i = 1; i <= 9; i++)
            {
                Add(Keys.D0 + i, 0, (byte)(0x1D + i), i.ToString());
            }
            Add(Keys.D0, 0, 0x27, "0");
            // Main Enter carries scan code 0x1C so it can be told apart from keypad Enter
            // (0xE01C), which shares Keys.Return.
            Add(Keys.Return, 0x1C, 0x28, "Enter");
            Add(Keys.Escape, 0, 0x29, "Esc");
            Add(Keys.Back, 0, 0x2A, "Backspace");
            Add(Keys.Tab, 0, 0x2B, "Tab");
            Add(Keys.Space, 0, 0x2C, "Space");
            Add(Keys.OemMinus, 0, 0x2D, "-");
            Add(Keys.Oemplus, 0, 0x2E, "=");
            Add(Keys.OemOpenBrackets, 0, 0x2F, "[");
            Add(Keys.OemCloseBrackets, 0, 0x30, "]");
            Add(Keys.OemPipe, 0, 0x31, "\\");
            Add(Keys.OemSemicolon, 0, 0x33, ";");
            Add(Keys.OemQuotes, 0, 0x34, "'");
            Add(Keys.Oemtilde, 0, 0x35, "`");
            Add(Keys.Oemcomma, 0, 0x36, ",");
            Add(Keys.OemPeriod, 0, 0x37, ".");
            Add(Keys.OemQuestion, 0, 0x38, "/");
            Add(Keys.CapsLock, 0, 0x39, "Caps Lock");
            // F1-F12: i=11 gives usage 0x45 and the name F12.
            for (int i = 0; i < 12; i++)
            {
                Add(Keys.F1 + i, 0, (byte)(0x3A + i), "F" + (i + 1));
            }
            Add(Keys.PrintScreen, 0, 0x46, "Print Screen");
            Add(Keys.Scroll, 0, 0x47, "Scroll Lock");
            Add(Keys.Pause, 0, 0x48, "Pause");
            // The navigation block carries E0 scan codes because the keypad twins below share
            // these Keys values.
            Add(Keys.Insert, 0xE052, 0x49, "Insert");
            Add(Keys.Home, 0xE047, 0x4A, "Home");
            Add(Keys.PageUp, 0xE049, 0x4B, "Page Up");
            Add(Keys.Delete, 0xE053, 0x4C, "Delete");
            Add(Keys.End, 0xE04F, 0x4D, "End");
            Add(Keys.PageDown, 0xE051, 0x4E, "Page Down");
            Add(Keys.Right, 0xE04D, 0x4F, "Right");
            Add(Keys.Left, 0xE04B, 0x50, "Left");
            Add(Keys.Down, 0xE050, 0x51, "Down");
            Add(Keys.Up, 0xE048, 0x52, "Up");
            Add(Keys.NumLock, 0, 0x53, "Num Lock");
            Add(Keys.Divide, 0, 0x54, "Num /");
            Add(Keys.Multiply, 0, 0x55, "Num *");
            Add(Keys.Subtract, 0, 0x56, "Num -");
            Add(Keys.Add, 0, 0x57, "Num +");
            // Keypad digits: Num 1 is at 0x59 and Num 9 at 0x61, with Num 0 after them at 0x62.
            for (int i = 1; i <= 9; i++)
            {
                Add(Keys.NumPad0 + i, 0, (byte)(0x58 + i), "Num " + i);
            }
            Add(Keys.NumPad0, 0, 0x62, "Num 0");
            Add(Keys.Decimal, 0, 0x63, "Num .");
            // Keypad keys with Num Lock off share their Keys value with the keys above and are
            // told apart by the scan code. Their names are those of the keypad entries above.
            Add(Keys.Return, 0xE01C, 0x58, "Enter");
            Add(Keys.End, 0x4F, 0x59, "End");
            Add(Keys.Down, 0x50, 0x5A, "Down");
            Add(Keys.PageDown, 0x51, 0x5B, "Page Down");
            Add(Keys.Left, 0x4B, 0x5C, "Left");
            Add(Keys.Right, 0x4D, 0x5E, "Right");
            Add(Keys.Home, 0x47, 0x5F, "Home");
            Add(Keys.Up, 0x48, 0x60, "Up");
            Add(Keys.PageUp, 0x49, 0x61, "Page Up");
            Add(Keys.Insert, 0x52, 0x62, "Insert");
            Add(Keys.Delete, 0x53, 0x63, "Delete");
            // OemBackslash is the HID non-US backslash key at 0x64. It is separate from OemPipe at
            // 0x31, though both display as a backslash.
            Add(Keys.OemBackslash, 0, 0x64, "\\");
            Add(Keys.Apps, 0, 0x65, "Application");
            // F13-F24 start at 0x68; i=11 gives 0x73 and the name F24.
            for (int i = 0; i < 12; i++)
            {
                Add(Keys.F13 + i, 0, (byte)(0x68 + i), "F" + (i + 13));
            }
            // Modifiers use 0xE0-0xE7. KeyboardHook reports left and right modifiers as separate
            // Keys values, so each side matches its own entry.
            Add(Keys.LControlKey, 0, 0xE0, "Left Ctrl");
            Add(Keys.LShiftKey, 0, 0xE1, "Left Shift");
            Add(Keys.LMenu, 0, 0xE2, "Left Alt");
            Add(Keys.LWin, 0, 0xE3, "Left Windows");
            Add(Keys.RControlKey, 0, 0xE4, "Right Ctrl");
            Add(Keys.RShiftKey, 0, 0xE5, "Right Shift");
            Add(Keys.RMenu, 0, 0xE6, "Right Alt");
            Add(Keys.RWin, 0, 0xE7, "Right Windows");
            // Consumer keys have no scan code, so GetKeyInfo(uint) never returns them.
            // KeyboardHook turns their scan codes into these Keys values first.
            AddConsumer(Keys.VolumeUp, 0xE9, "Volume Up");
            AddConsumer(Keys.VolumeDown, 0xEA, "Volume Down");
            AddConsumer(Keys.VolumeMute, 0xE2, "Mute");
            AddConsumer(Keys.MediaPlayPause, 0xCD, "Play/Pause");
            AddConsumer(Keys.MediaNextTrack, 0xB5, "Next Track");
            AddConsumer(Keys.MediaPreviousTrack, 0xB6, "Previous Track");
            AddConsumer(Keys.MediaStop, 0xB7, "Stop");
        }

        public static ShortCutKeyList GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// The first entry for the key. Where several keys share the Keys value, the entry carries
        /// a scan code and the caller looks the key up again by it.
        /// </summary>
        public KeyInfo GetKeyInfo(Keys winKey)
        {
            // Example: Keys.End returns the navigation End (0xE04F), never the keypad twin at
            // 0x4F, which can only be reached through GetKeyInfo(uint).
            foreach (KeyInfo keyInfo in keyInfoList)
            {
                if (keyInfo.winKey == winKey)
                {
                    return keyInfo;
                }
            }
            return null;
        }

        public KeyInfo GetKeyInfo(uint scanCode)
        {
            foreach (KeyInfo keyInfo in keyInfoList)
            {
                // Zero is excluded, so entries added without a scan code never match a zero input.
                if (keyInfo.scanCode != 0 && keyInfo.scanCode == scanCode)
                {
                    return keyInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Keyboard page usage.
        /// </summary>
        public KeyInfo GetKeyInfo(byte usageId)
        {
            foreach (KeyInfo keyInfo in keyInfoList)
            {
                // Keyboard entries hold a single usage byte. For 0x59 this returns Num 1, which
                // comes before the keypad End that also uses 0x59.
                if (keyInfo.usagePage == KeyInfo.HID_USAGE_PAGE_KEYBOARD && keyInfo.usageIds[0] == usageId)
                {
                    return keyInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Consumer page usage.
        /// </summary>
        public KeyInfo GetKeyInfo(short usageId)
        {
            foreach (KeyInfo keyInfo in keyInfoList)
            {
                // Rebuilds the 16-bit usage from its two bytes, low first. For example, 0xE2
                // matches Mute and not Left Alt, because Left Alt is on the keyboard page.
                if (keyInfo.usagePage == KeyInfo.HID_USAGE_PAGE_CONSUMER
                 && (keyInfo.usageIds[0] | keyInfo.usageIds[1] << 8) == usageId)
                {
                    return keyInfo;
                }
            }
            return null;
        }

        public string GetKeyName(Keys winKey)
        {
            KeyInfo keyInfo = GetKeyInfo(winKey);
            if (keyInfo == null)
            {
                // Keys missing from the table fall back to the enum name, so Keys.BrowserBack
                // gives "BrowserBack".
                return winKey.ToString();
            }
            return keyInfo.name;
        }
    }
}
