using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using RalleTra;
using RalleTra.Utils;
using RalleTra.Utils.DB;
using ValtaTia;
using ValtaTia.Fields;
using ValtaTia.Utils;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Word = Microsoft.Office.Interop.Word;

namespace Tests
{
    public class AddInTests
    {
        private const string Xml = "<?xml version=\"1.0\" encoding=\"utf-16\"?><document><projekt><name>Neubau Halle 3</name></projekt><positionen>" +
            "<posten><bezeichnung>Beton</bezeichnung><menge>12</menge></posten><posten><bezeichnung>Kies</bezeichnung><menge>3</menge></posten></positionen></document>";

        static AddInTests()
        {
            Env.Exec("DELETE FROM wordfields");
            Env.Exec("INSERT INTO wordfields (ID, feldname, beschreibung) VALUES ('f1', 'projekt.name', 'Projektname')");
            Env.Exec("INSERT INTO wordfields (ID, feldname, beschreibung) VALUES ('f2', 'table(1).positionen[].posten#2', 'Positionen')");
            Env.Exec("INSERT INTO wordfields (ID, feldname, beschreibung) VALUES ('f3', 'positionen[].posten[].menge', 'Menge')");
            Module("Gruss", "Mit freundlichen Grüßen");
        }

        /// <summary>A text module: its .docx in the module folder and its row.</summary>
        private static void Module(string name, string text)
        {
            var doc = Host.NewDocument(text);
            doc.SaveAs2(Path.Combine(Env.ModulesDir, name + ".docx"));
            Env.Exec("INSERT INTO textbausteine (ID, kurz, beschreibung, dateiname, destapp) VALUES (@p0, @p0, @p1, @p2, 'WORD')", name, "Baustein " + name, name + ".docx");
        }

        /// <summary>Text, a field, page markers and a table control whose rows hold field controls.</summary>
        private static Word.Document FieldDocument(string name)
        {
            var doc = Host.NewDocument("Projekt: ");
            Host.AddControl(doc, Word.WdContentControlType.wdContentControlText, doc.Content.Text.Length - 1, "projekt.name", "Projektname");
            Host.App.Selection.SetRange(doc.Content.Text.Length - 1, doc.Content.Text.Length - 1);
            Host.App.Selection.TypeText("\r$$$Seite 1\r$$$Seite 2\r$$$Seite 3\r");
            var container = doc.ContentControls.Add(Word.WdContentControlType.wdContentControlRichText, doc.Range(doc.Content.Text.Length - 1, doc.Content.Text.Length - 1));
            container.Tag = "table(1).positionen[].posten";
            doc.Tables.Add(container.Range, 3, 2);
            int start = container.Range.Start;
            foreach (int cell in new[] { 7, 6, 4, 3 })
                Host.AddControl(doc, Word.WdContentControlType.wdContentControlText, start + cell, "positionen[].posten[]." + (cell % 3 == 0 ? "bezeichnung" : "menge"), "?");
            doc.SaveAs2(Path.Combine(Env.Dir, name + ".docx"));
            return doc;
        }

        [Fact]
        public void FillFields_ShowsTheDataAndMarksTheDocument()
        {
            var doc = FieldDocument("felder");
            Env.Exec("INSERT INTO worddir (ID, dateiname) VALUES (@p0, @p1)", "felder", doc.FullName);
            Env.Exec("INSERT INTO wordxmldata (ID, fieldsid, xmldata) VALUES (@p0, @p1, @p2)", "x1", "felder", Xml);
            doc.CustomXMLParts.Add(Xml.Replace("Neubau", "Alt"));
            doc.CustomXMLParts.Add(Xml.Replace("Neubau", "Alt"));
            Ui.Run(() => Host.Click("btnFillFields"));
            Assert.Empty(Ui.Messages);
            Assert.Equal(Xml, doc.CustomXMLParts.Cast<Microsoft.Office.Core.CustomXMLPart>().Single().XML); // earlier parts are gone
            Assert.Equal("Neubau Halle 3", Host.Control(doc, "projekt.name").Range.Text);
            var cells = doc.ContentControls.Cast<Word.ContentControl>().Where(c => c.Type == Word.WdContentControlType.wdContentControlText).Skip(1).Select(c => c.Range.Text);
            Assert.Equal(new[] { "Beton", "12", "Kies", "3" }, cells);
            Assert.DoesNotContain("$$$", doc.Content.Text);
            Assert.Equal(2, doc.Content.Text.Count(c => c == '\f'));
            Assert.StartsWith("Projekt: Neubau Halle 3\rSeite 1\r\fSeite 2\r\fSeite 3\r", doc.Content.Text);
            Assert.Equal(2, QueryTools.GetInt("SELECT StartValtaTia FROM worddir WHERE ID = 'felder'"));
            Assert.Equal("100", WordTable.GetWordChiffre("document"));
            Assert.True(WordTable.GetTag(Host.Control(doc, "projekt.name").Tag) == "projekt.name" && Host.Control(doc, "projekt.name").Tag != "projekt.name");
        }

