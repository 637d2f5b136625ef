/*
 * Passes each call to MessageBox.Show with the same arguments; the second overload also chooses
 * which button starts focused.
 */
using System.Windows.Forms;

namespace FTSWTool
{
    /// <summary>
    /// The program's message box.
    /// </summary>
    static class MessageForm
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return MessageBox.Show(text, caption, buttons, icon, defaultButton);
        }
    }
}
