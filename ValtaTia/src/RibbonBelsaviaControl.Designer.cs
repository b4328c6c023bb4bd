namespace ValtaTia {
    partial class RibbonBelsaviaControl : Microsoft.Office.Tools.Ribbon.RibbonBase {
        internal Microsoft.Office.Tools.Ribbon.RibbonTab tab2;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup group2;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup group1;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnFillFields;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnFeldEditor;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnTextbausteinLaden;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnTextbausteinSpeichern;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnTextbausteinNeu;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnCondition;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpUeber;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnInfo;

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RibbonBelsaviaControl));
            this.tab2 = this.Factory.CreateRibbonTab();
            this.group1 = this.Factory.CreateRibbonGroup();
            this.group2 = this.Factory.CreateRibbonGroup();
            this.grpUeber = this.Factory.CreateRibbonGroup();
            this.btnFillFields = this.Factory.CreateRibbonButton();
            this.btnFeldEditor = this.Factory.CreateRibbonButton();
            this.btnCondition = this.Factory.CreateRibbonButton();
            this.btnTextbausteinNeu = this.Factory.CreateRibbonButton();
            this.btnTextbausteinLaden = this.Factory.CreateRibbonButton();
            this.btnTextbausteinSpeichern = this.Factory.CreateRibbonButton();
            this.btnInfo = this.Factory.CreateRibbonButton();
            this.tab2.SuspendLayout();
            this.group1.SuspendLayout();
            this.group2.SuspendLayout();
            this.grpUeber.SuspendLayout();
            // 
            // tab2
            // 
            this.tab2.Groups.Add(this.group1);
            this.tab2.Groups.Add(this.group2);
            this.tab2.Groups.Add(this.grpUeber);
            this.tab2.Label = "BELSAVIA CONTROL";
            this.tab2.Name = "tab2";
            // 
            // group1
            // 
            this.group1.Items.Add(this.btnFillFields);
            this.group1.Items.Add(this.btnFeldEditor);
            this.group1.Items.Add(this.btnCondition);
            this.group1.Label = "Dokumentenfelder";
            this.group1.Name = "group1";
            // 
            // group2
            // 
            this.group2.Items.Add(this.btnTextbausteinNeu);
            this.group2.Items.Add(this.btnTextbausteinLaden);
            this.group2.Items.Add(this.btnTextbausteinSpeichern);
            this.group2.Label = "Textbausteine";
            this.group2.Name = "group2";
            // 
            // grpUeber
            // 
            this.grpUeber.Items.Add(this.btnInfo);
            this.grpUeber.Label = "Über";
            this.grpUeber.Name = "grpUeber";
            // 
            // btnFillFields
            // 
            this.btnFillFields.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnFillFields.Image = ((System.Drawing.Image)(resources.GetObject("btnFillFields.Image")));
            this.btnFillFields.Label = "Felder übertragen";
            this.btnFillFields.Name = "btnFillFields";
            this.btnFillFields.ShowImage = true;
            this.btnFillFields.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnFillFields_Click);
            // 
            // btnFeldEditor
            // 
            this.btnFeldEditor.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnFeldEditor.Image = ((System.Drawing.Image)(resources.GetObject("btnFeldEditor.Image")));
            this.btnFeldEditor.Label = "Feld-Editor";
            this.btnFeldEditor.Name = "btnFeldEditor";
            this.btnFeldEditor.ShowImage = true;
            this.btnFeldEditor.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnFeldEditor_Click);
            // 
            // btnCondition
            // 
            this.btnCondition.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnCondition.Image = ((System.Drawing.Image)(resources.GetObject("btnCondition.Image")));
            this.btnCondition.Label = "Bedingungseditor";
            this.btnCondition.Name = "btnCondition";
            this.btnCondition.ShowImage = true;
            this.btnCondition.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnCondition_Click);
            // 
            // btnTextbausteinNeu
            // 
            this.btnTextbausteinNeu.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnTextbausteinNeu.Image = ((System.Drawing.Image)(resources.GetObject("btnTextbausteinNeu.Image")));
            this.btnTextbausteinNeu.Label = "Neu";
            this.btnTextbausteinNeu.Name = "btnTextbausteinNeu";
            this.btnTextbausteinNeu.ShowImage = true;
            this.btnTextbausteinNeu.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnTextbausteinNeu_Click);
            // 
            // btnTextbausteinLaden
            // 
            this.btnTextbausteinLaden.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnTextbausteinLaden.Image = ((System.Drawing.Image)(resources.GetObject("btnTextbausteinLaden.Image")));
            this.btnTextbausteinLaden.Label = "Laden";
            this.btnTextbausteinLaden.Name = "btnTextbausteinLaden";
            this.btnTextbausteinLaden.ShowImage = true;
            this.btnTextbausteinLaden.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnTextbausteinLaden_Click);
            // 
            // btnTextbausteinSpeichern
            // 
            this.btnTextbausteinSpeichern.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnTextbausteinSpeichern.Image = ((System.Drawing.Image)(resources.GetObject("btnTextbausteinSpeichern.Image")));
            this.btnTextbausteinSpeichern.Label = "Speichern";
            this.btnTextbausteinSpeichern.Name = "btnTextbausteinSpeichern";
            this.btnTextbausteinSpeichern.ShowImage = true;
            this.btnTextbausteinSpeichern.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnTextbausteinSpeichern_Click);
            // 
            // btnInfo
            // 
            this.btnInfo.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnInfo.Image = ((System.Drawing.Image)(resources.GetObject("btnInfo.Image")));
            this.btnInfo.Label = "Info";
            this.btnInfo.Name = "btnInfo";
            this.btnInfo.ShowImage = true;
            this.btnInfo.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnInfo_Click);
            // 
            // RibbonBelsaviaControl
            // 
            this.Name = "RibbonBelsaviaControl";
            this.RibbonType = "Microsoft.Word.Document";
            this.Tabs.Add(this.tab2);
            this.tab2.ResumeLayout(false);
            this.tab2.PerformLayout();
            this.group1.ResumeLayout(false);
            this.group1.PerformLayout();
            this.group2.ResumeLayout(false);
            this.group2.PerformLayout();
            this.grpUeber.ResumeLayout(false);
            this.grpUeber.PerformLayout();

        }
    }
}
