/*
 * Places and sizes a button over one cell of a list view row. The height comes from the row's
 * bounds, and the left edge is the sum of the widths of the columns before the cell.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace FTSWTool
{
    /// <summary>
    /// A button laid over one cell of a list view row, placed the way ListViewRadioButtonPanel
    /// places its panel.
    /// </summary>
    public class ListViewButton : Button
    {
        static readonly string className = "ListViewButton";

        public ListViewButton(ListView listView, int row, int column, int width)
        {
            string subName = string.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);

            // For an out-of-range row or column this only logs, so the button keeps its default
            // size and position and has no parent.
            if (row < 0 || listView.Items.Count <= row || listView.Columns.Count <= column)
            {
                DebugLog.TraceErr(string.Format("{0} parameter error, row={1}, column={2}", subName, row, column));
                return;
            }

            ListViewItem targetListViewItem = listView.Items[row];

            // Example: with columns 80 and 120 wide, column 2 gives left 200, so the button starts
            // at x 201 and is one pixel narrower than width.
            int left = 0;
            for (int i = 0; i < column; i++)
            {
                left += listView.Columns[i].Width;
            }

            Parent = listView;
            Width = width - 1;
            Height = targetListViewItem.Bounds.Height - 1;
            Top = targetListViewItem.Position.Y;
            Left = left + 1;
            TabStop = false;
        }
    }
}
