/*
 * Drives MainForm as a user would. Each test plugs in zero or more pedals with PlugPedals, given
 * as text in the VirtualPedal file format, and opens the form with Open. It then acts through
 * clicks, X key presses and dialog answers, and checks the controls and the pedal0.txt file in the
 * folder PlugPedals returns. Where a test needs a given start model or template, it sets
 * Settings.GetInstance() before Open. A test that leaves a template file or a held key behind
 * removes it itself, since later tests use the same Settings instance and keyboard.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;
using static FTSWTool.Tests.TestEnvironment;

namespace FTSWTool.Tests
{
    /// <summary>
    /// The main window run as the program runs it, driven with real X input.
    /// </summary>
    public class MainFormTests
    {
        /// <summary>
        /// X key codes for PressKeys, KeyDown and KeyUp, each named by its key.
        /// </summary>
        const uint KEY_ESCAPE = 9, KEY_CTRL_L = 37, KEY_A = 38, KEY_SHIFT_L = 50, KEY_B = 56, KEY_CTRL_R = 105;

        /// <summary>
        /// An RS31H with four pedals. Pedal 0 is Ctrl+A (modifier bit 0x01, keyboard usage 0x04),
        /// pedal 2 is Volume Up on consumer page 0x0C, and pedal 3 has modifier 0x03. The list
        /// shows pedal 2 in row 1, so a row index is not a pedal id:
        /// ClickingAnotherRowKeepsTheKeysTypedIntoTheFirst edits row 1 and finds the change under
        /// pedal 2.
        /// </summary>
        const string RS31H_PEDAL = "RS31H\nserial 31000001\nusb-mode 0x18\n"
            + "pedal 0 page 0x07 type 0x01 modifier 0x01 keys 0x04\n"
            + "pedal 1 page 0x07 type 0x02 modifier 0x00 keys 0x28\n"
            + "pedal 2 page 0x0C type 0x01 modifier 0x00 keys 0xE9 0x00\n"
            + "pedal 3 page 0x07 type 0x00 modifier 0x03 keys 0x3A\n";

        static MainForm Open()
        {
            MainForm form = new MainForm();
            form.Show();
            // Runs the message loop after Show, so events raised by showing the form are handled
            // before the test inspects it.
            Pump(500);
            return form;
        }

        static void SelectRow(MainForm form, int row)
        {
            ListView list = Find<ListView>(form, "shortCutKeyListView");
            // Aims 20 px into the third column, the one showing the shortcut, at the row's mid
            // height. A click at x 10 of the same row empties the row instead, as
            // RowClearButtonEmptiesTheRow shows.
            Rectangle bounds = list.Items[row].SubItems[2].Bounds;
            Click(list, new Point(bounds.X + 20, bounds.Y + bounds.Height / 2));
        }

        static void ClickButton(MainForm form, string name)
        {
            Button button = Find<Button>(form, name);
            Click(button, new Point(button.Width / 2, button.Height / 2));
        }

        static void ClickToolBarItem(MainForm form, int index)
        {
            ToolStrip toolStrip = Find<ToolStrip>(form, "mainToolStrip");
            // Items are picked by position, so a reordered toolbar breaks the tests. As the tests
            // using them assert, index 0 reads the pedal, 3 saves the template and 6 deletes it.
            Rectangle bounds = toolStrip.Items[index].Bounds;
            Click(toolStrip, new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2));
        }

        /// <summary>
        /// A copy of the default template saved under the title and chosen to show at start.
        /// </summary>
        static Template AddStartTemplate(string title)
        {
            TemplateList templateList = new TemplateList();
            Assert.True(templateList.Initialize());
            // Any template of that title is removed before AddTemplate, so a rerun starts from the
            // same state. The caller deletes template.filePath when done.
            templateList.RemoveTemplate(title);
            Template template = new Template();
            template.CopyTemplate(templateList.GetDefaultTemplate());
            // The copy is made a template of its own, and its device and lastSelectedDevice both
            // name RS27H, so the form opens on this template.
            template.isDefault = false;
            template.currentDevice = "RS27H";
            Assert.True(templateList.AddTemplate(template, title));
            Settings.GetInstance().lastSelectedDevice = "RS27H";
            Settings.GetInstance().lastSelectedTemplate = title;
            return template;
        }

        [Fact]
        public void WithoutPedal_ListsEveryModelAndTheDefaultTemplate()
        {
            // With no text, no pedal is plugged in, so the form starts from lastSelectedDevice and
            // the default template.
            PlugPedals();
            Settings.GetInstance().lastSelectedDevice = "RS27H";
            MainForm form = Open();

            ComboBox devices = Find<ComboBox>(form, "deviceComboBox");
            Assert.Equal(new object[] { "RS27H", "RS28H", "RS31H" }, devices.Items.Cast());
            Assert.Equal("Default template", Find<ComboBox>(form, "targetComboBox").Text);
            ListView list = Find<ListView>(form, "shortCutKeyListView");
            // RS27H has three pedals, hence three rows. With no pedal connected there is nothing
            // to transfer to.
            Assert.Equal(3, list.Items.Count);
            Assert.False(Find<Button>(form, "transferButton").Enabled);
            // The panel below a three-row list has no radio button to check.
            new ListViewRadioButtonPanel(list, 3, 3, 3).CheckRadioButton(0);
            form.Close();
        }

        [Fact]
        public void PedalShortcutIsEditedByKeysAndTransferred()
        {
            string folder = PlugPedals(RS31H_PEDAL);
            MainForm form = Open();
            ListView list = Find<ListView>(form, "shortCutKeyListView");
            // The serial and the row count come from the pedal file: 31000001, and four pedals for
            // an RS31H.
            Assert.Equal("31000001", Find<TextBox>(form, "serialNumTextBox").Text);
            Assert.Equal(4, list.Items.Count);
            Assert.Equal("[Ctrl]+[A]", list.Items[0].SubItems[2].Text);
            Assert.Equal("[Volume Up]", list.Items[1].SubItems[2].Text);

            SelectRow(form, 0);
            // Pressing Ctrl, Shift and A into the selected row replaces Ctrl+A. The trailing
            // asterisk in the target box marks an edit not yet transferred.
            PressKeys(KEY_CTRL_L, KEY_SHIFT_L, KEY_A);
            Assert.Equal("[Ctrl]+[Shift]+[A]", list.Items[0].SubItems[2].Text);
            Assert.Equal("Current device *", Find<ComboBox>(form, "targetComboBox").Text);

            ClickButton(form, "transferButton");
            // Transfer writes modifier 0x03 (Ctrl plus Shift) into pedal 0 and clears the
            // asterisk.
            Assert.Contains("pedal 0 page 0x07 type 0x01 modifier 0x03 keys 0x04", File.ReadAllText(Path.Combine(folder, "pedal0.txt")));
            ComboBox targets = Find<ComboBox>(form, "targetComboBox");
            Assert.Equal("Current device", targets.Text);

            // Index 1 of the target box is the default template. Pump lets the change reload the
            // list, which keeps the four RS31H rows but with no shortcut in them.
            targets.SelectedIndex = 1;
            Pump(100);
            Assert.Equal("Default template", targets.Text);
            Assert.Equal(4, list.Items.Count);
            Assert.Equal(string.Empty, list.Items[0].SubItems[2].Text);
            form.Close();
        }

        [Fact]
        public void ClickingAnotherRowKeepsTheKeysTypedIntoTheFirst()
        {
            string folder = PlugPedals(RS31H_PEDAL);
            MainForm form = Open();
            ListView list = Find<ListView>(form, "shortCutKeyListView");
            // Row 1 holds pedal 2 (Volume Up). The Ctrl+B typed there must survive selecting row
            // 2, and the transferred line shows pedal 2 moved from consumer page 0x0C to keyboard
            // page 0x07 with usage 0x05.
            SelectRow(form, 1);
            PressKeys(KEY_CTRL_L, KEY_B);
            SelectRow(form, 2);
            Assert.Equal("[Ctrl]+[B]", list.Items[1].SubItems[2].Text);
            Assert.Equal("Current device *", Find<ComboBox>(form, "targetComboBox").Text);

            ClickButton(form, "transferButton");
            Assert.Contains("pedal 2 page 0x07 type 0x01 modifier 0x01 keys 0x05", File.ReadAllText(Path.Combine(folder, "pedal0.txt")));
            form.Close();
        }

        [Fact]
        public void ToolbarSaveKeepsTheRowBeingEdited()
        {
            PlugPedals();
            // There is no pedal here, so the target box shows the start template and a save goes
            // to that template's file.
            Template template = AddStartTemplate("ToolbarSaveTest");

            MainForm form = Open();
            Assert.Equal("ToolbarSaveTest", Find<ComboBox>(form, "targetComboBox").Text);
            SelectRow(form, 0);
            PressKeys(KEY_CTRL_L, KEY_A);
            Assert.Equal("[Ctrl]+[A]", Find<ListView>(form, "shortCutKeyListView").Items[0].SubItems[2].Text);
            // Toolbar item 3 saves while row 0 is still selected for editing. The XML must hold
            // that row's Ctrl+A, written in decimal as page 7, modifier 1, key code 4.
            ClickToolBarItem(form, 3);

            Assert.Equal("ToolbarSaveTest", Find<ComboBox>(form, "targetComboBox").Text);
            Assert.Contains("<ShortCut page=\"7\" type=\"1\" modifierKeys=\"1\"><KeyCode>4</KeyCode>", File.ReadAllText(template.filePath));
            form.Close();
            // Removed so the template does not turn up in later runs.
            File.Delete(template.filePath);
        }

        [Fact]
        public void PressTypeAndOperationModeAreTransferred()
        {
            string folder = PlugPedals(RS31H_PEDAL);
            MainForm form = Open();
            ListView list = Find<ListView>(form, "shortCutKeyListView");
            foreach (Control control in list.Controls)
            {
                // Only the radio panel whose top lies above the bottom of row 0 belongs to that
                // row. Its third radio button is the press type written as type 0x00.
                if (control is ListViewRadioButtonPanel && control.Top < list.Items[0].Bounds.Bottom)
                {
                    ((RadioButton)control.Controls[2]).Checked = true;
                }
            }
            // Operation mode index 0 is written as usb-mode 0x08, where the file held 0x18.
            Find<ComboBox>(form, "opModeComboBox").SelectedIndex = 0;
            Assert.Equal("Current device *", Find<ComboBox>(form, "targetComboBox").Text);

            // PerformClick runs the transfer at once. Pedal 0 then shows type 0x00 with its Ctrl+A
            // unchanged.
            Find<Button>(form, "transferButton").PerformClick();
            string written = File.ReadAllText(Path.Combine(folder, "pedal0.txt"));
            Assert.Contains("pedal 0 page 0x07 type 0x00 modifier 0x01 keys 0x04", written);
            Assert.Contains("usb-mode 0x08", written);
            form.Close();
        }

        [Fact]
        public void RowClearButtonEmptiesTheRow()
        {
            PlugPedals(RS31H_PEDAL);
            MainForm form = Open();
            ListView list = Find<ListView>(form, "shortCutKeyListView");
            SelectRow(form, 0);
            Rectangle bounds = list.Items[0].Bounds;
            // x 10 lies left of where SelectRow clicks. This click empties the selected row and
            // marks the target as changed.
            Click(list, new Point(10, bounds.Y + bounds.Height / 2));

            Assert.Equal(string.Empty, list.Items[0].SubItems[2].Text);
            Assert.Equal("Current device *", Find<ComboBox>(form, "targetComboBox").Text);
            // Transferring the emptied row must not fail; nothing is asserted on the file.
            Find<Button>(form, "transferButton").PerformClick();
            form.Close();
        }

        [Fact]
        public void TestTabLogsOnlyPressesThatAPedalSends()
        {
            string folder = PlugPedals(RS31H_PEDAL);
            MainForm form = Open();
            // Tab 1 is the test tab with the log. The click gives the log box focus, so keys the
            // hook does not take would land there.
            Find<TabControl>(form, "mainTabControl").SelectedIndex = 1;
            TextBox log = Find<TextBox>(form, "logTextBox");
            Click(log, new Point(20, 20));

            PressKeys(KEY_CTRL_L, KEY_A);
            // Right Control with left Shift is only modifiers and adds no line, so the log keeps
            // the single Ctrl+A entry.
            PressKeys(KEY_CTRL_R, KEY_SHIFT_L);
            // A multiline text box breaks lines at CR LF only.
            Assert.EndsWith("\r\n", log.Text);
            string[] lines = log.Text.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Single(lines);
            // A line is the time to hundredths of a second, a colon and the keys in the list's
            // notation.
            Assert.Matches(@"^\d{4}/\d{2}/\d{2} \d{2}:\d{2}:\d{2}\.\d{2}: \[Ctrl\]\+\[A\]$", lines[0]);
            // The hook takes every key while a pedal is connected; once it is pulled out the log
            // stays and Ctrl+A reaches the box.
            string pulledOut = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.Move(Path.Combine(folder, "pedal0.txt"), pulledOut);
            Pump(1200);
            Click(log, new Point(20, 20));
            PressKeys(KEY_CTRL_L, KEY_A);
            // Ctrl+A selects all of the box's text only if the key reached it.
            Assert.Equal(log.Text, log.SelectedText);
            ClickButton(form, "clearButton");
            Assert.Equal(string.Empty, log.Text);
            // Back on the configuration tab the hook is removed, so it takes no keys from the
            // windows of later tests.
            Find<TabControl>(form, "mainTabControl").SelectedIndex = 0;
            form.Close();
        }

        [Fact]
        public void ClosingWithAnUnsavedEditAsksToTransferFirst()
        {
            string folder = PlugPedals(RS31H_PEDAL);
            MainForm form = Open();
            SelectRow(form, 0);
            PressKeys(KEY_CTRL_L, KEY_SHIFT_L, KEY_A);
            Button close = Find<Button>(form, "closeButton");
            string pedalFile = Path.Combine(folder, "pedal0.txt");

            // Cancel leaves the form open and the pedal still at modifier 0x01. Yes transfers
            // Ctrl+Shift+A (0x03) and then closes.
            Assert.Equal(1, Answer(close.PerformClick, DialogResult.Cancel));
            Assert.False(form.IsDisposed);
            Assert.Contains("modifier 0x01 keys 0x04", File.ReadAllText(pedalFile));

            Assert.Equal(1, Answer(close.PerformClick, DialogResult.Yes));
            Assert.True(form.IsDisposed);
            Assert.Contains("modifier 0x03 keys 0x04", File.ReadAllText(pedalFile));
        }

        [Fact]
        public void FailedTransferIsNotReportedAsDone()
        {
            string folder = PlugPedals(RS31H_PEDAL);
            MainForm form = Open();
            SelectRow(form, 0);
            PressKeys(KEY_CTRL_L, KEY_SHIFT_L, KEY_A);
            // A pedal file that no longer loads makes the pedal ignore every command.
            File.AppendAllText(Path.Combine(folder, "pedal0.txt"), "usb-mode zz\n");

            ClickButton(form, "transferButton");
            // No FloatingMsgForm may be showing after the failed transfer, and the asterisk must
            // stay.
            foreach (Form open in Application.OpenForms)
            {
                Assert.False(open is FloatingMsgForm && open.Visible);
            }
            Assert.Equal("Current device *", Find<ComboBox>(form, "targetComboBox").Text);

            Button close = Find<Button>(form, "closeButton");
            // Yes asks for a transfer first, which fails again, so the form stays open. No closes
            // without transferring.
            Assert.Equal(1, Answer(close.PerformClick, DialogResult.Yes));
            Assert.False(form.IsDisposed);
            Assert.Equal(1, Answer(close.PerformClick, DialogResult.No));
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void SwitchingModelWithAnUnsavedEditAsksToSave()
        {
            PlugPedals();
            Settings.GetInstance().lastSelectedDevice = "RS27H";
            MainForm form = Open();
            ListView list = Find<ListView>(form, "shortCutKeyListView");
            SelectRow(form, 0);
            PressKeys(KEY_CTRL_L, KEY_A);
            ComboBox devices = Find<ComboBox>(form, "deviceComboBox");
            devices.Focus();

            // Cancel undoes the switch and keeps the edit. No drops the edit and loads RS28H,
            // whose row 0 is empty.
            Assert.Equal(1, Answer(() => devices.SelectedItem = "RS28H", DialogResult.Cancel));
            Assert.Equal("RS27H", devices.Text);
            Assert.Equal("[Ctrl]+[A]", list.Items[0].SubItems[2].Text);

            Assert.Equal(1, Answer(() => devices.SelectedItem = "RS28H", DialogResult.No));
            Assert.Equal("RS28H", devices.Text);
            Assert.Equal(string.Empty, list.Items[0].SubItems[2].Text);
            form.Close();
        }

        [Fact]
        public void DeletingATemplateAsksFirst()
        {
            PlugPedals();
            Template template = AddStartTemplate("DeleteTest");
            MainForm form = Open();

            // Toolbar item 6 deletes the shown template after asking. No keeps its file; Yes
            // removes it, and the target falls back to the default template.
            Assert.Equal(1, Answer(() => ClickToolBarItem(form, 6), DialogResult.No));
            Assert.True(File.Exists(template.filePath));
            Assert.Equal(1, Answer(() => ClickToolBarItem(form, 6), DialogResult.Yes));
            Assert.False(File.Exists(template.filePath));
            Assert.Equal("Default template", Find<ComboBox>(form, "targetComboBox").Text);
            form.Close();
        }

        [Fact]
        public void ReadAndResetShowWhatThePedalHolds()
        {
            string folder = PlugPedals(RS31H_PEDAL);
            MainForm form = Open();
            ListView list = Find<ListView>(form, "shortCutKeyListView");
            string pedalFile = Path.Combine(folder, "pedal0.txt");
            // The file is rewritten while the form is open, giving pedal 0 the key B (0x05) with
            // no modifier and usb-mode 0x08. Only the usb-mode line holds 0x18, so the second
            // Replace changes nothing else. Toolbar item 0 must read these values back.
            File.WriteAllText(pedalFile, RS31H_PEDAL.Replace("modifier 0x01 keys 0x04", "modifier 0x00 keys 0x05").Replace("0x18", "0x08"));
            ClickToolBarItem(form, 0);
            Assert.Equal("[B]", list.Items[0].SubItems[2].Text);
            Assert.Equal(0, Find<ComboBox>(form, "opModeComboBox").SelectedIndex);

            // File menu entry 10 restores the pedal's defaults after asking. No leaves row 0 as
            // read.
            ToolStripItem reset = ((ToolStripMenuItem)Find<MenuStrip>(form, "mainMenuStrip").Items[0]).DropDownItems[10];
            Assert.Equal(1, Answer(reset.PerformClick, DialogResult.No));
            Assert.Equal("[B]", list.Items[0].SubItems[2].Text);
            Assert.Equal(1, Answer(reset.PerformClick, DialogResult.Yes));
            Assert.Equal(string.Empty, list.Items[0].SubItems[2].Text);
            // After Yes, pedal 0 carries the factory type 0x01, no modifier and no key codes,
            // since zero keys on the keyboard page are not written. The carriage returns that
            // AppendLine may write are stripped so the bare \n in the assert matches.
            string written = File.ReadAllText(pedalFile).Replace("\r", "");
            Assert.Contains("pedal 0 page 0x07 type 0x01 modifier 0x00 keys\n", written);
            Assert.Contains("usb-mode 0x18", written);
            // No asterisk, because after a reset the list matches what the pedal holds.
            Assert.Equal("Current device", Find<ComboBox>(form, "targetComboBox").Text);
            form.Close();
        }

        [Fact]
        public void OldModePedalIsSwitchedAndComesBackAsItsHModel()
        {
            // The pedal starts under its old id with no pedal lines, which gives factory settings.
            // Within Pump(1500) the form must switch it to keyboard mode and find it again, after
            // which the file no longer says old-mode.
            string folder = PlugPedals("RS31H\nold-mode\nserial 31000002\n");
            MainForm form = Open();
            Pump(1500);
            Assert.Equal("RS31H", Find<ComboBox>(form, "deviceComboBox").Text);
            Assert.Equal("31000002", Find<TextBox>(form, "serialNumTextBox").Text);
            Assert.DoesNotContain("old-mode", File.ReadAllText(Path.Combine(folder, "pedal0.txt")));
            form.Close();
        }

        [Fact]
        public void TwoPedalsOfDifferentModelsAreWarnedAndNoneIsSelected()
        {
            PlugPedals(RS31H_PEDAL, "RS27H\nserial 27000001\n");
            MainForm form = null;
            // The warning about two models comes up while the form opens, so Open runs inside
            // Answer and sets form there. No pedal is picked, so there is no serial and no
            // transfer.
            Assert.Equal(1, Answer(() => form = Open(), DialogResult.OK));
            Assert.Equal(string.Empty, Find<TextBox>(form, "serialNumTextBox").Text);
            Assert.False(Find<Button>(form, "transferButton").Enabled);
            form.Close();
        }

        [Fact]
        public void AboutOpensFromTheHelpMenu()
        {
            PlugPedals();
            MainForm form = Open();
            ToolStripMenuItem help = (ToolStripMenuItem)Find<MenuStrip>(form, "mainMenuStrip").Items[1];
            // Help is menu item 1. Its fourth entry opens a dialog that is closed with OK.
            Assert.Equal(1, Answer(help.DropDownItems[3].PerformClick, DialogResult.OK));
            form.Close();
        }

        [Fact]
        public void UnpluggedPedalGoesAndComesBack()
        {
            string folder = PlugPedals(RS31H_PEDAL);
            MainForm form = Open();
            string pedalFile = Path.Combine(folder, "pedal0.txt");
            string pulledOut = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The file is moved aside, not deleted, so the same pedal can be put back. After
            // Pump(1200) the model list still holds all three models and the serial is blank.
            File.Move(pedalFile, pulledOut);
            Pump(1200);
            Assert.Equal(3, Find<ComboBox>(form, "deviceComboBox").Items.Count);
            Assert.Equal(string.Empty, Find<TextBox>(form, "serialNumTextBox").Text);

            File.Move(pulledOut, pedalFile);
            // Pump(1500) for the pedal to be found again and its serial shown.
            Pump(1500);
            Assert.Equal("31000001", Find<TextBox>(form, "serialNumTextBox").Text);
            form.Close();
        }

        [Fact]
        public void WritingModeWritesTheTemplateToAPedalConnectedLater()
        {
            string folder = PlugPedals();
            Settings.GetInstance().writingModeMsg = 0;
            Settings.GetInstance().lastSelectedDevice = "RS31H";
            // Escape is held while the form opens, which must start it with the transfer button
            // hidden. KeyUp sits in finally, so a failed Open does not leave Escape held for later
            // tests.
            KeyDown(KEY_ESCAPE);
            MainForm form;
            try
            {
                form = Open();
            }
            finally
            {
                KeyUp(KEY_ESCAPE);
            }
            Assert.False(Find<Button>(form, "transferButton").Visible);
            Assert.Equal("RS31H", Find<ComboBox>(form, "deviceComboBox").Text);

            // The pedal appears only after the form is up. Within Pump(2000) its pedal 0 loses
            // Ctrl+A for the empty row of the shown template, and usb-mode stays 0x18.
            File.WriteAllText(Path.Combine(folder, "pedal0.txt"), RS31H_PEDAL);
            Pump(2000);
            string written = File.ReadAllText(Path.Combine(folder, "pedal0.txt"));
            Assert.Contains("pedal 0 page 0x07 type 0x01 modifier 0x00 keys\n", written.Replace("\r", ""));
            Assert.Contains("usb-mode 0x18", written);
            form.Close();
        }
    }

    static class ItemsExtension
    {
        public static object[] Cast(this ComboBox.ObjectCollection items)
        {
            // Copies the items into an array so Assert.Equal can compare them, element by element,
            // with an object[].
            object[] array = new object[items.Count];
            items.CopyTo(array, 0);
            return array;
        }
    }
}
