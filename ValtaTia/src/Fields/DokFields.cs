/*
 * Loads a Word file's XML data from the database and binds the active document's content controls
 * to it. ReadFieldsFromKC must succeed first: it stores the XML in a static field, clears earlier
 * utf-16 custom XML parts and parses a copy into Settings.Instance.xmlDoc.
 * SetCCMappingsForActiveDoc then adds that XML as a new custom XML part and maps each control to
 * an XPath built from its translated tag. Controls inside tables get row-indexed paths taken from
 * the CCTable list that GetAllCCTables builds. The remaining methods insert new text or table
 * controls and find the rich-text controls that contain a range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Office.Interop.Word;
using System.Windows.Forms;
using System.Reflection;
using ValtaTia.Utils;
using RalleTra.Utils;
using RalleTra.Utils.DB;

namespace ValtaTia.Fields
{
    /// <summary>
    /// Instance methods all act on Settings.Instance.App.ActiveDocument, not on a document passed
    /// in, so the active document must be the intended one when they are called.
    /// </summary>
    public class DokFields
    {
       #region static members

        // hier wird das XML-Textbaustein definiert:
        private static string xml;

       #endregion static members


        #region Read data from db-table wordxmldata:

        /// <summary>
        /// Returns false, changing nothing, when either lookup gives null or empty; on success it
        /// replaces the shared static XML and Settings.Instance.xmlDoc.
        /// </summary>
        public bool ReadFieldsFromKC(string filename)
        {
            string fieldsid = QueryTools.GetString("SELECT ID FROM worddir WHERE dateiname = " + Strop.AQS(filename));

            // Hier wird der XML-Textbaustein aus KC geholt:
            if (string.IsNullOrEmpty(fieldsid)) 
                return false;
            // The ID from worddir is the key into wordxmldata, so a file name with no row stops at
            // the check above.
            string data = QueryTools.GetString("SELECT xmldata FROM wordxmldata WHERE fieldsid = " + Strop.AQS(fieldsid));
            if (string.IsNullOrEmpty(data))
                return false;
            else
            {
                // den Inhalt vorher vorhandener XML-DATEI löschen (sonst werden die Daten aus ALTER DATEI gezogen!):
                // The parts are listed first, as deleting while iterating the COM collection would
                // skip the next part.
                foreach (Microsoft.Office.Core.CustomXMLPart current in Settings.Instance.App.ActiveDocument.CustomXMLParts.Cast<Microsoft.Office.Core.CustomXMLPart>().ToList())
                {
                    // Only parts whose text begins with exactly this declaration are removed;
                    // parts with any other start stay in the document.
                    if (current.XML.StartsWith("<?xml version=\"1.0\" encoding=\"utf-16\"?>"))
                    {
                        current.Delete();
                    }
                }

                // Kept in a static field so SetCCMappingsForActiveDoc can add the same data to
                // the document later; the last call wins across all instances.
                xml = data;

                // zur Behandlung in Settings.Instance:
                Settings.Instance.xmlDoc = new XmlDocument();
                // The static field is set before parsing, so malformed data throws here, uncaught,
                // with the field already replaced and the old parts already deleted.
                Settings.Instance.xmlDoc.LoadXml(xml);

                return true;
            }
        }

        #endregion Read data from db-table wordxmldata:


        #region mapping

        #region private methods  

        // Chiffre auflösen:
        private static string deindexTag(string indexedTag)
        {
            // Keeps every character except what lies between a '[' and the next ']', keeping both
            // brackets: "a[3].b" gives "a[].b". An unclosed '[' drops the rest, so "a[3" gives
            // "a[".
            string retVal = "";

            if (!string.IsNullOrEmpty(indexedTag))
            {
                bool isIndex = false;
                int j = 0;
                while (j < indexedTag.Length)
                {
                    while ((j < indexedTag.Length) && (!isIndex))
                    {
                        retVal += indexedTag[j];
                        isIndex = (indexedTag[j] == '[');
                        j++;
                    }
                    // Stops on the ']' without consuming it, so the outer loop copies that ']' as
                    // the first character of the next plain run.
                    while ((j < indexedTag.Length) && (isIndex))
                    {
                        isIndex = indexedTag[j] != ']';
                        if (isIndex)
                        {
                            j++;
                        }
                    }
                }
            }

            return retVal;
        }        

        /// <summary>
        /// Uses only the text before the first '§', and returns "" when there is no '§' or it is
        /// the first character.
        /// </summary>
        private string extractConditionTag(string condition)
        {
            string retVal="";
            if (!string.IsNullOrEmpty(condition))
            {
                int i = condition.IndexOf('§');
                if (i > 0)
                {
                    retVal = condition.Substring(0, i);
                    i = retVal.IndexOf('.');
                    // With a dot past position 3 the result starts three characters before it:
                    // "xxABC.def§" gives "ABC.def". Otherwise the last three characters are kept:
                    // "ab.cdef§" gives "def".
                    if (i > 3)
                    {
                        retVal = retVal.Substring(i - 3);
                    }
                    else if (retVal.Length > 3)
                    {
                        retVal = retVal.Substring(retVal.Length - 3);
                    }
                    else
                    {
                        retVal = "";
                    }
                }

            }
            return retVal;
        }

        private static Boolean tagPasst(string conditionTag, string controlTag)
        {
            // Strings aus der TEMPLATE:        conditionTag
            // Strings aus den Content-Controls: controlTag
            Boolean retVal=false;

            if (!string.IsNullOrEmpty(conditionTag))
            {
                if (!string.IsNullOrEmpty(controlTag))
                {
                    // Compares upper-cased forms, so "abc" matches "ABC"; an empty or null side
                    // always gives false.
                    retVal = (conditionTag.ToUpper() == controlTag.ToUpper());
                }
            }
            return retVal;
        }

        private void Ausblenden(ContentControl cc)
        {
            // The loop breaks after one pass, so only the control's first paragraph is deleted.
            foreach (Paragraph p in cc.Range.Paragraphs)
            {
                p.Range.Delete(Missing.Value, Missing.Value);
                break;
            }
        }

        #endregion private methods

        /// <summary>
        /// Relies on the static XML set by ReadFieldsFromKC, and each call adds one more custom XML
        /// part to the document.
        /// </summary>
        public bool SetCCMappingsForActiveDoc()  // Bindung der Daten aus CCTGParts an Content-Controls. Der Tragschritt!
        {
            Document sDoc = Settings.Instance.App.ActiveDocument;
            Microsoft.Office.Core.CustomXMLPart mPart = null;
            XmlDocument sXML = new XmlDocument();
            try
            {
                // A null or malformed static XML makes Add or LoadXml throw, and the catch turns
                // that into a message and false before any control is touched.
                mPart = sDoc.CustomXMLParts.Add(xml, Missing.Value);
                sXML.LoadXml(xml);
            }
            catch
            {
                MessageBox.Show("Fehler beim Anbinden der XML-Datei! Es wurden keine Daten übertragen.");
                return false;
            }

            // Table XPaths are collected below in the same control order, and position n in that
            // list selects xmlTabellen[n]; the two lists only line up if both see the table
            // controls in the same order.
            List<CCTable> xmlTabellen = GetAllCCTables(sDoc, sXML);
            List<string> xmlTabellenXPaths = new List<string>();
            // für diese Dokument Doppelbindungen von einfachen feldern verhindern
            // dabei gehe ich davon aus, dass das Tabellenfeld vor dem einfachen Feld ncgt werden muss 
            // (und nicht anders herum).
            Dictionary<string, List<string>> map = new Dictionary<string, List<string>>();
            foreach (ContentControl current in sDoc.ContentControls)
            {
                // The tag is rewritten in the document itself before translation, so it stays in
                // its chiffre form even when the method fails later.
                current.Tag = WordTable.GetWordChiffre(current.Tag);            // 20130124: hier rufe ich den WordTranslator auf...

                string tag = WordTable.GetTag(current.Tag);

                // GetTag returning its input unchanged is taken to mean the translation table is
                // missing; the method then stops and reports the failure, leaving already bound
                // controls bound.
                if (tag == current.Tag)
                {
                    MessageBox.Show("Übersetzungstabelle WordCCTagTranslate wurde nicht gefunden!");
                    return false;
                }

                else
                {
                    // XPath für Felder bestimmen.
                    if (!String.IsNullOrEmpty(tag))
                    {
                        // The table part is the text before the last '['; a '[' at position 0 or
                        // none leaves it empty, which binds the field under the document root.
                        string xmlTable = "";
                        int i = tag.LastIndexOf('[');
                        if (i>0)
                        {
                            xmlTable = tag.Substring(0, i);
                        }
                        if (xmlTable.StartsWith("table("))  // leider mehrfache Datenhaltung bis zum Kollabieren.
                            xmlTable = xmlTable.Substring(xmlTable.IndexOf('.'));

                        // Controls whose tag starts with "table" are not bound; only the part
                        // after the first dot is recorded, for later fields to look up.
                        if (tag.StartsWith("table"))
                        {
                            xmlTabellenXPaths.Add(tag.Substring(tag.IndexOf('.') + 1));
                        }
                        else
                        {
                            if (tag != "void")
                            { // void-Felder brauchen keine Bindung
                                string xPath = tag;
                                i = tag.LastIndexOf(']');
                                // When the last ']' is followed by a dot, only the rest is kept:
                                // "rows[].name" gives ".name", which becomes "/name" below.
                                if (i > 0 && tag.Length > i + 1 && tag[i + 1] == '.')
                                {
                                    xPath = tag.Substring(i + 1);

                                } // die alternative Pfad-Auswertung leider wegen ungebundener Chiffre nicht haltbar.
                                xPath = xPath.Replace('.', '/');
                                if (!String.IsNullOrWhiteSpace(xmlTable))
                                {
                                    int index = xmlTabellenXPaths.Count;
                                    // Scans backward for the last earlier table XPath equal to
                                    // xmlTable; no match leaves index at -1, which fails the range
                                    // check below.
                                    while (--index >= 0 && xmlTabellenXPaths[index] != xmlTable) { ; }

                                    if (0 <= index && index < xmlTabellen.Count)
                                    {
                                        string tableXPath = xmlTabellen[index].Path;
                                        // Example: two controls with xPath "/name" under table
                                        // path T get map["/name"] = [T] then [T, T], giving
                                        // "T[1]/name" and then "T[2]/name".
                                        if (!map.ContainsKey(xPath))
                                        {
                                            map[xPath] = new List<string>();
                                        }
                                        map[xPath].Add(tableXPath);
                                        int position = map[xPath].Count(x => x == tableXPath);
                                        xPath = tableXPath + "[" + position + "]" + xPath;
                                    }
                                    else
                                    {
                                        MessageBox.Show("Fehler beim Anbinden der XML-Datei! Bei Content-Control: " + current.Title + " ("
                                            + tag + ")");
                                        return false;
                                    }
                                }
                                else
                                {
                                    // Fields outside tables hang off the root element: tag
                                    // "kunde.name" becomes "document/kunde/name".
                                    xPath = "document/" + xPath;
                                }
                                try
                                {
                                    // A failed mapping stops the loop with false; controls mapped
                                    // earlier in this call keep their mappings.
                                    current.XMLMapping.SetMapping(xPath, "", null);
                                }
                                catch
                                {
                                    MessageBox.Show("Fehler beim Anbinden der XML-Datei! Bei Content-Control: " + current.Title + " ("
                                         + tag + ")");
                                    return false;
                                }


                                // Text controls whose stored tag is empty get a single space as
                                // placeholder.
                                if (current.Type == WdContentControlType.wdContentControlText && current.Tag == string.Empty)
                                    current.SetPlaceholderText(null, null, " ");
                            }
                        }
                    }
                }
            }
            return true;
        }
        #endregion mapping

        #region get

        private string getContext(Range sRange)
        {
            // Example: tag "table(x).a.b" has ')' at 7, so the substring starts at 9 and gives
            // "a.b".
            ContentControl tblCC = getMostCloseContainingRTCC(sRange);
            if (tblCC == null)
                return string.Empty;
            // Skips the closing ')' and the character after it, giving "" when nothing follows; a
            // tag with no ')' gives up its first character.
            return tblCC.Tag.Substring(Math.Min(tblCC.Tag.IndexOf(')') + 2, tblCC.Tag.Length));
        }

        public static bool HasDocVars(Document doc)
        {
            // True whenever the document has any content control, whatever its tag.
            return doc.ContentControls.Count > 0;
        }


        private static string fieldContent2Title(string fieldContent)
        {

            string retVal = fieldContent.Trim();

            // Longer texts are cut to 61 characters plus "...", so a title is never longer than
            // 64: a 70-character text becomes 64.
            if (retVal.Length > 64)
            {
                retVal = retVal.Substring(0, 61) + "...";
            }

            return retVal;
        }


        public bool AddWordField(string fieldname, string fieldContent = "")
        {
            try
            {
                // Empty or whitespace-only content becomes a single space, which the placeholder
                // and title then use.
                if (string.IsNullOrWhiteSpace(fieldContent))
                    fieldContent = " ";
                if (string.IsNullOrEmpty(fieldContent))
                    fieldContent = "Feld: " + fieldname;
                // Names not starting with "table" get a plain-text control whose tag is the
                // chiffre form of the name.
                if (!fieldname.StartsWith("table"))   // Content-Control für normales Textfeld herstellen
                {
                    ContentControl fieldCC = Settings.Instance.App.ActiveDocument.ContentControls.Add(WdContentControlType.wdContentControlText, Missing.Value);
                    fieldCC.Title = fieldContent2Title(fieldContent);
                    fieldCC.Tag = WordTable.GetWordChiffre(fieldname);
                    fieldCC.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceExactly;
                    fieldCC.SetPlaceholderText(null, null, fieldContent);
                }
                else    // table-Felder höher verarbeiten
                {
                    int cnt = 1;
                    // Table names have the form "name#count": the part after '#' sets the column
                    // count, and a name without '#' throws here, so the catch returns false.
                    int.TryParse(fieldname.Split('#')[1], out cnt);
                    ContentControl container = Settings.Instance.App.ActiveDocument.ContentControls.Add(WdContentControlType.wdContentControlRichText, Missing.Value);
                    container.Tag = WordTable.GetWordChiffre(fieldname.Split('#')[0]);
                    container.Title = fieldContent2Title(fieldContent); // das ist der Obertitel im Content-Control
                    container.Range.ParagraphFormat.SpaceAfter = 0;
                    container.Range.ParagraphFormat.SpaceBefore = 0;
                    container.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceExactly;
                    // The table gets two rows and one column per count, placed inside the
                    // rich-text container so that the container's tag covers it.
                    Table tc = Settings.Instance.App.ActiveDocument.Tables.Add(container.Range, 2, cnt,Missing.Value,Missing.Value);
                    tc.Range.Borders.OutsideLineStyle = WdLineStyle.wdLineStyleSingle;
                    tc.Range.Borders.InsideLineStyle = WdLineStyle.wdLineStyleInset;
                    tc.Range.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceExactly;
                    // Collapses the selection to the end of the table, so the next inserted field
                    // follows it instead of replacing it.
                    Settings.Instance.App.ActiveDocument.Range(tc.Range.End, tc.Range.End).Select();
                }
                // Any exception from the steps above, including this field update, turns into
                // false.
                Settings.Instance.App.ActiveDocument.Fields.Update();
                return true;
            }
            catch { return false; }
        }

        private bool WordFieldExists(string fieldname)
        {
            return WordFieldExists(Settings.Instance.App.ActiveDocument, fieldname);
        }

        /// <summary>
        /// Returns true at the first control whose stored tag Strop.Same matches the name; tags are
        /// compared as stored, in chiffre form.
        /// </summary>
        private bool WordFieldExists(Document doc, string fieldname)
        {
            foreach (ContentControl cc in doc.ContentControls)
            {
                if (Strop.Same(cc.Tag, fieldname))
                    return true;
            }
            return false;
        }


       private static int determineIndexBase(string myTag, XmlDocument sXML)
       {
           // Ignores both arguments and always gives 1.
           return 1;
       }

       /// <summary>
       /// Returns one CCTable per control whose translated tag starts with "table", in control
       /// order, which is the order SetCCMappingsForActiveDoc relies on.
       /// </summary>
       public static List<CCTable> GetAllCCTables(Document sDoc, System.Xml.XmlDocument sXML)
        {
            List<CCTable> xmlTableList = new List<CCTable>();
            List<XMLPathWithIndices> myTableList = new List<XMLPathWithIndices>();
            // Example: the second control with a given tag has one earlier match, so its index is
            // 1 and it takes the second index chiffre if BuildTabellenIndicesChiffre returned at
            // least two.
            foreach (ContentControl findTable in sDoc.ContentControls.Cast<ContentControl>().Where(c => WordTable.GetTag(c.Tag).StartsWith("table")).ToList())
            {
                Func<XMLPathWithIndices, Boolean> pathCond = null;
                string myTag = WordTable.GetTag(findTable.Tag);
                string myXmlTableIndexChiffre = "";
                    // bestimme Definition der Xml-table-Hierarchien:
                List<string> vSubTableIndicesChiffren = XMLTabellenTagFinder.BuildTabellenIndicesChiffre(sXML, myTag);
                // Ziel ist Auffinden im Dokument der darin vorhandenen wordml-Tabellen.
                int myTableIndex =myTableList.Where(tp => tp.OriginPath == myTag).Count();
                if (vSubTableIndicesChiffren.Count > myTableIndex)
                {
                    myXmlTableIndexChiffre = vSubTableIndicesChiffren[myTableIndex];
                } // nur wenn es eine Tabelle gibt, soll die Suche beginnen...
                XMLPathWithIndices testPath;
                // The predicate is stored while testing so the next line can reuse it to take the
                // first earlier path with the same origin.
                if (myTableList.Where(pathCond = tp => tp.OriginPath == myTag).Count() > 0)
                {
                    testPath = myTableList.Where(pathCond).First();
                    testPath.Next();
                    if (!String.IsNullOrWhiteSpace(myXmlTableIndexChiffre))
                    {
                        testPath.SetIndices(myXmlTableIndexChiffre);
                    }
                    myTableList.Add(testPath);
                } // es gibt mehrere Tabellen mit gleichem Datenbezug
                else
                {
                    // The first control for a path starts a new XMLPathWithIndices, with '.' as
                    // separator and both numeric arguments at 1.
                    testPath = new XMLPathWithIndices(myTag, '.', sXML, 1, 1);
                    if (!String.IsNullOrWhiteSpace(myXmlTableIndexChiffre))
                    {
                        testPath.SetIndices(myXmlTableIndexChiffre);
                    }
                    myTableList.Add(testPath);
                } // es gibt genau eine Tabelle zu diesem Pfad

                // Each table control gets its own CCTable entry, even when the path object comes
                // from an earlier control.
                xmlTableList.Add(new CCTable(sDoc, testPath));
            }
            return xmlTableList;
        }

        /// <summary>
        /// Searches every story and its linked story ranges for rich-text controls whose range
        /// contains sRange, returning null when none does.
        /// </summary>
        public static ContentControl getLeastCloseContainingRTCC(Range sRange)
        {
            ContentControl findTable=null;
            foreach (Range r in Settings.Instance.App.ActiveDocument.StoryRanges)
            {
                Range r1;
                for (r1 = r; r1 != null;  r1 = r1.NextStoryRange)
                {
                    foreach (ContentControl tableCC in r1.ContentControls)
                    {
                        if (sRange.InRange(tableCC.Range)
                      && tableCC.Type == WdContentControlType.wdContentControlRichText) // f. gruppierte Tabellen
                       {
                            if (findTable == null) findTable = tableCC;
                            else
                            {
                               // Keeps the wider control: the new one replaces the current pick
                               // when the pick lies inside it, so the outermost container wins.
                               if( findTable.Range.InRange(tableCC.Range)) findTable = tableCC;
                            }
                        } 
                    }
                }
            }
            return findTable;
        }

        /// <summary>
        /// Same search as getLeastCloseContainingRTCC, but it keeps the innermost container of the
        /// range.
        /// </summary>
        public static ContentControl getMostCloseContainingRTCC(Range sRange)
        {
            ContentControl findTable = null;
            foreach (Range r in Settings.Instance.App.ActiveDocument.StoryRanges)
            {
                Range r1;
                for (r1 = r; r1 != null; r1 = r1.NextStoryRange)
                {
                    foreach (ContentControl tableCC in r1.ContentControls)
                    {
                        if (sRange.InRange(tableCC.Range)
                      && tableCC.Type == WdContentControlType.wdContentControlRichText) // f. gruppierte Tabellen
                        {
                            if (findTable == null) findTable = tableCC;
                            else
                            {
                                // The new control replaces the pick only when it lies inside the
                                // current pick, so nested table containers resolve to the closest
                                // one.
                                if (tableCC.Range.InRange(findTable.Range)) findTable = tableCC;
                            }
                        }
                    }
                }
            }
            return findTable;
        }

        #endregion get 
    }
}
