namespace ValtaTia {
    using System;
    using Microsoft.Office.Tools.Ribbon;
    using RalleTra.Utils.DB;
    using ValtaTia.Utils;
    using ValtaTia.Tables;
    using System.Reflection;
    using System.Windows.Forms;
    using ValtaTia.Fields;
    using RalleTra.Utils;
    using Microsoft.Office.Interop.Word;
    
    
    public partial class RibbonBelsaviaControl : RibbonBase {
       
        private Microsoft.Office.Interop.Word.Application ap;

        public RibbonBelsaviaControl()
        {
            InitializeComponent();
        }

        private void btnFillFields_Click(object sender, RibbonControlEventArgs e)  {
            FillFormatFields();
        }


        public void FillFormatFields() {
            ThisAddIn.IgnoreRebuild = true;
            try {
                // Init Database
                if (!Settings.Instance.InitDatabaseConnection())
                    return;
                string dokfilename = Settings.Instance.App.ActiveDocument.FullName;
                DokFields fields = new DokFields();
                if (DokFields.HasDocVars(Settings.Instance.App.ActiveDocument))
                {
                    if (!fields.ReadFieldsFromKC(dokfilename)) {
                        MessageBox.Show("Dieses Dokument wurde nicht in BELSAVIA CONTROL erzeugt oder nicht von dort aufgerufen.\n\nAus diesem Grund existieren keine Daten zum Füllen der Dokumentenfelder!");
                    }
                    else {
                        string version = "";
                        switch (Settings.Instance.App.Version) {
                            case "7.0":
                                version = "95";
                                break;
                            case "8.0":
                                version = "97";
                                break;
                            case "9.0":
                                version = "2000";
                                break;
                            case "10.0":
                                version = "2002";
                                break;
                            case "11.0":
                                version = "2003";
                                break;
                            case "12.0":
                                version = "2007";
                                break;
                            case "14.0":
                                version = "2010";
                                break;
                            case "15.0":
                                version = "2013";
                                break;
                            case "16.0":
                                version = "2015";
                                break;
                            default:
                                version = "Other Version";
                                break;
                        }
                        Settings.Instance.WordVersion = version;
                        Settings.Instance.Fields.SetCCMappingsForActiveDoc();
                        PageBreaks.ReplacePageBreaks();
                        string ID = QueryTools.GetString($"SELECT ID FROM worddir WHERE dateiname = {Strop.AQS(Settings.Instance.App.ActiveDocument.FullName)}");
                        if (!string.IsNullOrEmpty(ID))
                        {
                            if (!QueryTools.ColumnExists(Constants.TBL_DIR, "StartValtaTia"))
                            {
                                QueryTools.CreateColumn(Constants.TBL_DIR, "StartValtaTia", "INT");
                            }
                            QueryTools.ExecSQL($"UPDATE worddir SET StartValtaTia = 2 where id = {Strop.AQS(ID)}");
                        }
                    }
                }
            } finally {
                ThisAddIn.IgnoreRebuild = false;
            }
        }

        
        private void btnFeldEditor_Click(object sender, RibbonControlEventArgs e) {
            if (!(Settings.Instance.InitDatabaseConnection()))
                return;
            if (Settings.Instance.FormFeldEditor == null || Settings.Instance.FormFeldEditor.IsDisposed)
            {
                Form form = new FeldEditor();
                form.Show();              
                Settings.Instance.FormFeldEditor = form;
                ((FeldEditor)Settings.Instance.FormFeldEditor).SetColumnWidth();
            }
            else {
                Settings.Instance.FormFeldEditor.Show();              
            }
        }
        
        private void btnTextbausteinLaden_Click(object sender, RibbonControlEventArgs e)
        {
            if (TextModules.IsTextModuleDocument(TextModules.CurrentWindow))
                if (!closeCurrentTextModule(true))
                    return;

            SelectTextModule form = new SelectTextModule();            
            form.ShowDialogForLoad(moduleName => {
                string f;
                if (TextModules.IsTextModuleDocument(TextModules.CurrentWindow)) {
                    // copy only temp file
                    bool kill = false;
                    f = TextModules.GetFullRealFileName(moduleName);
                    if (Strop.Same(f, TextModules.CurrentWindow.FullName)) {
                        string newname = FileStr.TempPath() + Strop.GetUniqueID() + FileStr.NurExt(f);
                        FileOp.CopyFile(f, newname);
                        kill = true;
                        f = newname;
                      }
                    // load
                    Settings.Instance.App.Selection.WholeStory();
                    Settings.Instance.App.Selection.Delete();

                    Settings.Instance.App.Selection.InsertFile(f, "", false, false, false);

                    // save
                    TextModules.MarkAsTextModuleDocument(Settings.Instance.App.ActiveDocument);
                    
                    TextModules.CurrentWindow.SaveAs2(TextModules.GetFullRealFileName(moduleName));
                    // kill if tempfile
                    if (kill)
                        FileOp.DeleteFile(f);
                }else {
                    // load
                    f = TextModules.GetFullRealFileName(moduleName);
                    Settings.Instance.App.Selection.InsertFile(f, "", false, false, false);
                }
                return true;
            });
        }
            
