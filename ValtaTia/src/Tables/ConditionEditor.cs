/*
 * Edits the display conditions attached to one Word content control and stores them in a document
 * variable. The variable is named by WordTable.GetWordChiffre of the control's tag, and its value
 * is the condition chiffres joined by '#'. The constructor loads field names and descriptions from
 * the database and sorts them into table, row and field parameters. It then offers contexts
 * according to whether the control is rich text or plain text, and reads the stored conditions
 * into lstConditions and the grid side by side. A grid row's index is always the index of its
 * condition in lstConditions, and every accept or delete rewrites the whole variable immediately.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RalleTra;
using RalleTra.Utils;
using RalleTra.Utils.DB;
using ValtaTia.Utils;
using Microsoft.Office.Interop.Word;

namespace ValtaTia.Tables
{
	// der ConditionEditor ist ein Modal, der bei KC-Kontextabhängigen ContentControls aufgerufen wird, wo die Felder und Zeilenbedingungen angegeben werden,
	// die für die Anzeige des ContentControls gelten sollen.
	public partial class ConditionEditor : Form
	{
		// Member für die Initialisierung des Editors
		private ContentControl ccObject;
		/// <summary>
		/// The control's tag after WordTable.GetTag. Both the variable name and the prefix for row
		/// parameters are derived from it.
		/// </summary>
		private string ccTag;
		/// <summary>
		/// Strips the keyword prefix ending in ")" plus one further character, giving "" when nothing
		/// follows; with no ")" IndexOf gives -1, so the first character is dropped.
		/// </summary>
		private string ccTagWithoutKeyword
		{
			// Example: for "KC(a) b.c" the ')' is at index 4, so Substring(6) yields "b.c".
			get
			{
				// Der Keyword aus dem ContentControl-Tag entfernen und den restlichen String zurückgeben
				if (ccTag.Length >= 2)
				{
					// ccTag.IndexOf()+2: geht ab der Position nach der schließenden runden Klammer ")" bis zum Ende des gesamten ccTag-Strings
					return ccTag.Substring(Math.Min(ccTag.IndexOf(')') + 2, ccTag.Length));
				}
				else
				{
                    return ccTag;
				}
			}
		}

		/// <summary>
		/// Gibt die Position der im DataGridView gewählten Zeile zurück.
		/// </summary>
		private int? currentConditionRow
		{
			get
			{
				// MultiSelect is off and the grid has a single column, so the first selected cell
				// gives the one selected row.
				if (dgvConditionViewer.SelectedCells.Count == 0)
					return null;
				else
					return dgvConditionViewer.SelectedCells[0].RowIndex;
			}
		}

		/// <summary>
		/// Gibt die aktuell im DataGridView gewählte Condition zurück.
		/// </summary>
		private Condition selectedCondition
		{
			get
			{
				if (dgvConditionViewer.SelectedCells.Count == 0)
					return null;
				else
					return lstConditions[dgvConditionViewer.SelectedCells[0].RowIndex];
			}
		}

		DataTable dtTabellenParameter; // Datatable für die Tabellenparameter
		DataTable dtZeilenParameter; // Datatable für die Zeilenparameter
		DataTable dtFeldParameter; // Datatable für die Feldparameter
		List<string> lstTabellenParameter; // Liste für die Tabellenparameter aus dtTabellenparameter
		List<string> lstZeilenParameter; // Liste für die Zeilenparameter aus dtZeilenparameter
		List<string> lstFeldParameter; // Liste für die Feldparameter aus dtFeldparameter
		List<Condition> lstConditions; // Liste von Bedingungen für das ContentControl

		Dictionary<string, string> DisplayToParameterZeile; // Dictionary mit der Zuordnung von Zeilen-Parameter zu Parameterdisplaynamen
		Dictionary<string, string> DisplayToParameterTabelle; // Dictionary mit der Zuordnung von Tabellen-Parameter zu Parameterdisplaynamen
		Dictionary<string, string> DisplayToParameterFelder; // Dictionary mit der Zuordnung von Feld-Parameter zu Parameterdisplaynamen

		// Controls
		private ComboBox cbKontext;
		private ComboBox cbParameter;
		private ComboBox cbOperator;
		private TextBox txtValue;
		private Button btnDelete;
		private Button btnInsert;
		private Button btnClose;
		private Button btnSave;
		private DataGridView dgvConditionViewer;
		private Label lblContentControlName;
		private Button btnLeer;
		private System.ComponentModel.IContainer components;


		public ConditionEditor(ContentControl cc)
		{
			InitializeComponent();
			ccObject = cc;
			ccTag = WordTable.GetTag(cc.Tag);
			lblContentControlName.Text = cc.Title;
			// loadParameters must run before cbKontext.SelectedIndex is set, because that
			// assignment raises SelectedIndexChanged, which fills cbParameter from the parameter
			// lists.
			loadParameters();
			if (ccObject.Type == WdContentControlType.wdContentControlRichText)
				cbKontext.Items.AddRange(new object[] { "Diese Tabelle ausblenden, wenn", "Eine Tabellenzeile ausblenden, wenn", "Zeilenvorlage wählen, wenn" });
			else
				cbKontext.Items.Add("Dieses Feld ausblenden, wenn");
			cbKontext.SelectedIndex = 0;
			// Enum values serve directly as combo indices, so the order of Condition.Operators
			// must match the four operator items "<", ">", "=", "!=". The same applies to Kontexts
			// and the context items.
			cbOperator.SelectedIndex = (int)Condition.Operators.gleich;

			// die Bedingungen stehen in der Dokumentvariablen des ContentControls, getrennt durch '#'
			dgvConditionViewer.Columns.Add("Bedingung", "Bedingung");
			dgvConditionViewer.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			dgvConditionViewer.SelectionChanged += dgvConditionViewer_SelectionChanged;
			lstConditions = new List<Condition>();
			Variable variable = conditionVariable;
			// With no variable the loop runs zero times, and RemoveEmptyEntries skips empty
			// segments, so "a##b" yields two conditions.
			foreach (string chiffre in (variable == null ? "" : variable.Value).Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries))
			{
				lstConditions.Add(new Condition(chiffre));
				dgvConditionViewer.Rows.Add(lstConditions[lstConditions.Count - 1].ToString());
			}
		}

		/// <summary>
		/// Tabellen- und Feldparameter sind die Dokumentenfelder, Zeilenparameter die Felder unter dem Pfad der Tabelle.
		/// </summary>
		private void loadParameters()
		{
			DataTable dt = QueryTools.GetDataTable("SELECT feldname, beschreibung FROM " + ValtaTia.Utils.Constants.TBL_FIELDS);
			dtTabellenParameter = dt.Clone();
			dtZeilenParameter = dt.Clone();
			dtFeldParameter = dt.Clone();
			foreach (DataRow row in dt.Rows)
			{
				string name = row["feldname"].ToString();
				// Row parameters are fields under the table's path, e.g. tag "abc" accepts
				// "abc[].x". With an empty stripped tag there are none. Every other name that does
				// not start with "table" and contains no '[' goes into both the table list and the
				// field list.
				if (ccTagWithoutKeyword.Length > 0 && name.StartsWith(ccTagWithoutKeyword + "[]."))
					dtZeilenParameter.ImportRow(row);
				else if (!name.StartsWith("table") && !name.Contains("["))
				{
					dtTabellenParameter.ImportRow(row);
					dtFeldParameter.ImportRow(row);
				}
			}
			fillParameters(dtTabellenParameter, out lstTabellenParameter, out DisplayToParameterTabelle);
			fillParameters(dtZeilenParameter, out lstZeilenParameter, out DisplayToParameterZeile);
			fillParameters(dtFeldParameter, out lstFeldParameter, out DisplayToParameterFelder);
		}

		private static void fillParameters(DataTable dt, out List<string> list, out Dictionary<string, string> displayToParameter)
		{
			displayToParameter = new Dictionary<string, string>();
			foreach (DataRow row in dt.Rows)
				displayToParameter[row["beschreibung"].ToString()] = row["feldname"].ToString();
			list = displayToParameter.Keys.ToList();
		}

		private string variableName
		{
			get { return WordTable.GetWordChiffre(ccTag); }
		}

		private Variable conditionVariable
		{
			get { return Settings.Instance.App.ActiveDocument.Variables.Cast<Variable>().FirstOrDefault(v => v.Name == variableName); }
		}

		private void saveConditions()
		{
			Variable variable = conditionVariable;
			if (variable != null)
				variable.Delete();
			// The old variable is deleted first, and only chiffres that pass IsValidChiffre are
			// written. When none pass, the variable stays absent.
			List<string> chiffren = lstConditions.Select(c => c.Chiffre).Where(Condition.IsValidChiffre).ToList();
			if (chiffren.Count > 0)
				Settings.Instance.App.ActiveDocument.Variables.Add(variableName, string.Join("#", chiffren));
		}

		private void dgvConditionViewer_SelectionChanged(object sender, EventArgs e)
		{
			// beim Löschen wechselt die Auswahl, bevor die Zeile aus dem Grid entfernt ist
			if (dgvConditionViewer.Rows.Count != lstConditions.Count)
				return;
			Condition cond = selectedCondition;
			if (cond == null)
				return;
			// A text control has only one context item, so cbKontext is left unchanged for it.
			if (ccObject.Type == WdContentControlType.wdContentControlRichText)
				cbKontext.SelectedIndex = (int)cond.Kontext;
			cbOperator.SelectedIndex = (int)cond.Operator;
			cbParameter.SelectedItem = cond.DisplayParameter;
			txtValue.Text = cond.Value;
		}

		private void btnUebernehmen_Click(object sender, EventArgs e)
		{
			if (currentConditionRow == null)
			{
				MessageBox.Show("Bitte wählen Sie eine Bedingung aus oder fügen Sie eine neue ein!");
				return;
			}
			if (!IsConditionValid())
			{
				MessageBox.Show("Die Bedingung ist ungültig: bitte wählen Sie einen Parameter und geben Sie einen Wert ohne '|' und '§' an.");
				return;
			}
			int row = (int)currentConditionRow;
			// The condition is rebuilt entirely from the controls and replaces the old one in
			// place. The grid text and the document variable then follow from it.
			lstConditions[row] = currentCondition;
			dgvConditionViewer.Rows[row].Cells[0].Value = lstConditions[row].ToString();
			saveConditions();
		}

		private void btnLoeschen_Click(object sender, EventArgs e)
		{
			if (currentConditionRow == null)
				return;
			int row = (int)currentConditionRow;
			// The list shrinks first, so the SelectionChanged that the grid removal raises returns
			// early on the count mismatch. The explicit call after both removals then loads the
			// newly selected condition into the controls.
			lstConditions.RemoveAt(row);
			dgvConditionViewer.Rows.RemoveAt(row);
			dgvConditionViewer_SelectionChanged(sender, e);
			saveConditions();
		}

		private void btnSchließen_Click(object sender, EventArgs e)
		{
			Close();
		}

		// eine neue Condition wird in die Liste eingefügt
		private void btnEinfügen_Click(object sender, EventArgs e)
		{
			// The new empty condition reaches the document only through a later saveConditions
			// call.
			lstConditions.Add(new Condition());
			dgvConditionViewer.Rows.Add(lstConditions[lstConditions.Count - 1].ToString());
			dgvConditionViewer.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
		}

		private void cbKontext_SelectedIndexChanged(object sender, EventArgs e)
		{
			// combobox cbParameter anpassen
			if (ccObject.Type == WdContentControlType.wdContentControlRichText)
			{
				// wenn das Contentcontrol eine Tabelle oder Zeile ist
				cbParameter.Items.Clear();

				if (cbKontext.SelectedIndex == 0)
					cbParameter.Items.AddRange(lstTabellenParameter.ToArray());
				if ((cbKontext.SelectedIndex == 1) || (cbKontext.SelectedIndex == 2))
					cbParameter.Items.AddRange(lstZeilenParameter.ToArray());
			}
			if (ccObject.Type == WdContentControlType.wdContentControlText)
			{
				// wenn das Contentcontrol ein Feld ist
				cbParameter.Items.Clear();
				cbParameter.Items.AddRange(lstFeldParameter.ToArray());
			}

			cbParameter.Sorted = true;
		}

		/// <summary>
		/// Gibt eine aus den Values der Steuerelemente erstellte Bedingung zurück.
		/// </summary>
		private Condition currentCondition
		{
			get
			{
				Condition cond = new Condition();
				if (ccObject.Type == WdContentControlType.wdContentControlRichText)
				{
					// For rich text the context index is cast to Kontexts, and for plain text the
					// context is fixed to FeldAusblenden.
					cond.Kontext = (Condition.Kontexts)cbKontext.SelectedIndex;
				}
				else if (ccObject.Type == WdContentControlType.wdContentControlText)
				{
					cond.Kontext = Condition.Kontexts.FeldAusblenden;
				}

				cond.Operator = (Condition.Operators)cbOperator.SelectedIndex;
				cond.DisplayParameter = cbParameter.Text;
				cond.Value = txtValue.Text;
				// This indexes SelectedCells[0], so it needs a selected row. btnUebernehmen checks
				// currentConditionRow before reaching this code.
				cond.PrototypNummer = (byte)dgvConditionViewer.SelectedCells[0].RowIndex;
				if (!string.IsNullOrEmpty(cond.DisplayParameter))
				{
					if (ccObject.Type == WdContentControlType.wdContentControlRichText)
					{
						// je nach Kontext benutzt man ein Dictionary, welches den Displaybezeichner als Key und das dazugehörige Tag als Value besitzt
						// --> mit DictionaryObjectName[DisplayName] bekommt man das Tag zurück
						if (cbKontext.SelectedIndex == 0)
							cond.Parameter = DisplayToParameterTabelle[cond.DisplayParameter];
						else
							cond.Parameter = DisplayToParameterZeile[cond.DisplayParameter];
					}
					else if (ccObject.Type == WdContentControlType.wdContentControlText)
					{
						cond.Parameter = DisplayToParameterFelder[cond.DisplayParameter];
					}
				}
				else
				{
					cond.Parameter = string.Empty;
				}

				return cond;
			}
		}
		private bool IsConditionValid()
		{
			return Condition.IsValidChiffre(currentCondition.Chiffre);
		}

		private void btnLeer_Click(object sender, EventArgs e)
		{
			txtValue.Text = "<leer>";
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Attaching cbKontext_SelectedIndexChanged here means the constructor's later
		/// SelectedIndex assignment already fills cbParameter.
		/// </summary>
		private void InitializeComponent()
		{
			this.cbParameter = new System.Windows.Forms.ComboBox();
			this.cbOperator = new System.Windows.Forms.ComboBox();
			this.btnDelete = new System.Windows.Forms.Button();
			this.btnSave = new System.Windows.Forms.Button();
			this.txtValue = new System.Windows.Forms.TextBox();
			this.btnClose = new System.Windows.Forms.Button();
			this.dgvConditionViewer = new System.Windows.Forms.DataGridView();
			this.btnInsert = new System.Windows.Forms.Button();
			this.cbKontext = new System.Windows.Forms.ComboBox();
			this.lblContentControlName = new System.Windows.Forms.Label();
			this.btnLeer = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.dgvConditionViewer)).BeginInit();
			this.SuspendLayout();
			// 
			// cbKontext
			// 
			this.cbKontext.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbKontext.FormattingEnabled = true;
			this.cbKontext.Location = new System.Drawing.Point(12, 177);
			this.cbKontext.Name = "cbKontext";
			this.cbKontext.Size = new System.Drawing.Size(446, 21);
			this.cbKontext.TabIndex = 3;
			this.cbKontext.SelectedIndexChanged += cbKontext_SelectedIndexChanged;
			// 
			// cbParameter
			// 
			this.cbParameter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbParameter.FormattingEnabled = true;
			this.cbParameter.Location = new System.Drawing.Point(12, 204);
			this.cbParameter.Name = "cbParameter";
			this.cbParameter.Size = new System.Drawing.Size(446, 21);
			this.cbParameter.TabIndex = 4;
			// 
			// cbOperator
			// 
			this.cbOperator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbOperator.FormattingEnabled = true;
			this.cbOperator.Items.AddRange(new object[] {
            "<",
            ">",
            "=",
            "!="});
			this.cbOperator.Location = new System.Drawing.Point(12, 231);
			this.cbOperator.Name = "cbOperator";
			this.cbOperator.Size = new System.Drawing.Size(162, 21);
			this.cbOperator.TabIndex = 5;
			// 
			// txtValue
			// 
			this.txtValue.Location = new System.Drawing.Point(180, 232);
			this.txtValue.Name = "txtValue";
			this.txtValue.Size = new System.Drawing.Size(278, 20);
			this.txtValue.TabIndex = 6;
			// 
			// btnSave
			// 
			this.btnSave.Location = new System.Drawing.Point(12, 293);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(136, 25);
			this.btnSave.TabIndex = 5;
			this.btnSave.TabStop = false;
			this.btnSave.Text = "Bedingung übernehmen";
			this.btnSave.UseVisualStyleBackColor = true;
			this.btnSave.Click += new System.EventHandler(this.btnUebernehmen_Click);
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(571, 293);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(90, 25);
			this.btnClose.TabIndex = 4;
			this.btnClose.TabStop = false;
			this.btnClose.Text = "Schließen";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new System.EventHandler(this.btnSchließen_Click);
			// 
			// btnDelete
			// 
			this.btnDelete.Location = new System.Drawing.Point(631, 70);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(30, 25);
			this.btnDelete.TabIndex = 3;
			this.btnDelete.TabStop = false;
			this.btnDelete.Text = "-";
			this.btnDelete.UseVisualStyleBackColor = true;
			this.btnDelete.Click += new System.EventHandler(this.btnLoeschen_Click);
			// 
			// btnInsert
			// 
			this.btnInsert.Location = new System.Drawing.Point(631, 38);
			this.btnInsert.Name = "btnInsert";
			this.btnInsert.Size = new System.Drawing.Size(30, 25);
			this.btnInsert.TabIndex = 2;
			this.btnInsert.TabStop = false;
			this.btnInsert.Text = "+";
			this.btnInsert.UseVisualStyleBackColor = true;
			this.btnInsert.Click += new System.EventHandler(this.btnEinfügen_Click);
			// 
			// dgvConditionViewer
			// 
			this.dgvConditionViewer.AllowUserToAddRows = false;
			this.dgvConditionViewer.AllowUserToDeleteRows = false;
			this.dgvConditionViewer.AllowUserToResizeColumns = false;
			this.dgvConditionViewer.AllowUserToResizeRows = false;
			this.dgvConditionViewer.BackgroundColor = System.Drawing.SystemColors.Window;
			this.dgvConditionViewer.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgvConditionViewer.ColumnHeadersVisible = false;
			this.dgvConditionViewer.Location = new System.Drawing.Point(12, 39);
			this.dgvConditionViewer.MultiSelect = false;
			this.dgvConditionViewer.Name = "dgvConditionViewer";
			this.dgvConditionViewer.ReadOnly = true;
			this.dgvConditionViewer.RowHeadersVisible = false;
			this.dgvConditionViewer.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToDisplayedHeaders;
			this.dgvConditionViewer.Size = new System.Drawing.Size(613, 119);
			this.dgvConditionViewer.TabIndex = 15;
			// 
			// lblContentControlName
			// 
			this.lblContentControlName.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.lblContentControlName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblContentControlName.Location = new System.Drawing.Point(12, 9);
			this.lblContentControlName.Name = "lblContentControlName";
			this.lblContentControlName.Size = new System.Drawing.Size(613, 27);
			this.lblContentControlName.TabIndex = 2;
			this.lblContentControlName.Text = "(Content Control Name)";
			this.lblContentControlName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// btnLeer
			// 
			this.btnLeer.Location = new System.Drawing.Point(464, 230);
			this.btnLeer.Name = "btnLeer";
			this.btnLeer.Size = new System.Drawing.Size(52, 25);
			this.btnLeer.TabIndex = 16;
			this.btnLeer.TabStop = false;
			this.btnLeer.Text = "<Leer>";
			this.btnLeer.UseVisualStyleBackColor = true;
			this.btnLeer.Click += new System.EventHandler(btnLeer_Click);
			// 
			// ConditionEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(670, 329);
			this.Controls.Add(this.btnLeer);
			this.Controls.Add(this.dgvConditionViewer);
			this.Controls.Add(this.txtValue);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.cbOperator);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.cbKontext);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.btnInsert);
			this.Controls.Add(this.cbParameter);
			this.Controls.Add(this.lblContentControlName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConditionEditor";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Feld- und Tabellenbedingungen editieren";
			((System.ComponentModel.ISupportInitialize)(this.dgvConditionViewer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
