/*
 * Shows a fixed-size dialog with the localized program title and the running assembly's version;
 * its OK button closes it with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace FTSWTool
{
    /// <summary>
    /// Help > About: the program's title and version.
    /// </summary>
    public class AboutForm : Form
    {
        private Label titleLabel;
        private Label versionLabel;
        private Button okButton;

        public AboutForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.titleLabel = new Label();
            this.versionLabel = new Label();
            this.okButton = new Button();
            this.SuspendLayout();
            //
            // titleLabel
            //
            this.titleLabel.AutoSize = true;
            this.titleLabel.Location = new Point(20, 20);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Text = Localize.GetString("IDS_AppName_Title");
            //
            // versionLabel
            //
            this.versionLabel.AutoSize = true;
            this.versionLabel.Location = new Point(20, 45);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Text = string.Format("{0} {1}", Localize.GetString("IDS_About_Version"), Assembly.GetExecutingAssembly().GetName().Version);
            //
            // okButton
            //
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(250, 80);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(100, 25);
            this.okButton.Text = Localize.GetString("IDS_Button_OK");
            //
            // AboutForm
            //
            this.AcceptButton = this.okButton;
            this.ClientSize = new Size(370, 120);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.okButton);
            this.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Localize.GetString("IDS_Menu_About");
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
