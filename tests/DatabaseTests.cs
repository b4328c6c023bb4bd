using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Xml;
using DocumentFormat.OpenXml.Wordprocessing;
using RalleTra;
using RalleTra.Utils;
using RalleTra.Utils.DB;
using Xunit;

namespace Tests
{
    public class DatabaseTests
    {
        static DatabaseTests()
        {
            Env.Exec("CREATE TABLE konfiguration (ID NVARCHAR(50) PRIMARY KEY, dateiname NVARCHAR(255), sektion NVARCHAR(255), schluessel NVARCHAR(255), wert NTEXT, mitarbeiter NVARCHAR(50))");
            Env.Exec("CREATE TABLE typen (ID NVARCHAR(50) PRIMARY KEY, txt NVARCHAR(50), zahl INT, preis FLOAT, datum DATETIME, zeit DATETIME, aktiv INT)");
            Env.Exec("CREATE TABLE eltern (ID NVARCHAR(50) PRIMARY KEY)");
            Env.Exec("CREATE TABLE kind (ID NVARCHAR(50) PRIMARY KEY, elternid NVARCHAR(50))");
            Env.Exec("CREATE TABLE recordlocking (id NVARCHAR(50) PRIMARY KEY, dataid NVARCHAR(50), tabellename NVARCHAR(50), mitarbeiter NVARCHAR(50), zeitstempel DATETIME, beginn DATETIME, unlocked DATETIME, unlockedtype NVARCHAR(50), sqlcommand NTEXT)");
            Env.Exec("CREATE TABLE loginuser (id NVARCHAR(50) PRIMARY KEY, userid NVARCHAR(50), stationname NVARCHAR(50), mandant NVARCHAR(50), anzahlanmeldungen INT, lizenz INT)");
        }

        private static object Scalar(string sql, params object[] values)
        {
            using (var con = new SqlConnection(Env.ConnectionString))
            {
                con.Open();
                var cmd = new SqlCommand(sql, con);
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                return cmd.ExecuteScalar();
            }
        }

        [Fact]
        public void CfgDBAccess_KeepsUserAndGlobalSettings()
        {
            CfgDBAccess.CONFIG_TABLE_NAME = "konfiguration";
            CfgDBAccess.CONFIG_USER_ID = "anna";
            CfgDBAccess.CONFIG_GLOBAL_SETTINGS_ID = "global";
            CfgDBAccess.cfgWriteString("app.ini", "Fenster", "Breite", "640");
            CfgDBAccess.cfgWriteString("app.ini", "Fenster", "Breite", "800");
            CfgDBAccess.cfgWriteString("app.ini", "Fenster", "Hoehe", "600");
            CfgDBAccess.cfgGlobalWriteString("app.ini", "Fenster", "Breite", "1024");
            Assert.Equal("800", CfgDBAccess.cfgReadString("app.ini", "Fenster", "Breite"));
            Assert.Equal("1024", CfgDBAccess.cfgGlobalReadString("app.ini", "Fenster", "Breite"));
            Assert.Equal("d", CfgDBAccess.cfgReadString("app.ini", "Fenster", "Tiefe", "d"));
            Assert.Equal(new List<string> { "Breite", "Hoehe" }, CfgDBAccess.cfgGetSectionKeys("app.ini", "Fenster").OrderBy(k => k).ToList());
            CfgDBAccess.cfgDeleteString("app.ini", "Fenster", "Breite");
            Assert.Equal("x", CfgDBAccess.cfgGlobalReadString("app.ini", "Fenster", "Breite", "x"));
            CfgDBAccess.cfgDeleteSectionKeys("app.ini", "Fenster");
            Assert.Empty(CfgDBAccess.cfgGetSectionKeys("app.ini", "Fenster"));
            CfgDBAccess.CONFIG_USER_ID = null;
            Assert.Throws<Exception>(() => CfgDBAccess.CONFIG_USER_ID);
        }

