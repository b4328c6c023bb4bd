/*
 * Holds shared string constants: the locking, login-user and field-definition table names, the
 * EAPLAN income and expense names, and the application's base directory.
 */
using System;

namespace RalleTra
{
    public static class Constants
    {
        public const string LOCKING_TABLE = "recordlocking";
        public const string LOGINUSER_TABLE = "loginuser";

        /// <summary>
        /// This is static readonly rather than const because the base directory is known only at
        /// run time. It is read once, when the class is first used.
        /// </summary>
        public static readonly string APP_BASE_DIR = AppDomain.CurrentDomain.BaseDirectory;

        public const string EAPLAN_VOR1 = "Auftragsvorlauf";
        public const string EAPLAN_AUS1 = "Ausgaben_Ist";
        public const string EAPLAN_AUS2 = "Ausgaben_Plan";
        public const string EAPLAN_AUS3 = "Ausgaben_Differenz";
        public const string EAPLAN_AUS4 = "Ausgaben_Nachgeführt";

        public const string EAPLAN_EIN1 = "Einnahmen_Ist";
        public const string EAPLAN_EIN2 = "Einnahmen_Plan";
        public const string EAPLAN_EIN3 = "Einnahmen_Differenz";
        public const string EAPLAN_EIN4 = "Einnahmen_Nachgeführt";

        /// <summary>
        /// Konstante für Tabellennamen der Feldabbildungsdefinitionen
        /// </summary>
        public const string TBL_FIELDDEFS = "transferfielddefs";
    }
}
