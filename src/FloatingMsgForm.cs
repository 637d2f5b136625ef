/*
 * Shows one borderless, topmost popup with a message and an optional system icon, centred on a
 * given screen point and optionally closed by a timer. A single static form is reused.
 * ShowFloatingMessage closes any visible popup and replaces it if disposed. It then copies the
 * message, icon, interval and centre into public fields and calls Show. Show raises Load, which
 * turns those fields into the label text, icon bitmap, position and timer. Closing the form stops
 * and disposes that timer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;

namespace FTSWTool
{
    public class FloatingMsgForm : Form
    {
        private static readonly string className = nameof(FloatingMsgForm);
        /// <summary>
        /// Created when the type is first used, and replaced in ShowFloatingMessage whenever the
        /// previous form has been disposed.
        /// </summary>
        private static FloatingMsgForm instance = new FloatingMsgForm();
        public string floatingMsg = string.Empty;
        private Timer showTimer = null;
        public MessageBoxIcon icon = MessageBoxIcon.None;
        /// <summary>
        /// In milliseconds. Zero or less creates no timer, so the popup stays until
        /// CloseFloatingMessage or another ShowFloatingMessage closes it.
        /// </summary>
        public int showTimerInterval = 0;
        /// <summary>
        /// Screen point the popup is centred on. It is read only in Load, so it must be set before
        /// Show.
        /// </summary>
        public Point center = new Point();

        private IContainer components = null;
        private Label messageLabel;
        private PictureBox iconPictureBox;

        public FloatingMsgForm()
        {
            InitializeComponent();
        }

        private void FloatingMsgForm_Load(object sender, EventArgs e)
        {
            string tracePrefix = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod().Name);
            DebugLog.TraceDbg(tracePrefix);

            this.Icon = Utility.GetApplicationIcon();
            this.TopMost = true;
            this.FormBorderStyle = FormBorderStyle.None;

            instance.messageLabel.Text = this.floatingMsg;

            // The bitmap takes the picture box size (32x32 from InitializeComponent). Icons other
            // than Exclamation and Information leave it blank.
            Bitmap bitmap = new Bitmap(this.iconPictureBox.Width, this.iconPictureBox.Height);
            Graphics graphics = Graphics.FromImage(bitmap);
            if (icon == MessageBoxIcon.Exclamation)
            {
                graphics.DrawIcon(SystemIcons.Exclamation, 0, 0);
            }
            else if (icon == MessageBoxIcon.Information)
            {
                graphics.DrawIcon(SystemIcons.Information, 0, 0);
            }
            graphics.Dispose();

            this.iconPictureBox.Image = bitmap;

            // Subtracting half the size centres the form. For a 446x96 form and centre (800,450),
            // the top-left corner is (577,402).
            this.Location = new Point(this.center.X - this.Size.Width / 2, this.center.Y - this.Size.Height / 2);

            if (showTimerInterval > 0)
            {
                showTimer = new Timer();
                showTimer.Enabled = true;
                showTimer.Interval = this.showTimerInterval;
                showTimer.Tick += new EventHandler(FloatingMsgForm_ShowTimerTick);
            }
        }

        private void FloatingMsgForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            string tracePrefix = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod().Name);
            DebugLog.TraceDbg(tracePrefix);

            // The timer is null when the interval was zero or less.
            if (this.showTimer != null)
            {
                this.showTimer.Enabled = false;
                this.showTimer.Dispose();
            }
        }

        private void FloatingMsgForm_Paint(object sender, PaintEventArgs e)
        {
            Size s = this.Size;
            Pen pen = new Pen(Color.Silver, 1);
            // DrawRectangle covers width+1 by height+1 pixels, so the -1 keeps the right and
            // bottom edges of the silver border inside the form.
            e.Graphics.DrawRectangle(pen, 0, 0, s.Width - 1, s.Height - 1);
            pen.Dispose();
        }

        private void FloatingMsgForm_ShowTimerTick(object sender, EventArgs e)
        {
            string tracePrefix = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod().Name);
            DebugLog.TraceDbg(tracePrefix);

            // The timer is stopped before Close so it cannot tick again while the form closes.
            this.showTimer.Enabled = false;
            this.Close();
        }

        public static void ShowFloatingMessage(string msg, MessageBoxIcon icon, int interval, Point center)
        {
            string tracePrefix = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod().Name);
            DebugLog.TraceDbg(tracePrefix);

            // Closing a form shown with Show also disposes it, so the check below then creates a
            // fresh instance.
            if (instance.Visible == true)
            {
                instance.Close();
            }

            if (instance.IsDisposed == true)
            {
                instance = new FloatingMsgForm();
            }

            instance.floatingMsg = msg;
            instance.icon = icon;
            instance.showTimerInterval = interval;
            instance.center = center;

            instance.Show();
        }

        public static void CloseFloatingMessage()
        {
            string tracePrefix = string.Format("({0}:{1})", className, MethodInfo.GetCurrentMethod().Name);
            DebugLog.TraceDbg(tracePrefix);

            // Calling this when no popup is visible does nothing.
            if (instance.Visible == true)
            {
                instance.Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.messageLabel = new Label();
            this.iconPictureBox = new PictureBox();
            ((ISupportInitialize)(this.iconPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Location = new Point(67, 23);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new Size(355, 43);
            this.messageLabel.TabIndex = 0;
            this.messageLabel.Text = "label1";
            this.messageLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // iconPictureBox
            // 
            this.iconPictureBox.Location = new Point(25, 30);
            this.iconPictureBox.Name = "iconPictureBox";
            this.iconPictureBox.Size = new Size(32, 32);
            this.iconPictureBox.TabIndex = 1;
            this.iconPictureBox.TabStop = false;
            // 
            // FloatingMsgForm
            // 
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(446, 96);
            this.Controls.Add(this.iconPictureBox);
            this.Controls.Add(this.messageLabel);
            this.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new Padding(3, 4, 3, 4);
            this.Name = "FloatingMsgForm";
            this.Text = "FloatingMsgForm";
            this.FormClosing += new FormClosingEventHandler(this.FloatingMsgForm_FormClosing);
            this.Load += new EventHandler(this.FloatingMsgForm_Load);
            this.Paint += new PaintEventHandler(this.FloatingMsgForm_Paint);
            ((ISupportInitialize)(this.iconPictureBox)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
