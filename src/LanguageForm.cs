/*
 * Lists every language Localize reports by native name and preselects the current one. On OK or a
 * double-click, it maps the chosen native name back to its language id for the caller to read.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FTSWTool
{
    /// <summary>
    /// File > Select display language. OK sets languageId to the chosen language; Cancel leaves it
    /// empty.
    /// </summary>
    public class LanguageForm : Form
    {
        public string languageId = string.Empty;

        private ListBox languageListBox;
        private Button okButton;
        private Button cancelButton;

        public LanguageForm()
        {
            InitializeComponent();

            foreach (string nativeName in Localize.GetInstance().GetNativeLanguageNameList())
            {
                languageListBox.Items.Add(nativeName);
            }
            LanguageInfo current = Localize.GetInstance().GetLanguageInfoWithLanguageId(Localize.GetInstance().languageId);
            if (current != null)
            {
                languageListBox.SelectedItem = current.nativeName;
            }
        }

        /// <summary>
        /// The OK button and a list double-click share this handler. With nothing selected the
        /// dialog stays open, and a name Localize cannot match still closes it with OK but leaves
        /// languageId empty.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if (languageListBox.SelectedItem == null)
            {
                return;
            }
            LanguageInfo info = Localize.GetInstance().GetLanguageInfoWithNativeName((string)languageListBox.SelectedItem);
            if (info != null)
            {
                languageId = info.languageId;
            }
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.languageListBox = new ListBox();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();
            //
            // languageListBox
            //
            this.languageListBox.Location = new Point(20, 20);
            this.languageListBox.Name = "languageListBox";
            this.languageListBox.Size = new Size(230, 150);
            this.languageListBox.DoubleClick += new EventHandler(this.okButton_Click);
            //
            // okButton
            //
            this.okButton.Location = new Point(40, 185);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(100, 25);
            this.okButton.Text = Localize.GetString("IDS_Button_OK");
            this.okButton.Click += new EventHandler(this.okButton_Click);
            //
            // cancelButton
            //
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(150, 185);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(100, 25);
            this.cancelButton.Text = Localize.GetString("IDS_Button_Cancel");
            //
            // LanguageForm
            //
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(270, 225);
            this.Controls.Add(this.languageListBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LanguageForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Localize.GetString("IDS_Menu_File_SelectDisplayLanguage");
            this.ResumeLayout(false);
        }
    }
}
