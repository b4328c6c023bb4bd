/*
 * Holds the fixed paths, table names and other constants the add-in shares, plus the changeable
 * SQL_SERVER_TYPE selector.
 */
using System;
using System.Collections.Generic;

namespace ValtaTia.Utils
{
    class Constants
    {
        /// <summary>
        /// Static readonly fields are initialised in textual order, so each path must stay below
        /// the one it builds on; moved above it, it would see null and lose its base. Constants
        /// such as _XML_GENERAL_CONFIG_FILE and DOKART_HOAI are compile-time values and may appear
        /// later.
        /// </summary>
        public static readonly string APP_BASE_DIR = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string APP_BASE_INI_DIR = APP_BASE_DIR + @"\ini";
        public static readonly string APP_BASE_XML_GENERAL_CONFIG_FILE = APP_BASE_INI_DIR + @"\" + _XML_GENERAL_CONFIG_FILE;

        public static readonly string APP_DATA_DIR = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\BELSAVIA";
        public static readonly string APP_3PARTY_INFOFILE = APP_DATA_DIR + @"\KC_3Party.ini";
        public static readonly string CONF_SETTINGS = APP_DATA_DIR + @"\ValtaTiai.ini";

        public const int SQL_TRUE = 1;
        public const int SQL_FALSE = 0;
        public const string GROUPNAME_GENERAL = "Allgemein";
        public const string GROUPNAME_RECHNUNG = "Rechnung";

        /// <summary>
        /// Maps a document kind to the group names allowed for it; HOAI allows Allgemein and
        /// Rechnung.
        /// </summary>
        public static readonly Dictionary<string, List<string>> DokArt2Gruppen = new Dictionary<string, List<string>>() {
            {DOKART_HOAI, new List<string> { GROUPNAME_GENERAL, GROUPNAME_RECHNUNG } }
        };
        public const string DOKART_HOAI = "HOAI";


        /// <summary>
        /// Not const, so it can be changed at run time; it starts as ACCESS.
        /// </summary>
        public static string SQL_SERVER_TYPE = SQL_SERVER_TYPE_ACCESS;
        public const string SQL_SERVER_TYPE_ACCESS = "ACCESS";
        public const string SQL_SERVER_TYPE_MSSQL = "MSSQL";

        public const string TBL_FIELDS = "wordfields";
        public const string TBL_DIR = "worddir";
        public const string TBL_TEXTBAUSTEINE = "textbausteine";
        public const string TBL_XMLDATA = "wordxmldata";

        public const string PAGEBREAK_CHARACTERS = "$$$";

        private const string _XML_GENERAL_CONFIG_FILE = "generalSettings.xml";
    }
}
