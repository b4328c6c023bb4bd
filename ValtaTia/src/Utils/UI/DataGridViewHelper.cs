/*
 * The forms call these around a grid's lifetime: row selection and the saved layout after binding,
 * hidden columns, the selected row's values while in use, and saving the layout on close. Layouts
 * are stored as one section per grid name, with one Width key and one Index key per column.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using RalleTra.Utils;

namespace ValtaTia.Utils.UI
{
    /// <summary>
    /// Grid helpers: row selection, column layouts kept in the window settings file (as WindowConfiguration
    /// keeps window positions), hidden columns and values of the selected row. Column names match without case.
    /// </summary>
    public class DataGridViewHelper
    {
        public static void SetGridAttributesForRowSelection(DataGridView grid)
        {
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.MultiSelect = false;
            grid.ReadOnly = true;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.RowHeadersVisible = false;
        }

        public static void LoadDataGridLayout(string name, DataGridView grid)
        {
            foreach (DataGridViewColumn column in grid.Columns)
            {
                int value;
                // For example, section gridFelder with feldnameWidth=150 sets a width of 150. A
                // missing, non-numeric or non-positive width leaves the column as it is.
                if (Int32.TryParse(CfgFileAccess.cfgReadString(Constants.CONF_SETTINGS, name, column.Name + "Width"), out value) && value > 0)
                    column.Width = value;
                // The index must lie in 0..Count-1. Setting DisplayIndex also shifts the other
                // columns' display positions to make room.
                if (Int32.TryParse(CfgFileAccess.cfgReadString(Constants.CONF_SETTINGS, name, column.Name + "Index"), out value) && value >= 0 && value < grid.Columns.Count)
                    column.DisplayIndex = value;
            }
        }

        public static void SaveDataGridLayout(string name, DataGridView grid)
        {
            foreach (DataGridViewColumn column in grid.Columns)
            {
                // Every column is written, hidden ones too, so the next load finds an entry for
                // each.
                CfgFileAccess.cfgWriteString(Constants.CONF_SETTINGS, name, column.Name + "Width", column.Width.ToString());
                CfgFileAccess.cfgWriteString(Constants.CONF_SETTINGS, name, column.Name + "Index", column.DisplayIndex.ToString());
            }
        }

        /// <summary>
        /// Columns not in the list keep their current visibility. Names that match no column are
        /// ignored.
        /// </summary>
        public static void SetColumnsInvisible(DataGridView grid, string[] columnNames)
        {
            foreach (DataGridViewColumn column in grid.Columns)
            {
                if (columnNames.Any(n => Strop.Same(n, column.Name)))
                    column.Visible = false;
            }
        }

        /// <summary>
        /// Wert der Spalte in der gewählten Zeile, oder "" ohne Auswahl.
        /// </summary>
        public static string GetSelectedRow(DataGridView grid, string columnName)
        {
            // With FullRowSelect, SelectedRows holds the chosen row. CurrentRow is the fallback
            // when SelectedRows is empty.
            DataGridViewRow row = grid.SelectedRows.Count > 0 ? grid.SelectedRows[0] : grid.CurrentRow;
            DataGridViewColumn column = grid.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => Strop.Same(c.Name, columnName));
            // An unknown column, no row or a null cell all give "". DBNull is not null, so it
            // comes back through ToString() as "".
            if (row == null || column == null || row.Cells[column.Index].Value == null)
                return "";
            return row.Cells[column.Index].Value.ToString();
        }
    }
}