        [Fact]
        public void FillFields_WithoutDataRow_TellsTheUserAndChangesNothing()
        {
            var doc = FieldDocument("ohneDaten");
            string before = doc.Content.Text;
            Ui.Run(() => Host.Click("btnFillFields"));
            Assert.Single(Ui.Messages);
            Assert.StartsWith("Dieses Dokument wurde nicht in BELSAVIA CONTROL erzeugt", Ui.Messages[0]);
            Assert.Equal(before, doc.Content.Text);
            Assert.Equal("projekt.name", Host.Control(doc, "projekt.name").Tag);
        }

        [Fact]
        public void FillFields_BrokenMapping_IsReported()
        {
            var doc = Host.NewDocument("x");
            Host.AddControl(doc, Word.WdContentControlType.wdContentControlText, 0, "projekt.na)me", "?");
            doc.SaveAs2(Path.Combine(Env.Dir, "kaputt.docx"));
            Env.Exec("INSERT INTO worddir (ID, dateiname) VALUES (@p0, @p1)", "kaputt", doc.FullName);
            Env.Exec("INSERT INTO wordxmldata (ID, fieldsid, xmldata) VALUES (@p0, @p1, @p2)", "xk", "kaputt", Xml);
            Ui.Run(() => Host.Click("btnFillFields"));
            Assert.StartsWith("Fehler beim Anbinden der XML-Datei! Bei Content-Control", Ui.Messages.Single());

            // a row field whose table is not in the document
            doc = FieldDocument("fremd");
            Host.AddControl(doc, Word.WdContentControlType.wdContentControlText, doc.Content.Text.Length - 1, "lager[].artikel[].menge", "?");
            doc.SaveAs2(doc.FullName);
            Env.Exec("INSERT INTO worddir (ID, dateiname) VALUES (@p0, @p1)", "fremd", doc.FullName);
            Env.Exec("INSERT INTO wordxmldata (ID, fieldsid, xmldata) VALUES (@p0, @p1, @p2)", "xf", "fremd", Xml);
            Ui.Run(() => Host.Click("btnFillFields"));
            Assert.EndsWith("(lager[].artikel[].menge)", Ui.Messages.Single());
        }

        [Fact]
        public void CCTable_FindsTheTableOfItsControl()
        {
            var doc = FieldDocument("cctable");
            var xml = new System.Xml.XmlDocument();
            xml.LoadXml(Xml);
            var tables = DokFields.GetAllCCTables(doc, xml);
            Assert.Single(tables);
            Assert.True(tables[0].TableFound);
            Assert.Equal("/document/positionen[1]/posten", tables[0].Path);
            var noTable = Host.NewDocument();
            Host.AddControl(noTable, Word.WdContentControlType.wdContentControlRichText, 0, "table(1).positionen[].posten", "leer");
            Assert.False(DokFields.GetAllCCTables(noTable, xml)[0].TableFound);
            var wrapped = Host.NewDocument("Kopf\r"); // a control holding a heading and the table
            var table = wrapped.Tables.Add(wrapped.Range(5, 5), 2, 2);
            wrapped.ContentControls.Add(Word.WdContentControlType.wdContentControlRichText, wrapped.Range(0, table.Range.End)).Tag = "table(1).positionen[].posten";
            Assert.True(DokFields.GetAllCCTables(wrapped, xml)[0].TableFound);
        }

