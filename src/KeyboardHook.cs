using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace FTSWTool
{
    /// <summary>
    /// While installed, takes every key press and release of the program before any control or
    /// menu sees it, and posts it to the window as WM_KEYBOARDHOOK_KEYDOWN / _KEYUP with LParam the
    /// key (left and right modifiers apart) and WParam the scan code in ShortCutKeyList's form.
    /// </summary>
    class KeyboardHook : IMessageFilter
    {
        static readonly string className = "KeyboardHook";

        const int WM_KEYDOWN = 0x0100;
        const int WM_KEYUP = 0x0101;
        const int WM_SYSKEYDOWN = 0x0104;
        const int WM_SYSKEYUP = 0x0105;
        const uint WM_KEYBOARDHOOK_KEYDOWN = 0x0401;
        const uint WM_KEYBOARDHOOK_KEYUP = 0x0402;

        const uint SCANCODE_EXTENDED = 0xE000;
        const uint SCANCODE_RSHIFT = 0x36;

        /// <summary>
        /// Mono gives the X key code in lParam bits 16-23. For the main block the key code less 8
        /// is the scan code; these keys differ.
        /// </summary>
        static readonly Dictionary<int, uint> xKeyCodeScanCodes = new Dictionary<int, uint>()
        {
            { 104, 0xE01C }, { 105, 0xE01D }, { 106, 0xE035 }, { 107, 0xE037 }, { 108, 0xE038 },
            { 110, 0xE047 }, { 111, 0xE048 }, { 112, 0xE049 }, { 113, 0xE04B }, { 114, 0xE04D },
            { 115, 0xE04F }, { 116, 0xE050 }, { 117, 0xE051 }, { 118, 0xE052 }, { 119, 0xE053 },
            { 121, 0xE020 }, { 122, 0xE02E }, { 123, 0xE030 }, { 133, 0xE05B }, { 134, 0xE05C },
            { 135, 0xE05D }, { 171, 0xE019 }, { 172, 0xE022 }, { 173, 0xE010 }, { 174, 0xE024 },
        };

        /// <summary>
        /// Keys that Mono delivers with VK 0, found by their scan code.
        /// </summary>
        static readonly Dictionary<uint, Keys> scanCodeKeys = new Dictionary<uint, Keys>()
        {
            { 0xE05B, Keys.LWin }, { 0xE05C, Keys.RWin }, { 0xE020, Keys.VolumeMute },
            { 0xE02E, Keys.VolumeDown }, { 0xE030, Keys.VolumeUp }, { 0xE019, Keys.MediaNextTrack },
            { 0xE022, Keys.MediaPlayPause }, { 0xE010, Keys.MediaPreviousTrack }, { 0xE024, Keys.MediaStop },
        };

        static readonly bool isMono = Type.GetType("Mono.Runtime") != null;

        IntPtr hWnd = IntPtr.Zero;
        bool withKeyUp = false;
        bool registered = false;

        /// <summary>
        /// withKeyUp: key releases are posted too. A second call only updates the window and the
        /// flag, so there is never more than one hook.
        /// </summary>
        public void RegisterKeyboardHook(IntPtr hWnd, bool withKeyUp)
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            this.hWnd = hWnd;
            this.withKeyUp = withKeyUp;
            if (!registered)
            {
                Application.AddMessageFilter(this);
                registered = true;
            }
        }

        public void UnregisterKeyboardHook()
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            if (registered)
            {
                Application.RemoveMessageFilter(this);
                registered = false;
            }
        }

        public bool PreFilterMessage(ref Message m)
        {
            bool isDown = (m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN);
            bool isUp = (m.Msg == WM_KEYUP || m.Msg == WM_SYSKEYUP);
            if (!isDown && !isUp)
            {
                return false;
            }

            long lParam = m.LParam.ToInt64();
            int code = (int)((lParam >> 16) & 0xFF);
            uint scanCode;
            if (isMono)
            {
                if (!xKeyCodeScanCodes.TryGetValue(code, out scanCode))
                {
                    scanCode = (uint)(code - 8);
                }
            }
            else
            {
                scanCode = (uint)code;
                if ((lParam & (1 << 24)) != 0)
                {
                    scanCode |= SCANCODE_EXTENDED;
                }
            }

            Keys keys = (Keys)(m.WParam.ToInt64() & 0xFFFF);
            if (keys == Keys.ControlKey)
            {
                keys = (scanCode & SCANCODE_EXTENDED) != 0 ? Keys.RControlKey : Keys.LControlKey;
            }
            else if (keys == Keys.ShiftKey)
            {
                keys = scanCode == SCANCODE_RSHIFT ? Keys.RShiftKey : Keys.LShiftKey;
            }
            else if (keys == Keys.Menu)
            {
                keys = (scanCode & SCANCODE_EXTENDED) != 0 ? Keys.RMenu : Keys.LMenu;
            }
            else if (keys == Keys.None)
            {
                scanCodeKeys.TryGetValue(scanCode, out keys);
            }

            if (isDown)
            {
                Win32API.PostMessage(hWnd, WM_KEYBOARDHOOK_KEYDOWN, (IntPtr)scanCode, (IntPtr)(int)keys);
            }
            else if (withKeyUp)
            {
                Win32API.PostMessage(hWnd, WM_KEYBOARDHOOK_KEYUP, (IntPtr)scanCode, (IntPtr)(int)keys);
            }
            return true;
        }
    }
}
