/*
 * Reads an INI-style text file into a list of lines and edits that list in place. Sections are
 * '[name]' lines, entries are 'key=value' lines, and lines starting with '#' or ';' are comments.
 * Lookups scan the list from the top each time, section names always compare case-insensitively,
 * and nothing reaches disk until Save writes every line back. CfgFileOldAccess wraps single reads
 * and writes in static calls that open the file anew, swallow any error and return a default,
 * false or an empty list.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using RalleTra.Utils.DB;


namespace RalleTra.Utils
{
    #region "CfgFileOld"
    public class CfgFileOld
    {
        /// <summary>
        /// Holds every line of the file with trailing whitespace trimmed. All lookups and edits
        /// work on this list, and Save writes it out as it stands.
        /// </summary>
        private List<string> lines = new List<string>();
        private string FileName = "";
        /// <summary>
        /// Used inside regex character classes. Its first character is the prefix that commentValue
        /// adds.
        /// </summary>
        private string CommentCharacters = "#;";

        private string regCommentStr = "";
        private Regex regEntry = null;
        private Regex regCaption = null;


        public CfgFileOld()
        {
            regCommentStr = @"(\s*[" + CommentCharacters + @"](?<comment>.*))?";

            // The key may not start with '#' or ';', so comment lines fail this pattern. The value
            // may not contain '=', '#' or ';', and must not be empty. Such lines fail this pattern
            // and are skipped by exportToXml, although getValue still reads them.
            regEntry = new Regex(@"^[ \t]*(?<entry>([^=\s" + CommentCharacters + "])([^=])*)=(?<value>([^=" + CommentCharacters + "])+)" + regCommentStr + "$");

            // A section line is '[name]' with a non-empty name that contains no ']', optionally
            // followed by a comment.
            regCaption = new Regex(@"^[ \t]*(\[(?<caption>([^\]])+)\]){1}" + regCommentStr + "$");
        }


        public CfgFileOld(string filename)
            : this()
        {
            if (!File.Exists(filename))
                throw new IOException("File " + filename + "  not found");

            FileName = filename;

            // Reads with Encoding.Default, while the two-argument constructor and Save use the
            // StreamReader and StreamWriter defaults.
            using (StreamReader strmread = new StreamReader(FileName, Encoding.Default))
            {
                while (!strmread.EndOfStream)
                    lines.Add(strmread.ReadLine().TrimEnd());
            }
        }

        public CfgFileOld(string filename, bool createFile)
            : this()
        {
            if (!File.Exists(filename))
            {
                // When createFile is set, a missing file is created empty, so lines starts out
                // empty instead of the constructor throwing.
                if (createFile)
                {
                    FileOp.ForceDirs(FileStr.LfwPfad(filename));

                    StreamWriter stmwrt = File.CreateText(filename);
                    stmwrt.Close();
                }
                else
                    throw new IOException("File " + filename + "  not found");
            }
            FileName = filename;

            using (StreamReader str = new StreamReader(FileName))
            {
                while (!str.EndOfStream)
                    lines.Add(str.ReadLine().TrimEnd());
            }
        }

        public bool Save()
        {
            // An instance made with the parameterless constructor has no file name, so it writes
            // nothing until fileName is set.
            if (FileName == "")
                return false;

            try
            {
                using (StreamWriter str = new StreamWriter(FileName))
                {
                    foreach (string s in lines)
                        str.WriteLine(s);
                }
            }
            catch (IOException e)
            {
                throw new IOException("Fehler beim Schreiben der Datei " + fileName, e);
            }
            catch
            {
                throw new IOException("Fehler beim Schreiben der Datei " + fileName);
            }

            return true;
        }

        public string fileName
        {
            get { return FileName; }
            set { FileName = value; }
        }

        public string getDirectory()
        {
            return Path.GetDirectoryName(FileName);
        }

        /// <summary>
        /// Matches only a line that is exactly '[Caption]' once trimmed. A header with a trailing
        /// comment or inner spaces is therefore not found here, although getAllCaptions lists it.
        /// Returns -1 when absent.
        /// </summary>
        private int SearchCaptionLine(string Caption, bool CaseSensitive)
        {
            if (!CaseSensitive)
                Caption = Caption.ToLower();

            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();

                if (line == "")
                    continue;

                if (!CaseSensitive)
                    line = line.ToLower();

                if (line == "[" + Caption + "]")
                    return i;
            }

            return -1;
        }

        private int SearchEntryLine(string Caption, string Entry, bool CaseSensitive)
        {
            // The section name is always lower-cased and searched case-insensitively.
            // CaseSensitive affects only the key.
            Caption = Caption.ToLower();

            if (!CaseSensitive)
                Entry = Entry.ToLower();

            int i = SearchCaptionLine(Caption, false);

            if (i < 0)
                return -1;

            for (int j = i + 1; j < lines.Count; j++)
            {
                string line = lines[j].Trim();

                if (line == "")
                    continue;

                if (!CaseSensitive)
                    line = line.ToLower();

                // The search stops at the next section header. A key is thus found only inside its
                // own section, and only its first occurrence.
                if (line.StartsWith("["))
                    return -1;

                if (Regex.IsMatch(line, @"^[ \t]*[" + CommentCharacters + "]"))
                    continue;

                int p = line.IndexOf('=');

                if (p < 0)
                    continue;

                if (line.Substring(0, p).Trim() == Entry)
                    return j;
            }

            return -1;
        }

        public bool commentValue(string Caption, string Entry, bool CaseSensitive)
        {
            int i = SearchEntryLine(Caption, Entry, CaseSensitive);

            if (i < 0)
                return false;
            // Prefixing '#' hides the entry from SearchEntryLine and getCaption. setValue can
            // reactivate it when writing the same value.
            lines[i] = CommentCharacters[0] + lines[i];

            return true;
        }

        public bool deleteValue(string Caption, string Entry, bool CaseSensitive)
        {
            int i = SearchEntryLine(Caption, Entry, CaseSensitive);

            if (i < 0)
                return false;

            lines.RemoveAt(i);

            return true;
        }

        public bool HasEntry(string caption, string entry, bool caseSensitiv)
        {
            return SearchEntryLine(caption, entry, caseSensitiv) >= 0;
        }

        public string getValue(string Caption, string Entry, bool CaseSensitive)
        {
            int i = SearchEntryLine(Caption, Entry, CaseSensitive);

            if (i < 0)
                return "";

            int j = lines[i].IndexOf("=");

            if (j < 0)
                return "";

            // Returns everything after the first '=', trimmed, including further '=' signs and any
            // trailing comment. For example, "Pfad = C:\x ; alt" gives "C:\x ; alt".
            return lines[i].Substring(j + 1).Trim();
        }

        public bool setValue(string Caption, string Entry, string Value, bool CaseSensitive)
        {
            // The section and, unless CaseSensitive is set, the key are lower-cased first.
            // Sections and entries written by this method therefore appear in lower case in the
            // file.
            Caption = Caption.ToLower();

            if (!CaseSensitive)
                Entry = Entry.ToLower();

            int p = -1;

            int c = SearchCaptionLine(Caption, false);
            // An unknown section is appended at the end of the file, together with the entry.
            if (c < 0)
            {
                lines.Add("[" + Caption + "]");
                lines.Add(Entry + "=" + Value);
                return true;
            }

            int i = SearchEntryLine(Caption, Entry, CaseSensitive);

            // Walks the section. An existing entry is replaced in place; otherwise the new line
            // goes directly before the next section header, after any blank lines.
            for (int j = c + 1; j < lines.Count; j++)
            {
                string line = lines[j].Trim();

                if (!CaseSensitive)
                    line = line.ToLower();

                if (line == "")
                    continue;

                if (line.StartsWith("["))
                {
                    lines.Insert(j, Entry + "=" + Value);
                    return true;
                }

                if (i < 0)
                {
                    // While no active entry exists, commented-out lines with the same key are
                    // checked. One holding the same value is uncommented, so '#Farbe=rot' becomes
                    // 'farbe=rot' for setValue(..., "Farbe", "rot", false); otherwise its position
                    // is remembered. With CaseSensitive false the compared line is lower-cased, so
                    // a value with capitals never matches.
                    if (Regex.IsMatch(line, @"^[ \t]*[" + CommentCharacters + "]"))
                    {
                        string comment = line.Substring(1).Trim();

                        if (comment.Split('=')[0].Trim() == Entry)
                        {
                            int n = comment.IndexOf("=");

                            if (n > 0)
                            {
                                if (Value == comment.Substring(n + 1).Trim())
                                {
                                    lines[j] = comment;
                                    return true;
                                }
                            }

                            p = j;
                        }

                        continue;
                    }
                }

                if (j == i)
                {
                    lines[j] = Entry + "=" + Value;
                    return true;
                }
            }

            // Reached only when the section runs to the end of the file. The entry then follows
            // the last commented-out line with its key, or else the section header.
            if (p > 0)
                lines.Insert(p + 1, Entry + "=" + Value);
            else
                lines.Insert(c + 1, Entry + "=" + Value);

            return true;
        }


        /// <summary>
        /// Returns the section's entries sorted by key, not in file order. Lines without '=' become
        /// keys with empty values, and a missing section gives an empty list. A key appearing twice
        /// makes SortedList.Add throw.
        /// </summary>
        public SortedList<string, string> getCaption(string Caption)
        {
            SortedList<string, string> retVal = new SortedList<string, string>();
            bool start = false;

            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();

                if (line == "")
                    continue;

                if (!start)
                {
                    if (line.ToLower() != "[" + Caption.ToLower() + "]")
                        continue;

                    start = true;
                    continue;
                }

                if (line.StartsWith("["))
                    break;

                if (Regex.IsMatch(line, @"^[ \t]*[" + CommentCharacters + "]"))
                    continue;

                int j = line.IndexOf("=");

                if (j < 0)
                    retVal.Add(line, "");
                else
                    retVal.Add(line.Substring(0, j).Trim(), line.Substring(j + 1).Trim());

            }

            return retVal;
        }

        /// <summary>
        /// Uses regCaption, so headers with a trailing comment are included. Names are trimmed and
        /// kept in file order, duplicates included.
        /// </summary>
        public List<string> getAllCaptions()
        {
            List<string> lret = new List<string>();

            for (int i = 0; i < lines.Count; i++)
            {
                Match mtch = regCaption.Match(lines[i]);
                if (mtch.Success)
                    lret.Add(mtch.Groups["caption"].Value.Trim());
            }

            return lret;
        }


        /// <summary>
        /// Sections and keys become element names, so a name that is not a valid XML name makes
        /// CreateElement throw. Values are assigned as text, so markup characters in a value stay
        /// as they are. Entries before the first section are attached to the root.
        /// </summary>
        public XmlDocument exportToXml()
        {

            XmlDocument xmlDoc = new XmlDocument();

            XmlElement xmlRoot = xmlDoc.CreateElement(Path.GetFileNameWithoutExtension(fileName));
            xmlDoc.AppendChild(xmlRoot);

            XmlElement xmlCaption = null;
            for (int i = 0; i < lines.Count; i++)
            {
                Match mEntry = regEntry.Match(lines[i]);
                Match mCaption = regCaption.Match(lines[i]);

                // Headers are checked first. Each later entry attaches to the most recent header,
                // and a section named twice yields two sibling elements.
                if (mCaption.Success)
                {
                    xmlCaption = xmlDoc.CreateElement(mCaption.Groups["caption"].Value.Trim());
                    xmlRoot.AppendChild(xmlCaption);
                }
                else if (mEntry.Success)
                {
                    XmlElement xmlNew = xmlDoc.CreateElement(mEntry.Groups["entry"].Value.Trim());
                    xmlNew.InnerText = mEntry.Groups["value"].Value.Trim();
                    if (xmlCaption == null)
                        xmlRoot.AppendChild(xmlNew);
                    else
                        xmlCaption.AppendChild(xmlNew);
                }
            }

            return xmlDoc;

        }
    }
    #endregion

   
    #region "CfgFileOldAccess"
    public class CfgFileOldAccess //Beibehalten für alten Code. falls irgendwo noch INI-Dateien vorgesehen sind....
    {
        /// <summary>
        /// Liest einen Eintrag aus einer selbst gewählten Datei
        /// </summary>
        /// <param name="filename">Der Name des Eintrags: er kann beliebig gewählt werden, wird aber idealerweise nach der zugehörigen .ini bzw. .cfg Datei gewählt</param>
        /// <param name="sectionName">die Sektion des Konfigurationsfiles</param>
        /// <param name="keyName">Der Schlüssel in der Sektion, dessen Wert von den anderen beiden Angaben referenziert wird.</param>
        /// <param name="defaultVal">Ein Standardwert, der zurückgegeben wird, wenn für diese Kombination kein Schlüsselwert angegeben  ist.</param>
        /// <returns>Der Wert des Schlüssels, oder der gewünschte Standardwert im Fehlerfalle</returns>
        public static string cfgReadString(string filename, string sectionName, string keyName, string defaultVal = "")
        {
            string ret = defaultVal;
            try
            {
                // The file is opened anew on each call. A missing file makes the constructor
                // throw, and the default is returned.
                CfgFileOld cfg = new CfgFileOld(filename);

                // HasEntry is checked first, so the default applies only to a missing key. A
                // present key with nothing after '=' returns an empty string.
                if (cfg.HasEntry(sectionName, keyName, false))
                    ret = cfg.getValue(sectionName, keyName, false);

            }
            catch { }
            return ret;
        }

        /// <summary>
        /// Schreibt einen Eintrag in eine selbst gewählte Datei.
        /// </summary>
        /// <param name="filename">Der Name des Eintrags: er kann beliebig gewählt werden, wird aber idealerweise nach der zugehörigen .ini bzw. .cfg Datei gewählt</param>
        /// <param name="sectionName">die Sektion des Konfigurationsfiles</param>
        /// <param name="keyName">Der Schlüssel in der Sektion, dessen Wert von den anderen beiden Angaben referenziert wird.</param>
        /// <param name="value">der zuspeichernde Wert des Schlüssels</param>
        public static bool cfgWriteString(string filename, string sectionName, string keyName, string value)
        {
            bool ret = false;
            try
            {
                // Creates the file if it is missing. setValue always returns true, so the result
                // is false only when an exception occurs.
                CfgFileOld cfg = new CfgFileOld(filename, true);
                ret = cfg.setValue(sectionName, keyName, value, false);
                cfg.Save();
            }
            catch { ret = false; }

            return ret;
        }


        public static List<string> cfgGetSectionKeys(string filename, string sectionName)
        {
            List<string> tabs = new List<string>();
            try
            {
                // Because createFile is true, reading the keys of a missing file creates it empty.
                // Any exception, such as a duplicate key in getCaption, gives an empty list.
                CfgFileOld cfg = new CfgFileOld(filename, true);

                SortedList<string, string> list = cfg.getCaption(sectionName);
                foreach (string key in list.Keys)
                    tabs.Add(key);
            }
            catch { }
            return tabs;
        }

        public static string userProfilePath()
        {

            // Returns the roaming application-data folder, created if needed and always ending in
            // a backslash.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (!System.IO.Directory.Exists(path)) System.IO.Directory.CreateDirectory(path);
            if (!path.EndsWith("\\")) path += "\\";

            return path;
        }

    }
    #endregion //CfgFileOldAccess
}