        [Fact]
        public void FeldEditor_InsertsFieldsTablesAndModules()
        {
            var doc = Host.NewDocument("Anfang ");
            Host.Click("btnFeldEditor");
            var form = (FeldEditor)Settings.Instance.FormFeldEditor;
            try
            {
                var fields = Ui.Find<DataGridView>(form, "gridFelder");
                var modules = Ui.Find<DataGridView>(form, "gridTextbausteineFeldEditor");
                Assert.Equal(3, fields.Rows.Count);
                Assert.False(fields.Columns["ID"].Visible);
                Assert.Contains(modules.Rows.Cast<DataGridViewRow>(), r => (string)r.Cells["Kurzname"].Value == "Gruss");

                Ui.SelectRow(fields, "feldname", "projekt.name");
                Ui.Run(() => Ui.Click(form, "btnFeldEinfuegen"));
                var field = doc.ContentControls[1];
                Assert.Equal(WordTable.GetWordChiffre("projekt.name"), field.Tag);
                Assert.Equal("Projektname", field.Title);
                Assert.Equal("Anfang Projektname\r", doc.Content.Text);
                Assert.Equal("Projektname", field.Range.Text);

                Ui.SelectRow(fields, "feldname", "table(1).positionen[].posten#2");
                Ui.Run(() => Ui.Click(form, "btnFeldEinfuegen"));
                var container = doc.ContentControls.Cast<Word.ContentControl>().Single(c => c.Type == Word.WdContentControlType.wdContentControlRichText);
                Assert.Equal("table(1).positionen[].posten", WordTable.GetTag(container.Tag));
                Assert.Equal("\a\a\r\a\a\r", container.Range.Text);
                Assert.Equal("Projektname", field.Range.Text);

                Ui.SelectRow(modules, "Kurzname", "Gruss");
                Ui.Run(() => Ui.Click(form, "btnTextbausteinEinfuegen"));
                Assert.Empty(Ui.Messages);
                Assert.EndsWith("\a\a\r\a\a\rMit freundlichen Grüßen\r", doc.Content.Text);
            }
            finally { form.Close(); }
        }

        [Fact]
        public void ConditionEditor_KeepsConditionsWithTheDocument()
        {
            var doc = Host.NewDocument("Feld: ");
            var cc = Host.AddControl(doc, Word.WdContentControlType.wdContentControlText, 6, WordTable.GetWordChiffre("projekt.name"), "Projektname");
            Host.App.Selection.SetRange(cc.Range.Start, cc.Range.End);
            Ui.Run(() => Host.Click("btnCondition"), form =>
            {
                Ui.Click(form, "btnInsert");
                var grid = Ui.Find<DataGridView>(form, "dgvConditionViewer");
                grid.CurrentCell = grid.Rows[0].Cells[0];
                Ui.Find<ComboBox>(form, "cbParameter").SelectedItem = "Projektname";
                Ui.Find<TextBox>(form, "txtValue").Text = "Neubau";
                Ui.Click(form, "btnSave");
                Ui.Click(form, "btnInsert");
                grid.CurrentCell = grid.Rows[1].Cells[0];
                Ui.Find<ComboBox>(form, "cbParameter").SelectedIndex = -1;
                Ui.Click(form, "btnSave");
                Ui.Find<ComboBox>(form, "cbParameter").SelectedItem = "Projektname";
                Ui.Find<TextBox>(form, "txtValue").Text = "Altbau";
                Ui.Click(form, "btnSave");
                form.Close();
            });
            Assert.StartsWith("Die Bedingung ist ungültig", Ui.Messages.Single());

            string saved = Path.Combine(Env.Dir, "bedingungen.docx");
            doc.SaveAs2(saved);
            using (var pkg = WordprocessingDocument.Open(saved, false))
            {
                var vars = pkg.MainDocumentPart.DocumentSettingsPart.Settings.GetFirstChild<W.DocumentVariables>();
                var table = new WordTable("projekt.name", new W.Table(), vars);
                Assert.Equal(2, table.Conditions.Count);
                var cond = table.Conditions[0];
                Assert.Equal(Condition.Kontexts.FeldAusblenden, cond.Kontext);
                Assert.Equal("projekt.name", cond.Parameter);
                Assert.Equal("Neubau", cond.Value);
                Assert.True(cond.ValueHitsCondition("neubau"));
            }

            int listed = -1;
            Ui.Run(() => Host.Click("btnCondition"), form =>
            {
                var grid = Ui.Find<DataGridView>(form, "dgvConditionViewer");
                listed = grid.Rows.Count;
                Assert.Equal(DataGridViewAutoSizeColumnMode.Fill, grid.Columns[0].AutoSizeMode);
                grid.CurrentCell = grid.Rows[0].Cells[0];
                Assert.Equal("Neubau", Ui.Find<TextBox>(form, "txtValue").Text);
                Ui.Click(form, "btnDelete");
                Assert.Contains("'Altbau'", (string)grid.Rows.Cast<DataGridViewRow>().Single().Cells[0].Value);
                Assert.Equal("Altbau", Ui.Find<TextBox>(form, "txtValue").Text);
                form.Close();
            });
            Assert.Equal(2, listed);
            Assert.EndsWith("|Altbau", doc.Variables.Cast<Word.Variable>().Single().Value);
        }

