namespace ValtaTia
{
    partial class SelectTextModule
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel6 = new System.Windows.Forms.Panel();
            this.lblSuche = new System.Windows.Forms.Label();
            this.edSuche = new System.Windows.Forms.TextBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panel3 = new System.Windows.Forms.Panel();
            this.gridTextbausteine = new System.Windows.Forms.DataGridView();
            this.panelSaveFields = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.edBeschreibung = new System.Windows.Forms.TextBox();
            this.edName = new System.Windows.Forms.TextBox();
            this.panel1.SuspendLayout();
            this.panel6.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridTextbausteine)).BeginInit();
            this.panelSaveFields.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel6);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(616, 40);
            this.panel1.TabIndex = 0;
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.lblSuche);
            this.panel6.Controls.Add(this.edSuche);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel6.Location = new System.Drawing.Point(366, 0);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(250, 40);
            this.panel6.TabIndex = 2;
            // 
            // lblSuche
            // 
            this.lblSuche.AutoSize = true;
            this.lblSuche.Location = new System.Drawing.Point(65, 13);
            this.lblSuche.Name = "lblSuche";
            this.lblSuche.Size = new System.Drawing.Size(38, 13);
            this.lblSuche.TabIndex = 1;
            this.lblSuche.Text = "&Suche";
            // 
            // edSuche
            // 
            this.edSuche.Location = new System.Drawing.Point(109, 10);
            this.edSuche.Name = "edSuche";
            this.edSuche.Size = new System.Drawing.Size(125, 20);
            this.edSuche.TabIndex = 0;
            this.edSuche.TextChanged += new System.EventHandler(this.edSuche_TextChanged);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.panel4);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 392);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(616, 45);
            this.panel2.TabIndex = 1;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.btnOK);
            this.panel4.Controls.Add(this.btnCancel);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel4.Location = new System.Drawing.Point(396, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(220, 45);
            this.panel4.TabIndex = 0;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(20, 10);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(90, 25);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "Übernehmen";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(120, 10);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 25);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Abbrechen";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.gridTextbausteine);
            this.panel3.Controls.Add(this.panelSaveFields);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 40);
            this.panel3.Margin = new System.Windows.Forms.Padding(5);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(616, 352);
            this.panel3.TabIndex = 2;
            // 
            // gridTextbausteine
            // 
            this.gridTextbausteine.BackgroundColor = System.Drawing.SystemColors.Window;
            this.gridTextbausteine.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridTextbausteine.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridTextbausteine.Location = new System.Drawing.Point(0, 0);
            this.gridTextbausteine.Name = "gridTextbausteine";
            this.gridTextbausteine.Size = new System.Drawing.Size(616, 291);
            this.gridTextbausteine.TabIndex = 2;
            this.gridTextbausteine.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridTextbausteine_CellClick);
            this.gridTextbausteine.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridTextbausteine_CellDoubleClick);
            // 
            // panelSaveFields
            // 
            this.panelSaveFields.Controls.Add(this.label2);
            this.panelSaveFields.Controls.Add(this.label1);
            this.panelSaveFields.Controls.Add(this.edBeschreibung);
            this.panelSaveFields.Controls.Add(this.edName);
            this.panelSaveFields.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelSaveFields.Location = new System.Drawing.Point(0, 291);
            this.panelSaveFields.Name = "panelSaveFields";
            this.panelSaveFields.Size = new System.Drawing.Size(616, 61);
            this.panelSaveFields.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(10, 37);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Beschreibung";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Name";
            // 
            // edBeschreibung
            // 
            this.edBeschreibung.Location = new System.Drawing.Point(88, 33);
            this.edBeschreibung.Name = "edBeschreibung";
            this.edBeschreibung.Size = new System.Drawing.Size(367, 20);
            this.edBeschreibung.TabIndex = 1;
            // 
            // edName
            // 
            this.edName.Location = new System.Drawing.Point(88, 7);
            this.edName.Name = "edName";
            this.edName.Size = new System.Drawing.Size(157, 20);
            this.edName.TabIndex = 0;
            // 
            // SelectTextModule
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(616, 437);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "SelectTextModule";
            this.Text = "SelectTextModule";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SelectTextModule_FormClosed);
            this.Load += new System.EventHandler(this.SelectTextModule_Load);
            this.panel1.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            this.panel6.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridTextbausteine)).EndInit();
            this.panelSaveFields.ResumeLayout(false);
            this.panelSaveFields.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.Label lblSuche;
        private System.Windows.Forms.TextBox edSuche;
        private System.Windows.Forms.Panel panelSaveFields;
        private System.Windows.Forms.TextBox edBeschreibung;
        private System.Windows.Forms.TextBox edName;
        private System.Windows.Forms.DataGridView gridTextbausteine;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
    }
}
