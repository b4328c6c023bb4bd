using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using RalleTra;
using RalleTra.Extensions;
using RalleTra.Utils;
using RalleTra.Utils.DB;
using RalleTra.Utils.StaticTools;
using Xunit;

namespace Tests
{
    public class SettingsFileTests
    {
        private static string NewFile(string content = null)
        {
            string f = Path.Combine(Env.Dir, Guid.NewGuid().ToString("N"), "test.ini");
            if (content != null) { Directory.CreateDirectory(Path.GetDirectoryName(f)); File.WriteAllText(f, content); }
            return f;
        }

        [Fact]
        public void CfgFileAccess_WritesAndReadsBack_DefaultWhenMissing()
        {
            string f = NewFile();
            Assert.True(CfgFileAccess.cfgWriteString(f, "Fenster", "Breite", "640"));
            CfgFileAccess.cfgWriteString(f, "Fenster", "Hoehe", "480");
            Assert.Equal("640", CfgFileAccess.cfgReadString(f, "FENSTER", "breite", "1"));
            Assert.Equal("480", CfgFileAccess.cfgReadString(f, "Fenster", "Hoehe"));
            Assert.Equal("1", CfgFileAccess.cfgReadString(f, "Fenster", "Tiefe", "1"));
            Assert.Equal("x", CfgFileAccess.cfgReadString(f + ".fehlt", "Fenster", "Breite", "x"));
            string ini = NewFile("[Datenbank]\nServerTyp=ACCESS\nPort=1433\n");
            Assert.True(CfgFileAccess.cfgWriteString(ini, "Datenbank", "Server", "srv01"));
            Assert.Equal("ACCESS", CfgFileAccess.cfgReadString(ini, "Datenbank", "ServerTyp", "?"));
            Assert.Equal("srv01", CfgFileAccess.cfgReadString(ini, "Datenbank", "Server", "?"));
            using (new FileStream(ini, FileMode.Open, FileAccess.Read, FileShare.Read)) // Save cannot write
            {
                Assert.False(CfgFileAccess.cfgWriteString(ini, "Datenbank", "Port", "1"));
                Assert.False(CfgFileOldAccess.cfgWriteString(ini, "Datenbank", "Port", "1"));
            }
        }

        [Fact]
        public void CfgFileOld_KeepsCommentsAndSections()
        {
            string f = NewFile("; Kopf\n[Datenbank]\nServer=alt ; Kommentar\n#Port=1\n\n[Pfade]\nDaten=C:\\Daten\n");
            var cfg = new CfgFileOld(f);
            Assert.Equal("alt ; Kommentar", cfg.getValue("datenbank", "server", false));
            Assert.False(cfg.HasEntry("Datenbank", "Port", false));
            cfg.setValue("Datenbank", "Port", "1", false); // uncomments the line with the same value
            cfg.setValue("Neu", "Key", "wert", false);
            cfg.Save();
            string[] lines = File.ReadAllLines(f);
            Assert.Equal("; Kopf", lines[0]);
            Assert.Contains("port=1", lines);
            Assert.Equal(new[] { "[neu]", "key=wert" }, lines.Skip(lines.Length - 2));
            Assert.Equal(new[] { "Daten" }, new CfgFileOld(f).getCaption("PFADE").Keys);
            Assert.Equal(new List<string> { "port", "Server" }, CfgFileOldAccess.cfgGetSectionKeys(f, "Datenbank"));
            Assert.Equal("dflt", CfgFileOldAccess.cfgReadString(f, "Pfade", "Fehlt", "dflt"));
            Assert.True(CfgFileOldAccess.cfgWriteString(f, "Pfade", "Temp", "T"));
            Assert.Equal("T", CfgFileOldAccess.cfgReadString(f, "pfade", "temp"));
            f = NewFile("[Datenbank]\n#ServerTyp=mssql\nPort=1433\n"); // only the same key is uncommented
            cfg = new CfgFileOld(f, true);
            cfg.setValue("Datenbank", "Server", "mssql", false);
            cfg.Save();
            Assert.Equal(new[] { "[Datenbank]", "server=mssql", "#ServerTyp=mssql", "Port=1433" }, File.ReadAllLines(f));
            Assert.Equal("mssql", new CfgFileOld(f).getValue("Datenbank", "Server", false));
        }

