using System;
using System.Windows.Forms;

namespace FTSWTool
{
    static class Program
    {
        /// <summary>
        /// Loads the settings and the stored display language, runs the main window, and saves the
        /// settings once it has closed.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Settings settings = Settings.GetInstance();
            settings.LoadSettings();
            if (settings.language.Length > 0)
            {
                Localize.SetLanguageId(settings.language);
            }

            Application.Run(new MainForm());

            settings.SaveSettings();
        }
    }
}
