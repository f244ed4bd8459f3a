using System;
using System.Windows.Forms;

namespace ExpSuite
{
    /// <summary>
    /// The item list: one row per stimulus, its columns set by the experiment type. The rows are
    /// kept in the grid that the main window shows and the user types in.
    /// </summary>
    internal class clsItemList
    {
        [Flags]
        public enum ItemListFlags
        {
            ifIndex = 1,
            ifNumeric = 2,
            ifString = 4,
            ifLinked = 8,
            ifUnit = 16,
            ifEditable = 32,
            ifNegative = 64,
            ifSum = 128
        }

        public readonly DataGridView Grid = new DataGridView { Dock = DockStyle.Fill };

        public clsItemList()
        {
            // The index column shows the row's number.
            Grid.CellFormatting += (sender, e) =>
            {
                if (((ItemListFlags)Grid.Columns[e.ColumnIndex].Tag & ItemListFlags.ifIndex) != 0 && e.RowIndex < ItemCount)
                    e.Value = e.RowIndex + 1;
            };
        }

        public void Reset()
        {
            Grid.Rows.Clear();
            Grid.Columns.Clear();
        }

        public void AddCol(string szCaption, ItemListFlags Flags, string szUnit, double dMin, double dMax)
        {
            int lCol = Grid.Columns.Add(szCaption, szCaption);
            Grid.Columns[lCol].Tag = Flags;
            Grid.Columns[lCol].ReadOnly = (Flags & ItemListFlags.ifIndex) != 0;
        }

        // The caption of column lCol (0-based), "" past the last column.
        public string get_ColCaption(int lCol)
        {
            return lCol < Grid.ColumnCount ? Grid.Columns[lCol].HeaderText : "";
        }

        public void SetOptimalColWidth()
        {
            Grid.AutoResizeColumns();
        }

        // The rows without the one for a new row.
        public int ItemCount
        {
            get { return Grid.NewRowIndex >= 0 ? Grid.NewRowIndex : Grid.RowCount; }
        }

        // The selected row.
        public int ItemIndex
        {
            get { return Grid.CurrentCell != null ? Grid.CurrentCell.RowIndex : 0; }
            set { Grid.CurrentCell = Grid[0, value]; }
        }

        // The column is found by its caption, case-insensitively.
        public string Item(int lRow, string szColumn)
        {
            return Convert.ToString(Grid[Column(szColumn), lRow].Value);
        }

        public void Item(int lRow, string szColumn, string szValue)
        {
            Grid[Column(szColumn), lRow].Value = szValue;
        }

        private int Column(string szCaption)
        {
            foreach (DataGridViewColumn col in Grid.Columns)
                if (string.Equals(col.HeaderText, szCaption, StringComparison.OrdinalIgnoreCase))
                    return col.Index;
            throw new ArgumentException("No column " + szCaption);
        }
    }
}