        [Fact]
        public void ConditionEditor_OffersRowParametersForTables()
        {
            var doc = Host.NewDocument();
            Host.App.Selection.SetRange(0, 0);
            Ui.Run(() => Host.Click("btnFeldEditor"));
            var form = (FeldEditor)Settings.Instance.FormFeldEditor;
            Ui.SelectRow(Ui.Find<DataGridView>(form, "gridFelder"), "feldname", "table(1).positionen[].posten#2");
            Ui.Run(() => Ui.Click(form, "btnFeldEinfuegen"));
            form.Close();
            var container = doc.ContentControls[1];
            Host.App.Selection.SetRange(container.Range.Start + 1, container.Range.Start + 1);
            object[] tableParameters = null, rowParameters = null;
            Ui.Run(() => Host.Click("btnCondition"), editor =>
            {
                var kontext = Ui.Find<ComboBox>(editor, "cbKontext");
                tableParameters = Ui.Find<ComboBox>(editor, "cbParameter").Items.Cast<object>().ToArray();
                kontext.SelectedIndex = 1;
                rowParameters = Ui.Find<ComboBox>(editor, "cbParameter").Items.Cast<object>().ToArray();
                editor.Close();
            });
            Assert.Equal(new object[] { "Projektname" }, tableParameters);
            Assert.Equal(new object[] { "Menge" }, rowParameters);
        }

        [Fact]
        public void New_CreatesAMarkedTextModuleDocument()
        {
            Ui.Run(() => Host.Click("btnTextbausteinNeu"));
            var doc = Host.App.ActiveDocument;
            Assert.True(TextModules.IsTextModuleDocument(doc));
            Assert.Equal(Path.GetFullPath(Path.Combine(Env.ModulesDir, "Neuer Textbaustein.docx")), doc.FullName);
            Assert.True(File.Exists(doc.FullName));
            Assert.True(TextModules.IsTextModuleDocument(Host.App.Documents.Open(doc.FullName)));
            Assert.Equal(doc.FullName, Settings.Instance.CurrentFilename);
        }