        [Fact]
        public void SqlHelper_InsertOrUpdate_RoundTripsTypedFields()
        {
            var sh = new SqlHelper();
            sh["ID"] = new SqlField("r1");
            sh["txt"] = new SqlField("Text");
            sh["zahl"] = new SqlIntField(42);
            sh["preis"] = new SqlFloatField(1234.5);
            sh["datum"] = new SqlDateField(new DateTime(2026, 3, 5));
            sh["zeit"] = new SqlTimeField(new DateTime(2026, 3, 5, 9, 5, 7));
            sh["aktiv"] = new SqlBoolField(true);
            Assert.Equal(1, QueryTools.ExecSQL(sh.InsertOrUpdate("typen", "ID", "r1")));
            sh["zahl"] = new SqlIntField(43);
            Assert.StartsWith("update", sh.InsertOrUpdate("typen", "ID", "r1"));
            QueryTools.ExecSQL(sh.InsertOrUpdate("typen", "ID", "r1"));
            DataRow row = QueryTools.GetDataRow("typen", "ID", "r1");
            Assert.Equal("Text", row["txt"]);
            Assert.Equal(43, (int)row["zahl"]);
            Assert.Equal(1234.5, (double)row["preis"]);
            Assert.Equal(new DateTime(2026, 3, 5), (DateTime)row["datum"]);
            Assert.Equal(new DateTime(2026, 3, 5, 9, 5, 7), (DateTime)row["zeit"]);
            Assert.True(QueryTools.GetFromDataRow(row, "aktiv", false));
            Assert.Equal(1, QueryTools.Count("typen", "ID = 'r1'"));
        }

        [Fact]
        public void QueryTools_ReadsWritesAndDescribesTables()
        {
            Env.Exec("INSERT INTO typen (ID, txt, zahl, preis, datum) VALUES (@p0, @p1, @p2, @p3, @p4)", "q1", "eins", 1, 0.5, new DateTime(2026, 1, 2));
            Env.Exec("INSERT INTO typen (ID, txt, zahl) VALUES (@p0, @p1, @p2)", "q2", "zwei", 2);
            Assert.Equal("eins", QueryTools.GetString("SELECT txt FROM typen WHERE ID = 'q1'"));
            Assert.Equal("leer", QueryTools.GetString("SELECT txt FROM typen WHERE ID = 'fehlt'", "leer"));
            Assert.Equal(2, QueryTools.GetInt("SELECT zahl FROM typen WHERE ID = 'q2'"));
            Assert.Equal(new List<int> { 1, 2 }, QueryTools.GetList<int>("SELECT zahl FROM typen WHERE ID LIKE 'q%' ORDER BY zahl"));
            Assert.Equal(new DateTime(2026, 1, 2), QueryTools.GetDate("SELECT datum FROM typen WHERE ID = 'q1'"));
            Assert.Null(QueryTools.GetDate("SELECT datum FROM typen WHERE ID = 'q2'"));
            Assert.Equal(2, QueryTools.ExecSQL("UPDATE typen SET preis = 2 WHERE ID LIKE 'q%'"));
            Assert.Null(QueryTools.GetDataTable("SELECT * FROM fehlt"));
            QueryTools.FireSQLExceptions = true;
            try { Assert.Throws<SqlException>(() => QueryTools.GetDataTable("SELECT * FROM fehlt")); }
            finally { QueryTools.FireSQLExceptions = false; }

            Assert.True(QueryTools.TableExists("typen"));
            Assert.False(QueryTools.TableExists("fehlt"));
            Assert.False(QueryTools.ColumnExists("typen", "neu"));
            Assert.True(QueryTools.CreateColumn("typen", "neu", "INT"));
            Assert.True(QueryTools.ColumnExists("typen", "neu"));
            Assert.Throws<KCDbException>(() => QueryTools.CreateColumn("fehlt", "neu", "INT"));
            Assert.False(QueryTools.CreateIndex("fehlt", "ix_fehlt", "txt"));
            Assert.True(QueryTools.CreateIndex("typen", "ix_typen_txt", "txt"));
            Assert.True(QueryTools.IndexExists("typen", "ix_typen_txt"));
            Assert.True(QueryTools.DropIndex("typen", "ix_typen_txt"));
            Assert.False(QueryTools.IndexExists("typen", "ix_typen_txt"));
            Assert.True(QueryTools.PrimaryKeyExists("typen", "ID"));
            Assert.False(QueryTools.PrimaryKeyExists("typen", "txt"));
            Assert.Equal("nvarchar", QueryTools.GetFieldType("typen", "txt"));
            Assert.Equal("int", QueryTools.GetFieldType("typen", "zahl"));
            Assert.Equal("datetime", QueryTools.GetFieldType("typen", "datum"));

            string key = QueryTools.CopyDataRow("typen", QueryTools.GetDataRow("typen", "ID", "q1"), "ID");
            Assert.Equal("eins", QueryTools.GetString("SELECT txt FROM typen WHERE ID = " + Strop.AQS(key)));
            Assert.Equal(new DateTime(2026, 1, 2), QueryTools.GetDate("SELECT datum FROM typen WHERE ID = " + Strop.AQS(key)));
            Env.Exec("CREATE TABLE gross (ID NVARCHAR(50) PRIMARY KEY, anzahl BIGINT)");
            Env.Exec("INSERT INTO gross (ID, anzahl) VALUES ('g1', 5000000000)");
            key = QueryTools.CopyDataRow("gross", QueryTools.GetDataRow("gross", "ID", "g1"), "ID");
            Assert.Equal("5000000000", QueryTools.GetString("SELECT anzahl FROM gross WHERE ID = " + Strop.AQS(key)));

            Env.Exec("INSERT INTO eltern (ID) VALUES (@p0)", "e1");
            Env.Exec("INSERT INTO kind (ID, elternid) VALUES (@p0, @p1)", "k1", "e1");
            Env.Exec("INSERT INTO kind (ID, elternid) VALUES (@p0, @p1)", "k2", "weg");
            QueryTools.DeleteOrphans("kind", "eltern", "elternid");
            Assert.Equal(new List<string> { "k1" }, QueryTools.GetStringList("SELECT ID FROM kind"));

            DateTime? now = QueryTools.GetServerTime();
            Assert.True(Math.Abs((now.Value - DateTime.Now).TotalSeconds) < 5);
            Assert.Equal(DateTime.Today, GeneralTools.GetToday());
            var source = new DBSource(DBSource.SQLSERVERCON) { ConStr = Env.ConnectionString, CommandTimeout = -1 };
            Assert.Equal(30, source.NewDbDataAdapter("SELECT 1").SelectCommand.CommandTimeout);
        }

