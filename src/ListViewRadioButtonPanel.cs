/*
 * Places a panel of radio buttons over one ListView row, spanning a run of adjacent columns with
 * one button centered in each. The constructor computes the panel's bounds from column widths and
 * the row's position, then creates the buttons. When any button becomes checked, the panel raises
 * CheckedChanged with the row and the button index. CheckRadioButton selects a button from code,
 * which raises the same event.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using OTAUTIL;

namespace FTSWTool
{
    public class ListViewRadioButtonPanel : Panel
    {
        static readonly string className = "ListViewRadioButtonPanel";

        /* event */
        public delegate void RadioButtonPanelEventHandler(object sender, RadioButtonPanelEventArgs e);
        public event RadioButtonPanelEventHandler CheckedChanged;

        /* eventArgs */
        public class RadioButtonPanelEventArgs : EventArgs
        {
            public int row;
            public int checkedIndex;
        }

        /// <summary>
        /// One args object is reused for every event: row is fixed at construction and checkedIndex
        /// is overwritten on each raise.
        /// </summary>
        RadioButtonPanelEventArgs radioButtonPanelEventArgs = new RadioButtonPanelEventArgs();

        /// <summary>
        /// Stays null if the constructor returned early or the row was past the end of the list.
        /// </summary>
        RadioButton[] radioButtons;

        /// <summary>
        /// With an empty list, or too few subitems, it returns before attaching the panel. A row at
        /// or beyond the item count is clamped to the last item, and the panel is then placed one
        /// row below it with no buttons.
        /// </summary>
        public ListViewRadioButtonPanel(ListView listView, int row, int startColumn, int numOfButton)
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);

            if (listView.Items.Count <= 0)
            {
                DebugLog.TraceErr(string.Format("{0} ListView count error", subName));
                return;
            }

            bool isRowTail = false;
            if (listView.Items.Count <= row)
            {
                row = listView.Items.Count - 1; // last index
                isRowTail = true;
            }

            ListViewItem targetListViewItem = listView.Items[row];

            if (targetListViewItem.SubItems.Count < startColumn + numOfButton)
            {
                DebugLog.TraceErr(string.Format("{0} parameter error, startColumn={1}, numOfColumn={2}",
                    subName, startColumn, numOfButton));
                return;
            }
            radioButtonPanelEventArgs.row = row;

            // Example with column widths 100, 60 and 80, startColumn 1 and two buttons: left is
            // 100 and width is 140. The 1-pixel adjustments then give x 101, width 139 and a
            // height one less than the row.
            int left = 0;
            int rowHeight = targetListViewItem.Bounds.Height;
            for (int i = 0; i < startColumn; i++)
            {
                left += listView.Columns[i].Width;
            }
            int top = targetListViewItem.Position.Y;
            if (isRowTail)
            {
                top += rowHeight;
            }

            int width = 0;
            for (int i = 0; i < numOfButton; i++)
            {
                width += listView.Columns[startColumn + i].Width;
            }

            left += 1;
            width -= 1;
            rowHeight -= 1;

            Parent = listView;
            Width = width;
            Height = rowHeight;
            Top = top;
            Left = left;

            if (isRowTail == false)
            {
                radioButtons = new RadioButton[numOfButton];

                for (int i = 0; i < numOfButton; i++)
                {
                    RadioButton radioButton = new RadioButton();
                    left = 0;

                    for (int j = startColumn; j < startColumn + i; j++)
                    {
                        left += listView.Columns[j].Width;
                    }

                    top = 0;
                    width = 15;
                    rowHeight = targetListViewItem.Bounds.Height;

                    // Each button is 15 px wide and centered in its column. In the example, button
                    // 1 gets 60 + 80/2 - 15/2 = 60 + 40 - 7 = 93.
                    left += listView.Columns[startColumn + i].Width / 2;
                    left -= width / 2;

                    radioButton.Parent = this;
                    radioButton.Width = width;
                    radioButton.Height = rowHeight;
                    radioButton.Top = top;
                    radioButton.Left = left;

                    radioButton.CheckedChanged += new EventHandler(listViewRadioButtonPanel_CheckedChanged);

                    radioButton.Show();

                    radioButtons[i] = radioButton;
                }
            }
        }

        /// <summary>
        /// Radio buttons on the same panel uncheck each other, so both the old and the new button
        /// fire CheckedChanged. The unchecked one is ignored, giving one event per selection.
        /// </summary>
        void listViewRadioButtonPanel_CheckedChanged(object sender, System.EventArgs e)
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(subName);

            for (int i = 0; i < radioButtons.Length; i++)
            {
                if (sender == radioButtons[i])
                {
                    if (radioButtons[i].Checked == false)
                    {
                        return;
                    }

                    radioButtonPanelEventArgs.checkedIndex = i;

                    if ((CheckedChanged != null))
                    {
                        CheckedChanged(this, radioButtonPanelEventArgs);
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Does nothing when there are no buttons or the index is too large. Setting Checked raises
        /// CheckedChanged through the handler only if the button was not already checked.
        /// </summary>
        public void CheckRadioButton(int index)
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);
            DebugLog.TraceDbg(string.Format("{0} {1}", subName, index));

            if (radioButtons == null || radioButtons.Length <= index)
            {
                DebugLog.TraceErr(string.Format("{0} parameter error", subName));
                return;
            }
            radioButtons[index].Checked = true;
        }
    }
}
