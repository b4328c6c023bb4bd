// Stand-in for the Word program (no Word on this machine): creates the Word stand-in, loads the add-in named on the
// command line as Word would (its ThisAddIn: start-up, then its ribbon), opens the .docx given (or a new document)
// and shows the ribbon's buttons, the document's text (its cursor and selection are Word's selection) and its
// content controls. Start: WordHost.exe ADDIN.dll [DOCUMENT.docx]
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Word = Microsoft.Office.Interop.Word;

namespace WordHost
{
    public class HostWindow : Form
    {
        private readonly Word.Application app;
        private readonly TextBox text = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both, Font = new Font(FontFamily.GenericMonospace, 10), HideSelection = false };
        private readonly ListBox controls = new ListBox { Dock = DockStyle.Right, Width = 360 };
        private bool refreshing;
        private string shown;

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: WordHost.exe ADDIN.dll [DOCUMENT.docx]");
                return 2;
            }
            // as Word does, the add-in's own folder is where its assemblies are found
            string addInDir = Path.GetDirectoryName(Path.GetFullPath(args[0]));
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string file = Path.Combine(addInDir, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            var app = new Word.Application();
            var type = Assembly.LoadFrom(args[0]).GetTypes().First(t => typeof(AddInBase).IsAssignableFrom(t) && !t.IsAbstract);
            var addIn = (AddInBase)Activator.CreateInstance(type);
            var ribbons = addIn.Load(app).OfType<RibbonBase>().ToList();
            if (args.Length > 1) app.Documents.Open(args[1]);
            else app.Documents.Add();
            Application.Run(new HostWindow(app, ribbons));
            addIn.Unload();
            return 0;
        }

        public HostWindow(Word.Application app, List<RibbonBase> ribbons)
        {
            this.app = app;
            Size = new Size(1100, 700);
            var ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 110 };
            foreach (var tab in ribbons.SelectMany(r => r.Tabs))
            {
                ribbon.Controls.Add(new Label { Text = tab.Label, AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
                foreach (var group in tab.Groups)
                {
                    var box = new GroupBox { Text = group.Label, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
                    var buttons = new FlowLayoutPanel { Location = new Point(3, 16), AutoSize = true, WrapContents = false };
                    foreach (var button in group.Items.OfType<RibbonButton>())
                    {
                        var b = new Button { Text = button.Label, Image = button.ShowImage ? button.Image : null, TextImageRelation = TextImageRelation.ImageAboveText, AutoSize = true, Height = 70 };
                        b.Click += (s, e) => { TakeSelection(); button.PerformClick(); ShowDocument(); };
                        buttons.Controls.Add(b);
                    }
                    box.Controls.Add(buttons);
                    ribbon.Controls.Add(box);
                }
            }
            text.TextChanged += (s, e) => TakeText();
            text.KeyUp += (s, e) => TakeSelection();
            text.MouseUp += (s, e) => TakeSelection();
            controls.SelectedIndexChanged += (s, e) => SelectControl();
            Controls.Add(text);
            Controls.Add(controls);
            Controls.Add(ribbon);
            // the add-in's own windows change the document too: show it again when it changed
            var timer = new Timer { Interval = 500 };
            timer.Tick += (s, e) => { if (Snapshot() != shown) ShowDocument(); };
            timer.Start();
            ShowDocument();
        }

        private static string Display(string s) { return s.Replace('\r', '\n').Replace('\a', '¤').Replace('\f', '↡'); }
        private static string FromDisplay(string s) { return s.Replace("\r\n", "\n").Replace('\n', '\r').Replace('¤', '\a').Replace('↡', '\f'); }

        private string Snapshot()
        {
            var doc = app.ActiveDocument;
            return doc == null ? "" : doc.FullName + doc.Content.Text + string.Join("|", doc.ContentControls.Cast<Word.ContentControl>().Select(c => c.Tag + c.Title + c.Range.Start));
        }

        /// <summary>Typing in the text box edits Word's document: the changed span replaces the old one.</summary>
        private void TakeText()
        {
            if (refreshing || app.ActiveDocument == null) return;
            string old = app.ActiveDocument.Content.Text, now = FromDisplay(text.Text) + "\r";
            int p = 0;
            while (p < old.Length && p < now.Length && old[p] == now[p]) p++;
            int s = 0;
            while (s < old.Length - p && s < now.Length - p && old[old.Length - 1 - s] == now[now.Length - 1 - s]) s++;
            app.Selection.SetRange(p, old.Length - s);
            app.Selection.TypeText(now.Substring(p, now.Length - s - p));
            shown = Snapshot();
        }

        private void TakeSelection()
        {
            if (!refreshing && app.ActiveDocument != null) app.Selection.SetRange(text.SelectionStart, text.SelectionStart + text.SelectionLength);
        }

        private void SelectControl()
        {
            if (refreshing || controls.SelectedIndex < 0) return;
            var cc = app.ActiveDocument.ContentControls[controls.SelectedIndex + 1];
            app.Selection.SetRange(cc.Range.Start, cc.Range.End);
            refreshing = true;
            text.Select(cc.Range.Start, cc.Range.End - cc.Range.Start);
            refreshing = false;
            text.Focus();
        }

        /// <summary>Shows the active document again after Word or the add-in changed it.</summary>
        public void ShowDocument()
        {
            var doc = app.ActiveDocument;
            if (doc == null) return;
            refreshing = true;
            Text = "Word (Stand-in) - " + doc.FullName;
            text.Text = Display(doc.Content.Text.Remove(doc.Content.Text.Length - 1)); // Word's last paragraph mark is not shown
            text.Select(app.Selection.Start, app.Selection.End - app.Selection.Start);
            controls.Items.Clear();
            foreach (Word.ContentControl cc in doc.ContentControls)
                controls.Items.Add((cc.Type == Word.WdContentControlType.wdContentControlText ? "Text" : "RichText") + " | " + cc.Tag + " | " + cc.Title + " | " + Display(cc.Range.Text));
            shown = Snapshot();
            refreshing = false;
        }
    }
}