        [Fact]
        public void Load_InsertsAModuleOrReplacesATextModule()
        {
            var doc = Host.NewDocument("Text ");
            doc.SaveAs2(Path.Combine(Env.Dir, "laden.docx"));
            Ui.Run(() => Host.Click("btnTextbausteinLaden"), form =>
            {
                var grid = Ui.Find<DataGridView>(form, "gridTextbausteine");
                Assert.Contains(grid.Rows.Cast<DataGridViewRow>(), r => (string)r.Cells["Kurzname"].Value == "Gruss");
                Ui.SelectRow(grid, "Kurzname", "Gruss");
                Ui.Click(form, "btnOK");
            });
            Assert.Equal("Modulename: Gruss", Ui.Messages.Single());
            Assert.Equal("Text Mit freundlichen Grüßen\r", doc.Content.Text);

            Ui.Run(() => Host.Click("btnTextbausteinNeu"));
            var module = Host.App.ActiveDocument;
            Ui.Run(() => Host.Click("btnTextbausteinLaden"), form =>
            {
                Ui.SelectRow(Ui.Find<DataGridView>(form, "gridTextbausteine"), "Kurzname", "Gruss");
                Ui.Click(form, "btnOK");
            });
            Assert.Equal("Mit freundlichen Grüßen\r", module.Content.Text);
            Assert.Equal(Path.GetFullPath(Path.Combine(Env.ModulesDir, "Gruss.docx")), module.FullName);
            Assert.True(TextModules.IsTextModuleDocument(module));

            // changed, and saving it is cancelled: nothing is loaded over the text
            Host.App.Selection.TypeText("Ihr ");
            Ui.Run(() => Host.Click("btnTextbausteinLaden"), form => Ui.Click(form, "btnCancel"), form =>
            {
                Ui.SelectRow(Ui.Find<DataGridView>(form, "gridTextbausteine"), "Kurzname", "Gruss");
                Ui.Click(form, "btnOK");
            });
            Assert.Equal("Soll der aktuelle Textbaustein gespeichert werden?", Ui.Messages.Single());
            Assert.Contains("Ihr ", module.Content.Text);
        }

        [Fact]
        public void Load_ReportsAMissingFile()
        {
            Env.Exec("INSERT INTO textbausteine (ID, kurz, beschreibung, dateiname, destapp) VALUES ('weg', 'Weg', 'ohne Datei', 'Weg.docx', 'WORD')");
            Host.NewDocument("Text");
            Ui.Run(() => Host.Click("btnTextbausteinLaden"), form =>
            {
                Ui.SelectRow(Ui.Find<DataGridView>(form, "gridTextbausteine"), "Kurzname", "Weg");
                Ui.Click(form, "btnOK");
                Ui.Click(form, "btnCancel");
            });
            Assert.Equal(new[] { "Modulename: Weg", "Der ausgewählte Textbaustein existiert nicht!" }, Ui.Messages);
        }

