using System.Drawing;
using System.Windows.Forms;

namespace FTSWTool
{
    static class Utility
    {
        /// <summary>
        /// The icon of the program's executable.
        /// </summary>
        public static Icon GetApplicationIcon()
        {
            return Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        }

        /// <summary>
        /// Width in pixels of text drawn in font.
        /// </summary>
        public static int MeasureStringWidth(string text, Font font)
        {
            return TextRenderer.MeasureText(text, font).Width;
        }
    }
}