        private void btnTextbausteinNeu_Click(object sender, RibbonControlEventArgs e)
        {
            TextModules.CreateNewDocAsTextbaustein();
        }

        public bool closeCurrentTextModule( bool forNew=true) {
                        
            var w = TextModules.CurrentWindow;
            if (w == null) {
                MessageBox.Show("Es ist kein Dokumentenfenster geöffnet.\nBitte erzeugen sie ein neues Dokumenten-Fenster.");
                return false;
            }

            if (!TextModules.IsTextModuleDocument(w) && (!TextModules.IsDocumentEmpty(w) || (TextModules.IsDocumentEmpty(w) && !TextModules.IsDocumentNew(w) ) )) {
                MessageBox.Show("Das aktive Dokumentenfenster kann nicht für die Eingabe von Textbausteinen genutzt werden!\nBitte wechseln Sie in ein neues leeres Fenster.");
                return false;
            }
                        
            if (!TextModules.IsDocumentEmpty(w) && !TextModules.CurrentWindow.Saved) {
                var dr = MessageBox.Show("Soll der aktuelle Textbaustein gespeichert werden?", "Textbaustein speichern?",
                               MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr == DialogResult.Yes && !saveAsTextbaustein(Settings.Instance.CurrentFilename))
                    return false;
            }

            // update grid
            if (Settings.Instance.FormFeldEditor != null && !Settings.Instance.FormFeldEditor.IsDisposed) {
                var form = (FeldEditor)Settings.Instance.FormFeldEditor;
                form.fillDataTableForTextModulesGrid(form.createDataTableForTextModulesGrid());
            }


            return true;
        }

        private bool saveAsTextbaustein(string dateiname) {
            SelectTextModule form = new SelectTextModule();                        
            bool saved = false;
            form.ShowDialogForSave((moduleName, moduleDescription) => {
                saved = TextModules.SaveCurrentTextModule(moduleName, moduleDescription);
                return true;                        
            });
            return saved;
        }

        private bool isSelectTextbausteinOpen()
        {
            return !(Settings.Instance.FormSelectTextbaustein == null);
        }
        
        private bool isFeldEditorOpen()
        {
            return !(Settings.Instance.FormFeldEditor == null);
        }

        private void btnTextbausteinSpeichern_Click(object sender, RibbonControlEventArgs e)
        {
            var w = TextModules.CurrentWindow;
            if (!TextModules.IsTextModuleDocument(w))
            {
                MessageBox.Show("Bei dem aktiven Text handelt es sich nicht um einen Textbaustein!");
                return;
            }
            closeCurrentTextModule(true);
        }

        
        private void btnCondition_Click(object sender, RibbonControlEventArgs e) {
            if (!Settings.Instance.InitDatabaseConnection())
                return;
            if (Settings.Instance.App.Selection.Range.ContentControls.Count == 1) {

              foreach (var cObj in Settings.Instance.App.Selection.Range.ContentControls) {
                 ContentControl c = (ContentControl)cObj;
                   
                    if (c.Type == WdContentControlType.wdContentControlText)
                    {
                        var form = new ConditionEditor(c);
                        form.ShowDialog();
                        Settings.Instance.FormConditionEditor = form;                       
                        return;
                   }
                }
            } else if (Settings.Instance.App.Selection.Range.ContentControls.Count >= 2) {
                foreach (var cObj in Settings.Instance.App.Selection.Range.ContentControls) {
                    ContentControl c = (ContentControl)cObj;                    
                    if (c.Type == WdContentControlType.wdContentControlRichText) {
                        var form = new ConditionEditor(c);
                        form.ShowDialog();
                        Settings.Instance.FormConditionEditor = form;
                        return;
                    }
                }
                
            }
            ContentControl parent = Settings.Instance.App.Selection.Range.ParentContentControl;
            if (parent == null) {
              MessageBox.Show("Es wurde keine Tabelle und kein Textfeld gefunden!");
              return;
            }

            if (parent.Type == 0 || parent.Type == WdContentControlType.wdContentControlText) {
                
                var form = new ConditionEditor(parent);
                form.ShowDialog();
                Settings.Instance.FormConditionEditor = form;
            } else {
                MessageBox.Show("Es wurde keine Tabelle und kein Textfeld gefunden!");
            }
        }
        
        private void btnInfo_Click(object sender, RibbonControlEventArgs e)
        {

            MessageBox.Show("PlugIn für BelsaviaControl.\nVersion: " + Assembly.GetExecutingAssembly().GetName().Version.ToString());
        }

        public Microsoft.Office.Interop.Word.Application Application {
            get { return ap; }
            set { ap = value; }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "12.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed partial class ThisRibbonCollection : RibbonCollectionBase {
        internal RibbonBelsaviaControl Ribbon1
        {
            get { return this.GetRibbon<RibbonBelsaviaControl>(); }
        }
    }
}
