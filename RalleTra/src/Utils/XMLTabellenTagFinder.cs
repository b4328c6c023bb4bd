/*
 * Finds which repeated table elements of an XML node contain a dotted tag path, where a part
 * ending in "[]" marks the repeated element, as in table.rows.row[].cell. The path up to the first
 * such part becomes an XPath for the tables, and the rest becomes the tag of a child finder built
 * for each table node, so deeper "[]" parts recurse. The matching tables come back as one-based
 * index strings joined by "|", such as "3|2". The split tag and the dictionaries are cached and
 * cleared when the tag changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace RalleTra.Utils
{
    public class XMLTabellenTagFinder
    {
        #region Klassenkonstanten

        private const string TAG_TABLE = "table";
        private const string TAG_DOCUMENT = "document";

        #endregion Klassenkonstanten

        #region Member

        private XmlNode dokument;
        private string tabellenTag;

        #endregion Member

        #region Properties

        public XmlNode Dokument
        {
            get
            {
                return dokument;
            }
            set
            {
                dokument = value;
            }
        }
        public string TabellenTag {
            get
            {
                return tabellenTag;
            }
            set
            {
				// Clearing the caches on a new tag keeps split parts, matches and index strings of
				// the old tag from being returned.
				if (tabellenTag != value)
				{
					zerlegterTag = null;
					IndicesChiffre = null;
					IndicesDict = null;
				}
                tabellenTag = value;
            }
        }

        #endregion Properties
        #region Methoden
		#region privat

        /// <summary>
        /// Instances come only from BuildTabellenIndicesChiffre and from IndicesDict for child
        /// finders.
        /// </summary>
        private XMLTabellenTagFinder() { }

		#endregion privat
		#endregion Methoden


        #region Abgeleitete Properties

        private List<string> zerlegterTag = null;
        private string tabellenSuchXPath = "";
        private string tagSuchXPath = "";
        private string restTag;
        /// <summary>
        /// The path, rest and flag fields are overwritten on every read of their properties and
        /// hold no state between reads.
        /// </summary>
        private bool tagGefunden = false;
        private Dictionary<int, XMLTabellenTagFinder> indicesDict = null;
        private List<string> indicesChiffre = null;

        /// <summary>
        /// Wandelt Den XML-Tag String in eine, durch Punkte getrennte Liste um.
        /// </summary>
        public List<string> ZerlegterTag
        {
            get
            {
                if (zerlegterTag == null)
                {
                    // Split once per tag and cached; an empty tag still gives one empty part.
                    zerlegterTag = TabellenTag.Split('.').ToList();
                }

                return zerlegterTag;
            }
            set
            {
                zerlegterTag = value;
            }
        }

        /// <summary>
        /// Baut den XPath-Ausdruck für die Suche nach den Tabellen auf
        /// </summary>
        public string TabellenSuchXPath
        {
            get
            {
                tabellenSuchXPath = "";
                if (ZerlegterTag.Count > 0)
                {
                    int indexZerlegterTag = 0;
                    // A leading part starting with "table" stands for the root element "document"
                    // and is not added as a step, unless it is itself the repeated part ("table[]").
                    if (ZerlegterTag[0].StartsWith(TAG_TABLE) && !ZerlegterTag[0].Contains("[]"))
                    {
                        tabellenSuchXPath = TAG_DOCUMENT; // erster index von ZerlegtenTag kann auch "Table..." enthalten
                        indexZerlegterTag++;
                    }
                    while (indexZerlegterTag < ZerlegterTag.Count && !ZerlegterTag[indexZerlegterTag].Contains("[]"))
                    {
                        tabellenSuchXPath = tabellenSuchXPath + "/" + ZerlegterTag[indexZerlegterTag];
                        indexZerlegterTag++;
                    }
                    // bei ungerader Anzahl = Suchbaum über XPath
                    if (indexZerlegterTag < ZerlegterTag.Count && ZerlegterTag[indexZerlegterTag].Contains("[]"))
                    {
                        tabellenSuchXPath = tabellenSuchXPath + "/" + ZerlegterTag[indexZerlegterTag].Substring(0, ZerlegterTag[indexZerlegterTag].IndexOf("["));
                        // Wenn jetzt "table[]" als erster Tag kam ist der doppelte slash für den XPath-Ausdruck falsch
                        if (tabellenSuchXPath.StartsWith("/"))
                        {
                            tabellenSuchXPath = tabellenSuchXPath.Substring(1);
                        }
                    }
                    else
                    {
                        // Without a "[]" part there are no repeated tables, so the empty result
                        // makes IndicesDict search nothing.
                        tabellenSuchXPath = ""; // Suchbaum ist ungerade
                    }
                }
                return tabellenSuchXPath;
            }

        }
        public string TagSuchXPath
        {

            get
            {
                // Mirrors TabellenSuchXPath for tags without a "[]" part: table.x.y gives
                // document/x/y and x.y gives x/y.
                tagSuchXPath = "";
                if (ZerlegterTag.Count > 0)
                {
                    int indexZerlegterTag = 0;
                    if (ZerlegterTag[0].StartsWith(TAG_TABLE) && !ZerlegterTag[0].Contains("[]"))
                    {
                        tagSuchXPath = TAG_DOCUMENT; // erster index von ZerlegtenTag kann auch "Table..." enthalten
                        indexZerlegterTag++;
                    }
                    while (indexZerlegterTag < ZerlegterTag.Count && !ZerlegterTag[indexZerlegterTag].Contains("[]"))
                    {
                        tagSuchXPath = tagSuchXPath + "/" + ZerlegterTag[indexZerlegterTag];
                        indexZerlegterTag++;
                    }
                    // bei ungerader Anzahl = Suchbaum über XPath
                    if (indexZerlegterTag < ZerlegterTag.Count && ZerlegterTag[indexZerlegterTag].Contains("[]"))
                    {
                        // A tag with a "[]" part is never searched directly; TagGefunden then
                        // depends only on the child finders.
                        tagSuchXPath = ""; // Suchbaum ist ungerade
                    }
                    else
                    {
                        // Wenn jetzt "table[]" als erster Tag kam ist der doppelte slash für den XPath-Ausdruck falsch
                        if (tagSuchXPath.StartsWith("/"))
                        {
                            tagSuchXPath = tagSuchXPath.Substring(1);
                        }
                    }
                }
                return tagSuchXPath;
            }
        }

        public string RestTag
        {
            get
            {
                // Only the first "[]." splits: row[].cell.c[].d leaves cell.c[].d for the child
                // finder, which splits again; a tag ending in "[]" leaves nothing.
                restTag = "";
                // "suche" Trennstelle
                if (TabellenTag.Contains("[]."))
                {
                    int indexTrennstelle = TabellenTag.IndexOf("[].");
                    restTag = TabellenTag.Substring(indexTrennstelle + 3);
                }
                return restTag;
            }
        }
        /// <summary>
        /// Prüft, ob in einem Dokument ein Tag vorhanden ist
        /// </summary>
        public bool TagGefunden
        {
            get
            {
                tagGefunden = false;
                if (!string.IsNullOrEmpty(TagSuchXPath))
                {
                    // The XPath is evaluated relative to Dokument, which is the whole document at
                    // the top and one table node in a child finder.
                    XmlNodeList list = Dokument.SelectNodes(TagSuchXPath);
                    tagGefunden = list != null && list.Count > 0;
                }
                // falls Rest-Tag vorhanden
                if (!string.IsNullOrWhiteSpace(RestTag))
                {
                    if (IndicesDict != null)
                    {
                        foreach (KeyValuePair<int, XMLTabellenTagFinder> pair in IndicesDict)
                        {
                            // IndicesDict stores only finders that found their tag, so any entry
                            // there makes the result true.
                            tagGefunden |= pair.Value != null && pair.Value.TagGefunden;
                        }
                    }
                }
                return tagGefunden;
            }
        }
        /// <summary>
        /// Stellt die Indeces als Dicitionary bereit, bei denen Rest-Tag vorhanden ist.
        /// </summary>
        public Dictionary<int, XMLTabellenTagFinder> IndicesDict
        {
            get
            {
                // An empty dictionary is not kept as a cache, so a tag with no matches runs the
                // search again on every read.
                if (indicesDict == null || indicesDict.Count == 0)
                {
                    indicesDict = new Dictionary<int, XMLTabellenTagFinder>();
                    if (!string.IsNullOrWhiteSpace( TabellenSuchXPath))
                    {
                        // Tables are selected with TabellenSuchXPath, for example every row under
                        // document/rows.
                        XmlNodeList tabellen = Dokument.SelectNodes(TabellenSuchXPath);
                        if (tabellen != null && tabellen.Count > 0)
                        {
                            for(int index = 0; index < tabellen.Count; index++)
                            {
                                XmlNode tabelle = tabellen[index];
                                // Each table node gets its own finder on the rest tag, keyed by
                                // its zero-based position among all selected tables, so gaps in
                                // the keys mark tables without the tag.
                                XMLTabellenTagFinder finder = new XMLTabellenTagFinder();
                                finder.Dokument = tabelle;
                                finder.TabellenTag = RestTag;
								if (finder.TagGefunden)
								{
									indicesDict.Add(index, finder);
								}
                            }
                        }
                    }
                }
                return indicesDict;
            }
            set
            {
                indicesDict = value;
            }
        }
        public List<string> IndicesChiffre
        {
            get
            {
                // Same rule as IndicesDict: an empty list is rebuilt on each read.
                if (indicesChiffre == null || indicesChiffre.Count == 0)
                {
                    indicesChiffre = new List<string>();
					if (IndicesDict != null)
					{
						string tabellenIndex;
						foreach (KeyValuePair<int, XMLTabellenTagFinder> pair in IndicesDict)
						{
							// Keys are shifted to one-based numbers; with matches in tables 0 and
							// 2, and in table 2 only in its second inner row, the list is "1" and
							// "3|2".
							tabellenIndex = (pair.Key + 1).ToString();
							if (pair.Value != null && pair.Value.IndicesChiffre != null && pair.Value.IndicesChiffre.Count > 0)
							{
								foreach (string item in pair.Value.IndicesChiffre)
								{
									indicesChiffre.Add(tabellenIndex + "|" + item);
								}
							}
							else
							{
								// A child with no deeper "[]" part has an empty list, so the table
								// number stands alone.
								indicesChiffre.Add(tabellenIndex);
							}
						}
					}
                }
                return indicesChiffre;
            }
            set
            {
                indicesChiffre = value;
            }
        }
        #endregion Abgeleitete Properties

        public static List<string> BuildTabellenIndicesChiffre(XmlNode dokument, string tabellenTag)
        {
			// IndicesChiffre is set to null after the tag so the first read builds the list from
			// this document and tag.
			return new XMLTabellenTagFinder() { Dokument = dokument, TabellenTag = tabellenTag , IndicesChiffre = null}.IndicesChiffre;
        }

    }
}
