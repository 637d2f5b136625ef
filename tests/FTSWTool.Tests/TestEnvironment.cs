using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FTSWTool.Tests
{
    /// <summary>
    /// Virtual pedal folders, the message pump, and real X input (XTest) for the window tests.
    /// </summary>
    static class TestEnvironment
    {
        [DllImport("libX11.so.6")]
        static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")]
        static extern int XFlush(IntPtr display);
        [DllImport("libXtst.so.6")]
        static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool isPress, ulong delay);
        [DllImport("libXtst.so.6")]
        static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool isPress, ulong delay);
        [DllImport("libXtst.so.6")]
        static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, ulong delay);

        static IntPtr display = IntPtr.Zero;

        static IntPtr Display
        {
            get
            {
                if (display == IntPtr.Zero)
                {
                    display = XOpenDisplay(IntPtr.Zero);
                }
                return display;
            }
        }

        /// <summary>
        /// A new pedal folder holding the given pedal files, set as FTSWTOOL_PEDALS and given the
        /// time the virtual pedal needs to notice it.
        /// </summary>
        public static string PlugPedals(params string[] pedalFiles)
        {
            string folder = Path.Combine(Path.GetTempPath(), "ftswtool-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            for (int i = 0; i < pedalFiles.Length; i++)
            {
                File.WriteAllText(Path.Combine(folder, "pedal" + i + ".txt"), pedalFiles[i]);
            }
            Environment.SetEnvironmentVariable("FTSWTOOL_PEDALS", folder);
            Pump(600);
            return folder;
        }

        public static void Pump(int milliseconds)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Runs the action while a timer gives each modal dialog that opens the next answer
        /// (Cancel once they run out), and returns how many dialogs were answered.
        /// </summary>
        public static int Answer(Action action, params DialogResult[] answers)
        {
            List<Form> answered = new List<Form>();
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                timer.Interval = 300;
                timer.Tick += (sender, e) =>
                {
                    foreach (Form open in Application.OpenForms)
                    {
                        if (open.Modal && !answered.Contains(open))
                        {
                            answered.Add(open);
                            open.DialogResult = answered.Count <= answers.Length ? answers[answered.Count - 1] : DialogResult.Cancel;
                            break;
                        }
                    }
                };
                timer.Start();
                action();
                Pump(300);
            }
            return answered.Count;
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        public static void Click(Control control, Point point)
        {
            Point screen = control.PointToScreen(point);
            // A move is made even when the pointer is already there, so the window under it
            // sees the pointer arrive.
            XTestFakeMotionEvent(Display, -1, screen.X + 1, screen.Y + 1, 0);
            XTestFakeMotionEvent(Display, -1, screen.X, screen.Y, 0);
            XFlush(Display);
            Pump(100);
            XTestFakeButtonEvent(Display, 1, true, 0);
            XTestFakeButtonEvent(Display, 1, false, 0);
            XFlush(Display);
            Pump(300);
        }

        /// <summary>
        /// Presses the X key codes in order and releases them in reverse.
        /// </summary>
        public static void PressKeys(params uint[] keyCodes)
        {
            foreach (uint keyCode in keyCodes)
            {
                KeyDown(keyCode);
            }
            for (int i = keyCodes.Length - 1; i >= 0; i--)
            {
                KeyUp(keyCodes[i]);
            }
            Pump(300);
        }

        public static void KeyDown(uint keyCode)
        {
            XTestFakeKeyEvent(Display, keyCode, true, 0);
            XFlush(Display);
            Pump(50);
        }

        public static void KeyUp(uint keyCode)
        {
            XTestFakeKeyEvent(Display, keyCode, false, 0);
            XFlush(Display);
            Pump(50);
        }
    }
}
