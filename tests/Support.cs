using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using RalleTra.Utils.DB;
using SqlServerStandIn;
using Word = Microsoft.Office.Interop.Word;

namespace Tests
{
    /// <summary>One SQL Server stand-in for the whole run, on a free port over a scratch database.</summary>
    public static class Env
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "valtatia-" + Guid.NewGuid().ToString("N"));
        public static readonly string ModulesDir = Path.Combine(Dir, "Textbausteine");
        public static readonly TdsServer Server;
        public static readonly string ConnectionString;

        static Env()
        {
            Directory.CreateDirectory(ModulesDir);
            Server = new TdsServer(0, Path.Combine(Dir, "test.db"));
            Server.RunScript(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db", "schema.sql")));
            ConnectionString = "Data Source=127.0.0.1," + Server.Port + ";Initial Catalog=belsavia;User ID=test;Password=test;Pooling=false";
            QueryTools.SQL_SERVER_TYPE = QueryTools.SQL_SERVER_TYPE_MSSQL;
            var source = new DBSource(DBSource.SQLSERVERCON) { ConStr = ConnectionString };
            source.Connect();
            QueryTools.Datasource = source;
            // the settings file that the main program writes for add-ins
            string ini = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BELSAVIA", "KC_3Party.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(ini));
            File.WriteAllText(ini, "[Datenbank]\nServerTyp=MSSQL\nConnectionString=" + ConnectionString + "\n[Textbausteine]\nPfad=" + ModulesDir + "\n");
        }

        /// <summary>Starts the stand-in and connects the library to it (the static constructor does the work).</summary>
        public static void Init() { }

        /// <summary>Runs SQL with its values as parameters @p0, @p1, ...</summary>
        public static int Exec(string sql, params object[] values)
        {
            using (var con = new SqlConnection(ConnectionString))
            {
                con.Open();
                var cmd = new SqlCommand(sql, con);
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                return cmd.ExecuteNonQuery();
            }
        }
    }

    /// <summary>Answers the modal windows that a job opens: message boxes are noted and answered Yes, other dialogs go to the given handlers in turn.</summary>
    public static class Ui
    {
        public static readonly List<string> Messages = new List<string>();

        public static void Run(Action job, params Action<Form>[] dialogs)
        {
            Messages.Clear();
            var pending = new Queue<Action<Form>>(dialogs);
            var seen = new HashSet<Form>();
            Exception failure = null;
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && seen.Add(f)).ToList())
                {
                    var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null)
                    {
                        Messages.Add((string)text.GetValue(form));
                        form.DialogResult = DialogResult.Yes;
                        form.Close();
                    }
                    else if (pending.Count > 0)
                    {
                        // after this tick, so that message boxes that the handler causes are answered too
                        var handler = pending.Dequeue();
                        form.BeginInvoke(new Action(() =>
                        {
                            try { handler(form); }
                            catch (Exception ex) { failure = ex; form.Close(); }
                        }));
                    }
                    else form.Close();
                }
            };
            timer.Start();
            try { job(); }
            finally { timer.Stop(); timer.Dispose(); }
            if (failure != null) throw new Exception("dialog handler failed", failure);
        }

        public static T Find<T>(Control parent, string name) where T : Control { return (T)parent.Controls.Find(name, true).Single(); }
        public static void Click(Control parent, string name) { Find<Button>(parent, name).PerformClick(); }

        public static void SelectRow(DataGridView grid, string column, string value)
        {
            var row = grid.Rows.Cast<DataGridViewRow>().First(r => Equals(r.Cells[column].Value, value));
            grid.CurrentCell = row.Cells.Cast<DataGridViewCell>().First(c => c.Visible);
            row.Selected = true;
        }
    }

    /// <summary>Word with the add-in loaded as the host loads it: ThisAddIn's start-up, then its ribbon.</summary>
    public static class Host
    {
        public static readonly Word.Application App;
        public static readonly RibbonBase Ribbon;

        static Host()
        {
            Env.Init();
            App = new Word.Application();
            Ribbon = new ValtaTia.ThisAddIn().Load(App).OfType<RibbonBase>().Single();
        }

        public static void Click(string button)
        {
            Ribbon.Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Items).OfType<RibbonButton>().Single(b => b.Name == button).PerformClick();
        }

        /// <summary>A new document with the given text; the cursor stands at its end.</summary>
        public static Word.Document NewDocument(string text = "")
        {
            var doc = App.Documents.Add();
            App.Selection.TypeText(text);
            return doc;
        }

        public static Word.ContentControl AddControl(Word.Document doc, Word.WdContentControlType type, int position, string tag, string text)
        {
            var cc = doc.ContentControls.Add(type, doc.Range(position, position));
            cc.Tag = tag;
            cc.Title = tag;
            cc.SetPlaceholderText(null, null, text);
            return cc;
        }

        public static Word.ContentControl Control(Word.Document doc, string tag)
        {
            return doc.ContentControls.Cast<Word.ContentControl>().Single(c => RalleTra.Utils.WordTable.GetTag(c.Tag) == tag);
        }
    }
}
