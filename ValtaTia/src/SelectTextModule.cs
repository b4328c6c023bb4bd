/*
 * Dialog that lists the Word text modules from the textbausteine table and either opens or saves
 * one. ShowDialogForLoad or ShowDialogForSave stores the mode flag, caption and callback before
 * showing the form modally. The Load handler then builds and fills the grid, and in load mode
 * hides the name and description fields. The search box re-runs the database query on each change.
 * OK hands the chosen short name, or the typed name and description, to the stored callback.
 */
using System;
using System.Data;
using System.Windows.Forms;
using ValtaTia.Utils;
using ValtaTia.Utils.UI;
using RalleTra.Utils.DB;
using RalleTra.Utils;
using ValtaTia.Fields;

namespace ValtaTia
{
    public partial class SelectTextModule : Form
    {
        #region Init
        
        /// <summary>
        /// Set only by the two ShowDialogFor methods; if the form is shown any other way it stays
        /// false, and the dialog acts as a save dialog with an empty caption.
        /// </summary>
        bool forLoadTextModule = false;

        /// <summary>
        /// Created lazily on first use, so loadGrid, filterGrid and the search handler all work on
        /// the one table the grid is bound to.
        /// </summary>
        public DataTable gridDT
        {
            get
            {
                if (_gridDT == null)
                    _gridDT = new DataTable();
                return _gridDT;
            }
        }

        private Func<string, bool> loadDelegate = null;
        private Func<string, string, bool> saveDelegate = null;

        private DataTable _gridDT = null;

        private string Beschriftung = "";

        public SelectTextModule()
        {
            InitializeComponent();
        }

        private void SelectTextModule_Load(object sender, EventArgs e)
        {
            WindowConfiguration.Load(this, "SelectTextModule");
            // The connection is set up before loadGrid because filling the grid runs a query.
            Settings.Instance.InitDatabaseConnection();

            loadGrid();
            Text = Beschriftung;

            panelSaveFields.Visible = !forLoadTextModule;
        }

        /// <summary>
        /// Öffnet den Dialog zum Laden eines Textbausteins.
        /// 
        /// Die delegate Funktion wird aufgerufen, wenn der Textbaustein geladen werden soll.
        /// 
        /// </summary>
        /// <param name="loadDelegate"></param>
        public void ShowDialogForLoad(Func<string, bool> loadDelegate)
        {
            Beschriftung = "Textbaustein öffnen";
            forLoadTextModule = true;
            this.loadDelegate = loadDelegate;
            this.ShowDialog();
        }

        /// <summary>
        /// Öffnet den Dialog, um einen Textbaustein zu speichern.
        /// 
        /// Die delegate Funktion wird immer dann aufgerufen, wenn der Textbaustein gespeichert werden soll.
        /// </summary>
        /// <param name="saveDelegate"></param>
        public void ShowDialogForSave(Func<string, string, bool> saveDelegate)
        {
            Beschriftung = "Textbaustein speichern";
            forLoadTextModule = false;
            this.saveDelegate = saveDelegate;
            this.ShowDialog();
        }

        private void SelectTextModule_FormClosed(object sender, FormClosedEventArgs e)
        {
            WindowConfiguration.Save(this, "SelectTextModule");
            DataGridViewHelper.SaveDataGridLayout(gridTextbausteine.Name, gridTextbausteine);
            // Clears the shared form reference in Settings after the window and grid layouts are
            // saved.
            Settings.Instance.FormSelectTextbaustein = null;
        }

        /// <summary>
        /// Füllt nach dem Erstellen des DataTables die Tabelle mit den Inhalten.
        /// </summary>
        private void loadGrid()
        {
            // Columns.Add throws on a duplicate name, so loadGrid must run only once per form
            // instance; the Load handler is its only caller.
            gridDT.Columns.Add("ID", typeof(string));
            gridDT.Columns.Add("Kurzname", typeof(string));
            gridDT.Columns.Add("Beschreibung", typeof(string));
            gridDT.Columns.Add("modename", typeof(string));
            gridDT.Columns.Add("intern", typeof(string));

            filterGrid(gridDT, "");

            gridTextbausteine.DataSource = gridDT;

            DataGridViewHelper.SetGridAttributesForRowSelection(gridTextbausteine);
            DataGridViewHelper.LoadDataGridLayout(gridTextbausteine.Name, gridTextbausteine);

            DataGridViewHelper.SetColumnsInvisible(gridTextbausteine, new[] { "intern", "modename", "id" });
        }

