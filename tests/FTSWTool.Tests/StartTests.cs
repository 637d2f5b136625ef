/*
 * Checks what the program sets up at start against the files and folders it uses. Settings are
 * saved and read back, and every IDS_ key found in the source must resolve in each language. Help
 * PDFs and trademarks must be written for each language, and the language dialog must report its
 * choice. The localization test changes the shared language and puts ENU back in a finally block,
 * because later tests, such as the dialog's expected English entry, depend on it.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace FTSWTool.Tests
{
    /// <summary>
    /// What the program sets up at its start: settings, strings, help files and templates.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Each of these eight IDs must resolve every key and have both help PDFs and a
        /// Trademarks.txt under i18n.
        /// </summary>
        static readonly string[] languageIds = { "ENU", "FRA", "DEU", "ESP", "RUS", "SVE", "CSY", "JPN" };

        /// <summary>
        /// Climbs from the test assembly's folder until it reaches a folder holding
        /// src/MainForm.cs, and returns that src folder.
        /// </summary>
        static string FindSourceFolder()
        {
            DirectoryInfo dir = new FileInfo(new System.Uri(typeof(StartTests).Assembly.CodeBase).LocalPath).Directory;
            while (!File.Exists(Path.Combine(dir.FullName, "src", "MainForm.cs")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "src");
        }

        [Fact]
        public void SettingsAreSavedAndLoadedBack()
        {
            Settings settings = Settings.GetInstance();
            settings.language = "DEU";
            settings.lastSelectedDevice = "RS28H";
            settings.lastSelectedTemplate = "Work";
            settings.writingModeMsg = 0;
            Assert.True(settings.SaveSettings());

            // Every field is set to a value other than the saved one, so the asserts after
            // LoadSettings show that the values came from the file.
            settings.language = settings.lastSelectedDevice = settings.lastSelectedTemplate = string.Empty;
            settings.writingModeMsg = 1;
            Assert.True(settings.LoadSettings());
            Assert.Equal("DEU", settings.language);
            Assert.Equal("RS28H", settings.lastSelectedDevice);
            Assert.Equal("Work", settings.lastSelectedTemplate);
            Assert.Equal(0, settings.writingModeMsg);

            // No language chosen: <Language /> must not take the text of the elements after it.
            settings.language = string.Empty;
            Assert.True(settings.SaveSettings());
            // Clearing these again shows they are still read back when the Language element before
            // them is empty.
            settings.lastSelectedDevice = settings.lastSelectedTemplate = string.Empty;
            Assert.True(settings.LoadSettings());
            Assert.Equal(string.Empty, settings.language);
            Assert.Equal("RS28H", settings.lastSelectedDevice);
            Assert.Equal("Work", settings.lastSelectedTemplate);
        }

        [Fact]
        public void EveryStringTheCodeUsesIsInEveryLanguage()
        {
            HashSet<string> keys = new HashSet<string>();
            foreach (string file in Directory.GetFiles(FindSourceFolder(), "*.cs"))
            {
                // Only quoted literals made up entirely of an IDS_ key are collected, such as
                // "IDS_Menu_File", and the HashSet drops repeats across files.
                foreach (Match match in Regex.Matches(File.ReadAllText(file), "\"(IDS_[A-Za-z0-9_]+)\""))
                {
                    keys.Add(match.Groups[1].Value);
                }
            }
            // This floor on the count stops a wrong source folder or a broken pattern from passing
            // with few or no keys.
            Assert.True(keys.Count > 66);
            try
            {
                foreach (string languageId in languageIds)
                {
                    Localize.SetLanguageId(languageId);
                    Assert.Equal(languageId, Localize.GetInstance().languageId);
                    foreach (string key in keys)
                    {
                        // The test takes "(NG)" as what GetString gives for a key that is missing
                        // in the current language.
                        Assert.NotEqual("(NG)", Localize.GetString(key));
                    }
                }
                Localize.SetLanguageId("DEU");
                Assert.Equal("Datei", Localize.GetString("IDS_Menu_File"));
                Assert.Contains("{0}", Localize.GetString("IDS_Message_CheckOverwriteFile"));
            }
            finally
            {
                Localize.SetLanguageId("ENU");
            }
        }

        [Fact]
        public void HelpFilesAreWrittenForEveryLanguage()
        {
            Assert.True(Localize.GetInstance().InitializeHelpFilesForFirstAppLaunch());
            foreach (string languageId in languageIds)
            {
                string dir = Path.Combine(Application.StartupPath, "i18n", languageId);
                // %PDF is the header that PDF files start with.
                Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(dir, "Foot Switch Configuration Tool Help.pdf")));
                Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(dir, "Foot Switch Configuration Tool Help_admin.pdf")));
                Assert.True(File.Exists(Path.Combine(dir, "Trademarks.txt")));
            }
            Assert.True(File.Exists(Localize.GetInstance().GetHelpFilePath(true)));
            Assert.True(File.Exists(Localize.GetInstance().GetTrademarksFilePath()));
        }

        [Fact]
        public void LanguageDialogGivesTheChosenLanguageOnlyOnOk()
        {
            using (LanguageForm form = new LanguageForm())
            {
                form.Show();
                ListBox list = TestEnvironment.Find<ListBox>(form, "languageListBox");
                Assert.Equal("English", list.SelectedItem);
                list.SelectedItem = "Deutsch";
                TestEnvironment.Find<Button>(form, "cancelButton").PerformClick();
                // Cancel leaves languageId empty even though Deutsch is selected; only OK maps the
                // selected name to its ID.
                Assert.Equal(string.Empty, form.languageId);
                TestEnvironment.Find<Button>(form, "okButton").PerformClick();
                Assert.Equal("DEU", form.languageId);
            }
        }
    }
}
