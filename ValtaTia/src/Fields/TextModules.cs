using RalleTra.Utils.DB;
using RalleTra.Utils;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Core;
using ValtaTia.Utils;

namespace ValtaTia.Fields
{
    /// <summary>
    /// Static helpers for text-block documents: marking and recognising them through the built-in
    /// Subject property, and storing them as files in the text-block folder with a matching row in
    /// textbausteine.
    /// </summary>
    public class TextModules
    {
        /// <summary>
        /// Falls ein Dokument geöffnet ist, liefert diese Funktion das aktuelle Dokument zurück.
        /// </summary>
        public static Document CurrentWindow
        {
            get
            {
                return Settings.Instance.App.ActiveDocument;
            }
        }

        /// <summary>
        /// Test, ob der Textbausteinmodus aktiv ist.
        /// </summary>
        /// <returns></returns>
        public static bool IsTextModuleActive()
        {
            return Settings.Instance.App.ActiveDocument == CurrentWindow;
        }

        private static string TEXTBAUSTEINPROPERTY = "Subject";
        private static string TEXTBAUSTEINPROPERTYCONTENT = "BelsaviaControl";

        /// <summary>
        /// Test, ob dieses Dokument als Textbausteindokument markiert ist
        /// 
        /// markierung ist die Eigenschaft "Subject", enthaelt den Wert BelsaviaControl
        /// 
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static bool IsTextModuleDocument(Document doc)
        {
            // Any failure while reading the properties makes the document count as unmarked, so
            // this never throws.
            try
            {
                foreach (dynamic _property in doc.BuiltInDocumentProperties)
                {
                    DocumentProperty property = _property;

                    // Only the first property named Subject is looked at; its value alone decides
                    // the result.
                    if (Strop.Same(TEXTBAUSTEINPROPERTY, property.Name))
                    {
                        return Strop.Same(TEXTBAUSTEINPROPERTYCONTENT, property.Value);
                    }
                }
            }
            catch
            {
                // nothing
            }
            return false;
        }

        /// <summary>
        /// merkt dieses Textbausteindokument als Textbausteindokument
        /// 
        /// Funktion gibt true zurueck, falls es geklappt hatt
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static bool MarkAsTextModuleDocument(Document doc)
        {
            // Returns false when no built-in property named Subject exists; any exception while
            // writing is passed on to the caller.
            foreach (dynamic _property in doc.BuiltInDocumentProperties)
            {
                DocumentProperty property = _property;

                if (Strop.Same(TEXTBAUSTEINPROPERTY, property.Name))
                {
                    property.Value = TEXTBAUSTEINPROPERTYCONTENT;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Testet, ob das Dokument noch leer ist, ob es gerade erst erstellt wurde.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static bool IsDocumentEmpty(Document doc)
        {
            // An untouched document still holds its final paragraph mark, so one character counts
            // as empty.
            return doc.Characters.Count <= 1;
        }

        /// <summary>
        /// Testet, ob das Dokument bereits einen Namen hat.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static bool IsDocumentNew(Document doc)
        {
            return !FileOp.FileExists(doc.FullName);
        }

        /// <summary>
        /// Testet, ob der Inhalt des gegebenen Dokuments als gültiger Textbaustein infrage kommt.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static bool CanUseDocumentForTextModules(Document doc)
        {
            // The && binds first: either a fresh, unsaved, empty document, or one already marked
            // as a text block.
            return IsDocumentEmpty(doc) && IsDocumentNew(doc) || IsTextModuleDocument(doc);
        }

        /// <summary>
        /// Test, ob eine Textabsatzbezeichnung bereits existiert.
        /// </summary>
        /// <param name="suchText"></param>
        /// <returns></returns>
        public static bool TextModuleExists(string suchText, string feld = "kurz")
        {
            // The column name is inserted into the SQL text as given, so callers must pass a real
            // column name. LIKE with a value free of wildcards amounts to an equality test.
            return (QueryTools.GetInt("select count(*) from textbausteine where " + feld + " like " + Strop.AQS(suchText)) != 0);
        }
        
        /// <summary>
        /// Speichert den aktuellen Text unter dem angegebenen Namen.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool SaveCurrentTextModule(string name, string beschreibung="")
        {
            string dname = GetRealFileName(name);

            // An existing row with the same file name is reused, so saving under a known name
            // updates that entry instead of adding another.
            string id = QueryTools.GetString("SELECT ID from textbausteine WHERE dateiname = " + Strop.AQS(dname));

            SqlHelper sh = new SqlHelper();
            sh["modename"] = new SqlField("DOKS");
            sh["gruppe"] = new SqlField("Anschreiben");
            sh["kurz"] = new SqlField(name);
            sh["beschreibung"] = new SqlField(beschreibung);
            sh["dateiname"] = new SqlField(dname);
            sh["destapp"] = new SqlField("WORD");
            // An empty result means no row exists yet; a new ID is generated for the insert.
            if (id == "")
                id = Strop.GetUniqueID();
            sh["ID"] = new SqlField(id);

            QueryTools.ExecSQL(sh.InsertOrUpdate(Constants.TBL_TEXTBAUSTEINE,"ID",id));

            // SaveAs2 exists from Word 2010 (version "14.0") upward; the version is read in the
            // invariant culture, so "15.0" gives 15.0 whatever the user's culture.
            if (double.Parse(Settings.Instance.App.Version, System.Globalization.CultureInfo.InvariantCulture) < 14.0)
                CurrentWindow.SaveAs(GetFullRealFileName(dname));

            else
                CurrentWindow.SaveAs2(GetFullRealFileName(dname));
            return true;
        }


        public static string GetFullRealFileName(string dateiName)
        {
            // The text-block path is prepended without a separator, so the setting must end with
            // one.
            return Settings.Instance.BelsaviaControl_TextModulesPath + GetRealFileName(dateiName);
        }

        public static string GetRealFileName(string dateiName)
        {
            // A bare name gets ".docx"; example: "Gruß" becomes "Gruß.docx", while "Gruß.docx"
            // stays unchanged.
            if (FileStr.NurName(dateiName) == dateiName)
                return dateiName + ".docx";
            else
                return dateiName;
        }

        /// <summary>
        /// Legt ein neues Textbaustein als Word-Dokument in dem Textbaustein-Verzeichnis an.
        /// </summary>
        public static void CreateNewDocAsTextbaustein()
        {
            // Does nothing when the database connection has failed.
            if (!Settings.Instance.connectionFailed)
            {
                Document d = Settings.Instance.App.Documents.Add();

                // Diese Logik geht auf einen BUG im Microsoft Word zurueck. Das Dokument wird erst geoeffnet, wenn wir hier drauf zugreifen!
                MarkAsTextModuleDocument(d);
                // The add-in's open handler runs before the first save so the new document is set
                // up like an opened one.
                ThisAddIn.Application_DocumentOpen(d);
                // Every new block is first saved as "Neuer Textbaustein.docx", overwriting any
                // earlier file of that name.
                CurrentWindow.SaveAs(GetFullRealFileName("Neuer Textbaustein"));

            }
        }
    }
}
