using System.Collections.Generic;
using System.Windows.Forms;

namespace FTSWTool
{
    /// <summary>
    /// One key of the shortcut table: the Keys value a hook reports, the scan code where the Keys
    /// value alone does not tell the key (0 otherwise), and the HID usage the pedal sends.
    /// </summary>
    class KeyInfo
    {
        public const byte HID_USAGE_PAGE_KEYBOARD = 0x07;
        public const byte HID_USAGE_PAGE_CONSUMER = 0x0C;

#region Members
        public Keys winKey = Keys.None;
        public uint scanCode = 0;
        public byte usagePage = HID_USAGE_PAGE_KEYBOARD;
        /// <summary>
        /// The usage id on the keyboard page; the 16-bit usage as two bytes, low first, on the
        /// consumer page.
        /// </summary>
        public List<byte> usageIds = new List<byte>();
        public string name = string.Empty;
#endregion /* Members */
    }
}