        /// <summary>
        /// Laedt alle Textbausteindokumente in die Liste mit den verfuegbaren Dokumenten.
        /// </summary>
        /// <param name="destDT"></param>
        /// <param name="filter"></param>
        private void filterGrid(DataTable destDT, string filter)
        {
            // Only rows whose destapp is WORD are listed. A non-empty filter adds a substring
            // match on the short name or the description: for example, "Mahn" compares kurz and
            // beschreibung with "%Mahn%", each value passed through Strop.AQS.
            string where = "destapp='WORD'";
            if (!string.IsNullOrEmpty(filter))
                where += " and (kurz like " + Strop.AQS("%" + filter + "%") + " or beschreibung like " + Strop.AQS("%" + filter + "%") +")";

            DataTable DT = QueryTools.GetDataTable("Select * from textbausteine where " + where);

            // Emptying the table first makes each search replace the grid contents instead of
            // appending; the grid follows because it is bound to this table.
            destDT.Clear();

            foreach (DataRow row in DT.Rows)
            {
                DataRow nrow = destDT.NewRow();
                // The lower-case "id" still finds the "ID" column, since DataTable column lookup
                // falls back to a case-insensitive match when that match is unique.
                nrow["id"] = row["ID"] as string;
                nrow["Kurzname"] = row["kurz"] as string;
                nrow["Beschreibung"] = row["beschreibung"] as string;
                nrow["intern"] = row["Dateiname"] as string;
                nrow["modename"] = row["modename"] as string;
                destDT.Rows.Add(nrow);
                destDT.AcceptChanges();
            }
        }
        #endregion

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (forLoadTextModule)
            {
                // Load mode passes on the short name, not the stored file name.
                // GetFullRealFileName may append ".docx" and prefixes the configured text module
                // path, and the file must exist there.
                string docName = DataGridViewHelper.GetSelectedRow(gridTextbausteine, "Kurzname");
                MessageBox.Show("Modulename: " + docName);
                if (!string.IsNullOrEmpty(docName))
                {
                    if (FileOp.FileExists(TextModules.GetFullRealFileName(docName)))
                    {
                        Close();
                        loadDelegate(docName);
                    }
                    else
                    {
                        MessageBox.Show("Der ausgewählte Textbaustein existiert nicht!");
                    }
                }

                else
                {
                    MessageBox.Show("Bitte wählen Sie einen Textbaustein aus!");
                }
            }
            else
            {
                // A blank or whitespace-only name returns early and puts focus on the name field;
                // otherwise Close runs only when the save callback returns true.
                if (string.IsNullOrWhiteSpace(edName.Text))
                {
                    MessageBox.Show("Bitte geben Sie einen Namen an!");
                    edName.Focus();
                    return;
                }


                if (saveDelegate(edName.Text, edBeschreibung.Text))
                    Close();
            }
        }

        private void gridTextbausteine_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A double click acts like OK; passing null event arguments works because btnOK_Click
            // never reads them.
            btnOK_Click(sender, null);
        }

        private void gridTextbausteine_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // In save mode, a clicked row copies its name and description into the fields, so an
            // existing entry can be picked as the save target.
            if (!forLoadTextModule)
            {
                edName.Text = DataGridViewHelper.GetSelectedRow(gridTextbausteine, "kurzname");
                edBeschreibung.Text = DataGridViewHelper.GetSelectedRow(gridTextbausteine, "beschreibung");
            }
        }

        private void edSuche_TextChanged(object sender, EventArgs e)
        {
            // Each change runs a new query; clearing the box lists all Word text modules again.
            filterGrid(gridDT, edSuche.Text);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