        [Fact]
        public void CfgFileOld_ExportsToXml_AndRefusesMissingFile()
        {
            string f = NewFile("[Allgemein]\nName=Wert\nLeer=\nSpannung=230\nFirma=Meier & <Sohn>\n");
            var cfg = new CfgFileOld(f);
            cfg.commentValue("Allgemein", "Spannung", false);
            XmlDocument xml = cfg.exportToXml();
            Assert.Equal("test", xml.DocumentElement.Name);
            Assert.Equal("Wert", xml.SelectSingleNode("/test/Allgemein/Name").InnerText);
            Assert.Null(xml.SelectSingleNode("/test/Allgemein/Leer"));
            Assert.Equal("Meier & <Sohn>", xml.SelectSingleNode("/test/Allgemein/Firma").InnerText);
            Assert.Equal(2, xml.SelectSingleNode("/test/Allgemein").ChildNodes.Count);
            Assert.Throws<IOException>(() => new CfgFileOld(f + ".fehlt"));
        }
    }

    public class CsvTests
    {
        [Fact]
        public void CsvReader_ReadsQuotedFieldsAndBuildsTable()
        {
            string f = Path.Combine(Env.Dir, "import.csv");
            File.WriteAllText(f, "Name;Text;Menge\n\"Müller; Sohn\";\"sagt \"\"Hallo\"\"\";3\nSchmidt;\"zwei\nZeilen\";\nBrett 2\"x4;Holz;5\n", Encoding.UTF8);
            var csv = new CSVReader(f, Encoding.UTF8);
            Assert.True(csv.Read());
            Assert.Equal(new[] { "Name", "Text", "Menge" }, csv.Felder);
            Assert.Equal(3, csv.Zeilen.Count);
            Assert.Equal(new List<string> { "Brett 2\"x4", "Holz", "5" }, csv.Zeilen[2]);
            Assert.Equal("Müller; Sohn", csv.GetField("name", csv.Zeilen[0]));
            Assert.Equal("sagt \"Hallo\"", csv.GetField("Text", csv.Zeilen[0]));
            Assert.Equal("zwei\nZeilen", csv.GetField("Text", csv.Zeilen[1]));
            Assert.Null(csv.GetField("Menge", csv.Zeilen[1]));
            Assert.Null(csv.GetField("Fehlt", csv.Zeilen[0]));
            DataTable dt = csv.AsDataTable();
            Assert.Equal("3", dt.Rows[0]["Menge"]);
            Assert.Equal(DBNull.Value, dt.Rows[1]["Menge"]);
            Assert.False(new CSVReader(f + ".fehlt").Read());
        }
    }

    public class SqlBuildingTests
    {
        [Fact]
        public void SqlHelper_BuildsInsertAndUpdateFromTypedFields()
        {
            QueryTools.SQL_SERVER_TYPE = QueryTools.SQL_SERVER_TYPE_MSSQL;
            var sh = new SqlHelper();
            sh["name"] = new SqlField("O'Neil");
            sh["anzahl"] = new SqlIntField(3);
            sh["preis"] = new SqlFloatField(1.5);
            sh["datum"] = new SqlDateField(new DateTime(2026, 3, 4));
            sh["zeit"] = new SqlTimeField(new DateTime(2026, 3, 4, 5, 6, 7));
            sh["leer"] = new SqlField();
            Assert.Equal("insert into t (NAME,ANZAHL,PREIS,DATUM,ZEIT,LEER) values ('O''Neil',3,1.5,'2026-4-3','2026-4-3 5:6:7',NULL)", sh.Insert("t"));
            Assert.Equal("update t set NAME='O''Neil',ANZAHL=3,PREIS=1.5,DATUM='2026-4-3',ZEIT='2026-4-3 5:6:7',LEER=NULL where (ID='k')", sh.Update("t", "ID", "k"));
            QueryTools.SQL_SERVER_TYPE = QueryTools.SQL_SERVER_TYPE_ACCESS;
            Assert.Equal("#2026-3-4 5:6:7#", sh["zeit"].FieldValue);
            QueryTools.SQL_SERVER_TYPE = QueryTools.SQL_SERVER_TYPE_MSSQL;
            Assert.Equal(string.Empty, new SqlHelper().Insert("t"));
        }

        [Fact]
        public void SqlFieldType_RefusesInvalidNumbers()
        {
            Assert.Throws<KCDbException>(() => new SqlIntField("12a").FieldValue);
            Assert.Throws<KCDbException>(() => new SqlFloatField("x,5").FieldValue);
            Assert.Equal("1234.5", new SqlFloatField("1.234,5").FieldValue);
            Assert.Equal("NULL", new SqlIntField("").FieldValue);
            Assert.Equal("NULL", new SqlDateField("31.04.2026").FieldValue);
            Assert.Equal("NULL", new SqlTimeField("05.03.2026 24:00:00").FieldValue);
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            try { Assert.Equal("1.5", new SqlFloatField(1.5).FieldValue); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }
    }

