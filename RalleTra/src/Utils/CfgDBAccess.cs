using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RalleTra.Utils.DB;

namespace RalleTra.Utils
{
    //HINWEIS: für den korrekten Betrieb wird die Konstante CONFIG_USER_ID mit einem Wert belegt!

    //Zusammenfassung: Klasse, die sektionsbasierte Einstellungen zu einer Datei auf der DB speichert.

    /// <summary>
    /// DB-Zugriffsklasse, zum Speichern kleiner nutzerbezogener und globaler Config-Daten.
    /// </summary>
    public static class CfgDBAccess
    {
        /// <summary>
        /// The getter throws while this is unset or empty, so all per-user writes, deletes and key
        /// lists fail until the application assigns it. The readers catch that exception and return
        /// their default.
        /// </summary>
        private static string config_user_id = null;
        /// <summary>
        /// Gibt an, für welchen Nutzer die Config-Daten gespeichert werden
        /// </summary>
        /// <remarks>muss vor der Verwendung der Klasse gesetzt werden</remarks>
        public static string CONFIG_USER_ID
        {
            get
            {
                if (string.IsNullOrEmpty(config_user_id))
                {
                    throw new Exception("Programmfehler: Für die Konstante CONFIG_USER_ID ist kein Wert festgelegt!");
                }
                return config_user_id;
            }
            set { config_user_id = value; }
        }

        /// <summary>
        /// Rows stored under this ID are shared by all users. It must differ from every real user
        /// ID, or that user's own settings and the global ones would be the same rows.
        /// </summary>
        private static string config_global_settings_id = null;
        /// <summary>
        /// spezielles Benutzerkürzel für globale Einstellungen
        /// </summary>
        /// <remarks>muss vor der Verwendung der Klasse gesetzt werden. Dies muss keine systemweite Konstante sein. Es muss nur darauf geachtet werden, dass in benutzerbezogenen 
        /// Änderungen unter diesem Kürzel gehen. das Kürzel sollte maximal die Länge eines beliebigen verwendeten Benutzerkürzels (ohne Nullterminierung angeben) haben (10 bei Belsavia). 
        /// Dieser Wert kann also je nach Projektspezifischer Konstante differieren!</remarks>
        public static string CONFIG_GLOBAL_SETTINGS_ID
        {
            get
            {
                if (string.IsNullOrEmpty(config_global_settings_id))
                {
                    throw new Exception("Programmfehler: Für die Konstante CONFIG_GLOBAL_SETTINGS_ID ist kein Wert festgelegt!");
                }
                return config_global_settings_id;
            }
            set { config_global_settings_id = value; }
        }

        /// <summary>
        /// Every query concatenates this name directly into the SQL text, so it must be a plain
        /// table name.
        /// </summary>
        private static string config_table_name = null;
        /// <summary>
        /// Speichertabelle der Config-Daten
        /// </summary>
        public static string CONFIG_TABLE_NAME
        {
            get
            {
                if (string.IsNullOrEmpty(config_table_name))
                {
                    throw new Exception("Programmfehler: Für die Konstante CONFIG_TABLE_NAME ist kein Wert festgelegt!");
                }
                return config_table_name;
            }
            set { config_table_name = value; }
        }

        /// <summary>
        /// A setting row is identified by file name, section, user and key. Only a null keyName
        /// leaves out the key filter and matches the whole section; an empty string matches the key
        /// "".
        /// </summary>
        private static string getConfigCondition(string filename, string sectionName, string keyName = null)
        {
            string cond = "dateiname = " + Strop.AQS(filename) + " AND sektion = " + Strop.AQS(sectionName) + " AND mitarbeiter = " + Strop.AQS(CONFIG_USER_ID);
            if (keyName != null)
                cond += " AND schluessel = " + Strop.AQS(keyName);
            return cond;
        }

        /// <summary>
        /// Same clause as getConfigCondition, but for the shared CONFIG_GLOBAL_SETTINGS_ID rows.
        /// </summary>
        private static string getGlobalConfigCondition(string filename, string sectionName, string keyName = null)
        {
            string cond = "dateiname = " + Strop.AQS(filename) + " AND sektion = " + Strop.AQS(sectionName) + " AND mitarbeiter = " + Strop.AQS(CONFIG_GLOBAL_SETTINGS_ID);
            if (keyName != null)
                cond += " AND schluessel = " + Strop.AQS(keyName);
            return cond;
        }