        [Fact]
        public void Locking_RefreshesOwnLockAndReleasesExpiredLocksOfOtherStations()
        {
            DateTime old = DateTime.Now.AddHours(-1);
            string command = "update loginuser set anzahlanmeldungen = anzahlanmeldungen-1 where userid = 'bob' and stationname='PC2' and mandant='M1'";
            Env.Exec("INSERT INTO recordlocking (id, dataid, mitarbeiter, zeitstempel, beginn, sqlcommand) VALUES (@p0, @p1, @p2, @p3, @p3, @p4)", "alt", "d-alt", "bob", old, command);
            Env.Exec("INSERT INTO loginuser (id, userid, stationname, mandant, anzahlanmeldungen) VALUES (@p0, @p1, @p2, @p3, @p4)", "l1", "bob", "PC2", "M1", 2);

            var locking = new LockData("anna", 60000, 300, "M1");
            locking.UserLogin();
            try
            {
                Assert.True(Wait(() => Convert.ToInt32(Scalar("SELECT COUNT(*) FROM recordlocking WHERE id = 'alt'")) == 0));
                Assert.Equal(1, Convert.ToInt32(Scalar("SELECT anzahlanmeldungen FROM loginuser WHERE id = 'l1'")));
                Assert.True(Wait(() => Convert.ToInt32(Scalar("SELECT COUNT(*) FROM recordlocking WHERE mitarbeiter = 'anna' AND zeitstempel > beginn")) == 1));
                Assert.Equal(DBNull.Value, Scalar("SELECT unlocked FROM recordlocking WHERE mitarbeiter = 'anna'"));
            }
            finally { locking.UserLogout(); }
            Thread.Sleep(400);
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM recordlocking WHERE mitarbeiter = 'anna'")));

            // two sessions log in, the second logs out: only its own lock goes (each waits for its first refresh)
            var first = new LockData("dora", 60000, 600000, "M1");
            first.UserLogin();
            first.autoEvent.WaitOne();
            var second = new LockData("emil", 60000, 600000, "M1");
            second.UserLogin();
            second.autoEvent.WaitOne();
            second.UserLogout();
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM recordlocking WHERE mitarbeiter = 'emil'")));
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM recordlocking WHERE mitarbeiter = 'dora'")));
            first.UserLogout();

            // an empty id adds no comma to the refresh
            Env.Exec("INSERT INTO recordlocking (id, dataid, mitarbeiter, zeitstempel, beginn) VALUES (@p0, @p0, @p1, @p2, @p2)", "u1", "carl", DateTime.Now.AddMinutes(-1));
            new UpdateDB(TimeSpan.Zero, new List<string> { "", "u1" }, 60000, "M1").StatusUpdate(new AutoResetEvent(false));
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM recordlocking WHERE id = 'u1' AND zeitstempel > beginn")));
        }