    public class XmlPathTests
    {
        private static XmlDocument Data()
        {
            var xml = new XmlDocument();
            xml.LoadXml("<document><projekt><name>P</name></projekt><positionen><posten><menge>1</menge></posten><posten><menge>2</menge></posten></positionen>" +
                        "<positionen><posten><menge>3</menge></posten></positionen></document>");
            return xml;
        }

        [Fact]
        public void XmlPathWithIndices_StepsThroughIndexedNodes()
        {
            var path = new XMLPathWithIndices("positionen[].posten[].menge", '.', Data());
            Assert.Equal("/document/positionen[1]/posten[1]/menge", path.CurrentXPath);
            Assert.Equal("/document/positionen[1]/posten[2]/menge", path.Next());
            Assert.Equal("/document/positionen[2]/posten[1]/menge", path.Next());
            Assert.Equal("/document/positionen[1]/posten[1]/menge", path.Next()); // only nodes of the same name count
            path.SetIndices("2|1");
            var copy = path.Clone();
            Assert.Equal(path.CurrentXPath, copy.CurrentXPath);
            Assert.Equal("2|1", copy.CurrentIndicesChiffre);
            path.SetIndices("1|x");
            Assert.Equal("1|1", path.CurrentIndicesChiffre);
            Assert.Equal(1, path.LastIndicatedNodeIndex);
            Assert.Equal("/document/projekt/name", new XMLPathWithIndices("projekt.name", '.', Data(), false).CurrentXPath);
            Assert.Equal("/document/positionen[2]/posten", new XMLPathWithIndices("table(1).positionen[2].posten", '.', Data(), 1, 1).CurrentXPath);
        }

        [Fact]
        public void XmlPathWithIndices_FlagMovesToFirstExistingNode()
        {
            var moved = new XMLPathWithIndices("positionen[5].posten[1].menge", '.', Data(), true);
            Assert.Equal("/document/positionen[1]/posten[1]/menge", moved.CurrentXPath);
            var kept = new XMLPathWithIndices("positionen[5].posten[1].menge", '.', Data(), false);
            Assert.Equal("/document/positionen[5]/posten[1]/menge", kept.CurrentXPath);
            Assert.Equal("/document/fehlt[1]/x", new XMLPathWithIndices("fehlt[3].x", '.', Data(), true).CurrentXPath);
        }

        [Fact]
        public void TabellenTagFinder_ListsTablesHoldingTheRestTag()
        {
            Assert.Equal(new List<string> { "1", "2" }, XMLTabellenTagFinder.BuildTabellenIndicesChiffre(Data(), "table(1).positionen[].posten"));
            Assert.Equal(new List<string> { "1|1", "1|2", "2|1" }, XMLTabellenTagFinder.BuildTabellenIndicesChiffre(Data(), "table.positionen[].posten[].menge"));
            Assert.Empty(XMLTabellenTagFinder.BuildTabellenIndicesChiffre(Data(), "table(1).positionen[].fehlt"));
            var tables = new XmlDocument();
            tables.LoadXml("<document><table><x/></table><table><y/></table><table><x/></table></document>");
            Assert.Equal(new List<string> { "1", "3" }, XMLTabellenTagFinder.BuildTabellenIndicesChiffre(tables.DocumentElement, "table[].x"));
        }
    }

    public class StringAndFileTests
    {
        [Fact]
        public void Strop_QuotesComparesAndFormats()
        {
            Assert.Equal("'it''s'", Strop.AQS("it's"));
            Assert.Null(Strop.AQS(null));
            Assert.Equal("''", Strop.AQS(null, true));
            Assert.True(Strop.Same("abc", "ABC"));
            Assert.False(Strop.Same(null, "a"));
            Assert.Equal("007", Strop.Fuell_l("7", 3, "0"));
            Assert.Equal("05.03.2026", Strop.GetDateStr(new DateTime(2026, 3, 5)));
            Assert.True(Strop.IsLike("Angebot 12", "Ang%1_"));
            Assert.False(Strop.IsLike("Angebot", "Ang_"));
            Assert.Equal(new List<string> { "a b", "c" }, Strop.GetSearchInput("\"a b\" c"));
            Assert.Equal(20, Strop.GetUniqueID().Length);
            Assert.NotEqual(Strop.GetUniqueID(), Strop.GetUniqueID());
            Assert.Equal("1,-5", Strop.RemoveLetters("a1,-5b"));
            Assert.Equal("ab...", Strop.Ellipsis("abcdefgh", 5));
            Assert.Equal("Hallo", Strop.Ellipsis("Hallo", 5));
            Assert.Equal("a b", Strop.MultiLineToSingleLine("a\nb", -1));
            Assert.Equal("a, b", Strop.CommaSeparated(new List<string> { "a", "b" }, ", "));
        }