        /// <summary>
        /// Liest einen Eintrag des angemeldeten Nutzers aus der Datenbank.
        /// </summary>
        /// <param name="filename">Der Name des Eintrags: er kann beliebig gewählt werden, wird aber idealerweise nach der zugehörigen .ini bzw. .cfg Datei gewählt</param>
        /// <param name="sectionName">die Sektion des Konfigurationsfiles</param>
        /// <param name="keyName">Der Schlüssel in der Sektion, dessen Wert von den anderen beiden Angaben referenziert wird.</param>
        /// <param name="defaultVal">Ein Standardwert, der zurückgegeben wird, wenn für diese Kombination kein Schlüsselwert angegeben  ist.</param>
        /// <returns>Der Wert des Schlüssels, oder der gewünschte Standardwert im Fehlerfalle</returns>
        public static string cfgReadString(string filename, string sectionName, string keyName, string defaultVal = "")
        {
            // Any failure gives defaultVal, including an unset user ID or table name, or a
            // database error.
            string ret = defaultVal;
            try
            {
                string cond = getConfigCondition(filename, sectionName, keyName);
                // wert is read only when a matching row exists; otherwise defaultVal stays.
                if (QueryTools.GetInt("select count(*) from " + CONFIG_TABLE_NAME + " where " + cond) != 0)
                    ret = QueryTools.GetString("SELECT wert FROM " + CONFIG_TABLE_NAME + " WHERE " + cond);
            }
            catch { }
            return ret;
        }

        /// <summary>
        /// Liest einen Eintrag aus der Datenbank (als globale Einstellung)
        /// </summary>
        /// <param name="filename">Der Name des Eintrags: er kann beliebig gewählt werden, wird aber idealerweise nach der zugehörigen .ini bzw. .cfg Datei gewählt</param>
        /// <param name="sectionName">die Sektion des Konfigurationsfiles</param>
        /// <param name="keyName">Der Schlüssel in der Sektion, dessen Wert von den anderen beiden Angaben referenziert wird.</param>
        /// <param name="defaultVal">Ein Standardwert, der zurückgegeben wird, wenn für diese Kombination kein Schlüsselwert angegeben  ist.</param>
        /// <returns>Der Wert des Schlüssels, oder der gewünschte Standardwert im Fehlerfalle</returns>
        public static string cfgGlobalReadString(string filename, string sectionName, string keyName, string defaultVal = "")
        {
            // Same fallback rules as cfgReadString, but for the global rows.
            string ret = defaultVal;
            try
            {
                string cond = getGlobalConfigCondition(filename, sectionName, keyName);
                if (QueryTools.GetInt("select count(*) from " + CONFIG_TABLE_NAME + " where " + cond) != 0)
                    ret = QueryTools.GetString("SELECT wert FROM " + CONFIG_TABLE_NAME + " WHERE " + cond);
            }
            catch { }
            return ret;
        }

        /// <summary>
        /// Speichert einen Eintrag des angemeldeten Nutzers in der Datenbank.
        /// </summary>
        /// <param name="filename">Der Name des Eintrags: er kann beliebig gewählt werden, wird aber idealerweise nach der zugehörigen .ini bzw. .cfg Datei gewählt</param>
        /// <param name="sectionName">die Sektion des Konfigurationsfiles</param>
        /// <param name="keyName">Der Schlüssel in der Sektion, dessen Wert von den anderen beiden Angaben referenziert wird.</param>
        /// <param name="value">der zuspeichernde Wert des Schlüssels</param>
        public static void cfgWriteString(string filename, string sectionName, string keyName, string value)
        {
            // Unlike the readers, the writers let exceptions through.
            string ID = string.Empty;
            string cond = getConfigCondition(filename, sectionName, keyName);
            // The ID of an existing row is reused as the key for InsertOrUpdate; otherwise
            // GetUniqueID supplies the ID for a new row.
            if (QueryTools.GetInt("SELECT count(*) FROM " + CONFIG_TABLE_NAME + " WHERE " + cond) != 0)
                ID = QueryTools.GetString("SELECT ID FROM " + CONFIG_TABLE_NAME + " WHERE " + cond);
            else
                ID = Strop.GetUniqueID();

            SqlHelper sqlval = new SqlHelper();
            sqlval["ID"] = new SqlTextField(ID);
            sqlval["dateiname"] = new SqlTextField(filename);
            sqlval["sektion"] = new SqlTextField(sectionName);
            sqlval["schluessel"] = new SqlTextField(keyName);
            sqlval["wert"] = new SqlTextField(value);
            // All six columns are written on every call, so file, section, key and user stay
            // consistent with the ID.
            sqlval["mitarbeiter"] = new SqlTextField(CONFIG_USER_ID);    
            QueryTools.ExecSQL(sqlval.InsertOrUpdate(CONFIG_TABLE_NAME, "ID", ID));
        }

