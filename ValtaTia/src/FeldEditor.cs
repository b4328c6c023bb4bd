/*
 * Shows two grids filled from the database when the form loads: fields from the fields table, and
 * text modules whose destapp is WORD. A button or a double-click on a row takes the selected row's
 * values. For a field, the name and description go to Settings.Instance.Fields.AddWordField. For a
 * text module, its file is inserted at Word's selection. On close the form stores its window and
 * grid layouts and clears Settings.Instance.FormFeldEditor. The grid names are the keys under
 * which those layouts are saved.
 */
using System;
using System.Data;
using System.Windows.Forms;
using RalleTra.Utils;
using RalleTra.Utils.DB;
using ValtaTia.Fields;
using ValtaTia.Utils;
using ValtaTia.Utils.UI;

namespace ValtaTia
{
    /// <summary>
    /// Nicht-modales Fenster mit den Dokumentenfeldern (wordfields) und den Textbausteinen: ein gewähltes Feld
    /// wird an der Cursorposition als Content-Control eingefügt, ein Textbaustein mit seinem Text.
    /// </summary>
    public partial class FeldEditor : Form
    {
        private DataGridView gridFelder;
        private DataGridView gridTextbausteine;
        private Button btnFeldEinfuegen;
        private Button btnTextbausteinEinfuegen;

