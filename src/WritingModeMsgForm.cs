/*
 * Shows the localized notice with a check box. OK closes the dialog and, when the box is ticked,
 * sets writingModeMsg in Settings to 0.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FTSWTool
{
    /// <summary>
    /// Notice shown when the program starts in Writing mode. Ticking the check box turns the
    /// notice off for later starts.
    /// </summary>
    public class WritingModeMsgForm : Form
    {
        private Label messageLabel;
        private CheckBox doNotShowCheckBox;
        private Button okButton;

        public WritingModeMsgForm()
        {
            InitializeComponent();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // When the box is unticked, the setting stays as it was. Program saves Settings once
            // the main window has closed.
            if (doNotShowCheckBox.Checked)
            {
                Settings.GetInstance().writingModeMsg = 0;
            }
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.messageLabel = new Label();
            this.doNotShowCheckBox = new CheckBox();
            this.okButton = new Button();
            this.SuspendLayout();
            //
            // messageLabel
            //
            this.messageLabel.Location = new Point(20, 20);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new Size(420, 80);
            this.messageLabel.Text = Localize.GetString("IDS_Message_WritingMode");
            //
            // doNotShowCheckBox
            //
            this.doNotShowCheckBox.Location = new Point(20, 110);
            this.doNotShowCheckBox.Name = "doNotShowCheckBox";
            this.doNotShowCheckBox.Size = new Size(420, 24);
            this.doNotShowCheckBox.Text = Localize.GetString("IDS_Message_DoNotShowAgain");
            //
            // okButton
            //
            this.okButton.Location = new Point(340, 145);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(100, 25);
            this.okButton.Text = Localize.GetString("IDS_Button_OK");
            this.okButton.Click += new EventHandler(this.okButton_Click);
            //
            // WritingModeMsgForm
            //
            this.AcceptButton = this.okButton;
            this.ClientSize = new Size(460, 185);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.doNotShowCheckBox);
            this.Controls.Add(this.okButton);
            this.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WritingModeMsgForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Localize.GetString("IDS_AppName_Title");
            this.ResumeLayout(false);
        }
    }
}