        /// <summary>
        /// Speichert einen Eintrag in der Datenbank unter Verwendung von CONFIG_GLOBAL_SETTINGS_ID als  Benutzerkürzel
        /// </summary>
        /// <param name="filename">Der Name des Eintrags: er kann beliebig gewählt werden, wird aber idealerweise nach der zugehörigen .ini bzw. .cfg Datei gewählt</param>
        /// <param name="sectionName">die Sektion des Konfigurationsfiles</param>
        /// <param name="keyName">Der Schlüssel in der Sektion, dessen Wert von den anderen beiden Angaben referenziert wird.</param>
        /// <param name="value">der zuspeichernde Wert des Schlüssels</param>
        public static void cfgGlobalWriteString(string filename, string sectionName, string keyName, string value)
        {
            // Same steps as cfgWriteString, but the row belongs to CONFIG_GLOBAL_SETTINGS_ID.
            string ID = string.Empty;
            string cond = getGlobalConfigCondition(filename, sectionName, keyName);
            if (QueryTools.GetInt("SELECT count(*) FROM " + CONFIG_TABLE_NAME + " WHERE " + cond) != 0)
                ID = QueryTools.GetString("SELECT ID FROM " + CONFIG_TABLE_NAME + " WHERE " + cond);
            else
                ID = Strop.GetUniqueID();

            SqlHelper sqlval = new SqlHelper();
            sqlval["ID"] = new SqlTextField(ID);
            sqlval["dateiname"] = new SqlTextField(filename);
            sqlval["sektion"] = new SqlTextField(sectionName);
            sqlval["schluessel"] = new SqlTextField(keyName);
            sqlval["wert"] = new SqlTextField(value);
            sqlval["mitarbeiter"] = new SqlTextField(CONFIG_GLOBAL_SETTINGS_ID);
            QueryTools.ExecSQL(sqlval.InsertOrUpdate(CONFIG_TABLE_NAME, "ID", ID));
        }


        /// <summary>
        /// Löscht eine Kombination aus Eigenschaften in der Datenbank.
        /// </summary>
        /// <param name="filename">Der Name des Eintrags: er kann beliebig gewählt werden, wird aber idealerweise nach der zugehörigen .ini bzw. .cfg Datei gewählt.</param>
        /// <param name="sectionName">die Sektion des Konfigurationsfiles.</param>
        /// <param name="keyName">Der Schlüssel in der Sektion.</param>
        /// <param name="userID">Das Benutzerkennzeichen (optional, hier ist der '%'-Platzhalter erlaubt)</param>
        public static void cfgDeleteString(string filename, string sectionName, string keyName, string userID = "")
        {
            // mitarbeiter is compared with LIKE. An empty userID becomes "%" and removes the key
            // for every user, global rows included; "%" or "_" inside userID act as wildcards.
            QueryTools.ExecSQL(string.Format("delete from {0} where dateiname={1} and sektion={2} and schluessel={3} and mitarbeiter like {4}", CONFIG_TABLE_NAME, Strop.AQS(filename), Strop.AQS(sectionName), Strop.AQS(keyName), string.IsNullOrEmpty(userID) ? Strop.AQS("%") : Strop.AQS(userID)));
        }

        /// <summary>
        /// Gibt eine Liste alle Schlüssel einer gewissen Sektion
        /// </summary>
        /// <param name="filename">Der Name des Eintrags: er kann beliebig gewählt werden, wird aber idealerweise nach der zugehörigen .ini bzw. .cfg Datei gewählt</param>
        /// <param name="sectionName">die Sektion des Konfigurationsfiles</param>
        /// <returns>eine Liste alle Schlüssel einer gewissen Sektion</returns>
        public static List<string> cfgGetSectionKeys(string filename, string sectionName)
        {
            // Lists only the current user's keys. Global keys of the same section are not
            // included.
            string cond = getConfigCondition(filename, sectionName);
            return QueryTools.GetStringList("select schluessel from " + CONFIG_TABLE_NAME + " WHERE " + cond);
        }

        /// <summary>
        /// Gibt eine Liste alle Schlüssel einer gewissen Sektion für globale Einstellungen
        /// </summary>
        /// <param name="filename">Der Name des Eintrags: er kann beliebig gewählt werden, wird aber idealerweise nach der zugehörigen .ini bzw. .cfg Datei gewählt</param>
        /// <param name="sectionName">die Sektion des Konfigurationsfiles</param>
        /// <returns>eine Liste alle Schlüssel einer gewissen Sektion</returns>
        public static List<string> cfgGetGlobalSectionKeys(string filename, string sectionName)
        {
            // Lists only the keys stored under CONFIG_GLOBAL_SETTINGS_ID.
            string cond = getGlobalConfigCondition(filename, sectionName);
            return QueryTools.GetStringList("select schluessel from " + CONFIG_TABLE_NAME + " WHERE " + cond);
        }




        /// <summary>
        /// Löscht alle Schlüssel einer Sektion des angemeldeten Benutzers
        /// </summary>
        /// <param name="filename">Der Name des Eintrags: er kann beliebig gewählt werden, wird aber idealerweise nach der zugehörigen .ini bzw. .cfg Datei gewählt</param>
        /// <param name="sectionName">die Sektion des Konfigurationsfiles</param>
        public static void cfgDeleteSectionKeys(string filename, string sectionName)
        {
            // Deletes only the current user's rows of this section. Global rows of the same
            // section remain.
            string cond = getConfigCondition(filename, sectionName);
            QueryTools.ExecSQL("delete from " + CONFIG_TABLE_NAME + " WHERE " + cond);
        }
    }
}