        public FeldEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets the description column of each grid take the remaining width. The string indexer
        /// gives null for a column that does not exist, so this only works after both grids are
        /// bound.
        /// </summary>
        public void SetColumnWidth()
        {
            gridFelder.Columns["beschreibung"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            gridTextbausteine.Columns["Beschreibung"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        }

        /// <summary>
        /// Only string columns. The query's "kurz" column is renamed to Kurzname here, which is the
        /// name btnTextbausteinEinfuegen_Click reads back.
        /// </summary>
        public DataTable createDataTableForTextModulesGrid()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("ID", typeof(string));
            dt.Columns.Add("Kurzname", typeof(string));
            dt.Columns.Add("Beschreibung", typeof(string));
            return dt;
        }

        public void fillDataTableForTextModulesGrid(DataTable dt)
        {
            // The modules are sorted by short name. `as string` turns DBNull into null, so missing
            // values show as empty cells.
            DataTable DT = QueryTools.GetDataTable("SELECT ID, kurz, beschreibung FROM " + Constants.TBL_TEXTBAUSTEINE + " WHERE destapp='WORD' ORDER BY kurz");
            foreach (DataRow row in DT.Rows)
                dt.Rows.Add(row["ID"] as string, row["kurz"] as string, row["beschreibung"] as string);
            gridTextbausteine.DataSource = dt;
            // The ID stays in the table but is hidden. Matching ignores case, so "id" hides the
            // "ID" column.
            DataGridViewHelper.SetColumnsInvisible(gridTextbausteine, new[] { "id" });
        }

        private void btnFeldEinfuegen_Click(object sender, EventArgs e)
        {
            // GetSelectedRow returns "" when no row is selected, so one IsNullOrEmpty check covers
            // both that case and an empty field name.
            string name = DataGridViewHelper.GetSelectedRow(gridFelder, "feldname");
            if (string.IsNullOrEmpty(name))
                MessageBox.Show("Bitte wählen Sie ein Feld aus!");
            else if (!Settings.Instance.Fields.AddWordField(name, DataGridViewHelper.GetSelectedRow(gridFelder, "beschreibung")))
                MessageBox.Show("Das Feld konnte nicht eingefügt werden!");
        }

        private void btnTextbausteinEinfuegen_Click(object sender, EventArgs e)
        {
            // TextModules.GetFullRealFileName turns the short name into a path. That path is
            // checked and then inserted at Word's current selection, replacing any selected text.
            string docName = DataGridViewHelper.GetSelectedRow(gridTextbausteine, "Kurzname");
            if (string.IsNullOrEmpty(docName))
                MessageBox.Show("Bitte wählen Sie einen Textbaustein aus!");
            else if (!FileOp.FileExists(TextModules.GetFullRealFileName(docName)))
                MessageBox.Show("Der ausgewählte Textbaustein existiert nicht!");
            else
                Settings.Instance.App.Selection.InsertFile(TextModules.GetFullRealFileName(docName), "", false, false, false);
        }

        private void FeldEditor_Load(object sender, EventArgs e)
        {
            // The saved layout can only be applied after the grids are bound, because
            // LoadDataGridLayout touches only the columns that exist at that point.
            WindowConfiguration.Load(this, "FeldEditor");
            gridFelder.DataSource = QueryTools.GetDataTable("SELECT ID, feldname, beschreibung FROM " + Constants.TBL_FIELDS + " ORDER BY beschreibung");
            fillDataTableForTextModulesGrid(createDataTableForTextModulesGrid());
            foreach (DataGridView grid in new[] { gridFelder, gridTextbausteine })
            {
                DataGridViewHelper.SetGridAttributesForRowSelection(grid);
                DataGridViewHelper.LoadDataGridLayout(grid.Name, grid);
            }
            // The text-module grid already hid its ID in fillDataTableForTextModulesGrid, so only
            // the field grid is handled here.
            DataGridViewHelper.SetColumnsInvisible(gridFelder, new[] { "id" });
        }

        private void FeldEditor_FormClosed(object sender, FormClosedEventArgs e)
        {
            WindowConfiguration.Save(this, "FeldEditor");
            DataGridViewHelper.SaveDataGridLayout(gridFelder.Name, gridFelder);
            DataGridViewHelper.SaveDataGridLayout(gridTextbausteine.Name, gridTextbausteine);
            // Clearing the reference tells whoever holds the open form that a new one must be
            // created next time.
            Settings.Instance.FormFeldEditor = null;
        }

        /// <summary>
        /// Builds the layout in code: a horizontal split with the field grid and its button on top
        /// and the text modules below. Double-clicking a cell runs the same handler as the button.
        /// The text-module grid's Name, gridTextbausteineFeldEditor, is the key under which its
        /// layout is loaded and saved.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridFelder = new DataGridView();
            this.gridTextbausteine = new DataGridView();
            this.btnFeldEinfuegen = new Button();
            this.btnTextbausteinEinfuegen = new Button();
            SplitContainer split = new SplitContainer();
            split.Dock = DockStyle.Fill;
            split.Orientation = Orientation.Horizontal;
            this.gridFelder.Name = "gridFelder";
            this.gridFelder.Dock = DockStyle.Fill;
            this.gridFelder.CellDoubleClick += (s, e) => btnFeldEinfuegen_Click(s, e);
            this.gridTextbausteine.Name = "gridTextbausteineFeldEditor";
            this.gridTextbausteine.Dock = DockStyle.Fill;
            this.gridTextbausteine.CellDoubleClick += (s, e) => btnTextbausteinEinfuegen_Click(s, e);
            this.btnFeldEinfuegen.Name = "btnFeldEinfuegen";
            this.btnFeldEinfuegen.Text = "Feld einfügen";
            this.btnFeldEinfuegen.Dock = DockStyle.Bottom;
            this.btnFeldEinfuegen.Click += new EventHandler(this.btnFeldEinfuegen_Click);
            this.btnTextbausteinEinfuegen.Name = "btnTextbausteinEinfuegen";
            this.btnTextbausteinEinfuegen.Text = "Textbaustein einfügen";
            this.btnTextbausteinEinfuegen.Dock = DockStyle.Bottom;
            this.btnTextbausteinEinfuegen.Click += new EventHandler(this.btnTextbausteinEinfuegen_Click);
            split.Panel1.Controls.Add(this.gridFelder);
            split.Panel1.Controls.Add(this.btnFeldEinfuegen);
            split.Panel2.Controls.Add(this.gridTextbausteine);
            split.Panel2.Controls.Add(this.btnTextbausteinEinfuegen);
            this.Controls.Add(split);
            this.Name = "FeldEditor";
            this.Text = "Feld-Editor";
            this.TopMost = true;
            this.Load += new EventHandler(this.FeldEditor_Load);
            this.FormClosed += new FormClosedEventHandler(this.FeldEditor_FormClosed);
        }
    }
}