        [Fact]
        public void FileStrAndFileOp_HandlePathsAndFiles()
        {
            Assert.Equal("C:\\a\\", FileStr.PfadLang("C:\\a"));
            Assert.Equal("C:\\a", FileStr.PfadKurz("C:\\a\\"));
            Assert.Equal("brief", FileStr.NurName("C:\\x\\brief.docx"));
            Assert.Equal(".docx", FileStr.NurExt("C:\\x\\brief.docx"));
            Assert.Equal("C:\\x\\brief.pdf", FileStr.SetzeExt("C:\\x\\brief.docx", ".pdf"));
            Assert.Equal("D:\\prj\\a", FileStr.ReplacePlaceHolder("[PRJ]\\a", "[prj]", "D:\\prj"));
            Environment.SetEnvironmentVariable("VALTATIA_TEST", "/opt/v");
            Assert.Equal("/opt/v/x", FileStr.ReplaceEnvironmentVars("%VALTATIA_TEST%/x"));
            string dir = Path.Combine(Env.Dir, "files", "sub");
            Assert.True(FileOp.ForceDirs(dir));
            string f = Path.Combine(dir, "a.txt");
            File.WriteAllText(f, "1234");
            Assert.Equal(4, FileOp.FileSize(f));
            Assert.True(FileOp.CopyFile(f, f + ".bak"));
            Assert.False(FileOp.CopyFile(f, f + ".bak", false));
            Assert.True(FileOp.DeleteFile(f + ".bak"));
            Assert.False(FileOp.FileExists(f + ".bak"));
            Assert.Contains(f, FileOp.ListFiles(dir));
            Assert.True(File.Exists(FileOp.DuplicateFile(f)));
            using (new FileStream(f, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) // the source cannot be copied
                Assert.Equal("", FileOp.DuplicateFile(f));
        }
    }

    public class NumberTests
    {
        [Fact]
        public void HareNiemeyer_HandsOutExactlyTheSum()
        {
            var parts = MathAlgo.HareNiemeyer(100, new List<double> { 1, 1, 1 }, 0);
            Assert.Equal(new List<double> { 34, 33, 33 }, parts);
            var cents = MathAlgo.HareNiemeyer(10, new List<double> { 2, 3, 5, 7 }, 2);
            Assert.Equal(10.0, Math.Round(cents.Sum(), 2));
            Assert.All(cents, c => Assert.Equal(c, Math.Round(c, 2)));
            Assert.Equal(new List<double> { 0, 0 }, MathAlgo.HareNiemeyer(5, new List<double> { 0, 0 }, 2));
        }

        [Fact]
        public void Rounding_Evaluate_AndGeneralTools()
        {
            Assert.Equal(2.35, MathAlgo.RundeKaufm(2.345, 2));
            Assert.True(MathAlgo.DoubleGleich(1.001, 1.004));
            Assert.False(MathAlgo.DoubleGleich(1.0, 1.01));
            Assert.Equal(1234.56, Evaluate.String2Double("1.234,56"));
            Assert.Null(Evaluate.String2Double("abc"));
            Assert.Null(Evaluate.Add("1,5", "x", 2));
            Assert.Equal(Evaluate.Double2String(4, 1), Evaluate.Add("1,5", "2,5", 1));
            Assert.Equal(Evaluate.Double2String(3.75, 2), Evaluate.Multi("1,5", "2,5", 2));
            Assert.Equal(7, GeneralTools.ToInt("x", 7));
            Assert.Equal(12, GeneralTools.ToInt("12"));
            Assert.Equal(new DateTime(2026, 12, 7), GeneralTools.GetStartOfWeek(new DateTime(2026, 12, 13)));
            Assert.Equal(new DateTime(2026, 2, 28), GeneralTools.GetEndOfMonth(new DateTime(2026, 2, 10)).Date);
            Assert.Equal(new DateTime(2026, 10, 1), GeneralTools.GetStartOfQuarter(new DateTime(2026, 12, 13)));
            Assert.Equal("MCMXCIV", GeneralTools.ToRoman(1994));
        }
    }