        private static bool Wait(Func<bool> condition)
        {
            for (int i = 0; i < 100; i++)
            {
                if (condition()) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        [Fact]
        public void WordTable_TranslatesTagsBothWays_AndNumbersNewCodes()
        {
            Assert.Equal("100", WordTable.GetWordChiffre("document"));
            int highest = QueryTools.GetList<string>("SELECT Kuerzel FROM WordCCTagTranslate").Select(int.Parse).Max();
            string code = WordTable.GetWordChiffre("document.l7neu[2](3)");
            Assert.Equal("100." + (highest + 1) + "[2]", code);
            Assert.Equal((highest + 1).ToString(), QueryTools.GetString("SELECT Kuerzel FROM WordCCTagTranslate WHERE Tag = 'l7neu'"));
            Assert.Equal("document.l7neu[2]", WordTable.GetTag(code));
            Assert.Equal("document.l7neu|4", WordTable.GetTag("100." + (highest + 1) + "|4"));
            Assert.Equal(string.Empty, WordTable.GetTag(null));
            Assert.True(WordTable.TranslationsAdded);

            // an empty table: the first code is 100
            var rows = QueryTools.GetDataTable("SELECT Tag, Kuerzel FROM WordCCTagTranslate");
            Env.Exec("DELETE FROM WordCCTagTranslate");
            Reload();
            try { Assert.Equal("100", WordTable.GetWordChiffre("l7leer")); }
            finally
            {
                Env.Exec("DELETE FROM WordCCTagTranslate");
                foreach (DataRow row in rows.Rows) Env.Exec("INSERT INTO WordCCTagTranslate (Tag, Kuerzel) VALUES (@p0, @p1)", row["Tag"], row["Kuerzel"]);
                Reload();
            }
        }

        /// <summary>Makes WordTable read the translation table again.</summary>
        private static void Reload()
        {
            foreach (string field in new[] { "translationTable", "tagToChiffre", "chiffreToTag" })
                typeof(WordTable).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        }
    }

    public class WordTableTests
    {
        static WordTableTests() { Env.Init(); }

        private static XmlDocument Data()
        {
            var xml = new XmlDocument();
            xml.LoadXml("<document><projekt><name>P</name></projekt><positionen>" +
                        "<posten><name>A</name><menge>1</menge><art>X</art></posten>" +
                        "<posten><name>B</name><menge>0</menge><art>Y</art></posten>" +
                        "<posten><name>C</name><menge>5</menge><art>Y</art></posten></positionen></document>");
            return xml;
        }

        private static TableRow Row(params string[] tags)
        {
            return new TableRow(tags.Select(t => new TableCell(new Paragraph(new SdtRun(
                new SdtProperties(new SdtId { Val = 1 }, new Tag { Val = t }), new SdtContentRun(new Run(new Text(t))))))));
        }

        private static Condition Cond(Condition.Kontexts kontext, byte prototype, string parameter, Condition.Operators op, string value)
        {
            return new Condition { Kontext = kontext, PrototypNummer = prototype, Parameter = parameter, DisplayParameter = parameter, Operator = op, Value = value };
        }

        [Fact]
        public void AlterTableRow_HidesRowsAndChoosesPrototypes()
        {
            var table = new Table(new TableRow(new TableCell(new Paragraph(new Run(new Text("Name"))))),
                Row("positionen[1].posten[].name"), Row("positionen[1].posten[].art"));
            var wt = new WordTable("positionen[].posten", table, new List<Condition> {
                Cond(Condition.Kontexts.ZeileAusblenden, 0, "positionen[].posten[].menge", Condition.Operators.gleich, "0"),
                Cond(Condition.Kontexts.FeldAusblenden, 1, "positionen[].posten[].art", Condition.Operators.gleich, "Y") });
            XmlDocument xml = Data();
            var used = new List<int>();
            Assert.Equal(2, wt.AlterTableRow(xml, "1", used));
            var tags = table.Elements<TableRow>().Skip(1).Select(r => r.Descendants<Tag>().Single().Val.Value).ToList();
            Assert.Equal(new List<string> { "positionen[1].posten[1].name", "positionen[1].posten[2].art" }, tags);
            Assert.Equal(3, table.Elements<TableRow>().Count());
            Assert.Equal(2, used.Distinct().Count());
            Assert.Equal(2, xml.SelectNodes("/document/positionen/posten").Count);
            Assert.Null(xml.SelectSingleNode("/document/positionen/posten[name='B']"));

            // a table path without index chiffre: each row still chooses its own prototype
            table = new Table(new TableRow(), Row("positionen.posten[].name"), Row("positionen.posten[].art"));
            wt = new WordTable("positionen.posten", table, new List<Condition> { Cond(Condition.Kontexts.FeldAusblenden, 1, "positionen.posten[].art", Condition.Operators.gleich, "Y") });
            Assert.Equal(3, wt.AlterTableRow(Data(), "", used));
            tags = table.Elements<TableRow>().Skip(1).Select(r => r.Descendants<Tag>().Single().Val.Value).ToList();
            Assert.Equal(new List<string> { "positionen.posten[1].name", "positionen.posten[2].art", "positionen.posten[3].art" }, tags);

            // a condition whose path finds no node in the data is ignored
            wt = new WordTable("positionen[].posten", new Table(new TableRow(), Row("positionen[1].posten[].name")),
                new List<Condition> { Cond(Condition.Kontexts.ZeileAusblenden, 0, "positionen[].posten[].rabatt", Condition.Operators.gleich, "1") });
            Assert.Equal(3, wt.AlterTableRow(Data(), "1", used));
        }

        [Fact]
        public void AlterTable_HidesTableWhenATableConditionHits()
        {
            var hit = new WordTable("positionen[].posten", new Table(), new List<Condition> { Cond(Condition.Kontexts.TabelleAusblenden, 0, "projekt.name", Condition.Operators.gleich, "p") });
            Assert.True(hit.AlterTable(Data(), "1"));
            var miss = new WordTable("positionen[].posten", new Table(), new List<Condition> {
                Cond(Condition.Kontexts.TabelleAusblenden, 0, "projekt.fehlt", Condition.Operators.gleich, "P"),
                Cond(Condition.Kontexts.ZeileAusblenden, 0, "projekt.name", Condition.Operators.gleich, "P") });
            Assert.False(miss.AlterTable(Data(), "1"));
            Assert.Single(miss.RowConditions);
            Assert.Null(miss.TableNumber);
        }

        [Fact]
        public void Condition_EncodesAndDecodesChiffres()
        {
            var cond = Cond(Condition.Kontexts.FeldAusblenden, 1, "positionen[].posten[].menge", Condition.Operators.größer, "5");
            cond.DisplayParameter = "Menge";
            Assert.StartsWith("31", cond.Chiffre);
            Assert.True(Condition.IsValidChiffre(cond.Chiffre));
            var back = new Condition(cond.Chiffre);
            Assert.Equal(Condition.Kontexts.FeldAusblenden, back.Kontext);
            Assert.Equal(1, back.PrototypNummer);
            Assert.Equal(Condition.Operators.größer, back.Operator);
            Assert.Equal("positionen[].posten[].menge", back.Parameter);
            Assert.Equal("Menge", back.DisplayParameter);
            Assert.Equal("5", back.Value);
            Assert.Equal("2:  Dieses Feld, wenn Parameter: 'Menge' größer: '5' ist.", back.ToString());
            Assert.Equal(back.ToString(), string.Format("{0}", back));
            Assert.False(Condition.IsValidChiffre("00§x|1"));
            Assert.False(Condition.IsValidChiffre("10abc|1§x"));
            Assert.False(Condition.IsValidChiffre("10abc§x|1|2"));
            Assert.Equal("Keine gültige Bedingung", new Condition().ToString());
            Assert.Equal(string.Empty, new Condition("kaputt").Parameter);
        }

        [Fact]
        public void ValueHitsCondition_ComparesNumbersTextAndEmpty()
        {
            var greater = Cond(Condition.Kontexts.ZeileAusblenden, 0, "x", Condition.Operators.größer, "1.000");
            Assert.True(greater.ValueHitsCondition("1.000,5 €"));
            Assert.False(greater.ValueHitsCondition("999"));
            Assert.False(greater.ValueHitsCondition("viel"));
            Assert.True(Cond(Condition.Kontexts.ZeileAusblenden, 0, "x", Condition.Operators.kleiner, "10").ValueHitsCondition("9,5"));
            Assert.True(Cond(Condition.Kontexts.ZeileAusblenden, 0, "x", Condition.Operators.gleich, "Abc").ValueHitsCondition(" aBC "));
            Assert.True(Cond(Condition.Kontexts.ZeileAusblenden, 0, "x", Condition.Operators.ungleich, "Abc").ValueHitsCondition("x"));
            var empty = Cond(Condition.Kontexts.ZeileAusblenden, 0, "x", Condition.Operators.gleich, "&lt;leer&gt;");
            Assert.True(empty.ValueHitsCondition(""));
            Assert.False(empty.ValueHitsCondition("x"));
            Assert.False(empty.ValueHitsCondition(null));
            Assert.True(empty.ValueHitsCondition(DBNull.Value));
        }
    }
}
