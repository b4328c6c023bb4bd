/*
 * Maps dotted data paths between readable tag names and three-character codes, and uses those
 * paths to fill and filter Word table rows from XML data. The static half loads tag/code pairs
 * from the WordCCTagTranslate database table once, translates whole paths segment by segment, and
 * caches each answer. Any tag name that has no code yet gets the next free code, which is stored
 * both in memory and in the database. The instance half wraps one Word table: it reads hide and
 * prototype conditions, clones prototype rows once per matching XML node, and renumbers their
 * content controls.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Data;
using System.Collections.Generic;
using DocumentFormat.OpenXml.Wordprocessing;


using RalleTra.Utils.DB;

namespace RalleTra.Utils
{
    public class WordTable
    {
        /// <summary>
        /// Set whenever a new tag/code pair is written to the database, and cleared only by
        /// ResetAddingFlag, so callers can tell whether the shared table grew in between.
        /// </summary>
        static bool translationsAdded = false;
        public static bool TranslationsAdded { get { return translationsAdded; } }

        static DataTable translationTable;
        static DataTable TranslationTable
        {
            get
            {
                if (translationTable == null)
                {
                    // The query runs once per process; later pairs created by addTranslation go
                    // into the dictionaries and the database, but not into this DataTable.
                    translationTable = RalleTra.Utils.DB.QueryTools.GetDataTable("SELECT Tag, Kuerzel FROM WordCCTagTranslate");
                }
                return translationTable;
            }
        }

        public static bool TranslationTableLoaded { get { return translationTable != null; } }

        /// <summary>
        /// tagToChiffre and chiffreToTag are inverse lookups built from the database. The other two
        /// cache finished results of GetTag and GetWordChiffre, keyed by the exact input string.
        /// </summary>
        static SortedDictionary<string, string> tagToChiffre, chiffreToTag, chiffreTranslations, tagTranslations;
        static SortedDictionary<string, string> ChiffreTranslations
        {
            get
            {
                if (chiffreTranslations == null) chiffreTranslations = new SortedDictionary<string, string>();
                return chiffreTranslations;
            }
        }
        static SortedDictionary<string, string> TagTranslations
        {
            get
            {
                if (tagTranslations == null) tagTranslations = new SortedDictionary<string, string>();
                return tagTranslations;
            }
        }
        static SortedDictionary<string, string> TagToChiffre
        {
            get
            {
                if (tagToChiffre == null) createTranslationDictionaries();
                return tagToChiffre;
            }
        }
        static SortedDictionary<string, string> ChiffreToTag
        {
            get
            {
                if (chiffreToTag == null) createTranslationDictionaries();
                return chiffreToTag;
            }
        }

        private static void createTranslationDictionaries()
        {
            tagToChiffre = new SortedDictionary<string, string>();
            chiffreToTag = new SortedDictionary<string, string>();
            string tag, chiffre;
            foreach (DataRow dr in TranslationTable.Rows)
            {
                tag = dr["Tag"].ToString();
                chiffre = dr["Kuerzel"].ToString();
                // A row whose tag or code already appeared is skipped, so both dictionaries stay
                // one-to-one and keep the same count, which addTranslation relies on.
                if (!tagToChiffre.ContainsKey(tag) && !chiffreToTag.ContainsKey(chiffre))
                {
                    tagToChiffre.Add(tag, chiffre);
                    chiffreToTag.Add(chiffre, tag);
                }
            }
        }

        /// <summary>
        /// These lists are filled in parallel by subdivideString, one entry per dotted segment, and
        /// read by translate straight afterwards. Each new call overwrites them, so they are valid
        /// only until the next split.
        /// </summary>
        static List<string> parts;
        static List<bool> indicated;
        static List<bool> parameterholding;
        static List<string> indices;
        static List<string> parameter;
        static string tail;

        /// <summary>
        /// Splits a path such as "A.B[3].C(2)|5" into the tail "5" and the parts A, B and C. For
        /// these, indicated is false, true, false and indices is "", "3", "". The parameter list is
        /// "", "", "2".
        /// </summary>
        private static void subdivideString(string sString)
        {
            if (sString.Contains('|'))
            {
                // Only the text between the first and second '|' is kept as the tail.
                tail = sString.Split('|')[1];
                sString = sString.Split('|')[0];
            }
            else tail = string.Empty;

            List<string> liste = sString.Split('.').ToList();
            parts = new List<string>();
            indicated = new List<bool>();
            parameterholding = new List<bool>();
            indices = new List<string>();
            parameter = new List<string>();
            string s2;
            int holding;

            foreach (string sPart in liste)
            {
                s2 = sPart;
                if (sPart.Contains('('))
                {
                    parameterholding.Add(true);
                    try
                    {
                        // If the parentheses do not hold an integer, the parse throws. The segment
                        // then keeps an empty parameter but is still marked as holding one.
                        holding = int.Parse(s2.Substring(s2.IndexOf('(') + 1, s2.IndexOf(')') - s2.IndexOf('(') - 1));
                        parameter.Add(holding.ToString());
                    }
                    catch
                    {
                        parameter.Add(string.Empty);
                    }
                    s2 = s2.Substring(0, s2.IndexOf('('));
                }
                else
                {
                    parameterholding.Add(false);
                    parameter.Add(string.Empty);
                }

                if (sPart.Contains('['))
                {
                    indicated.Add(true);
                    try
                    {
                        // An empty pair "[]" keeps the segment marked as indexed but records no
                        // number, so the rebuilt path writes "[]" again.
                        if (s2.IndexOf(']') - s2.IndexOf('[') < 2) indices.Add(string.Empty);
                        else
                        {
                            holding = int.Parse(s2.Substring(s2.IndexOf('[') + 1, s2.IndexOf(']') - s2.IndexOf('[') - 1));
                            indices.Add(holding.ToString());
                        }
                    }
                    catch
                    {
                        indices.Add(string.Empty);
                    }
                    s2 = s2.Substring(0, s2.IndexOf('['));
                }
                else
                {
                    indicated.Add(false);
                    indices.Add(string.Empty);
                }
                parts.Add(s2);
            }
        }


        /// <summary>
        /// Translates each segment of the path through the given dictionary and rebuilds it with
        /// its index or parameter, joining the segments with dots and putting the tail back after
        /// '|'. A segment missing from the dictionary is kept as it stands.
        /// </summary>
        private static string translate(string sString, SortedDictionary<string, string> sDictionary)
        {
            if (string.IsNullOrEmpty(sString)) return string.Empty;

            subdivideString(sString);

            string result = string.Empty;
            string part;
            for (int i = 0; i < parts.Count; i++)
            {
                part = parts[i];
                if (sDictionary.ContainsKey(part))
                {
                    part = sDictionary[part];
                }
                else
                {
                    // A segment that is not already shaped like a code is treated as a new tag and
                    // given a code. With TagToChiffre that code is used right away. With
                    // ChiffreToTag the lookup below misses, so the tag name stays.
                    if (!isKuerzel(part))
                    {
                        addTranslation(part);
                        if (sDictionary.ContainsKey(part))
                        {
                            part = sDictionary[part];
                        }
                    }
                }
                // A segment with both an index and a parameter keeps only the index.
                if (indicated[i]) part += "[" + indices[i] + "]";
                else if (parameterholding[i]) part += "(" + parameter[i] + ")";
                result += part + ".";
            }

            if (!string.IsNullOrEmpty(tail)) return result.Substring(0, result.Length - 1) + "|" + tail;
            else return result.Substring(0, result.Length - 1);
        }

        public static void ResetAddingFlag()
        {
            translationsAdded = false;
        }

        /// <summary>
        /// Turns codes in a path into tag names. The first answer for each input string is cached
        /// and returned unchanged on later calls.
        /// </summary>
        public static string GetTag(string sTagOrChiffre)
        {
            if (string.IsNullOrEmpty(sTagOrChiffre)) return string.Empty;
            else if (ChiffreTranslations.ContainsKey(sTagOrChiffre)) return ChiffreTranslations[sTagOrChiffre];
            else
            {
                string result = translate(sTagOrChiffre, ChiffreToTag);
                ChiffreTranslations.Add(sTagOrChiffre, result);
                return result;
            }
        }

        /// <summary>
        /// The reverse of GetTag: turns tag names in a path into codes, creating codes for unknown
        /// tags, with its own per-input cache.
        /// </summary>
        public static string GetWordChiffre(string sTagOrChiffre)
        {
            string kuerzel = "";
            if (string.IsNullOrEmpty(sTagOrChiffre)) return string.Empty;
            else if (TagTranslations.ContainsKey(sTagOrChiffre))
            {
                kuerzel = TagTranslations[sTagOrChiffre];
                return kuerzel;
            }
            else
            {
                kuerzel = translate(sTagOrChiffre, TagToChiffre);

                TagTranslations.Add(sTagOrChiffre, kuerzel);
                return kuerzel;
            }
        }

        private static void addTranslation(string sTag)
        {
            if (TagToChiffre.ContainsKey(sTag)) return;

            // Chiffres are taken in the sorted key order, so the last key is treated as the
            // highest; this depends on chiffreToTag and tagToChiffre holding the same number of
            // entries. An empty table starts the codes at 100, the first of three digits.
            string highestChiffre = TagToChiffre.Count > 0 ? ChiffreToTag.Keys.ToList()[TagToChiffre.Count - 1] : "99";
            int highestNumber = 0;
            try
            {
                highestNumber = int.Parse(highestChiffre);
            }
            catch
            {
                // A code that is not a number is read as a letter for the hundreds plus two
                // digits, with 'A' worth 10. For example, "A05" gives 10*100+5 = 1005.
                highestNumber = (((byte)highestChiffre[0] - 55) * 100) + int.Parse(highestChiffre.Substring(1));
            }
            highestNumber = highestNumber + 1;
            string result = highestNumber.ToString();
            char c1;
            // From 1000 upward the hundreds are written as a letter again. For example, 1000
            // becomes "A00" and 1006 becomes "A06", so codes stay three characters long.
            if (highestNumber > 999)
            {
                c1 = (char)((highestNumber - (highestNumber % 100)) / 100 + 55);
                result = c1 + result[2].ToString() + result[3].ToString();
            }

            TagToChiffre.Add(sTag, result);
            ChiffreToTag.Add(result, sTag);
            // The new pair is written to the database at once, so other runs loading
            // WordCCTagTranslate will see it.
            QueryTools.ExecSQL("INSERT INTO WordCCTagTranslate (Tag, Kuerzel) VALUES (" + Strop.AQS(sTag) + ", " + Strop.AQS(result) + ")");
            translationsAdded = true;
        }

        /// <summary>
        /// True only for exactly three characters, each a digit or an uppercase letter, such as
        /// "107" or "A06".
        /// </summary>
        private static bool isKuerzel(string sString)
        {
            if (sString.Length != 3) return false;

            foreach (char c1 in sString)
            {
                if (!char.IsDigit(c1) && (!char.IsLetter(c1) || !char.IsUpper(c1)))
                {
                    return false;
                }
            }
            return true;
        }




        Table wordTable;
        /// <summary>
        /// Conditions whose Kontext says the whole table is hidden; AlterTable checks them.
        /// </summary>
        public List<Condition> TableConditions
        {
            get
            {
                return Conditions.Where(cond => cond.Kontext == Condition.Kontexts.TabelleAusblenden).ToList();
            }
        }

        public List<Condition> RowConditions
        {
            get
            {
                return Conditions.Where(cond => cond.Kontext == Condition.Kontexts.ZeileAusblenden).ToList();
            }
        }

        /// <summary>
        /// Every condition, of whatever Kontext, is a candidate when AlterTableRow chooses a
        /// prototype row.
        /// </summary>
        public List<Condition> PrototypeConditions
        {
            get
            {
                return Conditions.ToList();
            }
        }
        public List<Condition> Conditions;

        /// <summary>
        /// Holds the tag in tag-name form, because both constructors pass their argument through
        /// GetTag, and it may include a '|' tail.
        /// </summary>
        string tag;
        public string TagWithTail
        {
            get { return tag; }
        }
        public string TagWithoutTail
        {
            get { if (!tag.Contains('|')) return tag; else return tag.Split('|')[0]; }
        }

        /// <summary>
        /// Returns null if there is no tail, or if the tail is not a number from 0 to 255.
        /// </summary>
        public byte? TableNumber
        {
            get
            {
                try
                {
                    return byte.Parse(tag.Split('|')[1]);
                }
                catch
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// Fills the first empty "[]" with the row number. For example, "X.Y[].Z" with 3 gives
        /// "X.Y[3].Z". Later "[]" pairs and tags without one are left as they are.
        /// </summary>
        private static string setIndexInTagValue(string tagValue, int zeilenIndex)
        {
            string returnTag = tagValue;
            int pos = tagValue.IndexOf("[]");
            if (pos >= 0)
            {
                returnTag = tagValue.Substring(0, pos + 1);
                returnTag += zeilenIndex.ToString();
                returnTag += tagValue.Substring(pos + 1);
            }
            return returnTag;
        }

        /// <summary>
        /// The number of leading table rows kept as headers. The rows after them are treated as
        /// prototypes.
        /// </summary>
        public byte HeaderRows;
        /// <summary>
        /// Adds one cloned prototype row for each XML node matched by the tag path within the given
        /// outer indices, and returns the number of rows added. Data nodes hidden by a row
        /// condition are deleted from sXMLDoc, and the prototype rows are removed from the table at
        /// the end. sUsedIDs is read and extended so that no content control id is used twice.
        /// </summary>
        public int AlterTableRow(XmlDocument sXMLDoc, string sXMLPathIndicesChiffre, List<int> sUsedIDs)
        {
            int addedRows = 0;

            XMLPathWithIndices pathInTemplate = new XMLPathWithIndices(TagWithoutTail, '.', sXMLDoc);
            pathInTemplate.SetIndices(sXMLPathIndicesChiffre);

            List<TableRow> prototypes = wordTable.Elements<TableRow>().ToList();
            // Header rows are dropped only from this list, not from the table, so they stay in
            // place.
            for (int i = 0; i < HeaderRows; i++) prototypes.RemoveAt(0);

            List<XmlNode> dataNodesCondition = new List<XmlNode>();

            int kopierzaehler = 0;

            // The XPath is lower-cased before it is run, so it matches only lower-case element
            // names.
            XmlNodeList liste = sXMLDoc.SelectNodes(pathInTemplate.CurrentXPath.ToLower());

            bool rowNecessary;
            XMLPathWithIndices aktuell;
            string sXMLPathIndices;
            foreach (XmlNode node in liste)
            {
                // This 1-based counter is added after the outer indices, for example "2|3", to
                // point condition paths at the same repetition as the current node.
                kopierzaehler++;
                rowNecessary = true;

                foreach (var rCon in RowConditions)
                {
                    aktuell = new XMLPathWithIndices(rCon.Parameter, '.', sXMLDoc, false);
                    sXMLPathIndices = kopierzaehler.ToString();
                    if (!string.IsNullOrWhiteSpace(pathInTemplate.CurrentIndicesChiffre))
                    {
                        sXMLPathIndices = pathInTemplate.CurrentIndicesChiffre + "|" + sXMLPathIndices;
                    }
                    aktuell.SetIndices(sXMLPathIndices);
                    XmlNode node2 = sXMLDoc.SelectSingleNode(aktuell.CurrentXPath);
                    // A condition path with no matching node is ignored, as in AlterTable. Any
                    // single row condition that is hit hides the row.
                    string value2 = node2?.InnerText;
                    if (rCon.ValueHitsCondition(value2)) rowNecessary = false;
                }


                if (rowNecessary)
                {
                    int prototypeNumber = 0;

                    // With a single prototype no condition is evaluated. Otherwise the first
                    // condition that is hit decides, and prototype 0 is the default.
                    if (prototypes.Count > 1)
                    {
                        foreach (var pCon in PrototypeConditions)
                        {
                            aktuell = new XMLPathWithIndices(pCon.Parameter, '.', sXMLDoc, false);
                            sXMLPathIndices = kopierzaehler.ToString();
                            if (!string.IsNullOrWhiteSpace(pathInTemplate.CurrentIndicesChiffre))
                            {
                                sXMLPathIndices = pathInTemplate.CurrentIndicesChiffre + "|" + sXMLPathIndices;
                            }
                            aktuell.SetIndices(sXMLPathIndices);
                            if (pCon.ValueHitsCondition(sXMLDoc.SelectSingleNode(aktuell.CurrentXPath)?.InnerText))
                            {
                                prototypeNumber = pCon.PrototypNummer;
                                break;
                            }
                        }
                    }

                    // A PrototypNummer outside the prototype list adds no row for this node.
                    if (0 <= prototypeNumber && prototypeNumber < prototypes.Count)
                    {
                        var newRow = (TableRow)prototypes[prototypeNumber].CloneNode(true);

                        foreach (SdtElement sdt in newRow.Descendants<SdtElement>())
                        {
                            string okTag = "";
                            // A new id is taken from nine characters of a unique id string and
                            // drawn again until it is not in sUsedIDs.
                            int key = int.Parse(Strop.GetUniqueID().Substring(10, 9));
                            while (sUsedIDs.Contains(key)) key = int.Parse(Strop.GetUniqueID().Substring(10, 9));
                            sdt.GetFirstChild<SdtProperties>().GetFirstChild<SdtId>().Val = key;

                            Tag seTag = sdt.GetFirstChild<SdtProperties>().GetFirstChild<Tag>();
                            okTag = seTag.Val.Value;
                            // Rows are numbered by addedRows rather than by the node counter.
                            // Hidden nodes are deleted below, so each row number still matches the
                            // position of its data node among the ones that remain.
                            sdt.GetFirstChild<SdtProperties>().GetFirstChild<Tag>().Val.Value = setIndexInTagValue(okTag, addedRows + 1);

                            sUsedIDs.Add(key);
                        }
                        wordTable.AppendChild(newRow);
                        addedRows++;
                    }
                }
                else
                {
                    dataNodesCondition.Add(node);
                }
            }

            // Deletion waits until the loop ends, so the node list being iterated is not changed
            // while it is read.
            for (int i = dataNodesCondition.Count - 1; i >= 0; i--) dataNodesCondition[i].ParentNode.RemoveChild(dataNodesCondition[i]);
            foreach (TableRow row in prototypes) wordTable.RemoveChild(row);

            return addedRows;
        }

        /// <summary>
        /// Returns true as soon as one table condition is hit by the text of its node. Conditions
        /// whose path matches nothing are skipped, and false means the table stays.
        /// </summary>
        public bool AlterTable(XmlDocument sXMLDoc, string sXMLPathIndicesChiffre)
        {
            foreach (Condition con in TableConditions)
            {
                XMLPathWithIndices aktuell = new XMLPathWithIndices(con.Parameter, '.', sXMLDoc, false);
                aktuell.SetIndices(sXMLPathIndicesChiffre);
                if (sXMLDoc.SelectSingleNode(aktuell.CurrentXPath) != null)
                {
                    if (con.ValueHitsCondition(sXMLDoc.SelectSingleNode(aktuell.CurrentXPath).InnerText)) 
                    {
                        return true;
                    }
                }
            }
            return false;
        }



        /// <summary>
        /// Reads the conditions from the document variable whose XML contains the table's code
        /// path. That variable's value holds several conditions split by '#'.
        /// </summary>
        public WordTable(string sTag, Table sTabelle, DocumentVariables sDocVars)
        {
            tag = GetTag(sTag);
            wordTable = sTabelle;
            HeaderRows = 1;
            Conditions = new List<Condition>();
            if (sDocVars != null)
            {
                // An exception at any step is swallowed, leaving Conditions with whatever was
                // added before it.
                try
                {
                    string docvar = "";
                    string result = "";
                    // Converts the tag back to code form and empties every numbered index. For
                    // example, "A01.B02[3]" becomes "A01.B02[]", so the variable name fits every
                    // repetition.
                    string word_tbl_name = GetWordChiffre(tag);
                    if (word_tbl_name.Contains("["))
                    {
                        int beg= word_tbl_name.IndexOf("[");
                        // The loop stops at a '[' in the first position, because beg must be at
                        // least 1.
                        while (beg >= 1 )
                        {
                            if (word_tbl_name.IndexOf("]", beg) - word_tbl_name.IndexOf("[", beg)>= 2)
                            {
                                word_tbl_name = word_tbl_name.Remove(word_tbl_name.IndexOf("[",beg)+1, word_tbl_name.IndexOf("]",beg) - word_tbl_name.IndexOf("[",beg)-1 );
                            }
                            beg = word_tbl_name.IndexOf("[", beg + 1);
                        }
                    }
                    for (int i = 0; i <= sDocVars.ChildElements.Count() - 1; i++)
                    {
                        docvar = sDocVars.ChildElements[i].OuterXml;
                        if ( docvar.Contains(word_tbl_name))
                        {
                            // Cuts the value out of the serialized element, from after `w:val="`
                            // to two characters before "xmlns:w=". This depends on the value
                            // attribute being written before the namespace declaration.
                            result = docvar.Substring(docvar.IndexOf("w:val=") + 7, docvar.IndexOf("xmlns:w=") - docvar.IndexOf("w:val=") - 9);
                            break;
                        }
                        result = "";
                    }
                    if (result != "")
                    {
                        List<string> temp = result.Split('#').ToList();
                        foreach (string bed in temp)
                        {
                            Conditions.Add(new Condition(bed));
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Uses the given list itself as Conditions, so changes made to it by the caller affect
        /// this table too. Null gives an empty list.
        /// </summary>
        public WordTable(string sTag, Table sTabelle, List<Condition> sConditions = null)
        {
            tag = GetTag(sTag);
            wordTable = sTabelle;
            HeaderRows = 1;
            if (sConditions != null) Conditions = sConditions;
            else Conditions = new List<Condition>();
        }
    }
}
