/*
 * Runs the main window of a pedal configuration tool. It lists the supported device models, the
 * saved templates and the connected pedal, lets the user bind a key shortcut and a press type to
 * each pedal, and writes the result to the pedal or to template files. All editing happens on one
 * copied Template held in template. That copy is compared with the stored template, or with the
 * pedal's own template, to decide the edited mark and the save or transfer prompts. Device
 * messages restart a short timer whose tick calls DeviceChanged, which refills the device combo;
 * that fires its handler, which refills the target combo, whose handler rebuilds the template copy
 * and the shortcut list. Hooked key presses arrive in WndProc and are folded into editShortCut,
 * which is written into the edited row when that row loses selection or focus.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace FTSWTool
{
	/// <summary>
	/// Runs in one of two modes chosen at load: Setting mode allows full editing, while Writing
	/// mode locks editing and pushes the selected template to each pedal as it is connected.
	/// </summary>
	public class MainForm : Form
	{
		private IContainer? components;
		private MenuStrip? mainMenuStrip;
		private Label? deviceLabel;
		private ComboBox? deviceComboBox;
		private TabControl? mainTabControl;
		private TabPage? tabPage1;
		private TabPage? tabPage2;
		private ComboBox? targetComboBox;
		private Label? targetLabel;
		/// <summary>
		/// Holds one row per pedal button: column 0 hosts the clear button while a row is edited,
		/// column 1 the pedal name, column 2 the shortcut text, and columns 3 to 5 sit under a
		/// radio panel for the press type.
		/// </summary>
		private ListView? shortCutKeyListView;
		private ComboBox? opModeComboBox;
		private Label? opModeLabel;
		private PictureBox? footSwitchPictureBox;
		private Button? closeButton;
		private Button? transferButton;
		private Button? clearButton;
		private TextBox? logTextBox;
		private Label? messageLabel;
		private ToolStrip? mainToolStrip;
		private Label? serialNumLabel;
		private TextBox? serialNumTextBox;
		private PictureBox? infoPictureBox;
		private ToolStripMenuItem? newTemplateMenuItem;
		private ToolStripMenuItem? loadTemplateMenuItem;
		private ToolStripMenuItem? saveMenuItem;
		private ToolStripMenuItem? saveTemplateAsMenuItem;
		private ToolStripMenuItem? deleteTemplateMenuItem;
		private ToolStripMenuItem? selectDisplayLanguageMenuItem;
		private ToolStripMenuItem? readFromDeviceMenuItem;
		private ToolStripMenuItem? transferToDeviceMenuItem;
		private ToolStripMenuItem? resetDeviceMenuItem;
		private ToolStripMenuItem? exitMenuItem;
		private ToolStripMenuItem? contentsMenuItem;
		private ToolStripMenuItem? legalInformationMenuItem;
		private ToolStripMenuItem? aboutMenuItem;
		private ToolStripButton? readFromDeviceButton;
		private ToolStripButton? newTemplateButton;
		private ToolStripButton? saveTemplateButton;
		private ToolStripButton? saveAsTemplateButton;
		private ToolStripButton? loadTemplateButton;
		private ToolStripButton? deleteTemplateButton;
		/// <summary>
		/// Prefix used in every trace line, giving entries such as "(MainForm:MainForm_Load)".
		/// </summary>
		private static readonly string className = "MainForm";
		/// <summary>
		/// Set once by CheckApplicationMode during load, and read by almost every enable,
		/// visibility and prompt decision afterwards.
		/// </summary>
		private AppMode appMode;
		/// <summary>
		/// Working copy of the selected template, rebuilt by ResetTemplate on each target change.
		/// Edits go here first, and it is compared with the stored template or the pedal's template
		/// to detect unsaved changes.
		/// </summary>
		private Template? template = null;
		/// <summary>
		/// Source of the saved templates by title; GetTemplate results are treated as the stored
		/// state that edits are compared against.
		/// </summary>
		private TemplateList templateList = new TemplateList();
		/// <summary>
		/// The single opened pedal, or null when no pedal is connected, when opening fails, or when
		/// more than one pedal is attached.
		/// </summary>
		private FootSwitch? footSwitch = null;
		/// <summary>
		/// Enumerates attached pedals; Reset in DeviceChanged rescans them, and the form closes all
		/// of them when it closes.
		/// </summary>
		private FootSwitchList footSwitchList = new FootSwitchList();
		/// <summary>
		/// Handle from RegisterUsbDeviceNotification in MainForm_Load; unregistered in
		/// MainForm_FormClosing only when it is non-zero.
		/// </summary>
		private IntPtr hNotification = IntPtr.Zero;
		/// <summary>
		/// Clear button overlaid on the edited row; exists only between StartShortCutKeyEdit and
		/// StopShortCutKeyEdit or a list rebuild.
		/// </summary>
		private ListViewButton? listViewClearButton = null;
		/// <summary>
		/// One radio panel per list row, indexed by row. Rebuilt by ResetShortCutKeyListView and
		/// recoloured by ResetRadioButtonBackColorInShortCutKeyListView.
		/// </summary>
		private ListViewRadioButtonPanel?[] listViewRadioButtonPanel = new ListViewRadioButtonPanel?[4];
		/// <summary>
		/// Registered while the list has focus on the configuration tab, or while a pedal is
		/// connected on the test tab; it posts the WM_KEYBOARDHOOK_* messages handled in WndProc.
		/// </summary>
		private KeyboardHook keyboardHook = new KeyboardHook();
		/// <summary>
		/// Keys collected from the hook for the row being edited or for the last test press. Some
		/// paths replace it with a new instance rather than changing it in place.
		/// </summary>
		private TemplateShortCut editShortCut = new TemplateShortCut();
		/// <summary>
		/// Row whose shortcut is being edited, or -1 when no edit is open; StopShortCutKeyEdit
		/// writes editShortCut back into this row.
		/// </summary>
		private int editListViewRow = -1;
		/// <summary>
		/// One-shot debounce timer for device arrival and removal; see SetDeviceChangedTimer.
		/// </summary>
		private System.Windows.Forms.Timer? deviceChangedTimer = null;
		/// <summary>
		/// Last accepted device name. The handler uses it to skip reselection of the same item and
		/// to restore the choice when the user cancels.
		/// </summary>
		private string selectedDeviceComboBox = string.Empty;
		/// <summary>
		/// Last accepted target title without the edited mark. Used both to detect "not changed"
		/// and as the entry to restore on cancel.
		/// </summary>
		private string selectedTargetComboBox = string.Empty;
		/// <summary>
		/// Last accepted operation-mode text; cleared before a programmatic refresh so the next
		/// change is not skipped as unchanged.
		/// </summary>
		private string selectedOpModeComboBox = string.Empty;
		/// <summary>
		/// True while ResetDeviceComboBox fills the device combo, so its handler skips the
		/// unsaved-change check.
		/// </summary>
		private bool selectDeviceComboBox = false;
		/// <summary>
		/// True while ResetTargetComboBox sets the selection, so the target handler neither skips
		/// the change nor prompts.
		/// </summary>
		private bool selectTargetComboBox = false;
		/// <summary>
		/// Forces the target handler to rebuild even when the same title is selected again, and
		/// suppresses its prompt; set around the reread from the pedal.
		/// </summary>
		private bool resetControls = false;
		/// <summary>
		/// Set by ClosingFormProc once the user has settled unsaved changes, so the later
		/// FormClosing does not prompt a second time.
		/// </summary>
		private bool acceptedCloseForm = false;
		/// <summary>
		/// True during SaveTemplateAs, so reselecting the new title in the target combo does not
		/// prompt about the template being saved.
		/// </summary>
		private bool saveTemplateAs = false;
		/// <summary>
		/// Mutes the target handler while entries are replaced to add or drop the edited mark.
		/// </summary>
		private bool ignoreTargetComboBoxSelectedIndexChanged = false;
		/// <summary>
		/// Re-entry guard for DeviceChanged. Its message boxes run a modal message loop, in which
		/// another timer tick could otherwise start a nested rescan.
		/// </summary>
		private bool deviceChanged = false;
		private ToolTip? shortCutKeyToolTip = null;
		private ToolTip? infoToolTip = null;

		/// <summary>
		/// Fixed widths of the button, pedal and three radio columns; the shortcut column takes
		/// what remains of the list width.
		/// </summary>
		private const int LISTVIEWBUTTONWIDTH = 30;
		private const int LISTVIEWPEDALWIDTH = 80;
		private const int LISTVIEWRADIOBUTTONWIDTH = 55;

		/// <summary>
		/// Tab indices follow the order in which tabPage1 and tabPage2 are added to mainTabControl.
		/// </summary>
		private const int MAINTABINDEX_CONFIG = 0;
		private const int MAINTABINDEX_TEST = 1;

		/// <summary>
		/// Indices follow the order in which InitializeControls adds the two mode items.
		/// </summary>
		private const int OPMODECOMBOINDEX_VENDOR = 0;
		private const int OPMODECOMBOINDEX_KEYBOARD = 1;

		/// <summary>
		/// Appended to a target entry while its template differs from the stored one;
		/// GetSelectedTargetComboBoxItem strips it again.
		/// </summary>
		private const string EDITEDMARK = " *";

		/// <summary>
		/// Standard Windows key and device-change message codes; DBT_DEVICEARRIVAL is the WParam
		/// value of WM_DEVICECHANGE for a newly arrived device.
		/// </summary>
		private const int WM_KEYDOWN = 0x0100;
		private const int WM_KEYUP = 0x0101;
		private const int WM_DEVICECHANGE = 0x0219;
		private const int DBT_DEVICEARRIVAL = 0x8000;
		/// <summary>
		/// Application-defined messages in the WM_USER range (0x0400 upwards). For the hook
		/// messages, WParam carries the scan code and LParam the Keys value, as WndProc reads them.
		/// </summary>
		private const int WM_KEYBOARDHOOK_KEYDOWN = 0x0401;
		private const int WM_KEYBOARDHOOK_KEYUP = 0x0402;
		private const int WM_DEVICE_NOT_CONNECTED = 0x0403;

		/// <summary>
		/// Returns a short whose high bit is set while the key is down, so a negative value means
		/// "pressed now"; CheckApplicationMode relies on this.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern short GetAsyncKeyState(Keys vKey);

		/// <summary>
		/// Disposes the designer container when disposing, then lets the base form release its own
		/// resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		// Required method for Designer support - do not modify
		// the contents of this method with the code editor.
		private void InitializeComponent()
		{
			this.mainMenuStrip = new MenuStrip();
			this.deviceLabel = new Label();
			this.deviceComboBox = new ComboBox();
			this.mainTabControl = new TabControl();
			this.tabPage1 = new TabPage();
			this.infoPictureBox = new PictureBox();
			this.footSwitchPictureBox = new PictureBox();
			this.opModeComboBox = new ComboBox();
			this.opModeLabel = new Label();
			this.shortCutKeyListView = new ListView();
			this.targetComboBox = new ComboBox();
			this.targetLabel = new Label();
			this.tabPage2 = new TabPage();
			this.clearButton = new Button();
			this.logTextBox = new TextBox();
			this.closeButton = new Button();
			this.transferButton = new Button();
			this.messageLabel = new Label();
			this.mainToolStrip = new ToolStrip();
			this.serialNumLabel = new Label();
			this.serialNumTextBox = new TextBox();
			this.mainTabControl.SuspendLayout();
			this.tabPage1.SuspendLayout();
			((ISupportInitialize)(this.infoPictureBox)).BeginInit();
			((ISupportInitialize)(this.footSwitchPictureBox)).BeginInit();
			this.tabPage2.SuspendLayout();
			this.SuspendLayout();
			//
			// mainMenuStrip
			//
			this.mainMenuStrip.Location = new Point(0, 0);
			this.mainMenuStrip.Name = "mainMenuStrip";
			this.mainMenuStrip.Padding = new Padding(7, 2, 0, 2);
			this.mainMenuStrip.Size = new Size(907, 24);
			this.mainMenuStrip.TabIndex = 0;
			this.mainMenuStrip.Text = "menuStrip1";
			//
			// deviceLabel
			//
			this.deviceLabel.AutoSize = true;
			this.deviceLabel.Location = new Point(17, 80);
			this.deviceLabel.Name = "deviceLabel";
			this.deviceLabel.Size = new Size(41, 15);
			this.deviceLabel.TabIndex = 1;
			this.deviceLabel.Text = "label1";
			//
			// deviceComboBox
			//
			this.deviceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.deviceComboBox.FormattingEnabled = true;
			this.deviceComboBox.Location = new Point(64, 77);
			this.deviceComboBox.Margin = new Padding(3, 4, 3, 4);
			this.deviceComboBox.Name = "deviceComboBox";
			this.deviceComboBox.Size = new Size(176, 23);
			this.deviceComboBox.TabIndex = 2;
			this.deviceComboBox.SelectedIndexChanged += new EventHandler(deviceComboBox_SelectedIndexChanged);
			//
			// mainTabControl
			//
			this.mainTabControl.Controls.Add(this.tabPage1);
			this.mainTabControl.Controls.Add(this.tabPage2);
			this.mainTabControl.Location = new Point(21, 111);
			this.mainTabControl.Margin = new Padding(3, 4, 3, 4);
			this.mainTabControl.Name = "mainTabControl";
			this.mainTabControl.SelectedIndex = 0;
			this.mainTabControl.Size = new Size(866, 321);
			this.mainTabControl.TabIndex = 3;
			this.mainTabControl.SelectedIndexChanged += new EventHandler(mainTabControl_SelectedIndexChanged);
			//
			// tabPage1
			//
			this.tabPage1.Controls.Add(this.infoPictureBox);
			this.tabPage1.Controls.Add(this.footSwitchPictureBox);
			this.tabPage1.Controls.Add(this.opModeComboBox);
			this.tabPage1.Controls.Add(this.opModeLabel);
			this.tabPage1.Controls.Add(this.shortCutKeyListView);
			this.tabPage1.Controls.Add(this.targetComboBox);
			this.tabPage1.Controls.Add(this.targetLabel);
			this.tabPage1.Location = new Point(4, 24);
			this.tabPage1.Margin = new Padding(3, 4, 3, 4);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new Padding(3, 4, 3, 4);
			this.tabPage1.Size = new Size(858, 293);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "tabPage1";
			this.tabPage1.UseVisualStyleBackColor = true;
			//
			// infoPictureBox
			//
			this.infoPictureBox.Location = new Point(810, 37);
			this.infoPictureBox.Name = "infoPictureBox";
			this.infoPictureBox.Size = new Size(20, 20);
			this.infoPictureBox.TabIndex = 10;
			this.infoPictureBox.TabStop = false;
			this.infoPictureBox.MouseEnter += new EventHandler(infoPictureBox_MouseEnter);
			this.infoPictureBox.MouseLeave += new EventHandler(infoPictureBox_MouseLeave);
			//
			// footSwitchPictureBox
			//
			this.footSwitchPictureBox.Location = new Point(28, 64);
			this.footSwitchPictureBox.Margin = new Padding(3, 4, 3, 4);
			this.footSwitchPictureBox.Name = "footSwitchPictureBox";
			this.footSwitchPictureBox.Size = new Size(300, 165);
			this.footSwitchPictureBox.TabIndex = 9;
			this.footSwitchPictureBox.TabStop = false;
			//
			// opModeComboBox
			//
			this.opModeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.opModeComboBox.FormattingEnabled = true;
			this.opModeComboBox.Location = new Point(357, 249);
			this.opModeComboBox.Margin = new Padding(3, 4, 3, 4);
			this.opModeComboBox.Name = "opModeComboBox";
			this.opModeComboBox.Size = new Size(284, 23);
			this.opModeComboBox.TabIndex = 8;
			this.opModeComboBox.SelectedIndexChanged += new EventHandler(opModeComboBox_SelectedIndexChanged);
			//
			// opModeLabel
			//
			this.opModeLabel.AutoSize = true;
			this.opModeLabel.Location = new Point(355, 231);
			this.opModeLabel.Name = "opModeLabel";
			this.opModeLabel.Size = new Size(41, 15);
			this.opModeLabel.TabIndex = 7;
			this.opModeLabel.Text = "label1";
			//
			// shortCutKeyListView
			//
			this.shortCutKeyListView.Location = new Point(350, 64);
			this.shortCutKeyListView.Margin = new Padding(3, 4, 3, 4);
			this.shortCutKeyListView.Name = "shortCutKeyListView";
			this.shortCutKeyListView.Size = new Size(480, 113);
			this.shortCutKeyListView.TabIndex = 6;
			this.shortCutKeyListView.UseCompatibleStateImageBehavior = false;
			this.shortCutKeyListView.ColumnWidthChanging += new ColumnWidthChangingEventHandler(shortCutKeyListView_ColumnWidthChanging);
			this.shortCutKeyListView.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(shortCutKeyListView_ItemSelectionChanged);
			this.shortCutKeyListView.SelectedIndexChanged += new EventHandler(shortCutKeyListView_SelectedIndexChanged);
			this.shortCutKeyListView.Enter += new EventHandler(shortCutKeyListView_Enter);
			this.shortCutKeyListView.Leave += new EventHandler(shortCutKeyListView_Leave);
			this.shortCutKeyListView.MouseMove += new MouseEventHandler(shortCutKeyListView_MouseMove);
			//
			// targetComboBox
			//
			this.targetComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.targetComboBox.FormattingEnabled = true;
			this.targetComboBox.Location = new Point(62, 15);
			this.targetComboBox.Margin = new Padding(3, 4, 3, 4);
			this.targetComboBox.Name = "targetComboBox";
			this.targetComboBox.Size = new Size(176, 23);
			this.targetComboBox.TabIndex = 4;
			this.targetComboBox.SelectedIndexChanged += new EventHandler(targetComboBox_SelectedIndexChanged);
			//
			// targetLabel
			//
			this.targetLabel.AutoSize = true;
			this.targetLabel.Location = new Point(15, 18);
			this.targetLabel.Name = "targetLabel";
			this.targetLabel.Size = new Size(41, 15);
			this.targetLabel.TabIndex = 3;
			this.targetLabel.Text = "label1";
			//
			// tabPage2
			//
			this.tabPage2.Controls.Add(this.clearButton);
			this.tabPage2.Controls.Add(this.logTextBox);
			this.tabPage2.Location = new Point(4, 24);
			this.tabPage2.Margin = new Padding(3, 4, 3, 4);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new Padding(3, 4, 3, 4);
			this.tabPage2.Size = new Size(858, 293);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "tabPage2";
			this.tabPage2.UseVisualStyleBackColor = true;
			//
			// clearButton
			//
			this.clearButton.Location = new Point(738, 17);
			this.clearButton.Margin = new Padding(3, 4, 3, 4);
			this.clearButton.Name = "clearButton";
			this.clearButton.Size = new Size(100, 25);
			this.clearButton.TabIndex = 1;
			this.clearButton.Text = "button1";
			this.clearButton.UseVisualStyleBackColor = true;
			this.clearButton.Click += new EventHandler(clearButton_Click);
			//
			// logTextBox
			//
			this.logTextBox.Location = new Point(8, 12);
			this.logTextBox.Margin = new Padding(3, 4, 3, 4);
			this.logTextBox.Multiline = true;
			this.logTextBox.Name = "logTextBox";
			this.logTextBox.ScrollBars = ScrollBars.Vertical;
			this.logTextBox.Size = new Size(711, 274);
			this.logTextBox.TabIndex = 0;
			this.logTextBox.KeyDown += new KeyEventHandler(logTextBox_KeyDown);
			//
			// closeButton
			//
			this.closeButton.Location = new Point(785, 448);
			this.closeButton.Margin = new Padding(3, 4, 3, 4);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new Size(100, 25);
			this.closeButton.TabIndex = 4;
			this.closeButton.Text = "button1";
			this.closeButton.UseVisualStyleBackColor = true;
			this.closeButton.Click += new EventHandler(closeButton_Click);
			//
			// transferButton
			//
			this.transferButton.Location = new Point(632, 448);
			this.transferButton.Margin = new Padding(3, 4, 3, 4);
			this.transferButton.Name = "transferButton";
			this.transferButton.Size = new Size(147, 25);
			this.transferButton.TabIndex = 5;
			this.transferButton.Text = "button2";
			this.transferButton.UseVisualStyleBackColor = true;
			this.transferButton.Click += new EventHandler(transferButton_Click);
			//
			// messageLabel
			//
			this.messageLabel.AutoSize = true;
			this.messageLabel.Location = new Point(23, 454);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new Size(41, 15);
			this.messageLabel.TabIndex = 6;
			this.messageLabel.Text = "label1";
			//
			// mainToolStrip
			//
			this.mainToolStrip.Location = new Point(0, 24);
			this.mainToolStrip.Name = "mainToolStrip";
			this.mainToolStrip.Size = new Size(907, 25);
			this.mainToolStrip.TabIndex = 7;
			this.mainToolStrip.Text = "toolStrip1";
			//
			// serialNumLabel
			//
			this.serialNumLabel.AutoSize = true;
			this.serialNumLabel.Location = new Point(278, 80);
			this.serialNumLabel.Name = "serialNumLabel";
			this.serialNumLabel.Size = new Size(41, 15);
			this.serialNumLabel.TabIndex = 8;
			this.serialNumLabel.Text = "label1";
			//
			// serialNumTextBox
			//
			this.serialNumTextBox.Location = new Point(330, 77);
			this.serialNumTextBox.Margin = new Padding(3, 4, 3, 4);
			this.serialNumTextBox.Name = "serialNumTextBox";
			this.serialNumTextBox.Size = new Size(176, 21);
			this.serialNumTextBox.TabIndex = 9;
			//
			// MainForm
			//
			this.AutoScaleDimensions = new SizeF(7F, 15F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(907, 493);
			this.Controls.Add(this.serialNumTextBox);
			this.Controls.Add(this.serialNumLabel);
			this.Controls.Add(this.mainToolStrip);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.transferButton);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.mainTabControl);
			this.Controls.Add(this.deviceComboBox);
			this.Controls.Add(this.deviceLabel);
			this.Controls.Add(this.mainMenuStrip);
			this.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.MainMenuStrip = this.mainMenuStrip;
			this.Margin = new Padding(3, 4, 3, 4);
			this.Name = "MainForm";
			this.Text = "Form1";
			this.Activated += new EventHandler(MainForm_Activated);
			this.Deactivate += new EventHandler(MainForm_Deactivate);
			this.FormClosing += new FormClosingEventHandler(MainForm_FormClosing);
			this.Load += new EventHandler(MainForm_Load);
			this.mainTabControl.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage1.PerformLayout();
			((ISupportInitialize)(this.infoPictureBox)).EndInit();
			((ISupportInitialize)(this.footSwitchPictureBox)).EndInit();
			this.tabPage2.ResumeLayout(false);
			this.tabPage2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Builds the designer controls, then fixes the window size and hides minimize and
		/// maximize; menus, toolbar and localized texts are added later in MainForm_Load.
		/// </summary>
		public MainForm()
		{
			this.InitializeComponent();
			this.StartPosition = FormStartPosition.CenterScreen;
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
		}

		/// <summary>
		/// Recomputes the File menu state each time it opens, so it reflects the current pedal,
		/// selection and mode. Every item starts enabled and each rule only disables.
		/// </summary>
		private void FileMenu_DropDownOpening(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			bool newTemplateEnabled = true;
			bool loadTemplateEnabled = true;
			bool saveEnabled = true;
			bool saveTemplateAsEnabled = true;
			bool deleteTemplateEnabled = true;
			bool selectDisplayLanguageEnabled = true;
			bool readFromDeviceEnabled = true;
			bool transferToDeviceEnabled = true;
			bool resetDeviceEnabled = true;
			bool exitEnabled = true;
			// The connected-pedal entry is not a saved template, so it can be neither overwritten
			// nor deleted.
			if (this.SelectedCurrentFootSwitch()) {
				saveEnabled = false;
				deleteTemplateEnabled = false;
			}
			if (template != null && template.isDefault) {
				deleteTemplateEnabled = false;
			}
			// Without an open pedal there is nothing to read, write or reset.
			if (footSwitch == null) {
				readFromDeviceEnabled = false;
				transferToDeviceEnabled = false;
				resetDeviceEnabled = false;
			}
			// Writing mode leaves only Exit enabled.
			if (appMode == AppMode.Writing) {
				newTemplateEnabled = false;
				loadTemplateEnabled = false;
				saveEnabled = false;
				saveTemplateAsEnabled = false;
				deleteTemplateEnabled = false;
				selectDisplayLanguageEnabled = false;
				readFromDeviceEnabled = false;
				transferToDeviceEnabled = false;
				resetDeviceEnabled = false;
			}
			newTemplateMenuItem!.Enabled = newTemplateEnabled;
			loadTemplateMenuItem!.Enabled = loadTemplateEnabled;
			saveMenuItem!.Enabled = saveEnabled;
			saveTemplateAsMenuItem!.Enabled = saveTemplateAsEnabled;
			deleteTemplateMenuItem!.Enabled = deleteTemplateEnabled;
			selectDisplayLanguageMenuItem!.Enabled = selectDisplayLanguageEnabled;
			readFromDeviceMenuItem!.Enabled = readFromDeviceEnabled;
			transferToDeviceMenuItem!.Enabled = transferToDeviceEnabled;
			resetDeviceMenuItem!.Enabled = resetDeviceEnabled;
			exitMenuItem!.Enabled = exitEnabled;
		}

		/// <summary>
		/// All Help items are always enabled; the handler only mirrors the File menu pattern.
		/// </summary>
		private void HelpMenu_DropDownOpening(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			bool contentsEnabled = true;
			bool legalInformationEnabled = true;
			bool aboutEnabled = true;
			contentsMenuItem!.Enabled = contentsEnabled;
			legalInformationMenuItem!.Enabled = legalInformationEnabled;
			aboutMenuItem!.Enabled = aboutEnabled;
		}

		/// <summary>
		/// Failure, including a cancelled name dialog, is only traced; the user sees no message.
		/// </summary>
		private void NewTemplateMenuItem_Click(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (!this.NewTemplate()) {
				DebugLog.TraceErr(string.Format("{0} Failed to add new template", funcName));
			}
		}

		private void LoadTemplateMenuItem_Click(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (!this.LoadTemplate()) {
				DebugLog.TraceErr(string.Format("{0} Failed to load template", funcName));
			}
		}

		/// <summary>
		/// When the pedal entry is selected, SaveTemplate(true) goes to Save As, because the
		/// pedal's settings have no template file to overwrite.
		/// </summary>
		private void SaveMenuItem_Click(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (!this.SaveTemplate(this.SelectedCurrentFootSwitch())) {
				DebugLog.TraceErr(string.Format("{0} Failed to save template", funcName));
			}
		}

		private void SaveTemplateAsMenuItem_Click(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (!this.SaveTemplateAs()) {
				DebugLog.TraceErr(string.Format("{0} Failed SaveTemplateAsMenuItemProc", funcName));
			}
		}

		/// <summary>
		/// Deletes the selected saved template after confirmation; the default template and the
		/// absent case are refused before any dialog appears.
		/// </summary>
		private void DeleteTemplateMenuItem_Click(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (template == null) {
				DebugLog.TraceErr(string.Format("{0} No template", funcName));
				return;
			}
			if (template.isDefault) {
				DebugLog.TraceErr(string.Format("{0} Can't remove default template", funcName));
				return;
			}
			DialogResult result = MessageForm.Show(Localize.GetString("IDS_Message_Delete_template"),
				Localize.GetString("IDS_AppName_Title"),
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Information,
				MessageBoxDefaultButton.Button1);
			if (result == DialogResult.No) {
				return;
			}
			if (!templateList.RemoveTemplate(template.GetTitle())) {
				DebugLog.TraceErr(string.Format("{0} Failed to remove template", funcName));
				return;
			}
			// An empty title makes ResetTargetComboBox select the first remaining entry.
			this.ResetTargetComboBox(string.Empty);
		}

		/// <summary>
		/// The new language is only stored in Settings. The message asks for a restart, because the
		/// texts already set on the controls stay as they are.
		/// </summary>
		private void SelectDisplayLanguageMenuItem_Click(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			using (LanguageForm form = new LanguageForm()) {
				if (form.ShowDialog() != DialogResult.OK) {
					return;
				}
				// An empty id or the current language leaves Settings untouched and shows no
				// restart message.
				if (form.languageId.Length > 0 && form.languageId != Settings.GetInstance().language) {
					Settings.GetInstance().language = form.languageId;
					MessageForm.Show(Localize.GetString("IDS_Message_Restart"),
						Localize.GetString("IDS_AppName_Title"),
						MessageBoxButtons.OK,
						MessageBoxIcon.Information);
				}
			}
		}

		/// <summary>
		/// Reloads the pedal state through ResetDeviceSettings and then rebuilds the target list,
		/// so the working copy is taken again from the pedal.
		/// </summary>
		private void ReadFromDeviceMenuItem_Click(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (footSwitch == null) {
				DebugLog.TraceErr(string.Format("{0} Not found foot switch", funcName));
				return;
			}
			if (!footSwitch.ResetDeviceSettings()) {
				DebugLog.TraceErr(string.Format("{0} Failed to reset foot switch settings", funcName));
				return;
			}
			// With resetControls set, the target handler treats the reselection as a change even
			// when the title is the same, skips its prompt and rebuilds the template copy.
			resetControls = true;
			this.ResetTargetComboBox(Settings.GetInstance().lastSelectedTemplate);
			resetControls = false;
		}

		/// <summary>
		/// Moving focus off the list first commits any open row edit into template, so the transfer
		/// includes the keys just typed.
		/// </summary>
		private void TransferToDeviceMenuItem_Click(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (footSwitch == null) {
				DebugLog.TraceErr(string.Format("{0} Not found foot switch", funcName));
				return;
			}
			this.LeaveShortCutKeyListViewFocus();
			if (!this.TransferSettingsToFootSwitch()) {
				DebugLog.TraceErr(string.Format("{0} Failed to transfer settings", funcName));
				return;
			}
			this.ShowFloatingMessage(Localize.GetString("IDS_Message_Setting_complete"), 1000);
		}

		/// <summary>
		/// After confirmation, restores the pedal defaults, rereads them through
		/// ReadFromDeviceMenuItem_Click and shows keyboard mode in the combo.
		/// </summary>
		private void ResetDeviceMenuItem_Click(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (footSwitch == null) {
				DebugLog.TraceErr(string.Format("{0} Not found foot switch", funcName));
				return;
			}
			DialogResult result = MessageForm.Show(Localize.GetString("IDS_Message_footswitch_Reset"),
				Localize.GetString("IDS_AppName_Title"),
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Information,
				MessageBoxDefaultButton.Button1);
			if (result == DialogResult.No) {
				return;
			}
			footSwitch.RestoreDefaultSettings();
			this.ReadFromDeviceMenuItem_Click(null, EventArgs.Empty);
			// Setting this index fires opModeComboBox_SelectedIndexChanged, which writes the
			// keyboard mode bits into the working template unless the same text is already
			// recorded.
			opModeComboBox!.SelectedIndex = OPMODECOMBOINDEX_KEYBOARD;
			this.ResetSelectedTargetComboBoxItem();
			this.ShowFloatingMessage(Localize.GetString("IDS_Message_Setting_complete"), 1000);
		}

		/// <summary>
		/// Exit follows the Close button path, so the unsaved-change prompts run before the form
		/// closes.
		/// </summary>
		private void ExitMenuItem_Click(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			this.closeButton_Click(null, EventArgs.Empty);
		}

		/// <summary>
		/// The help file chosen depends on whether the app runs in Writing mode. A missing file is
		/// only traced, and any exception from starting it is caught and traced.
		/// </summary>
		private void ContentsMenuItem_Click(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			string helpFilePath = Localize.GetInstance().GetHelpFilePath(appMode == AppMode.Writing);
			if (!File.Exists(helpFilePath)) {
				DebugLog.TraceErr(string.Format("{0} Not exist help file", funcName));
				return;
			}
			try {
				Process.Start(helpFilePath);
			}
			catch (Exception ex) {
				DebugLog.TraceErr(string.Format("{0} Exception, {1}", funcName, ex.Message));
			}
		}

		/// <summary>
		/// Opens the trademarks document the same way as the help file; a missing file or a failing
		/// start is only traced.
		/// </summary>
		private void LegalInformationMenuItem_Click(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			string trademarksFilePath = Localize.GetInstance().GetTrademarksFilePath();
			if (!File.Exists(trademarksFilePath)) {
				DebugLog.TraceErr(string.Format("{0} Not exist trademarks file", funcName));
				return;
			}
			try {
				Process.Start(trademarksFilePath);
			}
			catch (Exception ex) {
				DebugLog.TraceErr(string.Format("{0} Exception, {1}", funcName, ex.Message));
			}
		}

		private void AboutMenuItem_Click(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			using (AboutForm form = new AboutForm()) {
				form.ShowDialog();
			}
		}

		/// <summary>
		/// Single Click handler for every menu item. It commits any open list edit first, then
		/// dispatches on the sender instance.
		/// </summary>
		private void MenuItem_Click(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			this.LeaveShortCutKeyListViewFocus();
			if (sender == newTemplateMenuItem) {
				this.NewTemplateMenuItem_Click(sender, e);
			}
			else if (sender == loadTemplateMenuItem) {
				this.LoadTemplateMenuItem_Click(sender, e);
			}
			else if (sender == saveMenuItem) {
				this.SaveMenuItem_Click(sender, e);
			}
			else if (sender == saveTemplateAsMenuItem) {
				this.SaveTemplateAsMenuItem_Click(sender, e);
			}
			else if (sender == deleteTemplateMenuItem) {
				this.DeleteTemplateMenuItem_Click(sender, e);
			}
			else if (sender == selectDisplayLanguageMenuItem) {
				this.SelectDisplayLanguageMenuItem_Click(sender, e);
			}
			else if (sender == readFromDeviceMenuItem) {
				this.ReadFromDeviceMenuItem_Click(sender, e);
			}
			else if (sender == transferToDeviceMenuItem) {
				this.TransferToDeviceMenuItem_Click(sender, e);
			}
			else if (sender == resetDeviceMenuItem) {
				this.ResetDeviceMenuItem_Click(sender, e);
			}
			else if (sender == exitMenuItem) {
				this.ExitMenuItem_Click(sender, e);
			}
			else if (sender == contentsMenuItem) {
				this.ContentsMenuItem_Click(sender, e);
			}
			else if (sender == legalInformationMenuItem) {
				this.LegalInformationMenuItem_Click(sender, e);
			}
			else if (sender == aboutMenuItem) {
				this.AboutMenuItem_Click(sender, e);
			}
		}

		/// <summary>
		/// Builds the File and Help menus in code, so their texts come from Localize. It must run
		/// before anything reads the menu item fields, since they stay null until here.
		/// </summary>
		private void CreateMenuItems()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			//
			// File menu
			//
			ToolStripMenuItem topMenuItem = new ToolStripMenuItem();
			topMenuItem.Text = Localize.GetString("IDS_Menu_File");
			// Item enable states are computed on opening, not kept up to date as state changes.
			topMenuItem.DropDownOpening += new EventHandler(this.FileMenu_DropDownOpening);
			mainMenuStrip!.Items.Add(topMenuItem);

			newTemplateMenuItem = new ToolStripMenuItem();
			newTemplateMenuItem.Text = Localize.GetString("IDS_Menu_File_NewTemplate");
			newTemplateMenuItem.ShortcutKeys = Keys.Control | Keys.N;
			newTemplateMenuItem.Image = FTSWTool.Properties.Resources.TB_New;
			newTemplateMenuItem.Click += new EventHandler(this.MenuItem_Click);
			topMenuItem.DropDownItems.Add(newTemplateMenuItem);

			loadTemplateMenuItem = new ToolStripMenuItem();
			loadTemplateMenuItem.Text = Localize.GetString("IDS_Menu_File_LoadTemplate");
			loadTemplateMenuItem.ShortcutKeys = Keys.Control | Keys.T;
			loadTemplateMenuItem.Image = FTSWTool.Properties.Resources.TB_Import;
			loadTemplateMenuItem.Click += new EventHandler(this.MenuItem_Click);
			topMenuItem.DropDownItems.Add(loadTemplateMenuItem);

			saveMenuItem = new ToolStripMenuItem();
			saveMenuItem.Text = Localize.GetString("IDS_Menu_File_Save");
			saveMenuItem.Image = FTSWTool.Properties.Resources.TB_Save;
			saveMenuItem.Click += new EventHandler(this.MenuItem_Click);
			topMenuItem.DropDownItems.Add(saveMenuItem);

			saveTemplateAsMenuItem = new ToolStripMenuItem();
			saveTemplateAsMenuItem.Text = Localize.GetString("IDS_Menu_File_SaveAs");
			saveTemplateAsMenuItem.Image = FTSWTool.Properties.Resources.TB_Export;
			saveTemplateAsMenuItem.Click += new EventHandler(this.MenuItem_Click);
			topMenuItem.DropDownItems.Add(saveTemplateAsMenuItem);

			deleteTemplateMenuItem = new ToolStripMenuItem();
			deleteTemplateMenuItem.Text = Localize.GetString("IDS_Menu_File_DeleteTemplate");
			deleteTemplateMenuItem.Image = FTSWTool.Properties.Resources.TB_Delete;
			deleteTemplateMenuItem.Click += new EventHandler(this.MenuItem_Click);
			topMenuItem.DropDownItems.Add(deleteTemplateMenuItem);

			topMenuItem.DropDownItems.Add(new ToolStripSeparator());

			selectDisplayLanguageMenuItem = new ToolStripMenuItem();
			selectDisplayLanguageMenuItem.Text = Localize.GetString("IDS_Menu_File_SelectDisplayLanguage");
			selectDisplayLanguageMenuItem.Click += new EventHandler(this.MenuItem_Click);
			topMenuItem.DropDownItems.Add(selectDisplayLanguageMenuItem);

			topMenuItem.DropDownItems.Add(new ToolStripSeparator());

			readFromDeviceMenuItem = new ToolStripMenuItem();
			readFromDeviceMenuItem.Text = Localize.GetString("IDS_Menu_File_ReadFromFootSwitch");
			readFromDeviceMenuItem.Click += new EventHandler(this.MenuItem_Click);
			topMenuItem.DropDownItems.Add(readFromDeviceMenuItem);

			transferToDeviceMenuItem = new ToolStripMenuItem();
			transferToDeviceMenuItem.Text = Localize.GetString("IDS_Menu_File_TransferToFootSwitch");
			transferToDeviceMenuItem.Click += new EventHandler(this.MenuItem_Click);
			topMenuItem.DropDownItems.Add(transferToDeviceMenuItem);

			resetDeviceMenuItem = new ToolStripMenuItem();
			resetDeviceMenuItem.Text = Localize.GetString("IDS_Menu_File_ResetFootswitch");
			resetDeviceMenuItem.Click += new EventHandler(this.MenuItem_Click);
			topMenuItem.DropDownItems.Add(resetDeviceMenuItem);

			topMenuItem.DropDownItems.Add(new ToolStripSeparator());

			exitMenuItem = new ToolStripMenuItem();
			exitMenuItem.Text = Localize.GetString("IDS_Menu_File_Exit");
			exitMenuItem.Click += new EventHandler(this.MenuItem_Click);
			topMenuItem.DropDownItems.Add(exitMenuItem);

			//
			// Help menu
			//
			topMenuItem = new ToolStripMenuItem();
			topMenuItem.Text = Localize.GetString("IDS_Menu_Help");
			topMenuItem.DropDownOpening += new EventHandler(this.HelpMenu_DropDownOpening);
			mainMenuStrip!.Items.Add(topMenuItem);

			contentsMenuItem = new ToolStripMenuItem();
			contentsMenuItem.Text = Localize.GetString("IDS_Menu_Contents");
			contentsMenuItem.ShortcutKeys = Keys.F1;
			contentsMenuItem.Click += new EventHandler(this.MenuItem_Click);
			topMenuItem.DropDownItems.Add(contentsMenuItem);

			legalInformationMenuItem = new ToolStripMenuItem();
			legalInformationMenuItem.Text = Localize.GetString("IDS_Menu_LegalNotices");
			legalInformationMenuItem.Click += new EventHandler(this.MenuItem_Click);
			topMenuItem.DropDownItems.Add(legalInformationMenuItem);

			topMenuItem.DropDownItems.Add(new ToolStripSeparator());

			aboutMenuItem = new ToolStripMenuItem();
			aboutMenuItem.Text = Localize.GetString("IDS_Menu_About");
			aboutMenuItem.Click += new EventHandler(this.MenuItem_Click);
			topMenuItem.DropDownItems.Add(aboutMenuItem);
		}

		/// <summary>
		/// Sets the toolbar buttons with the same rules as the File menu. It is called after each
		/// target change and at load, not each time the toolbar is used.
		/// </summary>
		private void ResetEnabledToolBarItems()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			bool readFromDeviceEnabled = true;
			bool newTemplateEnabled = true;
			bool saveTemplateEnabled = true;
			bool saveAsTemplateEnabled = true;
			bool loadTemplateEnabled = true;
			bool deleteTemplateEnabled = true;
			if (this.SelectedCurrentFootSwitch()) {
				saveTemplateEnabled = false;
				deleteTemplateEnabled = false;
			}
			if (template != null && template.isDefault) {
				deleteTemplateEnabled = false;
			}
			// Writing mode disables every toolbar button.
			if (appMode == AppMode.Writing) {
				readFromDeviceEnabled = false;
				newTemplateEnabled = false;
				saveTemplateEnabled = false;
				saveAsTemplateEnabled = false;
				loadTemplateEnabled = false;
				deleteTemplateEnabled = false;
			}
			readFromDeviceButton!.Enabled = readFromDeviceEnabled;
			newTemplateButton!.Enabled = newTemplateEnabled;
			saveTemplateButton!.Enabled = saveTemplateEnabled;
			saveAsTemplateButton!.Enabled = saveAsTemplateEnabled;
			loadTemplateButton!.Enabled = loadTemplateEnabled;
			deleteTemplateButton!.Enabled = deleteTemplateEnabled;
		}

		/// <summary>
		/// Shared Click handler for the toolbar. Like MenuItem_Click, it commits any open list edit
		/// before dispatching to the matching menu handler.
		/// </summary>
		private void ToolBarItem_Click(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			this.LeaveShortCutKeyListViewFocus();
			if (sender == readFromDeviceButton) {
				this.ReadFromDeviceMenuItem_Click(sender, e);
			}
			else if (sender == newTemplateButton) {
				this.NewTemplateMenuItem_Click(sender, e);
			}
			else if (sender == saveTemplateButton) {
				this.SaveMenuItem_Click(sender, e);
			}
			else if (sender == saveAsTemplateButton) {
				this.SaveTemplateAsMenuItem_Click(sender, e);
			}
			else if (sender == loadTemplateButton) {
				this.LoadTemplateMenuItem_Click(sender, e);
			}
			else if (sender == deleteTemplateButton) {
				this.DeleteTemplateMenuItem_Click(sender, e);
			}
		}

		/// <summary>
		/// Builds the toolbar with 32 by 32 images; the buttons reuse the menu handlers through
		/// ToolBarItem_Click.
		/// </summary>
		private void CreateToolBarItems()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			mainToolStrip!.ImageScalingSize = new Size(32, 32);

			readFromDeviceButton = new ToolStripButton();
			readFromDeviceButton.Image = FTSWTool.Properties.Resources.TB_Refresh;
			readFromDeviceButton.ToolTipText = Localize.GetString("IDS_Tooltip_Refresh");
			readFromDeviceButton.Click += new EventHandler(this.ToolBarItem_Click);
			mainToolStrip.Items.Add(readFromDeviceButton);

			mainToolStrip.Items.Add(new ToolStripSeparator());

			newTemplateButton = new ToolStripButton();
			newTemplateButton.Image = FTSWTool.Properties.Resources.TB_New;
			newTemplateButton.ToolTipText = Localize.GetString("IDS_Tooltip_NewTemplate");
			newTemplateButton.Click += new EventHandler(this.ToolBarItem_Click);
			mainToolStrip.Items.Add(newTemplateButton);

			saveTemplateButton = new ToolStripButton();
			saveTemplateButton.Image = FTSWTool.Properties.Resources.TB_Save;
			saveTemplateButton.ToolTipText = Localize.GetString("IDS_Tooltip_Save");
			saveTemplateButton.Click += new EventHandler(this.ToolBarItem_Click);
			mainToolStrip.Items.Add(saveTemplateButton);

			saveAsTemplateButton = new ToolStripButton();
			saveAsTemplateButton.Image = FTSWTool.Properties.Resources.TB_Export;
			saveAsTemplateButton.ToolTipText = Localize.GetString("IDS_Tooltip_SaveAs");
			saveAsTemplateButton.Click += new EventHandler(this.ToolBarItem_Click);
			mainToolStrip.Items.Add(saveAsTemplateButton);

			loadTemplateButton = new ToolStripButton();
			loadTemplateButton.Image = FTSWTool.Properties.Resources.TB_Import;
			loadTemplateButton.ToolTipText = Localize.GetString("IDS_Tooltip_LoadTemplate");
			loadTemplateButton.Click += new EventHandler(this.ToolBarItem_Click);
			mainToolStrip.Items.Add(loadTemplateButton);

			deleteTemplateButton = new ToolStripButton();
			deleteTemplateButton.Image = FTSWTool.Properties.Resources.TB_Delete;
			deleteTemplateButton.ToolTipText = Localize.GetString("IDS_Tooltip_DeleteTemplaye");
			deleteTemplateButton.Click += new EventHandler(this.ToolBarItem_Click);
			mainToolStrip.Items.Add(deleteTemplateButton);
		}

		/// <summary>
		/// The base handler runs first. Only device arrival is taken from WM_DEVICECHANGE; removal
		/// comes through the application-defined WM_DEVICE_NOT_CONNECTED.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			if (m.Msg == WM_DEVICECHANGE) {
				if ((int)m.WParam == DBT_DEVICEARRIVAL) {
					this.DeviceAdded();
				}
			}
			// Hook messages give the key as LParam and the scan code as WParam. They are folded
			// into editShortCut whenever the key is known.
			if (m.Msg == WM_KEYBOARDHOOK_KEYDOWN || m.Msg == WM_KEYBOARDHOOK_KEYUP) {
				int keyState = WM_KEYDOWN;
				if (m.Msg == WM_KEYBOARDHOOK_KEYDOWN) {
					keyState = WM_KEYDOWN;
				}
				else if (m.Msg == WM_KEYBOARDHOOK_KEYUP) {
					keyState = WM_KEYUP;
				}
				// On the configuration tab, a known key refreshes the selected row's text and the
				// edited mark. On the test tab, only key-down events are logged.
				if (this.SetKeyboardKeyEventToEditInfo((Keys)(int)m.LParam, (uint)(int)m.WParam, keyState)) {
					if (mainTabControl!.SelectedIndex == MAINTABINDEX_CONFIG) {
						this.ResetShortCutKeyInSelectedRowForEdit();
						this.ResetSelectedTargetComboBoxItem();
					}
					else if (mainTabControl!.SelectedIndex == MAINTABINDEX_TEST && keyState == WM_KEYDOWN) {
						this.OutputLogMessageFromEditInfo();
					}
				}
				// Each key-up on the test tab clears the collected keys but keeps the press type,
				// so the next press is compared from an empty start.
				if (mainTabControl!.SelectedIndex == MAINTABINDEX_TEST && keyState == WM_KEYUP) {
					byte type = editShortCut.type;
					editShortCut.ClearTemplateShortCut();
					editShortCut.type = type;
				}
			}
			// Removal of the pedal goes through the same debounce timer as arrival.
			if (m.Msg == WM_DEVICE_NOT_CONNECTED) {
				DebugLog.TraceDbg("WM_DEVICE_NOT_CONNECTED");
				this.DeviceRemoved();
			}
		}

		/// <summary>
		/// Order matters here: menus and toolbar must exist before InitializeControls and
		/// ResetEnabledToolBarItems use them. A failure to set up help files or templates shows a
		/// message and closes the form.
		/// </summary>
		private void MainForm_Load(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			this.Icon = Utility.GetApplicationIcon();
			this.CreateMenuItems();
			this.CreateToolBarItems();
			this.InitializeControls();
			if (!Localize.GetInstance().InitializeHelpFilesForFirstAppLaunch()) {
				MessageForm.Show(Localize.GetString("IDS_Message_SaveSetting"),
					Localize.GetString("IDS_AppName_Title"),
					MessageBoxButtons.OK,
					MessageBoxIcon.Exclamation);
				Close();
				return;
			}
			if (!templateList.Initialize()) {
				MessageForm.Show(Localize.GetString("IDS_Message_SaveSetting"),
					Localize.GetString("IDS_AppName_Title"),
					MessageBoxButtons.OK,
					MessageBoxIcon.Exclamation);
				Close();
				return;
			}

			// The mode is fixed by whether Escape is held down at this moment. Every later step,
			// including the first device scan, depends on it.
			this.CheckApplicationMode();
			if (appMode == AppMode.Writing && Settings.GetInstance().writingModeMsg != 0) {
				using (WritingModeMsgForm form = new WritingModeMsgForm()) {
					form.ShowDialog();
				}
			}
			// The first scan runs with whenLoad true, so the UI is filled even when no pedal is
			// found. The USB notification is registered only afterwards.
			this.DeviceChanged(true);
			this.hNotification = UsbNotification.RegisterUsbDeviceNotification(this.Handle);
			this.ResetEnabledToolBarItems();

			// In Writing mode the list is greyed and locked, and the transfer button is hidden.
			// Setting TopMost on and off brings the window to the front.
			if (appMode == AppMode.Writing) {
				shortCutKeyListView!.ForeColor = Color.Gray;
				opModeComboBox!.Enabled = false;
				this.ResetTransferButton();
				this.ResetMessageLabel();
				this.TopMost = true;
				this.TopMost = false;
				this.Activate();
			}
		}

		/// <summary>
		/// Unless ClosingFormProc already accepted the close, it is run here and a false result
		/// cancels closing. Then the floating message, the pedal and the notification handle are
		/// released.
		/// </summary>
		private void MainForm_FormClosing(object? sender, FormClosingEventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (!acceptedCloseForm) {
				if (!this.ClosingFormProc()) {
					e.Cancel = true;
					return;
				}
			}

			FloatingMsgForm.CloseFloatingMessage();
			if (footSwitch != null) {
				footSwitch.CloseFootSwitch();
				footSwitch = null;
			}
			footSwitchList.CloseAllFootSwitch();
			if (hNotification != IntPtr.Zero) {
				UsbNotification.UnregisterUsbDeviceNotification(hNotification);
			}
		}

		private void MainForm_Activated(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			// On the test tab the hook is held only while the form is active and a pedal is
			// connected, and the previous press is cleared first.
			if (mainTabControl!.SelectedIndex == MAINTABINDEX_TEST && footSwitch != null) {
				editShortCut.ClearTemplateShortCut();
				keyboardHook.RegisterKeyboardHook(this.Handle, true);
			}
		}

		private void MainForm_Deactivate(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			this.LeaveShortCutKeyListViewFocus();
			keyboardHook.UnregisterKeyboardHook();
		}

		/// <summary>
		/// Skips a reselection of the same device. For a user change with an open working template,
		/// it offers to save unsaved edits before the target list is rebuilt for the new device.
		/// </summary>
		private void deviceComboBox_SelectedIndexChanged(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(string.Format("{0} {1}", funcName, deviceComboBox!.Text));

			// Programmatic fills through ResetDeviceComboBox always pass, because the device list
			// was just rebuilt.
			if ((!selectDeviceComboBox
			  && selectedDeviceComboBox.Length > 0
			  && selectedDeviceComboBox == deviceComboBox!.Text)) {
				DebugLog.TraceDbg(string.Format("{0} Not changed", funcName));
				return;
			}

			bool isCheckTemplate = true;
			if (template == null
			 || selectDeviceComboBox) {
				isCheckTemplate = false;
			}

			if (isCheckTemplate) {
				// The edit is compared with the stored template of the current title; when the
				// title has no stored template, such as the pedal entry, no prompt appears.
				Template? savedTemplate = templateList.GetTemplate(this.GetSelectedTargetComboBoxItem());
				if (savedTemplate != null && !template!.EqualTemplate(savedTemplate)) {
					DialogResult result = MessageForm.Show(Localize.GetString("IDS_Message_SaveTemplate"),
						Localize.GetString("IDS_AppName_Title"),
						MessageBoxButtons.YesNoCancel,
						MessageBoxIcon.Warning,
						MessageBoxDefaultButton.Button1);
					if (result == DialogResult.Yes) {
						if (!this.SaveTemplate(false)) {
							DebugLog.TraceErr(string.Format("{0} Failed to save template", funcName));
						}
					}
					else if (result == DialogResult.Cancel) {
						// Cancel restores the previous device. That fires this handler again,
						// which returns at the "Not changed" check because the text matches
						// selectedDeviceComboBox.
						deviceComboBox!.SelectedItem = selectedDeviceComboBox;
						return;
					}
				}
			}
			// In Setting mode with a pedal, the target list opens on the pedal entry. Otherwise it
			// reopens the template used last.
			if (footSwitch != null && appMode == AppMode.Setting) {
				this.ResetTargetComboBox(Localize.GetString("IDS_Curret_Device"));
			}
			else {
				this.ResetTargetComboBox(Settings.GetInstance().lastSelectedTemplate);
			}
			Settings.GetInstance().lastSelectedDevice = deviceComboBox!.Text;
			selectedDeviceComboBox = deviceComboBox!.Text;
		}

		/// <summary>
		/// Leaving for the configuration tab drops the hook. Entering the test tab with a pedal
		/// clears the last keys and hooks the keyboard so presses can be logged.
		/// </summary>
		private void mainTabControl_SelectedIndexChanged(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(string.Format("{0} {1}", funcName, mainTabControl!.SelectedIndex));
			if (mainTabControl!.SelectedIndex == MAINTABINDEX_CONFIG) {
				keyboardHook.UnregisterKeyboardHook();
			}
			else if (mainTabControl!.SelectedIndex == MAINTABINDEX_TEST) {
				if (footSwitch != null) {
					editShortCut.ClearTemplateShortCut();
					keyboardHook.RegisterKeyboardHook(this.Handle, true);
				}
			}
			this.ResetTransferButton();
		}

		/// <summary>
		/// Handles a target selection by the user or by code. It may prompt to transfer or save the
		/// old edits, then rebuilds the working template, the list, the mode combo and the toolbar
		/// for the new title.
		/// </summary>
		private void targetComboBox_SelectedIndexChanged(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(string.Format("{0} {1}", funcName, targetComboBox!.Text));

			if (ignoreTargetComboBoxSelectedIndexChanged) {
				DebugLog.TraceDbg(string.Format("{0} Ignore", funcName));
				return;
			}
			// Without this check, rewriting the entry text to add or drop the edited mark would
			// count as a new selection.
			if ((!resetControls
			  && !selectTargetComboBox
			  && selectedTargetComboBox.Length > 0
			  && selectedTargetComboBox == this.GetSelectedTargetComboBoxItem())) {
				DebugLog.TraceDbg(string.Format("{0} Not changed", funcName));
				return;
			}

			bool isCheckTemplate = true;
			if (template == null
			 || resetControls
			 || selectTargetComboBox
			 || saveTemplateAs) {
				isCheckTemplate = false;
			}

			if (isCheckTemplate) {
				// Leaving the pedal entry compares the edit with the pedal's own template and
				// offers a transfer. Leaving a saved template offers a save.
				if (footSwitch != null && selectedTargetComboBox == Localize.GetString("IDS_Curret_Device")) {
					if (!footSwitch.template.EqualTemplate(template!)) {
						DialogResult result = MessageForm.Show(Localize.GetString("IDS_Message_TransferToFootSwitch"),
							Localize.GetString("IDS_AppName_Title"),
							MessageBoxButtons.YesNoCancel,
							MessageBoxIcon.Warning,
							MessageBoxDefaultButton.Button1);
						if (result == DialogResult.Yes) {
							if (!this.TransferSettingsToFootSwitch()) {
								DebugLog.TraceErr(string.Format("{0} Failed to transfer settings", funcName));
							}
							else {
								this.ShowFloatingMessage(Localize.GetString("IDS_Message_Setting_complete"), 1000);
							}
						}
						else if (result == DialogResult.Cancel) {
							// The previous entry may currently be shown as "title *". When the
							// plain title is not in the list, the mark is added so SelectedItem
							// finds it. Reselecting it then returns at the "Not changed" check.
							string cancelItem = selectedTargetComboBox;
							if (!targetComboBox.Items.Contains(cancelItem)) {
								cancelItem += EDITEDMARK;
							}
							targetComboBox.SelectedItem = cancelItem;
							this.ResetSelectedTargetComboBoxItem();
							return;
						}
					}
				}
				else {
					Template? savedTemplate = templateList.GetTemplate(selectedTargetComboBox);
					if (savedTemplate != null && !template!.EqualTemplate(savedTemplate)) {
						DialogResult result = MessageForm.Show(Localize.GetString("IDS_Message_SaveTemplate"),
							Localize.GetString("IDS_AppName_Title"),
							MessageBoxButtons.YesNoCancel,
							MessageBoxIcon.Warning,
							MessageBoxDefaultButton.Button1);
						if (result == DialogResult.Yes) {
							if (!this.SaveTemplate(false)) {
								DebugLog.TraceErr(string.Format("{0} Failed to save template", funcName));
							}
						}
						else if (result == DialogResult.Cancel) {
							string cancelItem = selectedTargetComboBox;
							if (!targetComboBox.Items.Contains(cancelItem)) {
								cancelItem += EDITEDMARK;
							}
							targetComboBox.SelectedItem = cancelItem;
							this.ResetSelectedTargetComboBoxItem();
							return;
						}
					}
				}
			}

			// The serial number is shown only while the pedal entry is selected.
			string serialId = string.Empty;
			if (this.SelectedCurrentFootSwitch()) {
				serialId = footSwitch!.serialId;
			}
			serialNumTextBox!.Text = serialId;

			this.ResetTemplate();
			this.ResetFootSwitchPictureBox();
			this.ResetShortCutKeyListView();
			// Cleared so the refresh below is not skipped as "Not changed" when the mode text
			// matches the previous template's.
			selectedOpModeComboBox = string.Empty;
			this.ResetOperationModeComboBox();
			this.ResetEnabledToolBarItems();
			Settings.GetInstance().lastSelectedTemplate = this.GetSelectedTargetComboBoxItem();
			selectedTargetComboBox = this.GetSelectedTargetComboBoxItem();
			// The working copy was just rebuilt from the stored template, so no entry carries an
			// edited mark any more.
			this.RemoveEditedMarkTargetComboBoxItems();
		}

		/// <summary>
		/// A fresh tooltip is made on each entry and disposed on leave, so only one exists at a
		/// time.
		/// </summary>
		private void infoPictureBox_MouseEnter(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (infoToolTip != null) {
				infoToolTip.Dispose();
			}
			infoToolTip = new ToolTip();
			infoToolTip!.Active = true;
			infoToolTip!.SetToolTip(infoPictureBox!, Localize.GetString("IDS_Tooltip_Info"));
		}

		private void infoPictureBox_MouseLeave(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (infoToolTip != null) {
				infoToolTip.Dispose();
			}
			infoToolTip = null;
		}

		/// <summary>
		/// Column resizing is refused, because the clear button and the radio panels are placed by
		/// column and would no longer line up.
		/// </summary>
		private void shortCutKeyListView_ColumnWidthChanging(object? sender, ColumnWidthChangingEventArgs e)
		{
			e.NewWidth = shortCutKeyListView!.Columns[e.ColumnIndex].Width;
			e.Cancel = true;
		}

		/// <summary>
		/// In Writing mode rows cannot be selected, so no edit can start.
		/// </summary>
		private void shortCutKeyListView_ItemSelectionChanged(object? sender, ListViewItemSelectionChangedEventArgs e)
		{
			if (appMode == AppMode.Writing && e.IsSelected) {
				e.Item!.Selected = false;
			}
		}

		/// <summary>
		/// An empty selection ends the edit and writes its keys into the template, while a new
		/// selection starts editing that row. The radio panel colours then follow the edited row.
		/// </summary>
		private void shortCutKeyListView_SelectedIndexChanged(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(string.Format("{0} {1}", funcName, shortCutKeyListView!.SelectedItems.Count));
			if (appMode == AppMode.Writing) {
				return;
			}
			if (shortCutKeyListView!.SelectedItems.Count == 0) {
				this.StopShortCutKeyEdit();
			}
			else {
				this.StartShortCutKeyEdit();
			}
			this.ResetRadioButtonBackColorInShortCutKeyListView();
		}

		/// <summary>
		/// Entering the list hooks the keyboard so typed keys become the edited shortcut.
		/// </summary>
		private void shortCutKeyListView_Enter(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(string.Format("{0} {1}", funcName, shortCutKeyListView!.SelectedItems.Count));
			keyboardHook.RegisterKeyboardHook(this.Handle, false);
			// An edit already open is kept: under Mono a click on another row of the focused list
			// raises Enter again, and restarting would reload the row's stored keys over the typed
			// ones.
			if (shortCutKeyListView!.SelectedItems.Count > 0 && editListViewRow == -1) {
				this.StartShortCutKeyEdit();
			}
			this.ResetRadioButtonBackColorInShortCutKeyListView();
		}

		/// <summary>
		/// Leaving the list drops the hook and commits the edited row.
		/// LeaveShortCutKeyListViewFocus depends on this to commit edits before menu, toolbar, save
		/// or close actions.
		/// </summary>
		private void shortCutKeyListView_Leave(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			keyboardHook.UnregisterKeyboardHook();
			this.StopShortCutKeyEdit();
			this.ResetRadioButtonBackColorInShortCutKeyListView();
		}

		/// <summary>
		/// Shows the full shortcut text as a tooltip only where it is at least as wide as column 2.
		/// The Tag set in ResetShortCutKeyListView marks the shortcut cells. The tooltip is
		/// recreated only when the text changes, not on each mouse move.
		/// </summary>
		private void shortCutKeyListView_MouseMove(object? sender, MouseEventArgs e)
		{
			ListViewItem.ListViewSubItem? subItem = shortCutKeyListView!.HitTest(shortCutKeyListView!.PointToClient(Control.MousePosition)).SubItem;
			bool needToolTip = false;
			string tip = string.Empty;
			if (subItem != null
			 && subItem.Tag != null
			 && (string)subItem.Tag! == Localize.GetString("IDS_Shortcut")
			 && shortCutKeyListView!.Columns[2].Width <= Utility.MeasureStringWidth(subItem.Text, shortCutKeyListView.Font)) {
				tip = subItem.Text;
				needToolTip = true;
			}
			if (needToolTip) {
				if (shortCutKeyToolTip == null
				 || shortCutKeyToolTip!.GetToolTip(shortCutKeyListView!) != tip) {
					if (shortCutKeyToolTip != null) {
						shortCutKeyToolTip.Dispose();
					}
					shortCutKeyToolTip = new ToolTip();
					shortCutKeyToolTip!.Active = needToolTip;
					shortCutKeyToolTip!.SetToolTip(shortCutKeyListView!, tip);
				}
			}
			else {
				if (shortCutKeyToolTip != null) {
					shortCutKeyToolTip.Dispose();
				}
				shortCutKeyToolTip = null;
			}
		}

		/// <summary>
		/// Empties the keys of the edited row while keeping its press type, shows the empty text in
		/// the row and updates the edited mark. The committed template changes only when the edit
		/// stops.
		/// </summary>
		private void listViewClearButton_Click(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (listViewClearButton == null) {
				DebugLog.TraceErr(string.Format("{0} No listViewButton", funcName));
				return;
			}
			byte type = editShortCut.type;
			editShortCut.ClearTemplateShortCut();
			editShortCut.type = type;
			this.ResetShortCutKeyInSelectedRowForEdit();
			// Focus goes back to the list while a row is still selected, so further key presses
			// are captured for that row.
			if (shortCutKeyListView!.SelectedItems.Count > 0) {
				shortCutKeyListView.Focus();
			}
			this.ResetSelectedTargetComboBoxItem();
		}

		/// <summary>
		/// Writes the chosen press type straight into the template button of that row: index 0 is
		/// single, 1 double and 2 long; any other index gives type 0.
		/// </summary>
		private void listViewRadioButtonPanel_CheckedChanged(object sender, ListViewRadioButtonPanel.RadioButtonPanelEventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(string.Format("{0} {1} {2}", funcName, e.row, e.checkedIndex));
			TemplateDevice? templateDevice = this.GetTemplateDeviceFromTemplate();
			if (templateDevice == null) {
				DebugLog.TraceErr(string.Format("{0} Failed to get template device", funcName));
				return;
			}
			if (templateDevice!.buttonList.Count <= e.row) {
				DebugLog.TraceErr(String.Format("{0} Invalid row {1}", funcName, e.row));
				return;
			}
			TemplateButton templateButton = templateDevice.buttonList[e.row];
			byte type = 0;
			if (e.checkedIndex == 0) {
				type = FootSwitch.FS_ST_TYPE1; //single key
			}
			if (e.checkedIndex == 1) {
				type = FootSwitch.FS_ST_TYPE2; //double key
			}
			if (e.checkedIndex == 2) {
				type = FootSwitch.FS_ST_TYPE0; //long
			}
			templateButton.shortCut.type = type;

			// Clearing the selection ends any open row edit. SetEditInfoToTemplate keeps the
			// button's type when committing, so the type chosen here is not overwritten.
			foreach (ListViewItem item in shortCutKeyListView!.Items) {
				if (item.Selected) {
					item.Selected = false;
				}
				if (item.Focused) {
					item.Focused = false;
				}
			}
			this.ResetSelectedTargetComboBoxItem();
		}

		/// <summary>
		/// Writes the chosen operation mode into the device entry of the working template: vendor
		/// alone for the vendor item, vendor and keyboard bits for the keyboard item.
		/// </summary>
		private void opModeComboBox_SelectedIndexChanged(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(string.Format("{0} {1}", funcName, opModeComboBox!.Text));

			// The same text seen again means nothing changed. Callers clear selectedOpModeComboBox
			// to force a rewrite.
			if (selectedOpModeComboBox.Length > 0 && selectedOpModeComboBox == opModeComboBox!.Text) {
				DebugLog.TraceDbg(string.Format("{0} Not changed", funcName));
				return;
			}

			TemplateDevice? templateDevice = this.GetTemplateDeviceFromTemplate();
			if (templateDevice == null) {
				DebugLog.TraceErr(String.Format("{0} Failed to get template device", funcName));
				return;
			}
			if (opModeComboBox!.SelectedIndex == OPMODECOMBOINDEX_VENDOR) {
				templateDevice!.defaultUsbMode = FootSwitch.USBMODE_HID_VENDOR;
			}
			else {
				templateDevice!.defaultUsbMode = FootSwitch.USBMODE_HID_VENDOR | FootSwitch.USBMODE_HID_KEYBOARD;
			}

			selectedOpModeComboBox = opModeComboBox!.Text;
			this.ResetSelectedTargetComboBoxItem();
		}

		/// <summary>
		/// Ctrl+A selects the whole log, which is read-only.
		/// </summary>
		private void logTextBox_KeyDown(object? sender, KeyEventArgs e)
		{
			if (e.Control && e.KeyCode == Keys.A) {
				logTextBox!.SelectAll();
			}
		}

		private void clearButton_Click(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			this.ClearLogMessage();
		}

		/// <summary>
		/// Writes the working settings to the pedal, and shows a completion message for 1000 ms on
		/// success.
		/// </summary>
		private void transferButton_Click(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (!this.TransferSettingsToFootSwitch()) {
				DebugLog.TraceErr(string.Format("{0} Failed to transfer settings", funcName));
				return;
			}
			this.ShowFloatingMessage(Localize.GetString("IDS_Message_Setting_complete"), 1000);
		}

		/// <summary>
		/// Closes only after ClosingFormProc has settled any unsaved edits; its true result also
		/// sets acceptedCloseForm, so FormClosing skips the prompts.
		/// </summary>
		private void closeButton_Click(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (!this.ClosingFormProc()) {
				return;
			}
			this.Close();
		}

		/// <summary>
		/// Holding Escape while the app starts selects Writing mode. A negative GetAsyncKeyState
		/// means the key is down at this call.
		/// </summary>
		private void CheckApplicationMode()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (GetAsyncKeyState(Keys.Escape) < 0) {
				DebugLog.TraceInfo(String.Format("{0} Writing Mode", funcName));
				appMode = AppMode.Writing;
			}
			else {
				DebugLog.TraceInfo(String.Format("{0} Setting Mode", funcName));
				appMode = AppMode.Setting;
			}
		}

		/// <summary>
		/// Sets localized texts and lays out the controls relative to the measured label widths, so
		/// longer translations push the controls to the right instead of overlapping them.
		/// </summary>
		private void InitializeControls()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			//
			// this
			//
			this.Text = Localize.GetString("IDS_AppName_Title");

			//
			// deviceLabel
			//
			deviceLabel!.Text = Localize.GetString("IDS_DeviceLIst") + ":";
			deviceComboBox!.Left = deviceLabel.Right + 10;
			serialNumLabel!.Left = deviceComboBox.Right + 20;
			serialNumLabel.Text = Localize.GetString("IDS_SerialNumber") + ":";
			serialNumTextBox!.Left = serialNumLabel.Right + 10;
			serialNumTextBox.ReadOnly = true;

			//
			// mainTabControl
			//
			mainTabControl!.TabPages[MAINTABINDEX_CONFIG].Text = Localize.GetString("IDS_LayoutTab");
			mainTabControl!.TabPages[MAINTABINDEX_TEST].Text = Localize.GetString("IDS_TestTab");

			//
			// tabPage1
			//
			targetLabel!.Text = Localize.GetString("IDS_Target") + ":";
			targetComboBox!.Left = targetLabel.Right + 10;
			string tip = Localize.GetString("IDS_Curret_Device");
			// The target combo widens to fit the pedal entry text plus 30 pixels, and is never
			// narrowed below its designer width.
			int width = Utility.MeasureStringWidth(tip, targetComboBox.Font) + LISTVIEWBUTTONWIDTH;
			if (targetComboBox.Width < width) {
				targetComboBox.Width = width;
			}
			footSwitchPictureBox!.SizeMode = PictureBoxSizeMode.Zoom;
			infoPictureBox!.SizeMode = PictureBoxSizeMode.StretchImage;

			//
			// infoPictureBox
			//
			Bitmap bitmap = new Bitmap(32, 32);
			Graphics graphics = Graphics.FromImage(bitmap);
			graphics.DrawIcon(SystemIcons.Information, 0, 0);
			graphics.Dispose();
			infoPictureBox.Image = bitmap;

			//
			// shortCutKeyListView
			//
			shortCutKeyListView!.View = View.Details;
			shortCutKeyListView.FullRowSelect = true;
			shortCutKeyListView.GridLines = true;
			shortCutKeyListView.MultiSelect = false;

			// add columns
			shortCutKeyListView!.Columns.Add(""); //buttonColumn
			shortCutKeyListView!.Columns.Add(Localize.GetString("IDS_Pedal")); //pedalColumn
			shortCutKeyListView!.Columns.Add(Localize.GetString("IDS_Shortcut")); //hotKeyColumn
			shortCutKeyListView!.Columns.Add(Localize.GetString("IDS_KeyAction_Single")); //singleKeyColumn
			shortCutKeyListView!.Columns.Add(Localize.GetString("IDS_KeyAction_Double")); //doubleKeyColumn
			shortCutKeyListView!.Columns.Add(Localize.GetString("IDS_KeyAction_Long")); //longKeyColumn
			// The shortcut column gets the remaining width. With the 480-pixel designer list: 480
			// - 30 - 80 - 3 x 55 = 205, less 5 for the scrollbar, gives 200.
			int shortCutColumnWidth = shortCutKeyListView!.Size.Width;
			shortCutKeyListView!.Columns[0].Width = LISTVIEWBUTTONWIDTH;
			shortCutColumnWidth -= shortCutKeyListView!.Columns[0].Width;
			shortCutKeyListView!.Columns[1].Width = LISTVIEWPEDALWIDTH;
			shortCutColumnWidth -= shortCutKeyListView!.Columns[1].Width;
			shortCutKeyListView!.Columns[3].Width = LISTVIEWRADIOBUTTONWIDTH;
			shortCutColumnWidth -= shortCutKeyListView!.Columns[3].Width;
			shortCutKeyListView!.Columns[4].Width = LISTVIEWRADIOBUTTONWIDTH;
			shortCutColumnWidth -= shortCutKeyListView!.Columns[4].Width;
			shortCutKeyListView!.Columns[5].Width = LISTVIEWRADIOBUTTONWIDTH;
			shortCutColumnWidth -= shortCutKeyListView!.Columns[5].Width;
			shortCutKeyListView!.Columns[2].Width = shortCutColumnWidth - 5; //Scroll width

			for (int i = 0; i < listViewRadioButtonPanel.Length; i++) {
				listViewRadioButtonPanel[i] = null;
			}

			// item height
			shortCutKeyListView!.SmallImageList = new ImageList();
			shortCutKeyListView!.SmallImageList.ImageSize = new Size(1, 20);

			opModeLabel!.Text = Localize.GetString("IDS_OperationMode") + ":";
			opModeComboBox!.Items.Add(Localize.GetString("IDS_Mode_Vendor"));
			opModeComboBox!.Items.Add(Localize.GetString("IDS_Mode_Keyboard"));
			// Selecting the vendor item here fires opModeComboBox_SelectedIndexChanged, which
			// returns early because no template is loaded yet.
			opModeComboBox!.SelectedIndex = OPMODECOMBOINDEX_VENDOR;
			
			//
			// messageLabel
			//
			messageLabel!.Visible = false;

			//
			// logTextBox
			//
			logTextBox!.ReadOnly = true;

			//
			// transferButton
			//
			tip = Localize.GetString("IDS_Button_Transfer");
			// A button too narrow for the localized text grows by the difference and moves left by
			// the same amount, so its right edge stays at 779 (632 + 147).
			width = Utility.MeasureStringWidth(tip, transferButton!.Font) + 15;
			if (transferButton.Width < width) {
				transferButton.Left -= (width - transferButton.Size.Width);
				transferButton.Width = width;
			}
			transferButton.Text = tip;

			//
			// closeButton
			//
			closeButton!.Text = Localize.GetString("IDS_Button_Close");

			//
			// clearButton
			//
			clearButton!.Text = Localize.GetString("IDS_Button_Clear");
		}

		/// <summary>
		/// In Setting mode with a pedal, the combo holds only that pedal's device name. Otherwise
		/// it lists every supported device and selects selectedTitle when present, else the first
		/// entry. Each selection fires deviceComboBox_SelectedIndexChanged, which rebuilds the
		/// target list.
		/// </summary>
		private void ResetDeviceComboBox(string selectedTitle)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			selectDeviceComboBox = true;
			deviceComboBox!.Items.Clear();
			if (footSwitch != null && appMode == AppMode.Setting) {
				deviceComboBox!.Items.Add(footSwitch.deviceName);
				deviceComboBox!.SelectedIndex = 0;
			}
			else {
				List<string> list = footSwitchList.GetSupportedDeviceList();
				for (int ix = 0; ix < list.Count; ix++) {
					deviceComboBox!.Items.Add(list[ix]);
				}
				if (selectedTitle.Length <= 0) {
					deviceComboBox!.SelectedIndex = 0;
				}
				else {
					if (deviceComboBox!.Items.Contains(selectedTitle)) {
						deviceComboBox!.SelectedItem = selectedTitle;
					}
					else {
						deviceComboBox!.SelectedIndex = 0;
					}
				}
			}
			selectDeviceComboBox = false;
			// The stored last device follows what was actually selected, which may differ from
			// selectedTitle.
			Settings.GetInstance().lastSelectedDevice = deviceComboBox!.Text;
		}

		/// <summary>
		/// Lists the pedal entry first, in Setting mode with a pedal, followed by the saved
		/// templates for the selected device. It then selects selectedTitle, or the first entry
		/// when the title is missing or empty, which rebuilds everything through the target
		/// handler.
		/// </summary>
		private void ResetTargetComboBox(string selectedTitle)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			targetComboBox!.Items.Clear();
			if (footSwitch != null && appMode == AppMode.Setting) {
				targetComboBox!.Items.Add(Localize.GetString("IDS_Curret_Device"));
			}
			List<string> list = templateList.GetTemplateTitleList(deviceComboBox!.Text);
			foreach (string item in list) {
				targetComboBox!.Items.Add(item);
			}
			// With no entries it returns before selecting, so the target handler does not run and
			// the working template stays as before.
			if (targetComboBox.Items.Count <= 0) {
				DebugLog.TraceErr(string.Format("{0} No template", funcName));
				return;
			}

			selectTargetComboBox = true;
			if (selectedTitle.Length <= 0) {
				targetComboBox!.SelectedIndex = 0;
			}
			else {
				if (targetComboBox!.Items.Contains(selectedTitle)) {
					targetComboBox!.SelectedItem = selectedTitle;
				}
				else {
					targetComboBox!.SelectedIndex = 0;
				}
			}
			selectTargetComboBox = false;
			Settings.GetInstance().lastSelectedTemplate = this.GetSelectedTargetComboBoxItem();
		}

		/// <summary>
		/// Shows or hides the edited mark on the selected entry by comparing the working template,
		/// including any open row edit, with its stored version. Writing mode never shows the mark.
		/// </summary>
		private void ResetSelectedTargetComboBoxItem()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (appMode == AppMode.Writing) {
				return;
			}
			if (targetComboBox!.Items.Count <= 0) {
				DebugLog.TraceErr(string.Format("{0} No items in TargetComboBox", funcName));
				return;
			}
			int sel = targetComboBox!.SelectedIndex;
			if (sel < 0) {
				DebugLog.TraceErr(string.Format("{0} Not selected", funcName));
				return;
			}
			string newTitle = this.GetSelectedTargetComboBoxItem();
			if (this.IsEditedTemplate()) {
				newTitle += EDITEDMARK;
			}
			// ComboBox items cannot be renamed, so the entry is replaced by inserting the new text
			// and removing the old one at the same index, then re-selecting it, all with the
			// handler muted (Mono clears the selection when the selected item is removed).
			if (newTitle != targetComboBox!.Text) {
				ignoreTargetComboBoxSelectedIndexChanged = true;
				targetComboBox!.Items.Insert(sel, newTitle);
				targetComboBox!.Items.RemoveAt(sel + 1);
				targetComboBox!.SelectedIndex = sel;
				ignoreTargetComboBoxSelectedIndexChanged = false;
			}
		}

		/// <summary>
		/// Returns the selected title without the edited mark, for example "Office *" gives
		/// "Office". All lookups in templateList use this form.
		/// </summary>
		private string GetSelectedTargetComboBoxItem()
		{
			string title = targetComboBox!.Text;
			int ix = title.IndexOf(EDITEDMARK);
			if (ix >= 0) {
				title = title.Remove(ix, EDITEDMARK.Length);
			}
			return title;
		}

		/// <summary>
		/// Strips the edited mark from all entries, used once a template has been reloaded from its
		/// stored state.
		/// </summary>
		private void RemoveEditedMarkTargetComboBoxItems()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (appMode == AppMode.Writing) {
				return;
			}
			int sel = targetComboBox!.SelectedIndex;
			if (sel < 0) {
				DebugLog.TraceErr(string.Format("{0} Not selected", funcName));
				return;
			}
			// Every entry is replaced by its unmarked text at the same index. The earlier
			// selection is then restored. The handler is muted throughout, since replacing entries
			// can change the selection.
			ignoreTargetComboBoxSelectedIndexChanged = true;
			for (int ix = 0; ix < targetComboBox.Items.Count; ix++) {
				string title = (string)targetComboBox.Items[ix];
				int jx = title.IndexOf(EDITEDMARK);
				if (jx >= 0) {
					title = title.Remove(jx, EDITEDMARK.Length);
				}
				targetComboBox!.Items.Insert(ix, title);
				targetComboBox!.Items.RemoveAt(ix + 1);
			}
			targetComboBox!.SelectedIndex = sel;
			ignoreTargetComboBoxSelectedIndexChanged = false;
		}

		/// <summary>
		/// Picks the picture by which model marker the device name contains. A name with none of
		/// them keeps the previous picture.
		/// </summary>
		private void ResetFootSwitchPictureBox()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			string device = deviceComboBox!.Text;
			if (device.Contains("RS27")) {
				footSwitchPictureBox!.Image = FTSWTool.Properties.Resources.Image_RS27;
			}
			if (device.Contains("RS28")) {
				footSwitchPictureBox!.Image = FTSWTool.Properties.Resources.Image_RS28;
			}
			if (device.Contains("RS31")) {
				footSwitchPictureBox!.Image = FTSWTool.Properties.Resources.Image_RS31;
			}
		}

		/// <summary>
		/// Maps a button id to its localized pedal name; an unknown id gives an empty string.
		/// </summary>
		private string GetPedalString(TemplateButton templateButton)
		{
			string pedal = string.Empty;
			if (templateButton.id == FootSwitch.FS_ID_LEFT) {
				pedal = Localize.GetString("IDS_Pedal_LEFT");
			}
			if (templateButton.id == FootSwitch.FS_ID_RIGHT) {
				pedal = Localize.GetString("IDS_Pedal_RIGHT");
			}
			if (templateButton.id == FootSwitch.FS_ID_CENTER) {
				pedal = Localize.GetString("IDS_Pedal_CENTER");
			}
			if (templateButton.id == FootSwitch.FS_ID_TOP) {
				pedal = Localize.GetString("IDS_Pedal_TOP");
			}
			return pedal;
		}

		/// <summary>
		/// Builds the modifier part in the fixed order Ctrl, Shift, Alt, Windows, whatever the
		/// press order. Left and right keys give the same label: left Ctrl with right Shift gives
		/// "[Ctrl]+[Shift]", using the localized names.
		/// </summary>
		private string GetModifierKeysString(byte modifierKeys)
		{
			string modifier = string.Empty;
			if ((modifierKeys & FootSwitch.MODIFIERKEYS_LEFTCTRL) == FootSwitch.MODIFIERKEYS_LEFTCTRL
			 || (modifierKeys & FootSwitch.MODIFIERKEYS_RIGHTCTRL) == FootSwitch.MODIFIERKEYS_RIGHTCTRL) {
				if (modifier.Length > 0) {
					modifier += "+";
				}
				modifier += string.Format("[{0}]", Localize.GetString("IDS_SpecialKey_Ctrl"));
			}
			if ((modifierKeys & FootSwitch.MODIFIERKEYS_LEFTSHIFT) == FootSwitch.MODIFIERKEYS_LEFTSHIFT
			 || (modifierKeys & FootSwitch.MODIFIERKEYS_RIGHTSHIFT) == FootSwitch.MODIFIERKEYS_RIGHTSHIFT) {
				if (modifier.Length > 0) {
					modifier += "+";
				}
				modifier += string.Format("[{0}]", Localize.GetString("IDS_SpecialKey_Shift"));
			}
			if ((modifierKeys & FootSwitch.MODIFIERKEYS_LEFTALT) == FootSwitch.MODIFIERKEYS_LEFTALT
			 || (modifierKeys & FootSwitch.MODIFIERKEYS_RIGHTALT) == FootSwitch.MODIFIERKEYS_RIGHTALT) {
				if (modifier.Length > 0) {
					modifier += "+";
				}
				modifier += string.Format("[{0}]", Localize.GetString("IDS_SpecialKey_Alt"));
			}
			if ((modifierKeys & FootSwitch.MODIFIERKEYS_LEFTGUI) == FootSwitch.MODIFIERKEYS_LEFTGUI
			 || (modifierKeys & FootSwitch.MODIFIERKEYS_RIGHTGUI) == FootSwitch.MODIFIERKEYS_RIGHTGUI) {
				if (modifier.Length > 0) {
					modifier += "+";
				}
				modifier += string.Format("[{0}]", Localize.GetString("IDS_SpecialKey_Windows"));
			}
			return modifier;
		}

		/// <summary>
		/// Joins the modifier part with one bracketed name per key code. Codes without a known key
		/// are left out, and an empty shortcut gives an empty string.
		/// </summary>
		private string GetShortCutKeyString(TemplateShortCut templateShortCut)
		{
			string shortCut = string.Empty;
			string modifier = this.GetModifierKeysString(templateShortCut.modifierKeys);
			if (modifier.Length > 0) {
				shortCut += modifier;
			}
			if (templateShortCut.page == KeyInfo.HID_USAGE_PAGE_KEYBOARD) {
				foreach (byte usageId in templateShortCut.keyCodeList) {
					KeyInfo? keyInfo = ShortCutKeyList.GetInstance().GetKeyInfo(usageId);
					if (keyInfo != null) {
						if (shortCut.Length > 0) {
							shortCut += "+";
						}
						shortCut += string.Format("[{0}]", ShortCutKeyList.GetInstance().GetKeyName(keyInfo.winKey));
					}
				}
			}
			else if (templateShortCut.page == KeyInfo.HID_USAGE_PAGE_CONSUMER) {
				// A consumer usage is stored as two bytes, low byte first: a list of [0x34, 0x12]
				// gives usage 0x1234. Fewer than two bytes shows no key.
				if (templateShortCut.keyCodeList.Count >= 2) {
					short usageId = (short)(templateShortCut.keyCodeList[0] | templateShortCut.keyCodeList[1] << 8);
					KeyInfo?  keyInfo = ShortCutKeyList.GetInstance().GetKeyInfo(usageId);
					if (keyInfo != null) {
						if (shortCut.Length > 0) {
							shortCut += "+";
						}
						shortCut += string.Format("[{0}]", ShortCutKeyList.GetInstance().GetKeyName(keyInfo.winKey));
					}
				}
			}
			return shortCut;
		}

		//down/up
		private string GetShortCutKeyString(TemplateShortCut templateShortCut, bool isDown)
		{
			string downUp = string.Empty;
			string sendState = string.Empty;

			if (isDown) {
				sendState = Localize.GetString("IDS_SpecialKey_AllowDown");
			}
			else {
				sendState = Localize.GetString("IDS_SpecialKey_AllowUp");
			}
			string shortCut = this.GetShortCutKeyString(templateShortCut);
			if (shortCut.Length > 0) {
				downUp += sendState;
				downUp += shortCut;
			}
			return downUp;
		}

		/// <summary>
		/// Removes the overlays of the previous list, then adds one row and one radio panel per
		/// button of the selected device. Each panel is checked from the stored type: type 1 checks
		/// index 0, type 2 index 1, type 0 index 2.
		/// </summary>
		private void ResetShortCutKeyListView()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			//
			// delete listViewClearButton
			//

			if (listViewClearButton != null) {
				listViewClearButton!.Hide();
			}
			listViewClearButton = null;

			//
			// delete listViewRadioButtonPanel
			//

			for (int i = 0; i < listViewRadioButtonPanel.Length; i++) {
				if (listViewRadioButtonPanel[i] != null) {
					listViewRadioButtonPanel[i]!.Hide();
				}
				listViewRadioButtonPanel[i] = null;
			}

			shortCutKeyListView!.Items.Clear();
			TemplateDevice? templateDevice = this.GetTemplateDeviceFromTemplate();
			if (templateDevice == null) {
				DebugLog.TraceErr(string.Format("{0} Failed to get template device", funcName));
				return;
			}

			for (int i = 0; i < templateDevice!.buttonList.Count; i++) {
				TemplateButton templateButton = templateDevice!.buttonList[i];
				string pedal = this.GetPedalString(templateButton);
				string shortCutKeyString = this.GetShortCutKeyString(templateButton.shortCut);

				string[] subItems = { "", pedal, shortCutKeyString, "", "", "" };
				shortCutKeyListView!.Items.Add(new ListViewItem(subItems));
				// The Tag lets the MouseMove handler recognise shortcut cells for the tooltip.
				shortCutKeyListView!.Items[i].SubItems[2].Tag = Localize.GetString("IDS_Shortcut");

				listViewRadioButtonPanel[i] = new ListViewRadioButtonPanel(shortCutKeyListView!, i, 3, 3);
				listViewRadioButtonPanel[i]!.CheckedChanged += new ListViewRadioButtonPanel.RadioButtonPanelEventHandler(listViewRadioButtonPanel_CheckedChanged);
				int index = 0;
				if (templateButton.shortCut.type == FootSwitch.FS_ST_TYPE0) {
					index = 2;
				}
				if (templateButton.shortCut.type == FootSwitch.FS_ST_TYPE1) {
					index = 0;
				}
				if (templateButton.shortCut.type == FootSwitch.FS_ST_TYPE2) {
					index = 1;
				}
				listViewRadioButtonPanel[i]!.CheckRadioButton(index);

				if (appMode == AppMode.Writing) {
					listViewRadioButtonPanel[i]!.Enabled = false;
				}
			}
			if (templateDevice.buttonList.Count < 4) {
				listViewRadioButtonPanel[3] = new ListViewRadioButtonPanel(shortCutKeyListView!, 3, 3, 3);
			}
		}

		/// <summary>
		/// Moving focus to the Close button fires the list's Leave event, which commits the row
		/// being edited and removes the hook. Under Mono the focus sits in the list's inner item
		/// control, which the form's active control names.
		/// </summary>
		private void LeaveShortCutKeyListViewFocus()
		{
			if (shortCutKeyListView!.ContainsFocus || shortCutKeyListView!.Contains(this.ActiveControl)) {
				closeButton!.Focus();
			}
		}

		/// <summary>
		/// Refreshes one row's shortcut text from the template; a bad row or a missing device entry
		/// is traced and ignored.
		/// </summary>
		private void ResetShortCutKeyInListView(int row)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			TemplateDevice? templateDevice = this.GetTemplateDeviceFromTemplate();
			if (templateDevice == null) {
				DebugLog.TraceErr(string.Format("{0} Failed to get template device", funcName));
				return;
			}
			if (row < 0 || templateDevice!.buttonList.Count <= row) {
				DebugLog.TraceErr(String.Format("{0} Invalid row {1}", funcName, row));
				return;
			}
			TemplateButton templateButton = templateDevice!.buttonList[row];
			string shortCutKeyString = this.GetShortCutKeyString(templateButton.shortCut);
			shortCutKeyListView!.Items[row].SubItems[2].Text = shortCutKeyString;
		}

		/// <summary>
		/// The radio panels lie over the rows, so each takes its row's background: the selection
		/// colour while its row is selected for edit, the list's colour otherwise.
		/// </summary>
		private void ResetRadioButtonBackColorInShortCutKeyListView()
		{
			for (int i = 0; i < listViewRadioButtonPanel.Length; i++) {
				if (listViewRadioButtonPanel[i] == null) {
					continue;
				}
				Color backColor = shortCutKeyListView!.BackColor;
				if (i == editListViewRow) {
					backColor = SystemColors.Highlight;
				}
				listViewRadioButtonPanel[i]!.BackColor = backColor;
			}
		}

		/// <summary>
		/// Selects the mode item from the stored USB mode: any value with the keyboard bit shows
		/// keyboard, exactly vendor shows vendor, and any other value is traced and leaves the
		/// selection unchanged.
		/// </summary>
		private void ResetOperationModeComboBox()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			TemplateDevice? templateDevice = this.GetTemplateDeviceFromTemplate();
			if (templateDevice == null) {
				DebugLog.TraceErr(string.Format("{0} Failed to get template device", funcName));
				return;
			}
			int selectedIndex = -1;
			if ((templateDevice!.defaultUsbMode & FootSwitch.USBMODE_HID_KEYBOARD) == FootSwitch.USBMODE_HID_KEYBOARD) {
				selectedIndex = OPMODECOMBOINDEX_KEYBOARD;
			}
			if (templateDevice!.defaultUsbMode == FootSwitch.USBMODE_HID_VENDOR) {
				selectedIndex = OPMODECOMBOINDEX_VENDOR;
			}
			if (selectedIndex == -1) {
				DebugLog.TraceErr(string.Format("{0} Invalid default USB mode", funcName));
				return;
			}
			opModeComboBox!.SelectedIndex = selectedIndex;
		}

		/// <summary>
		/// The red message appears only in Writing mode while no pedal is connected, asking the
		/// user to connect one.
		/// </summary>
		private void ResetMessageLabel()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			bool isVisible = false;
			if (appMode == AppMode.Writing && footSwitch == null) {
				isVisible = true;
			}
			messageLabel!.Visible = isVisible;
			if (isVisible) {
				messageLabel!.Text = Localize.GetString("IDS_Message_ConnectFootswitch");
				messageLabel!.ForeColor = Color.Red;
			}
		}

		/// <summary>
		/// The transfer button shows only in Setting mode on the configuration tab, and is enabled
		/// only while a pedal is open.
		/// </summary>
		private void ResetTransferButton()
		{
			bool isVisible = true;
			if (appMode == AppMode.Writing) {
				isVisible = false;
			}
			if (mainTabControl!.SelectedIndex != MAINTABINDEX_CONFIG) {
				isVisible = false;
			}
			transferButton!.Visible = isVisible;
			if (isVisible) {
				bool isEnabled = true;
				if (footSwitch == null) {
					isEnabled = false;
				}
				transferButton!.Enabled = isEnabled;
			}
		}

		/// <summary>
		/// Rebuilds the working template as a copy, so edits never touch the stored template or the
		/// pedal's template until a save or transfer. It stays null when the list is empty or the
		/// title has no stored template.
		/// </summary>
		private void ResetTemplate()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			template = null;
			if (targetComboBox!.Items.Count <= 0) {
				return;
			}
			if (appMode == AppMode.Setting && SelectedCurrentFootSwitch()) {
				template = new Template();
				template!.CopyTemplate(footSwitch!.template);
			}
			else {
				string title = this.GetSelectedTargetComboBoxItem();
				if (title.Length <= 0) {
					return;
				}
				Template? savedTemplate = templateList.GetTemplate(title);
				if (savedTemplate == null) {
					return;
				}
				template = new Template();
				template!.CopyTemplate(savedTemplate!);
			}
		}

		/// <summary>
		/// Returns the device entry of the working template for the selected device name, or null
		/// when the template, the device list or the matching entry is missing. Most edit paths
		/// return early on null.
		/// </summary>
		private TemplateDevice? GetTemplateDeviceFromTemplate()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			if (template == null) {
				DebugLog.TraceErr(string.Format("{0} No template", funcName));
				return null;
			}
			if (deviceComboBox!.Items.Count <= 0) {
				DebugLog.TraceErr(String.Format("{0} No device", funcName));
				return null;
			}
			string device = deviceComboBox!.Text;
			if (device.Length <= 0) {
				DebugLog.TraceErr(String.Format("{0} No device name", funcName));
				return null;
			}
			TemplateDevice? templateDevice = template!.GetTemplateDevice(device);
			if (templateDevice == null) {
				DebugLog.TraceErr(String.Format("{0} Not found device template", funcName));
				return null;
			}
			return templateDevice;
		}

		/// <summary>
		/// Loads the stored shortcut of the edited row into editShortCut, so typing adds to the
		/// existing keys.
		/// </summary>
		private void SetEditInfoFromTemplate()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			TemplateDevice? templateDevice = this.GetTemplateDeviceFromTemplate();
			if (templateDevice == null) {
				DebugLog.TraceErr(string.Format("{0} Failed to get template device", funcName));
				return;
			}
			if (editListViewRow == -1 || templateDevice!.buttonList.Count <= editListViewRow) {
				DebugLog.TraceErr(string.Format("{0} Invalid row {1}", funcName, editListViewRow));
				return;
			}
			TemplateButton templateButton = templateDevice!.buttonList[editListViewRow];
			editShortCut.CopyTemplateShortCut(templateButton.shortCut);
		}

		/// <summary>
		/// Commits editShortCut into the edited row but keeps the row's press type, which is owned
		/// by the radio panel, not by typed keys.
		/// </summary>
		private void SetEditInfoToTemplate()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			TemplateDevice? templateDevice = this.GetTemplateDeviceFromTemplate();
			if (templateDevice == null) {
				DebugLog.TraceErr(string.Format("{0} Failed to get template device", funcName));
				return;
			}
			if (editListViewRow == -1 || templateDevice!.buttonList.Count <= editListViewRow) {
				DebugLog.TraceErr(String.Format("{0} Invalid row {1}", funcName, editListViewRow));
				return;
			}
			TemplateButton templateButton = templateDevice!.buttonList[editListViewRow];
			byte oldType = templateButton.shortCut.type;
			templateButton.shortCut.CopyTemplateShortCut(editShortCut);
			templateButton.shortCut.type = oldType;
		}
		
		/// <summary>
		/// Folds one hooked key event into a copy of editShortCut and stores the copy only on
		/// success, so any false return leaves the collected keys untouched. A known key-up stores
		/// the unchanged copy and returns true.
		/// </summary>
		private bool SetKeyboardKeyEventToEditInfo(Keys keys, uint scanCode, int keyState)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(String.Format("{0} 0x{1:X2} 0x{2:X2} 0x{3:X2}", funcName, keyState, (int)keys, scanCode));
			KeyInfo? keyInfo = ShortCutKeyList.GetInstance().GetKeyInfo(keys);
			if (keyInfo == null) {
				DebugLog.TraceDbg(string.Format("{0} Unknown key event", funcName));
				return false;
			}

			// Keys whose entry carries a scan code are looked up again by the hardware scan code
			// from the hook, and that second result is used from here on.
			if (keyInfo!.scanCode != 0) {
				keyInfo = ShortCutKeyList.GetInstance().GetKeyInfo(scanCode);
				if (keyInfo == null) {
					DebugLog.TraceDbg(string.Format("{0} Unknown key event", funcName));
					return false;
				}
			}
			TemplateShortCut newShortCut = new TemplateShortCut();
			newShortCut.CopyTemplateShortCut(editShortCut);
			if (keyState == WM_KEYDOWN) {
				// A modifier pressed while a consumer key is set switches the shortcut back to
				// keyboard keys and drops the consumer bytes.
				if (this.IsModifierKey(keys) && newShortCut.page != KeyInfo.HID_USAGE_PAGE_KEYBOARD) {
					newShortCut.page = KeyInfo.HID_USAGE_PAGE_KEYBOARD;
					newShortCut.keyCodeList.Clear();
				}
				if (keys == Keys.LControlKey) {
					newShortCut.modifierKeys |= FootSwitch.MODIFIERKEYS_LEFTCTRL;
				}
				else if (keys == Keys.LShiftKey) {
					newShortCut.modifierKeys |= FootSwitch.MODIFIERKEYS_LEFTSHIFT;
				}
				else if (keys == Keys.LMenu) {
					newShortCut.modifierKeys |= FootSwitch.MODIFIERKEYS_LEFTALT;
				}
				else if (keys == Keys.LWin) {
					newShortCut.modifierKeys |= FootSwitch.MODIFIERKEYS_LEFTGUI;
				}
				else if (keys == Keys.RControlKey) {
					newShortCut.modifierKeys |= FootSwitch.MODIFIERKEYS_RIGHTCTRL;
				}
				else if (keys == Keys.RShiftKey) {
					newShortCut.modifierKeys |= FootSwitch.MODIFIERKEYS_RIGHTSHIFT;
				}
				else if (keys == Keys.RMenu) {
					newShortCut.modifierKeys |= FootSwitch.MODIFIERKEYS_RIGHTALT;
				}
				else if (keys == Keys.RWin) {
					newShortCut.modifierKeys |= FootSwitch.MODIFIERKEYS_RIGHTGUI;
				}
				else {
					// A key from another usage page replaces the existing key codes instead of
					// mixing pages.
					if (newShortCut.page != keyInfo.usagePage) {
						newShortCut.keyCodeList.Clear();
					}
					if (keyInfo.usagePage == KeyInfo.HID_USAGE_PAGE_KEYBOARD) {
						if (keyInfo.usageIds.Count <= 0) {
							DebugLog.TraceDbg(string.Format("{0} Invalid key info", funcName));
							return false;
						}
						byte usageId = keyInfo.usageIds[0];
						if (newShortCut.keyCodeList.Contains(usageId)) {
							DebugLog.TraceDbg(string.Format("{0} Already set usageId {1}", funcName, usageId));
							// A repeated key is ignored while editing, but on the test tab it is
							// still reported, so each press can be logged.
							if (mainTabControl!.SelectedIndex == MAINTABINDEX_TEST) {
								return true;
							}
							return false;
						}
						newShortCut.page = KeyInfo.HID_USAGE_PAGE_KEYBOARD;
						// Once MAX_NUMOFKEYCODE codes are held, further keys are ignored but the
						// call still returns true.
						if (newShortCut.keyCodeList.Count < FootSwitch.MAX_NUMOFKEYCODE) {
							newShortCut.keyCodeList.Add(usageId);
						}
					}
					else if (keyInfo.usagePage == KeyInfo.HID_USAGE_PAGE_CONSUMER) {
						if (keyInfo.usageIds.Count <= 1) {
							DebugLog.TraceDbg(string.Format("{0} Invalid key info", funcName));
							return false;
						}
						// A consumer key replaces the whole shortcut, modifiers included, with its
						// two usage bytes.
						newShortCut.page = KeyInfo.HID_USAGE_PAGE_CONSUMER;
						newShortCut.modifierKeys = 0;
						newShortCut.keyCodeList.Clear();
						newShortCut.keyCodeList.Add(keyInfo.usageIds[0]);
						newShortCut.keyCodeList.Add(keyInfo.usageIds[1]);
					}
				}
			}
			editShortCut = newShortCut;
			return true;
		}

		/// <summary>
		/// Shows the keys collected so far in the selected row. The template itself changes only in
		/// StopShortCutKeyEdit.
		/// </summary>
		private void ResetShortCutKeyInSelectedRowForEdit()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (shortCutKeyListView!.SelectedItems.Count == 0) {
				DebugLog.TraceErr(string.Format("{0} No select item", funcName));
				return;
			}
			int row = shortCutKeyListView!.SelectedIndices[0];
			shortCutKeyListView!.Items[row].SubItems[2].Text = this.GetShortCutKeyString(editShortCut);
		}

		/// <summary>
		/// Marks the selected row as edited, loads its keys and overlays a clear button in column
		/// 0. An existing clear button is kept, not recreated.
		/// </summary>
		private void StartShortCutKeyEdit()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (shortCutKeyListView!.SelectedItems.Count == 0) {
				DebugLog.TraceErr(string.Format("{0} No select item", funcName));
				return;
			}
			editListViewRow = shortCutKeyListView!.SelectedIndices[0];
			this.SetEditInfoFromTemplate();

			//
			// listViewClearButton
			//
			if (listViewClearButton == null) {
				listViewClearButton = new ListViewButton(shortCutKeyListView!, shortCutKeyListView!.SelectedIndices[0], 0, LISTVIEWBUTTONWIDTH);
				listViewClearButton!.Image = FTSWTool.Properties.Resources.BTN_Clear;
				listViewClearButton!.Click += new EventHandler(this.listViewClearButton_Click);
				listViewClearButton!.Show();
			}
		}

		/// <summary>
		/// Order matters: the keys are committed into the template and the row refreshed while
		/// editListViewRow still names the row; only then is the row reset to -1. With no open
		/// edit, both steps trace an invalid row and change nothing.
		/// </summary>
		private void StopShortCutKeyEdit()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (listViewClearButton != null) {
				listViewClearButton.Hide();
			}
			listViewClearButton = null;
			this.SetEditInfoToTemplate();
			this.ResetShortCutKeyInListView(editListViewRow);
			editListViewRow = -1;
		}

		private bool InvalidShortCutKey(TemplateShortCut downShortCut, TemplateShortCut upShortCut)
		{
			if (downShortCut.keyCodeList.Count == 1
			 && upShortCut.keyCodeList.Count == 1
			 && downShortCut.keyCodeList[0] != upShortCut.keyCodeList[0]) {
				return true;
			}
			if (downShortCut.modifierKeys != 0
			 && upShortCut.modifierKeys != 0
			 && downShortCut.modifierKeys != upShortCut.modifierKeys) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Only the eight left and right Ctrl, Shift, Alt and Windows keys count as modifiers.
		/// </summary>
		private bool IsModifierKey(Keys keys)
		{
			if (keys == Keys.LControlKey
			 || keys == Keys.LShiftKey
			 || keys == Keys.LMenu
			 || keys == Keys.LWin
			 || keys == Keys.RControlKey
			 || keys == Keys.RShiftKey
			 || keys == Keys.RMenu
			 || keys == Keys.RWin)
				return true;
			
			return false;
		}

		/// <summary>
		/// Rescans the pedals, reopens at most one and prepares it. Unless nothing relevant
		/// changed, it refills the device combo, which cascades to the target list and the shortcut
		/// list, and then sets up the hook. whenLoad forces the refresh and changes Writing mode's
		/// first message.
		/// </summary>
		private void DeviceChanged(bool whenLoad)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (deviceChanged) {
				DebugLog.TraceErr(string.Format("{0} Already deviceChanged", funcName));
				return;
			}
			deviceChanged = true;
			// The previous type lets a rescan that finds the same kind of pedal skip the UI
			// refresh further down.
			FootSwitchType oldFootSwitchType = FootSwitchType.NULL;
			if (footSwitch != null) {
				oldFootSwitchType = footSwitch.footSwitchType;
			}
			if (footSwitch != null) {
				footSwitch.CloseFootSwitch();
				footSwitch = null;
			}
			footSwitchList.Reset();
			// With more than one pedal attached, each is initialized but none becomes footSwitch,
			// so the UI behaves as if none were connected.
			if (footSwitchList.GetCount() > 1) {
				MessageForm.Show(Localize.GetString("IDS_ErrMsg_DuplicateConnection"),
					Localize.GetString("IDS_AppName_Title"),
					MessageBoxButtons.OK,
					MessageBoxIcon.Warning);
				footSwitchList.InitializeAllFootSwitch(this.Handle);
			}
			else {
				footSwitch = footSwitchList.GetCurrentFootSwitch();
			}
			
			if (footSwitch != null) {
				if (!footSwitch.InitializeFootSwitch(this.Handle)) {
					DebugLog.TraceErr(string.Format("{0} Failed to initialize foot switch", funcName));
				}
				// For these types, a successful switch to HID keyboard mode returns at once,
				// without the settings reset or any UI refresh. A failed switch shows a warning
				// and drops the pedal.
				if (footSwitch.footSwitchType == FootSwitchType.RS27_28
				 || footSwitch.footSwitchType == FootSwitchType.RS31) {
					if (!footSwitch.SetHidKeyboardMode()) {
						MessageForm.Show(Localize.GetString("IDS_ErrMsg_ModeChange"),
							Localize.GetString("IDS_AppName_Title"),
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning);
						footSwitch.CloseFootSwitch();
						footSwitch = null;
					}
					else {
						deviceChanged = false;
						return;
					}
				}

				if (footSwitch != null
				 && (footSwitch.footSwitchType == FootSwitchType.RS27H
				  || footSwitch.footSwitchType == FootSwitchType.RS28H
				  || footSwitch.footSwitchType == FootSwitchType.RS31H)) {
					// Tries each remaining HID handle in turn: up to 5 serial-id reads, 50 ms
					// apart, which is at most 250 ms per handle. The first handle that answers is
					// kept and the others are removed. A handle that never answers is removed and
					// the next one is tried.
					while (footSwitch.GetHidListCount() > 0) {
						int readTrials = 5;
						int i;
						for (i = 0; i < readTrials; i++) {
							if (footSwitch.ReadRecorderSerialId()) {
								DebugLog.TraceDbg(string.Format("{0} Found HID command interface", funcName));
								footSwitch.RemoveOtherHidHandle();
								break;
							}
							else {
								DebugLog.TraceErr(string.Format("{0} Failed to read RecorderSerialId {1}", funcName, i));
								Thread.Sleep(50);
							}
						}
						if (i < readTrials) {
							break;
						}
						footSwitch.RemoveFirstHidHandle();
					}
					if (footSwitch.GetHidListCount() <= 0) {
						footSwitch.CloseFootSwitch();
						footSwitch = null;
					}
				}
				
				// Up to 3 tries, 200 ms apart, to load the pedal's settings; if all fail, the
				// pedal is closed and treated as absent.
				if (footSwitch != null) {
					int trialCount = 0;
					int resetTrials = 3;
					for (trialCount = 0; trialCount< resetTrials; trialCount++) {
						if (footSwitch.ResetDeviceSettings()) {
							break;
						}
						DebugLog.TraceErr(string.Format("{0} Failed to reset device settings {1}", funcName, trialCount));
						Thread.Sleep(200);
					}
					if (trialCount >= resetTrials) {
						DebugLog.TraceErr(string.Format("{0} Failed to reset device settings", funcName));
						footSwitch.CloseFootSwitch();
						footSwitch = null;
					}
				}
			}
			
			// For a rescan after load, the UI is left alone when the same pedal type is still
			// there, or when there was no pedal before and there is none now.
			if (!whenLoad) {
				if (oldFootSwitchType != FootSwitchType.NULL) {
					if (footSwitch != null && oldFootSwitchType == footSwitch.footSwitchType) {
						DebugLog.TraceDbg(string.Format("{0} Not changed", funcName));
						deviceChanged = false;
						return;
					}
				}
				else {
					if (footSwitch == null) {
						DebugLog.TraceDbg(string.Format("{0} Not changed", funcName));
						deviceChanged = false;
						return;
					}
				}
			}
			
			FloatingMsgForm.CloseFloatingMessage();
			// Refilling the device combo runs the device handler, which refills the target list
			// and so rebuilds the working template for the new situation.
			if (footSwitch != null && appMode == AppMode.Setting) {
				this.ResetDeviceComboBox(footSwitch!.deviceName);
			}
			else {
				this.ResetDeviceComboBox(Settings.GetInstance().lastSelectedDevice);
			}
			this.ResetTransferButton();
			this.ResetMessageLabel();
			// A connected pedal is shown in keyboard mode, and the edited mark is refreshed, since
			// the mode combo may now differ from the template.
			if (footSwitch != null && appMode == AppMode.Setting) {
				opModeComboBox!.SelectedIndex = OPMODECOMBOINDEX_KEYBOARD;
				this.ResetSelectedTargetComboBoxItem();
			}

			// In Writing mode, the first pedal found at load only gets a reconnect message. A
			// later connection with a matching device name waits 500 ms and then writes the
			// selected template to the pedal. A name mismatch shows a message and writes nothing.
			if (footSwitch != null && appMode == AppMode.Writing) {
				if (whenLoad) { //app load
					this.ShowFloatingMessage(Localize.GetString("IDS_Message_Reconnect_FootSwitch"), 0);
					deviceChanged = false;
					return;
				}
				//connection changed
				if (footSwitch.deviceName != deviceComboBox!.Text) {
					this.ShowFloatingMessage(Localize.GetString("IDS_Message_FootSwitch_Not_Match"), 0);
					deviceChanged = false;
					return;
				}
				Thread.Sleep(500);
				if (this.TransferSettingsToFootSwitch()) {
					this.ShowFloatingMessage(Localize.GetString("IDS_Message_Complete"), 0);
				}
			}
			
			// The hook is held on the configuration tab while the list has focus, and on the test
			// tab while a pedal is open. The second argument is true only on the test tab.
			bool activeKeyboardHook = false;
			if (mainTabControl!.SelectedIndex == MAINTABINDEX_CONFIG) {
				if (shortCutKeyListView!.ContainsFocus) {
					activeKeyboardHook = true;
				}
			}
			if (mainTabControl!.SelectedIndex == MAINTABINDEX_TEST) {
				if (footSwitch != null) {
					activeKeyboardHook = true;
				}
			}
			if (activeKeyboardHook) {
				editShortCut.ClearTemplateShortCut();
				keyboardHook.RegisterKeyboardHook(this.Handle, mainTabControl.SelectedIndex == MAINTABINDEX_TEST);
			}
			else {
				keyboardHook.UnregisterKeyboardHook();
			}

			deviceChanged = false;
		}

		/// <summary>
		/// Runs once per debounce: the timer stops itself before the rescan.
		/// </summary>
		private void MainForm_DeviceChangedTimerTick(object? sender, EventArgs e)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			deviceChangedTimer!.Enabled = false;
			deviceChangedTimer = null;
			this.DeviceChanged(false);
		}

		/// <summary>
		/// Each arrival or removal disables the pending timer and starts a fresh 300 ms one, so a
		/// burst of notifications leads to one rescan 300 ms after the last of them.
		/// </summary>
		private void SetDeviceChangedTimer()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (deviceChangedTimer != null) {
				deviceChangedTimer!.Enabled = false;
			}
			deviceChangedTimer = new System.Windows.Forms.Timer();
			deviceChangedTimer!.Enabled = true;
			deviceChangedTimer!.Interval = 300;
			deviceChangedTimer!.Tick += new EventHandler(this.MainForm_DeviceChangedTimerTick);
		}

		private void DeviceAdded()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			this.SetDeviceChangedTimer();
		}

		private void DeviceRemoved()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			this.SetDeviceChangedTimer();
		}

		private bool ReadSettingsFromFootSwitch()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			return true;
		}

		/// <summary>
		/// Copies the selected device's settings from the working template into the pedal's
		/// template, then writes the shortcuts and USB mode. A missing pedal, a missing device entry
		/// or a failed write returns false; after a failed write the pedal's template is put back,
		/// so the edit still shows as not transferred.
		/// </summary>
		private bool TransferSettingsToFootSwitch()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (footSwitch == null) {
				DebugLog.TraceErr(string.Format("{0} No footswitch", funcName));
				return false;
			}
			// The pedal holds a single device entry at index 0. The working template's entry for
			// the pedal's device name is copied into it, and the old entry is kept for restoring
			// after a failed write.
			TemplateDevice? templateDevice = template!.GetTemplateDevice(footSwitch!.deviceName);
			if (templateDevice == null) {
				DebugLog.TraceErr(string.Format("{0} Not found TemplateDevice", funcName));
				return false;
			}
			TemplateDevice oldTemplateDevice = new TemplateDevice();
			oldTemplateDevice.CopyTemplateDevice(footSwitch.template.deviceList[0]);
			footSwitch.template.deviceList[0].CopyTemplateDevice(templateDevice!);
			bool written = true;
			// Both writes are attempted even if the first fails, and either failure restores the
			// old entry.
			if (!footSwitch.WriteShortCutKey()) {
				DebugLog.TraceErr(string.Format("{0} Failed to write shortcut key", funcName));
				written = false;
			}
			if (!footSwitch.WriteDefaultUsbMode()) {
				DebugLog.TraceErr(string.Format("{0} Failed to write default USB mode", funcName));
				written = false;
			}
			if (!written) {
				footSwitch.template.deviceList[0].CopyTemplateDevice(oldTemplateDevice);
				return false;
			}
			this.ResetSelectedTargetComboBoxItem();
			return true;
		}

		/// <summary>
		/// True when a pedal is open and the first target entry is selected; in Setting mode
		/// ResetTargetComboBox puts the pedal entry there.
		/// </summary>
		private bool SelectedCurrentFootSwitch()
		{
			if (footSwitch != null && targetComboBox!.SelectedIndex == 0) { //FootSwitch extracted from device
				return true;
			}
			return false;
		}

		/// <summary>
		/// Repeats the save dialog until it gives a usable title or is cancelled, which returns an
		/// empty string. Only the file name without extension is used as the title, whatever folder
		/// was picked. Titles refused by DisableSetTemplateTitle reopen the dialog, and an existing
		/// title needs Yes to be overwritten.
		/// </summary>
		private string GetNewTemplateTitle()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			this.LeaveShortCutKeyListViewFocus();
			string newTitle = string.Empty;
			while (true) {
				using (SaveFileDialog sfd = new SaveFileDialog()) {
					sfd.InitialDirectory = templateList.GetTemplateDirPath();
					sfd.Filter = Localize.GetString("IDS_Template_File") + "|*.xml";
					// The built-in overwrite prompt is off because the title check below asks
					// instead.
					sfd.OverwritePrompt = false;
					if (sfd.ShowDialog() != DialogResult.OK) {
						return string.Empty;
					}
					newTitle = Path.GetFileNameWithoutExtension(sfd.FileName);
				}
				if (templateList.DisableSetTemplateTitle(newTitle)) {
					DebugLog.TraceErr(string.Format("{0} Disable set template title {1}", funcName, newTitle));
				}
				else if (templateList.ContainTemplateTitle(newTitle)) {
					DialogResult dlgResult = MessageForm.Show(string.Format(Localize.GetString("IDS_Message_CheckOverwriteFile"), newTitle),
						Localize.GetString("IDS_AppName_Title"),
						MessageBoxButtons.YesNo,
						MessageBoxIcon.Exclamation,
						MessageBoxDefaultButton.Button1);
					if (dlgResult != DialogResult.No) {
						break;
					}
				}
				else {
					break;
				}
			}
			return newTitle;
		}

		/// <summary>
		/// Stores the given template under a newly chosen title as a non-default template,
		/// replacing any template with that title. The new title is then selected, which rebuilds
		/// the working copy from what was just stored.
		/// </summary>
		private bool AddNewTemplate(Template newTemplate)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			newTemplate.isDefault = false;
			string title = this.GetNewTemplateTitle();
			if (title.Length <= 0) {
				DebugLog.TraceErr(string.Format("{0} Canceled to get new template title", funcName));
				return false;
			}
			templateList.RemoveTemplate(title);
			if (!templateList.AddTemplate(newTemplate, title)) {
				DebugLog.TraceErr(string.Format("{0} Failed to add template", funcName));
				return false;
			}
			this.ResetTargetComboBox(title);
			return true;
		}

		/// <summary>
		/// A new template starts as a copy of the default template, recorded under the currently
		/// selected device.
		/// </summary>
		private bool NewTemplate()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			Template newTemplate = new Template();
			newTemplate.CopyTemplate(templateList.GetDefaultTemplate());
			newTemplate.currentDevice = deviceComboBox!.Text;
			if (!this.AddNewTemplate(newTemplate)) {
				DebugLog.TraceErr(string.Format("{0} Failed to add new template", funcName));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Merges the chosen file into the working template: each device entry with a matching name
		/// is overwritten and the others are ignored. Nothing is saved, and only the list and the
		/// mode combo are refreshed.
		/// </summary>
		private bool LoadTemplate()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			this.LeaveShortCutKeyListViewFocus();
			using (OpenFileDialog ofd = new OpenFileDialog()) {
				ofd.Filter = Localize.GetString("IDS_Template_File") + "|*.xml";
				ofd.Multiselect = false;
				if (ofd.ShowDialog() != DialogResult.OK) {
					return false;
				}
				Template loadTemplate = new Template();
				loadTemplate.filePath = ofd.FileName;
				if (!loadTemplate.LoadTemplate()) {
					DebugLog.TraceErr(string.Format("{0} Invalid template file", funcName));
					return false;
				}
				foreach (TemplateDevice loadTemplateDevice in loadTemplate.deviceList) {
					TemplateDevice? templateDevice = template!.GetTemplateDevice(loadTemplateDevice.name);
					if (templateDevice == null) {
						continue;
					}
					templateDevice.CopyTemplateDevice(loadTemplateDevice);
				}
			}
			this.ResetShortCutKeyListView();
			selectedOpModeComboBox = string.Empty;
			this.ResetOperationModeComboBox();
			return true;
		}

		/// <summary>
		/// Overwrites the stored template with the working copy. For the pedal entry or for the
		/// default template, it goes through Save As instead, so both always get a new title.
		/// </summary>
		private bool SaveTemplate(bool isFootSwitch)
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (isFootSwitch) {
				return this.SaveTemplateAs();
			}
			if (template == null) {
				DebugLog.TraceErr(string.Format("{0} No template", funcName));
				return false;
			}
			if (template!.isDefault) {
				if (!this.SaveTemplateAs()) {
					DebugLog.TraceErr(string.Format("{0} Failed SaveTemplateAsProc", funcName));
					return false;
				}
			}
			else {
				this.LeaveShortCutKeyListViewFocus();
				if (!templateList.OverWriteTemplate(template!)) {
					DebugLog.TraceErr(string.Format("{0} Failed to overwrite template", funcName));
					return false;
				}
			}
			this.ResetSelectedTargetComboBoxItem();
			return true;
		}

		/// <summary>
		/// Builds the template to save and stores it under a new title. saveTemplateAs is cleared
		/// on every return path, so the target handler prompts again afterwards.
		/// </summary>
		private bool SaveTemplateAs()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			bool result = false;
			saveTemplateAs = true;
			Template newTemplate = new Template();
			if (template == null) {
				DebugLog.TraceErr(string.Format("{0} No template", funcName));
				saveTemplateAs = false;
				return result;
			}
			this.LeaveShortCutKeyListViewFocus();
			// For the pedal entry, the saved template is the default template with the pedal's
			// device entry replaced by footSwitch.template's entry, that is, the settings stored
			// on the pedal.
			if (this.SelectedCurrentFootSwitch()) {
				newTemplate.CopyTemplate(templateList.GetDefaultTemplate());
				TemplateDevice? templateDevice = newTemplate.GetTemplateDevice(footSwitch!.deviceName);
				if (templateDevice == null) {
					DebugLog.TraceErr(string.Format("{0} No templateDevice", funcName));
					saveTemplateAs = false;
					return result;
				}
				templateDevice!.CopyTemplateDevice(footSwitch!.template.deviceList[0]);
			}
			else {
				newTemplate.CopyTemplate(template!);
			}
			// The saved template records the device last selected in the device combo.
			newTemplate.currentDevice = Settings.GetInstance().lastSelectedDevice;
			if (!this.AddNewTemplate(newTemplate)) {
				DebugLog.TraceErr(string.Format("{0} Failed to add new template", funcName));
			}
			else {
				result = true;
			}
			saveTemplateAs = false;
			return result;
		}

		/// <summary>
		/// Looks up which pedal button the pressed keys belong to and logs that button's shortcut.
		/// Each comparison first takes the button's type, so only keys and modifiers decide the
		/// match; the first match wins, and no match logs nothing.
		/// </summary>
		private void OutputLogMessageFromEditInfo()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			if (mainTabControl!.SelectedIndex != MAINTABINDEX_TEST) {
				DebugLog.TraceErr(string.Format("{0} Invalid tab index", funcName));
				return;
			}
			if (footSwitch == null) {
				DebugLog.TraceErr(string.Format("{0} No footswitch", funcName));
				return;
			}
			TemplateDevice? templateDevice = footSwitch.template.GetTemplateDevice(deviceComboBox!.Text);
			if (templateDevice == null) {
				DebugLog.TraceErr(string.Format("{0} Not found device template", funcName));
				return;
			}
			string logMessage = string.Empty;
			foreach (TemplateButton templateButton in templateDevice.buttonList) {
				editShortCut.type = templateButton.shortCut.type;
				if (editShortCut.EqualTemplateShortCut(templateButton.shortCut)) {
					logMessage += this.GetShortCutKeyString(templateButton.shortCut);
					break;
				}
			}
			if (logMessage.Length <= 0) {
				DebugLog.TraceErr(string.Format("{0} Not found equal short cut", funcName));
				return;
			}
			this.AddLogMessage(logMessage);
		}

		/// <summary>
		/// Appends a line stamped with the local time as year/month/day
		/// hours:minutes:seconds.hundredths, then moves the caret to the end so the box scrolls to
		/// the newest line. Ignored outside the test tab.
		/// </summary>
		private void AddLogMessage(string logMsg)
		{
			if (mainTabControl!.SelectedIndex != MAINTABINDEX_TEST) {
				return;
			}
			string strMsg = string.Empty;
			string timeStamp = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ff");
			strMsg += timeStamp;
			strMsg += ": ";
			strMsg += logMsg;
			strMsg += "\r\n";
			logTextBox!.AppendText(strMsg);
			logTextBox!.Select(logTextBox!.Text.Length, 0);
		}

		private void ClearLogMessage()
		{
			logTextBox!.Text = string.Empty;
		}

		private bool CopyLogMessage()
		{
			if (logTextBox!.Text.Length <= 0) {
				return false;
			}
			Clipboard.SetText(logTextBox!.Text);
			return true;
		}
		
		/// <summary>
		/// Settles unsaved edits before closing. For the pedal entry in Setting mode it offers a
		/// transfer, otherwise a save. Cancel, or a failed transfer or save, keeps the form open;
		/// No closes without saving.
		/// </summary>
		private bool ClosingFormProc()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			this.LeaveShortCutKeyListViewFocus();
			if (appMode == AppMode.Setting && SelectedCurrentFootSwitch()) {
				if (!footSwitch!.template.EqualTemplate(template!)) {
					DialogResult transferResult = MessageForm.Show(Localize.GetString("IDS_Message_TransferToFootSwitch"),
						Localize.GetString("IDS_AppName_Title"),
						MessageBoxButtons.YesNoCancel,
						MessageBoxIcon.Warning,
						MessageBoxDefaultButton.Button1);
					if (transferResult == DialogResult.Yes) {
						if (!TransferSettingsToFootSwitch()) {
							DebugLog.TraceErr(string.Format("{0} Failed to transfer settings", funcName));
							return false;
						}
					}
					else if (transferResult == DialogResult.Cancel) {
						return false;
					}
				}
			}
			else {
				Template? savedTemplate = templateList.GetTemplate(this.GetSelectedTargetComboBoxItem());
				if (savedTemplate != null && !template!.EqualTemplate(savedTemplate)) {
					DialogResult saveResult = MessageForm.Show(Localize.GetString("IDS_Message_SaveTemplate"),
						Localize.GetString("IDS_AppName_Title"),
						MessageBoxButtons.YesNoCancel,
						MessageBoxIcon.Warning,
						MessageBoxDefaultButton.Button1);
					if (saveResult == DialogResult.Yes) {
						if (!this.SaveTemplate(false)) {
							DebugLog.TraceErr(string.Format("{0} Failed to save template", funcName));
							return false;
						}
					}
					else if (saveResult == DialogResult.Cancel) {
						return false;
					}
				}
			}
			this.acceptedCloseForm = true;
			return true;
		}

		/// <summary>
		/// Centres the floating message on the form, in screen coordinates from the form's location
		/// and size.
		/// </summary>
		private void ShowFloatingMessage(string msg, int interval)
		{
			Point center = new Point(this.Location.X + this.Size.Width / 2, this.Location.Y + this.Size.Height / 2);
			FloatingMsgForm.ShowFloatingMessage(msg, MessageBoxIcon.Information, interval, center);
		}

		/// <summary>
		/// True when the working template differs from its stored version: the pedal's template for
		/// the pedal entry in Setting mode, otherwise the saved template of that title. A missing
		/// stored template counts as not edited.
		/// </summary>
		private bool IsEditedTemplate()
		{
			string funcName = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod()!.Name);
			DebugLog.TraceDbg(funcName);
			bool isEdited = false;
			Template? savedTemplate = null;
			Template? currentTemplate = null;
			if (appMode == AppMode.Setting && this.SelectedCurrentFootSwitch()) {
				savedTemplate = footSwitch!.template;
				currentTemplate = template!;
			}
			else {
				savedTemplate = templateList.GetTemplate(this.GetSelectedTargetComboBoxItem());
				currentTemplate = template!;
			}
			if (savedTemplate == null || currentTemplate == null) {
				DebugLog.TraceErr(string.Format("{0} Invalid template", funcName));
				return isEdited;
			}
			// An open row edit is applied to a scratch copy first, keeping the row's type, so the
			// mark appears while keys are typed and before they are committed.
			if (editListViewRow >= 0) {
				Template tmpTemplate = new Template();
				tmpTemplate.CopyTemplate(currentTemplate!);
				TemplateDevice? templateDevice = tmpTemplate.GetTemplateDevice(deviceComboBox!.Text);
				if (templateDevice != null && templateDevice.buttonList.Count > editListViewRow) {
					TemplateButton templateButton = templateDevice.buttonList[editListViewRow];
					byte oldType = templateButton.shortCut.type;
					templateButton.shortCut.CopyTemplateShortCut(editShortCut);
					templateButton.shortCut.type = oldType;
					currentTemplate = tmpTemplate;
				}
			}
			return !savedTemplate.EqualTemplate(currentTemplate);
		}
	}
}