    public class ReflectionTests
    {
        public class Item { public string Name { get; set; } public int Anzahl { get; set; } private string geheim = "g"; public Item Inner { get; set; } }
        public class Other { public string NAME { get; set; } public long Anzahl { get; set; } }

        [Fact]
        public void ReflectionHelper_StaticTools_AndAssemblyReflection()
        {
            var item = new Item { Inner = new Item() };
            ReflectionHelper.SetPropertyValue(item, "Name", "A");
            Assert.Equal("A", ReflectionHelper.GetFieldValue(item, "Name"));
            Assert.Null(ReflectionHelper.GetFieldValue(item, "Fehlt"));
            Assert.Equal("g", ReflectionHelper.GetPrivateFieldValue(item, "geheim"));
            ReflectionHelper.SetRecursivePropertyValue(item, "Inner.Name", "B");
            Assert.Equal("B", ReflectionHelper.GetRecursiveFieldValue(item, "Inner.Name"));

            var other = new Other { Anzahl = 5 };
            Assert.Equal(1, new Item { Name = "N", Anzahl = 9 }.MoveCorresponding(other));
            Assert.Equal("N", other.NAME);
            Assert.Equal(5, other.Anzahl);

            var dt = new DataTable();
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("wert", typeof(double));
            dt.Rows.Add(new DateTime(2026, 1, 1), 1.5);
            dt.Rows.Add(new DateTime(2026, 6, 1), 2.5);
            dt.Rows.Add(new DateTime(2026, 9, 1), 3.0);
            Assert.Equal(2.5, RalleTra.Utils.StaticTools.StaticTools.GetLastEntry(dt, "datum", new DateTime(2026, 7, 1))["wert"]);
            Assert.Null(RalleTra.Utils.StaticTools.StaticTools.GetLastEntry(dt, "fehlt"));
            Assert.Equal(7m, RalleTra.Utils.StaticTools.StaticTools.GetColumnSum(dt, "wert"));

            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string old = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir;
            try
            {
                Assert.Equal("ab", AssemblyReflection.Process("Tests", "ReflectionTarget", "Join", new object[] { "a", "b" }));
                Assert.Equal("a", AssemblyReflection.Process("Tests", "ReflectionTarget", "Join", new object[] { "a", null }));
            }
            finally { Environment.CurrentDirectory = old; }
        }
    }

    public class LoggingTests
    {
        [Fact]
        public void LogFile_Debug_AndStopwatch_WriteToTheirFiles()
        {
            string log = Path.Combine(Env.Dir, "logs", "app.log");
            LogFile.SetDebugFile(log, "1.2");
            LogFile.WriteLine("Wert {0}", 5);
            LogFile.Write("{roh}");
            Assert.Equal("Versionsnummer: 1.2\nWert 5\r\n{roh}", File.ReadAllText(log));

            string dbg = Path.Combine(Env.Dir, "logs", "debug.log");
            Debug.SetDebugFile(dbg);
            Debug.WriteLine("an {0}", 1);
            Debug.SetActive(false);
            Debug.WriteLine("aus");
            Assert.Matches(@"^\d\d:\d\d:\d\d\.\d{3} an 1\r\n$", File.ReadAllText(dbg));

            var watch = new StopwatchHelper();
            Assert.True(watch.IsRunning);
            Assert.Matches(@"^\d\d:\d\d:\d\d\.\d\d$", watch.ElapsedTime());
        }
    }

    public class ExtensionTests
    {
        [Fact]
        public void Umlauts_Collections_AndStringDict()
        {
            Assert.Equal("Gr$$o$$se $$Ubel", "Größe Übel".MaskUmlaut());
            Assert.Equal("Größe Übel", "Größe Übel".MaskUmlaut().UnmaskUmlaut());
            Assert.Null(((string)null).MaskUmlaut());
            Assert.Equal(new[] { 1, 2 }, new[] { 1, 2 }.ToObservableCollection());
            var dict = new GeneralizedStringDict<string>();
            dict["Key"] = "v";
            Assert.Equal("v", dict["KEY"]);
            Assert.True(dict.HasKey("key"));
            Assert.True(dict.HasValue("v"));
            Assert.Null(dict["fehlt"]);
            Assert.Equal("{(KEY:v)}", dict.ToString());
        }
    }
}

namespace Tests
{
    public class ReflectionTarget { public string Join(string a, string b) { return a + b; } }
}