        [Fact]
        public void Save_StoresTheModuleOnceUnderItsName()
        {
            Ui.Run(() => Host.Click("btnTextbausteinNeu"));
            Host.App.Selection.TypeText("Sehr geehrte Damen und Herren");
            Action<Form> save = form =>
            {
                Ui.Find<TextBox>(form, "edName").Text = "Anrede";
                Ui.Find<TextBox>(form, "edBeschreibung").Text = "Briefanfang";
                Ui.Click(form, "btnOK");
            };
            Ui.Run(() => Host.Click("btnTextbausteinSpeichern"), save);
            Assert.Equal("Soll der aktuelle Textbaustein gespeichert werden?", Ui.Messages.Single());
            Assert.True(File.Exists(Path.Combine(Env.ModulesDir, "Anrede.docx")));
            Host.App.Selection.TypeText(" und Kinder");
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr-FR"); // Word's version "16.0" is no French number
            try { Ui.Run(() => Host.Click("btnTextbausteinSpeichern"), save); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            Assert.Equal(1, QueryTools.GetInt("SELECT COUNT(*) FROM textbausteine WHERE kurz = 'Anrede'"));
            Assert.Equal("WORD", QueryTools.GetString("SELECT destapp FROM textbausteine WHERE dateiname = 'Anrede.docx'"));
            var reopened = Host.App.Documents.Open(Path.Combine(Env.ModulesDir, "Anrede.docx"));
            Assert.Equal("Sehr geehrte Damen und Herren und Kinder\r", reopened.Content.Text);

            Host.App.Selection.TypeText("Neu ");
            Ui.Run(() => Host.Click("btnTextbausteinSpeichern"), form => { Ui.Click(form, "btnOK"); Ui.Click(form, "btnCancel"); });
            Assert.Equal(new[] { "Soll der aktuelle Textbaustein gespeichert werden?", "Bitte geben Sie einen Namen an!" }, Ui.Messages);
        }

        [Fact]
        public void Save_RefusesADocumentThatIsNoTextModule()
        {
            Host.NewDocument("Brief");
            Ui.Run(() => Host.Click("btnTextbausteinSpeichern"));
            Assert.Equal("Bei dem aktiven Text handelt es sich nicht um einen Textbaustein!", Ui.Messages.Single());
        }

        [Fact]
        public void Info_ShowsTheVersion()
        {
            Ui.Run(() => Host.Click("btnInfo"));
            Assert.Equal("PlugIn für BelsaviaControl.\nVersion: 1.0.0.0", Ui.Messages.Single());
        }

        [Fact]
        public void TextModules_RecognisesUsableDocuments()
        {
            var doc = Host.NewDocument();
            Assert.True(TextModules.IsDocumentEmpty(doc));
            Assert.True(TextModules.IsDocumentNew(doc));
            Assert.True(TextModules.CanUseDocumentForTextModules(doc));
            Assert.False(TextModules.IsTextModuleDocument(doc));
            Host.App.Selection.TypeText("x");
            Assert.False(TextModules.CanUseDocumentForTextModules(doc));
            Assert.True(TextModules.MarkAsTextModuleDocument(doc));
            Assert.True(TextModules.CanUseDocumentForTextModules(doc));
            Assert.Equal("Gruß.docx", TextModules.GetRealFileName("Gruß"));
            Assert.Equal("Gruß.docx", TextModules.GetRealFileName("Gruß.docx"));
            Assert.EndsWith("Textbausteine\\Gruß.docx", TextModules.GetFullRealFileName("Gruß"));
            Assert.True(TextModules.TextModuleExists("gruss"));
            Assert.False(TextModules.TextModuleExists("Gruss", "beschreibung"));
        }

        [Fact]
        public void SelectTextModule_FiltersBySearchText()
        {
            Host.NewDocument("x");
            int all = 0, filtered = 0;
            Ui.Run(() => new SelectTextModule().ShowDialogForLoad(n => true), form =>
            {
                var grid = Ui.Find<DataGridView>(form, "gridTextbausteine");
                all = grid.Rows.Count;
                Ui.Find<TextBox>(form, "edSuche").Text = "xyz";
                Assert.Equal(0, grid.Rows.Count);
                Ui.Find<TextBox>(form, "edSuche").Text = "Baustein Gru";
                filtered = grid.Rows.Count;
                Assert.False(grid.Columns["intern"].Visible);
                form.Close();
            });
            Assert.True(all >= 1);
            Assert.Equal(1, filtered);
        }

        [Fact]
        public void WindowConfiguration_RestoresFittedWindows()
        {
            var form = new Form { StartPosition = FormStartPosition.Manual, Left = 20, Top = 30, Width = 500, Height = 400 };
            WindowConfiguration.Save(form, "TestFenster");
            var restored = new Form { StartPosition = FormStartPosition.Manual };
            WindowConfiguration.Load(restored, "TestFenster");
            Assert.Equal(new[] { 20, 30, 500, 400 }, new[] { restored.Left, restored.Top, restored.Width, restored.Height });

            form.Width = 100; form.Height = 50;
            form.Left = SystemInformation.VirtualScreen.Width - 10;
            WindowConfiguration.Save(form, "Klein");
            var fitted = new WindowConfiguration("Klein");
            Assert.Equal(320, fitted.WindowWidth);
            Assert.Equal(240, fitted.WindowHeight);
            Assert.Equal(SystemInformation.VirtualScreen.Width - 320, fitted.WindowLeft);

            form.WindowState = FormWindowState.Minimized;
            form.Left = 5;
            WindowConfiguration.Save(form, "TestFenster");
            Assert.Equal(20, new WindowConfiguration("TestFenster").WindowLeft);
            Assert.Equal(FormWindowState.Normal, new WindowConfiguration("Neu").WindowState);
        }
    }
}
