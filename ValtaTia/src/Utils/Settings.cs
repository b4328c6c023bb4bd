/*
 * A lazily created singleton shared by the ribbon, the forms and the add-in class. They keep
 * references to open forms here, so each form exists at most once. The first access to Instance
 * reads the text-module path. InitDatabaseConnection hands the connected source to QueryTools,
 * whose queries the forms then run.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using RalleTra.Utils;
using RalleTra.Utils.DB;
using ValtaTia.Fields;

namespace ValtaTia.Utils
{
    /// <summary>
    /// Shared state of the add-in: Word, the open forms, the XML data of the document and the database
    /// connection, whose settings come from the file that the main program writes for add-ins.
    /// </summary>
    public class Settings
    {
        private static Settings instance;
        /// <summary>
        /// The constructor runs on first access, not at add-in start, so the info file is read at
        /// that moment.
        /// </summary>
        public static Settings Instance
        {
            get
            {
                if (instance == null)
                    instance = new Settings();
                return instance;
            }
        }

        private Settings()
        {
            // The path is read once. Changes to the info file after first use are not seen until
            // the add-in restarts.
            BelsaviaControl_TextModulesPath = FileStr.PfadLang(FileStr.ReplaceEnvironmentVars(CfgFileAccess.cfgReadString(Constants.APP_3PARTY_INFOFILE, "Textbausteine", "Pfad")));
        }

        public Microsoft.Office.Interop.Word.Application App { get; set; }
        public string WordVersion { get; set; }
        public DokFields Fields { get; } = new DokFields();
        public Form FormFeldEditor { get; set; }
        public Form FormSelectTextbaustein { get; set; }
        public Form FormConditionEditor { get; set; }
        public string CurrentFilename { get; set; }
        public XmlDocument xmlDoc { get; set; }
        public string BelsaviaControl_TextModulesPath { get; set; }
        public bool connectionFailed { get; set; }

        private DBSource datasource;

        /// <summary>
        /// Verbindet einmalig mit der Datenbank aus der Add-in-Einstellungsdatei des Hauptprogramms.
        /// </summary>
        public bool InitDatabaseConnection()
        {
            // datasource is stored only after Connect succeeds. After a failure, each call tries
            // again and shows the message again.
            if (datasource != null)
                return true;

            string file = Constants.APP_3PARTY_INFOFILE;
            try
            {
                // The server type defaults to Access when the entry is missing. It is set before
                // ServerConnectionType() is called.
                QueryTools.SQL_SERVER_TYPE = CfgFileAccess.cfgReadString(file, "Datenbank", "ServerTyp", Constants.SQL_SERVER_TYPE_ACCESS);
                DBSource source = new DBSource(QueryTools.ServerConnectionType());
                source.ConStr = CfgFileAccess.cfgReadString(file, "Datenbank", "ConnectionString");
                source.Connect();
                // QueryTools and this instance hold the same source object.
                QueryTools.Datasource = datasource = source;
                connectionFailed = false;
            }
            catch (Exception ex)
            {
                connectionFailed = true;
                MessageBox.Show("Keine Verbindung zur Datenbank (" + file + "):\n" + ex.Message);
            }
            return !connectionFailed;
        }
    }
}
