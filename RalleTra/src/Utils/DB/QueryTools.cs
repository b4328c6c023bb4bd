/*
 * Runs SQL text against the shared DBSource held in Datasource and turns the results into
 * DataTables, single rows, scalars and lists. It also builds SQL fragments such as dates,
 * booleans, conditions and joins in Access or SQL Server syntax, chosen by SQL_SERVER_TYPE. The
 * row, scalar and list getters funnel through GetDataTable, and writes go through ExecSQL. Both
 * share one error policy: errors are written to Debug, and also to LogFile when FOR_KCIMPORT is
 * set, then rethrown or turned into null or 0 depending on FireSQLExceptions. Schema probes
 * temporarily force FireSQLExceptions on to detect failure and restore it in finally. All state is
 * static, and Datasource must be assigned before any query method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Windows;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Globalization;

namespace RalleTra.Utils.DB
{
    public class QueryTools
    {
        /// <summary>
        /// Dialect names compared by value against SQL_SERVER_TYPE. ACCESS and MSSQL select the
        /// syntax branches below. USEOLE only affects ServerConnectionType, so with USEOLE the date
        /// helpers return "NULL" and GetServerTime returns null.
        /// </summary>
        public const String SQL_SERVER_TYPE_ACCESS = "ACCESS";
        public const String SQL_SERVER_TYPE_MSSQL = "MSSQL";
        public const String SQL_SERVER_TYPE_USEOLE = "USEOLE";

        /// <summary>
        /// Process-wide dialect switch read on every call; changing it at runtime changes the
        /// syntax of every fragment built afterwards.
        /// </summary>
        public static String SQL_SERVER_TYPE = SQL_SERVER_TYPE_ACCESS;
        /// <summary>
        /// When true, ServerConnectionType reports an OLE DB connection even for MSSQL.
        /// </summary>
        public static bool FORCE_OLEDB = false;

        /// <summary>
        /// When true, failing queries and every ExecSQL statement are written to LogFile in
        /// addition to the Debug output.
        /// </summary>
        public static bool FOR_KCIMPORT = false;

        /// <summary>
        /// Passes straight through to the current Datasource, so Datasource must be assigned before
        /// this property is read or written.
        /// </summary>
        public static int CommandTimeout
        {
            get
            {
                return Datasource.CommandTimeout;
            }
            set
            {
                Datasource.CommandTimeout = value;
            }
        }

        /// <summary>
        /// Shared error policy. False makes the query helpers swallow exceptions and return null, 0
        /// or a default; true rethrows them. Several probe methods set it to true temporarily and
        /// restore the caller's value in finally.
        /// </summary>
        public static bool FireSQLExceptions = false;
        
        /// <summary>
        /// Integer encoding of booleans used by GetSQLBoolStr and GetBool; GetBool treats only
        /// exactly 1 as true.
        /// </summary>
        public const int SQL_TRUE = 1;
        public const int SQL_FALSE = 0;

        /// <summary>
        /// Cache for the Access branch of GetServerTime. The offset between the file-system clock
        /// of the database folder and the local clock is measured once and then reused, since
        /// nothing resets the flag.
        /// </summary>
        static bool serverTimeInitialized = false;
        static TimeSpan serverTimeDelta;

        private static DBSource datasource;
        public static DBSource Datasource
        {
            get { return datasource; }
            set { datasource = value; }
        }

        /// <summary>
        /// Creates a new command on Datasource and returns the open reader; the caller owns it and
        /// must close it. There is no try/catch, so errors propagate regardless of
        /// FireSQLExceptions.
        /// </summary>
        public static DbDataReader Reader(string sql)
        {
            Debug.WriteLine("Beginn QueryTools.Reader: " + sql);
            
            DbCommand myCMD = Datasource.NewDbCommand(sql);
            DbDataReader myDBreader = myCMD.ExecuteReader();
            Debug.WriteLine("Beginn QueryTools.Reader");
            return myDBreader;
        }

        /// <summary>
        /// Liefert eine Datatable per OleSQL
        /// </summary>
        /// <param name="sql">SQL String</param>
        /// <returns>Datatable</returns>
        public static DataTable GetDataTable(String sql)
        {
            Debug.WriteLine("Beginn QueryTools.GetDataTable: " + sql);
            try
            {
                // The adapter fills a fresh DataSet and only its first table is returned, so a
                // batch producing several result sets yields just the first.
                DbDataAdapter DA = Datasource.NewDbDataAdapter(sql);
                DataSet tmpDS = new DataSet();
                DA.Fill(tmpDS);
           
                Debug.WriteLine("Ende QueryTools.GetDataTable: " + sql);
                return tmpDS.Tables[0];
            }
            catch (Exception ex) 
            {
                // Error path: returns null unless FireSQLExceptions is set, in which case the bare
                // throw rethrows the original exception with its stack trace.
                Debug.WriteLine("Fehler in QueryTools.GetDataTable: {0}", ex.Message);
                if (FOR_KCIMPORT)
                {
                    LogFile.WriteLine("Beginn QueryTools.GetDataTable: " + sql);
                    LogFile.WriteLine("Fehler in QueryTools.GetDataTable: {0}", ex.Message);
                }

                if (FireSQLExceptions) throw;
                else return null;
            }
        }
        /// <param name="table">Die Tabelle, in der gesucht wird.</param>
        /// <param name="fieldname">Das Feld, dessen Datentyp interessiert.</param>
        /// <returns>String mit dem Datentyp</returns>
        public static string GetFieldType(String table, String fieldname)
        {
            // Reads the schema of SELECT * on the table positionally. Schema column 0 is compared
            // case-insensitively as the name, column 2 is read as the size, and column 5 (Access)
            // or 24 (MSSQL) as the type. Returns "" when no column matches or the dialect is
            // neither; on a swallowed error it returns null.
            Debug.WriteLine("Beginn QueryTools.GetFieldType: " + table + " (table), " + fieldname + " (fieldname)");
            try
            {
                #region Initialisierungen
                String strFieldname = "";
                String strFieldType = "";
                #endregion
                DbCommand myCMD = Datasource.NewDbCommand("SELECT * FROM " + table);

                DbDataReader myReader = myCMD.ExecuteReader();

                DataTable dataTable = myReader.GetSchemaTable();

                foreach (DataRow dataRow in dataTable.Rows)
				{
					strFieldname = dataRow[0].ToString();
					if (strFieldname.ToLower() == fieldname.ToLower())
                    {
                        // Access: string columns are mapped to Text up to size 255 and Memo above,
                        // e.g. size 300 gives "Memo". Any other type is returned as the text of
                        // schema column 5.
                        if (SQL_SERVER_TYPE == SQL_SERVER_TYPE_ACCESS)
                        {
                            strFieldType = dataRow[5].ToString();
                            if (strFieldType == "System.String")
                            {
                                #region Hole die Fieldsize
                                int nFieldSize = (int)dataRow[2];
                                #endregion

                                if (nFieldSize <= 255)
                                {
                                    strFieldType = "Text";
                                }
                                else
                                {
                                    strFieldType = "Memo";
                                }

                            }

                            // The first matching column ends the search.
                            break;
                        }
                        else if (SQL_SERVER_TYPE == SQL_SERVER_TYPE_MSSQL)
                        {
                            // MSSQL: nvarchar and varchar get "(max)" when the reported size
                            // exceeds 4000 or 8000, e.g. nvarchar of size 5000 yields
                            // "nvarchar(max)". Other type names pass through unchanged.
                            strFieldType = dataRow[24].ToString();
                            if (strFieldType == "nvarchar")
                            {
                                #region Hole die Fieldsize
                                int nFieldSize = (int)dataRow[2];
                                #endregion
                                if (nFieldSize <= 4000)
                                {
                                    strFieldType = "nvarchar";
                                }
                                else
                                {
                                    strFieldType = "nvarchar(max)";
                                }
                            }
                            if (strFieldType == "varchar")
                            {
                                #region Hole die Fieldsize
                                int nFieldSize = (int)dataRow[2];
                                #endregion
                                if (nFieldSize <= 8000)
                                {
                                    strFieldType = "varchar";
                                }
                                else
                                {
                                    strFieldType = "varchar(max)";
                                }
                            }
                            break;
                        }
                     }
                }
                Debug.WriteLine("Ende QueryTools.GetFieldType: ");
                dataTable.Dispose();
                myReader.Dispose();
                myCMD.Dispose();
                return strFieldType;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Fehler in QueryTools.GetFieldType: {0}", ex.Message);
                if (FOR_KCIMPORT)
                {
                    LogFile.WriteLine("Beginn QueryTools.GetFieldType: " + table);
                    LogFile.WriteLine("Fehler in QueryTools.GetFieldType: {0}", ex.Message);
                }
                if (FireSQLExceptions) throw;
                else return null;
            }
        }

        #region GetDataTable
        /// <summary>
        /// Same as GetDataTable(sql), but runs against the passed DBSource and its MyCon connection
        /// instead of the static Datasource, with the same logging and FireSQLExceptions handling.
        /// </summary>
        public static DataTable GetDataTable(DBSource datasource, String sql)
        {
            Debug.WriteLine("Beginn QueryTools.GetDataTable: " + sql);
            try
            {
                DbDataAdapter DA = datasource.NewDbDataAdapter(datasource.MyCon, sql);
                DataSet tmpDS = new DataSet();
                DA.Fill(tmpDS);
           
                Debug.WriteLine("Ende QueryTools.GetDataTable: " + sql);
                return tmpDS.Tables[0];
            }
            catch (Exception ex) 
            {
                Debug.WriteLine("Fehler in QueryTools.GetDataTable: {0}", ex.Message);
                if (FOR_KCIMPORT)
                {
                    LogFile.WriteLine("Beginn QueryTools.GetDataTable: " + sql);
                    LogFile.WriteLine("Fehler in QueryTools.GetDataTable: {0}", ex.Message);
                }
                
                if (FireSQLExceptions) throw;
                else return null;
            }
        }

        public static DataTable GetDataTable(String tablename, String keyfield, String key)
        {
            // key goes through Strop.AQS before being appended, while tablename and keyfield are
            // inserted as given; e.g. ("T", "ID", k) produces select * from T where ID= followed
            // by AQS(k).
            return GetDataTable("select * from " + tablename + " where " + keyfield + "=" + Strop.AQS(key));
        }
        public static DataRow GetDataRow(String tablename, String keyfield, String key)
        {
            DataTable dt = GetDataTable(tablename, keyfield, key);
            // Only a result of exactly one row yields a row. No match, several matches and a
            // swallowed failure all return null.
            if (dt == null || dt.Rows.Count != 1) return null;
            else return dt.Rows[0];
        }
        public static DataRow GetDataRow(String SQL)
        {
            DataTable dt = GetDataTable(SQL);
            if (dt == null || dt.Rows.Count != 1) return null;
            else return dt.Rows[0];
        }

        public static int Count(String tablename, string condition)
        {
            // condition is optional and appended after WHERE verbatim. The count is read from the
            // first cell through GetInt with default 0.
            string sql = "select Count(*) from " + tablename;
            if (!String.IsNullOrEmpty(condition)) sql += " where " + condition;
            return GetInt(sql, 0);
        }
        #endregion
        #region DeleteOrphans
        /// <summary>
        /// Löscht alle unbenötigten Zeilen. Geht von einer Standard-Verknüpfung aus:
        /// tablename liegt in 1:n-Beziehung zu parentTablename über das Feld joinIDColumnname
        /// </summary>
        /// <param name="tablename">Tabelle, in der aufgeräumt werden soll</param>
        /// <param name="parentTablename">Tabelle, mit der verknüpft ist (genau 0..1 mal Vorhanden)</param>
        /// <param name="joinIDColumnname">Feld, mit dem verknüpft ist (in tablename)</param>
        public static void DeleteOrphans(string tablename, string parentTablename, string joinIDColumnname)
        {
        	// Delegates with an empty extra condition, so every orphan in the table is deleted.
        	DeleteOrphans(tablename, parentTablename, joinIDColumnname, string.Empty);
        }

        public static void DeleteOrphans(string tablename, string parentTablename, string joinIDColumnname, string whereCondition)
        {
        	string whereclause = String.Empty;
        	// The optional condition is ANDed inside the subquery and narrows which orphans are
        	// removed; e.g. "X=1" becomes " AND (X=1)".
        	if (!String.IsNullOrEmpty(whereCondition)) 
        	{
        		whereclause = " AND (" + whereCondition +")";
        	}
        	
            // The LEFT JOIN keeps every child row. Rows whose join column finds no parent ID have
            // {1}.ID NULL and are selected for deletion. A child whose join column is itself NULL
            // also finds no parent and is deleted too. Both tables need an ID column.
            string sql = String.Format(@"DELETE FROM {0}

	                  WHERE {0}.ID IN

	                    (SELECT {0}.ID

	                    FROM {0} 
	                        
                        LEFT JOIN {1} ON ({0}.{2} = {1}.ID) 

	                    WHERE {1}.ID IS NULL {3})", tablename, parentTablename, joinIDColumnname, whereclause); 
            
            // Runs through ExecSQL, so failures follow the FireSQLExceptions policy and the
            // affected-row count is discarded.
            QueryTools.ExecSQL(sql);
        }
        #endregion
        #region ExecSQL
        public static int ExecSQL(String sql)
        {
            int result = 0;
            // Logging happens before the blank check, so even an empty statement is logged. Null
            // or whitespace SQL then returns 0 without touching the database.
            Debug.WriteLine("Beginn QueryTools.ExecSQL: " + sql);
            if (FOR_KCIMPORT)
            {
                LogFile.WriteLine("Beginn QueryTools.ExecSQL: " + sql);
            }
            if (string.IsNullOrWhiteSpace(sql)) return result; 
            try
            {                
                DbCommand cmdMyCMD = Datasource.NewDbCommand(sql);
                // result is the affected-row count from ExecuteNonQuery. On a swallowed error it
                // stays 0, so callers cannot tell a failure from a statement that changed nothing.
                result = cmdMyCMD.ExecuteNonQuery();
            }
            catch (Exception ex) 
            {
                Debug.WriteLine("Fehler in QueryTools.ExecSQL: {0}", ex.Message);
                if (FOR_KCIMPORT)
                {
                    LogFile.WriteLine("Fehler in QueryTools.ExecSQL: {0}", ex.Message);
                }
                if (FireSQLExceptions) throw;
            }
            Debug.WriteLine("Ende QueryTools.ExecSQL");
            return result;
        }

        public static int ExecSQL(List<String> sql)
        {
            int result = 0;
            // Statements run one by one in list order and their affected-row counts are summed.
            // With FireSQLExceptions false, a failing statement adds 0 and the rest still run;
            // with it true, the first failure stops the loop.
            if (QueryTools.SQL_SERVER_TYPE == QueryTools.SQL_SERVER_TYPE_ACCESS) sql.ForEach(x => result += ExecSQL(x));
            else sql.ForEach(x => result += ExecSQL(x));
            return result;
        }
        #endregion

        #region Server Time
        public static DateTime? GetServerTime()
        {
            String sql = String.Empty;
            try
            {
                // MSSQL: the date comes from the first column and the time from the second. Both
                // are parsed from their string form with DateTime.Parse under the current culture,
                // and fractions of a second are dropped.
                if (SQL_SERVER_TYPE == SQL_SERVER_TYPE_MSSQL)
                {
                    sql = @"SELECT GETDATE(), GETDATE()";
                    DataTable datum = QueryTools.GetDataTable(sql);
                    if (datum == null || datum.Rows.Count < 1) return null;
                    DateTime datum1 = DateTime.Parse(datum.Rows[0][0].ToString()).Date;
                    DateTime datum2 = DateTime.Parse(datum.Rows[0][1].ToString());
                    return new DateTime(datum1.Year, datum1.Month, datum1.Day, datum2.Hour, datum2.Minute, datum2.Second);
                }
                else if (SQL_SERVER_TYPE == SQL_SERVER_TYPE_ACCESS)
                {
                    // Access: a temporary file is created in the database folder, and its write
                    // time is compared with DateTime.Now once; later calls add the cached delta to
                    // the local time. A null measurement caches a zero delta. If measuring throws,
                    // the flag stays false and the next call retries.
                    if (!serverTimeInitialized)
                    {
                        DateTime? serverTime = getServerTime_Access(getFilename());
                        if (serverTime != null) serverTimeDelta = (DateTime)serverTime - DateTime.Now;
                        else serverTimeDelta = new TimeSpan(0, 0, 0);
                        serverTimeInitialized = true;
                    }
                    return DateTime.Now.Add(serverTimeDelta);
                }
            }
            catch 
            {
                // Any exception, including parse and file errors, yields null unless
                // FireSQLExceptions is set; unknown dialects also fall through to null.
                if (FireSQLExceptions) throw;
            }
            return null;
        }

        private static DateTime? getServerTime_Access(string filename) 
        { 
            DateTime? ret = null;
            // The file is created with a two-byte buffer and DeleteOnClose, so it disappears when
            // the using block disposes the stream. Its last write time is read while it still
            // exists.
            using (File.Create(filename, 2, FileOptions.DeleteOnClose))
            {
                ret = File.GetLastWriteTime(filename);
            }
            return ret;
        }

        private static string getFilename()
        {
            string path = "";
            DBSource ds = Datasource;
            // The path is the second piece, after splitting by '=', of the first ';'-separated
            // connection-string part starting with DATA SOURCE in any case. First throws when no
            // such part exists, which GetServerTime's catch handles. The file name is a fresh
            // Strop.GetUniqueID plus .txt, placed in the directory FileStr derives from that path.
            if (ds != null && !String.IsNullOrEmpty(ds.ConStr.Split(';').First(x => x.ToUpper().StartsWith("DATA SOURCE")).Split('=').GetValue(1).ToString()))
            {
                path = ds.ConStr.Split(';').First(x => x.ToUpper().StartsWith("DATA SOURCE")).Split('=').GetValue(1).ToString();
                string dir = FileStr.LfwPfad(path);

                string filename = Strop.GetUniqueID().ToString();
                return FileStr.PfadLang(dir) + filename + ".txt";
            }
            else return @"";
        }
        #endregion

        /// <summary>
        /// Liefert den Feldinhalt als String[dflt]
        /// </summary>
        /// <param name="zeile"></param>
        /// <param name="feldname"></param>
        /// <param name="dflt"></param>
        /// <returns></returns>
        public static String FieldAsString(System.Data.DataRow zeile, string feldname, string dflt = "")
        {
            // A non-null value is cast directly to String, so the column must hold strings; other
            // types throw InvalidCastException. dflt is returned only for DBNull.
            if (zeile.IsNull(feldname)) { return dflt; }
            else { return (String)zeile[feldname]; }
        }

        private static String ByteArrayToString(byte[] ba)
        {
            // Two lowercase hex digits per byte, without separators; e.g. bytes 0x01 and 0xAB give
            // "01ab".
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        public static string SQLUserSID()
        {
            // For Access no query is made and "" is returned.
            if (SQL_SERVER_TYPE == SQL_SERVER_TYPE_ACCESS) return "";
            else
            {
                // On SQL Server the binary SID of the current login is returned as "0x" plus
                // uppercase hex, e.g. bytes 0x01, 0x05 give "0x0105". Anything other than exactly
                // one result row gives "".
                String sql = "SELECT SUSER_SID(SYSTEM_USER)";
                String result = "";
                DataTable dt = GetDataTable(sql);
                if (dt != null && dt.Rows != null && dt.Rows.Count == 1)
                {
                    result = ByteArrayToString(dt.Rows[0][0] as byte[]);
                    if (!string.IsNullOrEmpty(result)) result = "0x" + result.ToUpper();
                }
                return result;
            }
        }

        /// <summary>
        /// Liefert den Feldinhalt als Double[dflt].
        /// </summary>
        /// <param name="zeile"></param>
        /// <param name="feldname"></param>
        /// <param name="dflt"></param>
        /// <returns></returns>
        public static double FieldAsDouble(System.Data.DataRow zeile, string feldname, double dflt)
        {
            // Unboxing cast: the stored value must be exactly a double; a float, decimal or int
            // column throws InvalidCastException instead of being converted.
            if (zeile.IsNull(feldname)) { return dflt; }
            else { return (double)zeile[feldname]; }
        }

        public static object GetValueFromTableWhere(string Table, string GetColumn, string CheckColumn, string CheckValue)
        {
            // CheckValue is inserted verbatim, not quoted, so string keys must already arrive as
            // SQL literals. Table qualifies both columns.
            string sql = string.Format("select {0}.{1} from {0} where {0}.{2} = {3}", Table, GetColumn, CheckColumn, CheckValue);
            DataTable dt = GetDataTable(sql);
            // Returns null on a swallowed failure, when the result column is not named GetColumn,
            // or when nothing matched. Otherwise it returns only the first row's value, which may
            // be DBNull.
            if (dt == null || !dt.Columns.Contains(GetColumn) || dt.Rows.Count == 0) return null;
            else return dt.Rows[0][GetColumn];
        }

        #region GetKurzLangFrom...
        public static DataTable GetKurzLangFromX2YTable(String tableX, String tableY, String tableYKey)
        {
            // The link table name is built as {Y}2{X}, with columns {X}ID and {Y}ID. E.g. tableX
            // "A" and tableY "B" read the A rows whose ID appears as AID in table B2A where BID
            // equals the key. tableYKey is inserted unquoted.
            string sql = string.Format(
            @"select {0}.ID, {0}.kurz, {0}.lang from {0} where {0}.ID in 
                        (select {0}ID from {1}2{0} where {1}ID = {2} )"
            , tableX, tableY, tableYKey);

            return GetDataTable(sql);
        }

        public static DataTable GetKurzLangFromX2YTable(string tableY, string tableXY, string fieldX, string fieldY, string tableXKey)
        {
            // Variant with explicit link table and column names; here the key goes through
            // Strop.AQS, unlike the other overload.
            string sql = "select ID, kurz, lang from " + tableY + " where ID in (select " + fieldY + " from " + tableXY + " where " + fieldX + "=" + Strop.AQS(tableXKey) + ")";
            return GetDataTable(sql);
        }
        #endregion

        #region GetSQL...Str
        /// <summary>
        /// liefert aus einem datetime einen SQL Ausdruck vom Dtataypee DATETIME
        /// </summary>
        /// <param name="DateTime"></param>
        /// <returns></returns>
            public static string GetSQLDateStr(DateTime DateTime)
        {
            // Date only; the time is dropped. Access gets #year-month-day#, and MSSQL gets an
            // AQS-wrapped literal with the day before the month. Parts are not zero-padded, so
            // month 3 and day 7 give #Y-3-7# and Y-7-3. Other dialects get NULL.
            if (SQL_SERVER_TYPE == SQL_SERVER_TYPE_ACCESS)
            {
                return "#" + DateTime.Year + "-" + DateTime.Month + "-" + DateTime.Day + "#";
            }
            else if (SQL_SERVER_TYPE == SQL_SERVER_TYPE_MSSQL)
            {
                return Strop.AQS(DateTime.Year + "-" + DateTime.Day + "-" + DateTime.Month);
            }
            else return "NULL";
        }
        public static string GetSQLDoubleStr(double wert)
        {
            // Invariant culture guarantees a '.' decimal separator even under a German locale;
            // e.g. 1.5 becomes "1.5", not "1,5".
            return wert.ToString(CultureInfo.InvariantCulture);
        }
        public static string GetSQLIntStr(int wert)
        {
            return wert.ToString();
        }
        public static string GetSQLDateStr(String DateStr)
        {
            // Null, empty or unparsable text becomes the SQL literal NULL. Otherwise the parsed
            // day, month and year are formatted as in GetSQLDateStr(DateTime), which other
            // dialects fall through to and also get NULL.
            if (String.IsNullOrEmpty(DateStr)) return "NULL";
            else
            {
                Int32 t, m, j;
                if (!parseDatum(DateStr, out t, out m, out j)) return "NULL";
                else
                {
                    DateTime result = new DateTime(j, m, t);
                    if (QueryTools.SQL_SERVER_TYPE == QueryTools.SQL_SERVER_TYPE_ACCESS)
                    {
                        return "#" + result.Year + "-" + result.Month + "-" + result.Day + "#";
                    }
                    else if (QueryTools.SQL_SERVER_TYPE == QueryTools.SQL_SERVER_TYPE_MSSQL)
                    {
                        return Strop.AQS(result.Year + "-" + result.Day + "-" + result.Month);
                    }
                    return GetSQLDateStr(result);
                }
            }
        }

        /// <summary>
        /// Like GetSQLDateStr(DateTime) plus unpadded hour:minute:second; e.g. 9 h 5 min 0 s is
        /// written 9:5:0, inside # for Access or AQS-wrapped with the day before the month for
        /// MSSQL.
        /// </summary>
        public static string GetSQLDateTimeStr(DateTime DateTime)
        {
            if (SQL_SERVER_TYPE == SQL_SERVER_TYPE_ACCESS)
            {
                return "#" + DateTime.Year + "-" + DateTime.Month + "-" + DateTime.Day + " "
                    + DateTime.Hour + ":" + DateTime.Minute + ":" + DateTime.Second + "#";
            }
            else if (SQL_SERVER_TYPE == SQL_SERVER_TYPE_MSSQL)
            {
                return Strop.AQS(DateTime.Year + "-" + DateTime.Day + "-" + DateTime.Month
                    + " " + DateTime.Hour + ":" + DateTime.Minute + ":" + DateTime.Second);
            }
            return "NULL";
        }

        public static string GetSQLDateTimeStr(String DateStr)
        {
            if (String.IsNullOrEmpty(DateStr)) return "NULL";
            else if (DateStr.IndexOf(' ') < 0) return "NULL";
            else
            {
                Int32 t, m, j, h, i, s;
                // Requires a space between date and time. The first piece goes to parseDatum and
                // the second to parseZeit; anything after a second space is ignored. A date alone
                // yields NULL rather than midnight.
                if (!parseDatum(DateStr.Split(' ')[0], out t, out m, out j)) return "NULL";
                else if (!parseZeit(DateStr.Split(' ')[1], out h, out i, out s)) return "NULL";
                else
                {
                    DateTime tmp = new DateTime(j, m, t, h, i, s);
                    return GetSQLDateTimeStr(tmp);
                }
            }
        }
        private static bool parseZeit(String uhrzeit, out Int32 std, out Int32 min, out Int32 sek)
        {
            std = 0; min = 0; sek = 0;
            // Hours and minutes are required, and seconds are optional with a default of 0; the
            // colon must not come first. E.g. "14:05" gives 14, 5, 0, while "24:00" and "12:60"
            // fail the range checks and "1:2:3:4" fails the part count.
            if (uhrzeit.IndexOf(':') > 0)
            {
                if (uhrzeit.Split(':').Length < 2 || uhrzeit.Split(':').Length > 3) return false;
                else if (!Int32.TryParse(uhrzeit.Split(':')[0], out std)) return false;
                else if (!Int32.TryParse(uhrzeit.Split(':')[1], out min)) return false;
                else if (uhrzeit.Split(':').Length == 3 && !Int32.TryParse(uhrzeit.Split(':')[2], out sek)) return false;
            }
            else return false;
            //Plausibilität:
            if (std < 0 || std > 23) return false;
            else if (min < 0 || min > 59) return false;
            else if (sek < 0 || sek > 59) return false;
            else return true;
        }
        private static bool parseDatum(String datum, out Int32 t, out Int32 m, out Int32 j)
        {
            //Datum kann auft//ein oder mit Uhrzeit sein
            if (datum.IndexOf(' ') > 0) datum = datum.Split(' ')[0];
            // The defaults of 1 make sure every out parameter is set on each failure return.
            t = 1; m = 1; j = 1;
            //Datumsart "US"
            if (datum.IndexOf('/') > 0)
            {
                // Exactly three parts are needed, and a leading separator is rejected because
                // IndexOf must be above 0; e.g. the parts 3/12/y set month 3 and day 12.
                if (datum.Split('/').Length != 3) return false;
                else if (!Int32.TryParse(datum.Split('/')[0], out m)) return false;
                else if (!Int32.TryParse(datum.Split('/')[1], out t)) return false;
                else if (!Int32.TryParse(datum.Split('/')[2], out j)) return false;
            }
            //Datumsart "DE"
            else if (datum.IndexOf('.') > 0)
            {
                if (datum.Split('.').Length != 3) return false;
                else if (!Int32.TryParse(datum.Split('.')[0], out t)) return false;
                else if (!Int32.TryParse(datum.Split('.')[1], out m)) return false;
                else if (!Int32.TryParse(datum.Split('.')[2], out j)) return false;
            }
            else return false;

            //Plausibilität:
            if (t < 1 || t > 31) return false;
            else if (m < 1 || m > 12) return false;
            else
            {
                //Jahr-100 Problem: Wenn 2-stelliges Jahr eingegeben, dann ist es größer als 1950 bzw. kleiner 2050
                if (j < 100)
                {
                    // Boundary: 50 maps to 2050 and 51 to 1951; years with three or more digits
                    // are kept as given.
                    if (j > 50) j = j + 1900;
                    else j = j + 2000;
                }

                // The final check uses the real month length, including leap years; e.g. day 31 in
                // month 4 fails, and day 29 in month 2 of 2023 fails.
                return t <= DateTime.DaysInMonth(j, m); //<<< Rückgabe
            }
        }

        /// <summary>
        /// Maps true to SQL_TRUE and false to SQL_FALSE, giving "1" or "0".
        /// </summary>
        public static string GetSQLBoolStr(Boolean boolWert)
        {
            return GetSQLBoolStr(boolWert ? SQL_TRUE : SQL_FALSE);
        }

        public static string GetSQLBoolStr(Int32 boolWert)
        {
            // Any nonzero value maps to "1", so 2 or -1 also count as true.
            if (boolWert == SQL_FALSE) return SQL_FALSE.ToString(); //=> 0
            else return SQL_TRUE.ToString(); //=> 1
        }
        #endregion

        public static string GetSQLStrColNullOrEmptyCond(string columnName)
        {
            string result = "";
            result += "(";
            // Matches NULL and empty text alike; e.g. "Name" gives ((Name IS NULL) OR (Name =
            // '')).
            result += "(" + columnName;
            result += " IS NULL)";
            result += " OR ";
            result += "(" + columnName;
            result += " = '')";
            result += ")";
            return result;
        }
        public static string GetSQLStrCond(string columName, String condContent)
        {
            string result = "";
            // Null or empty content matches missing values through GetSQLStrColNullOrEmptyCond.
            // Otherwise it builds an equality with the value passed through Strop.AQS.
            if (String.IsNullOrEmpty(condContent))
            {
                result += GetSQLStrColNullOrEmptyCond(columName);
            }
            else
            {
                result += columName + " = " + Strop.AQS(condContent);
            }
            return result;
        }

        public static string GetSQLDateCond(string columName, string relop, DateTime condContent)
        {
            string result = "";
            // relop is trimmed and placed between the column and the literal, without validation;
            // e.g. " >= " gives col >= #Y-M-D# under Access.
            result += columName + " " + relop.Trim() + " " + GetSQLDateStr(condContent);
            return result;
        }
        /// <summary>
        /// Same as GetSQLDateCond but uses GetSQLDateTimeStr, so the time of day is included.
        /// </summary>
        public static string GetSQLDateTimeCond(string columName, string relop, DateTime condContent)
        {
            string result = "";
            result += columName + " " + relop.Trim() + " " + GetSQLDateTimeStr(condContent);
            return result;
        }

        #region Get...
        public static Int32 GetInt(String SQLCommand)
        {
            return GetInt(SQLCommand, 0);
        }
        /// <summary>
        /// The scalar getters read the first cell of the first row as text through GetString and
        /// convert it with GeneralTools. An empty result or a swallowed failure hands the converter
        /// the empty string.
        /// </summary>
        public static Int32 GetInt(String SQLCommand, Int32 Default)
        {
            return GeneralTools.ToInt(GetString(SQLCommand), Default);
        }
        public static Double GetDouble(String SQLCommand)
        {
            return GetDouble(SQLCommand, 0);
        }
        public static Double GetDouble(String SQLCommand, Double Default)
        {
            return GeneralTools.ToDouble(GetString(SQLCommand), Default);
        }
        public static String GetString(String SQLCommand)
        {
            return GetString(SQLCommand, String.Empty);
        }
        public static String GetString(String SQLCommand, String Default)
        {
            // Default is returned only for no rows or a swallowed failure; a NULL cell becomes ""
            // through DBNull.ToString, not Default.
            DataTable dtbl = GetDataTable(SQLCommand);
            if (dtbl == null || dtbl.Rows.Count == 0) return Default;
            else return dtbl.Rows[0][0].ToString();
        }

        public static Boolean GetBool(String SQLCommand)
        {
            return GetBool(SQLCommand, false);
        }

        public static Boolean GetBool(String SQLCommand, Boolean Default)
        {
            // The default is encoded as 1 or 0, and the result is true only if the integer equals
            // 1, so a stored 2 or -1 reads as false.
            return GetInt(SQLCommand, Default ? SQL_TRUE : SQL_FALSE) == SQL_TRUE;
        }

        public static DateTime? GetDate(String SQLCommand)
        {
            DataTable dtbl = GetDataTable(SQLCommand);
            if (dtbl == null || dtbl.Rows.Count == 0) return null;
            Object dtlcell = dtbl.Rows[0][0];
            // Only a cell already typed DateTime is returned; DBNull or a date stored as text
            // yields null.
            if (dtlcell is DateTime) return (DateTime)dtlcell;
            else return null;
        }

        public static List<T> GetList<T>(String SQLCommand)
        {
            List<T> ret = new List<T>();
            DataTable dtbl = GetDataTable(SQLCommand);
            if (dtbl == null) return ret;
            
            foreach (DataRow dr in dtbl.Rows)
            {
                    // The is-test requires the exact boxed type, so an int column read as
                    // List<long> yields an empty list, and DBNull cells are skipped. Only column 0
                    // is used.
                    if(dr[0] is T) ret.Add((T)dr[0]);
            }
            
            return ret;
        }

        public static T GetFromDataRow<T>(DataRow dr, string fieldname, T def)
        {
            // Returns def for a null row or a DBNull field, then dispatches on T. string, double,
            // DateTime, short and int are unboxed as such, and decimal is read from a stored
            // double. bool is read from an int, where 0 is false and anything else true. Nullable
            // double and DateTime go through Convert.ChangeType on the underlying type. Any other
            // T yields def.
            if (dr == null) return def;
            else if (dr.IsNull(fieldname)) return def;
            else if (typeof(T) == typeof(string)) return (T)dr[fieldname];
            else if (typeof(T) == typeof(double)) { var val = (double)dr[fieldname]; return (T)Convert.ChangeType(val, typeof(T)); }
            else if (typeof(T) == typeof(Nullable<double>)) 
            { var val = dr[fieldname]; 
             var t = typeof(T);
             t = Nullable.GetUnderlyingType(t) ?? t;
             return (null != val && DBNull.Value != val) ? (T)Convert.ChangeType(val, t) : default(T); 
            }
            else if (typeof(T) == typeof(decimal)) { var val = (decimal)(double)dr[fieldname]; return (T)Convert.ChangeType(val, typeof(T)); }
            else if (typeof(T) == typeof(short)) { var val = (short)dr[fieldname]; return (T)Convert.ChangeType(val, typeof(T)); }
            else if (typeof(T) == typeof(int)) { var val = (int)dr[fieldname]; return (T)Convert.ChangeType(val, typeof(T)); }
            else if (typeof(T) == typeof(bool)) { var val = (int)dr[fieldname]; return (T)Convert.ChangeType(val == 0 ? false : true, typeof(T)); }
            else if (typeof(T) == typeof(DateTime)) { var val = (DateTime)dr[fieldname]; return (T)Convert.ChangeType(val, typeof(T)); }
            else if (typeof(T) == typeof(Nullable<DateTime>)) 
            { var val = dr[fieldname]; 
              var t = typeof(T);
              t = Nullable.GetUnderlyingType(t) ?? t;
              return (null != val && DBNull.Value != val) ? (T)Convert.ChangeType(val, t) : default(T); 
            }
            else return def;
        }

        public static List<String> GetStringList(String SQLCommand)
        {
            List<String> ret = new List<string>();
            DataTable dtbl = GetDataTable(SQLCommand);
            if (dtbl == null || dtbl.Rows.Count == 0) return ret;

            foreach (DataRow dr in dtbl.Rows)
            {
                // Every row contributes its first cell's text, with NULL cells turning into "". An
                // empty or failed query gives an empty list, never null.
                ret.Add(dr[0].ToString());
            }
            return ret;
        }

        public static object GetFirstFromQuery(String SQLCommand)
        {
            DbCommand cmd = Datasource.NewDbCommand(SQLCommand);
            // Uses a reader directly without try/catch, so errors propagate regardless of
            // FireSQLExceptions. Only the first row is read, and DBNull becomes null.
            DbDataReader reader = cmd.ExecuteReader();

            object result;
            if (reader.Read() && reader[0] != null && reader[0] != DBNull.Value)
                result = reader[0];
            else
                result = null;
            reader.Close();
            return result;
        }
        /// <summary>
        /// Liefert den Wert eines Feldes in einer bestimmten Zeile
        /// </summary>
        /// <param name="tablename">Tabellenname</param>
        /// <param name="columnname">Spaltenname</param>
        /// <param name="idColName">Feldname des KEYFELDES</param>
        /// <param name="recID"> Keyfield</param>
        /// <param name="defVal"></param>
        /// <returns></returns>
        public static string GetTableFieldValStr(string tablename, string columnname, string idColName, string recID, string defVal = "")
        {
            // recID is wrapped with Strop.AQS. defVal comes back when no row matches, while a NULL
            // field value gives "" as in GetString.
            return GetString("select " + columnname + " from " + tablename + " where " + idColName + " = " + Strop.AQS(recID), defVal);
        }
        #endregion

        #region Null/Link/Server
        public static string FieldLink(string tableAlias1, string fieldName1, string tableAlias2, string fieldName2)
        {
            // Aliases are trimmed and omitted when blank; e.g. ("a", "ID", " b ", "AID") gives
            // a.ID = b.AID, and blank aliases give ID = AID.
            String result = fieldName1 + " = ";
            if (!string.IsNullOrWhiteSpace(tableAlias1))
            {
                result = tableAlias1.Trim() + "." + result;
            }
            if (!string.IsNullOrWhiteSpace(tableAlias2))
            {
                result += tableAlias2.Trim() + ".";
            }
            result += fieldName2;
            return result;
        }
        public static string NullLink(string tableAlias1, string fieldName1, string tableAlias2, string fieldName2)
        {
            String result = "";
            String bef = fieldName1, aft = fieldName2;
            if (!string.IsNullOrWhiteSpace(tableAlias1))
            {
                bef = tableAlias1.Trim() + "." + bef;
            }
            if (!string.IsNullOrWhiteSpace(tableAlias2))
            {
                aft = tableAlias2.Trim() + "." + aft;
            }

            // Treats NULL and '' as equal: the clauses match equal values, both sides NULL, or one
            // side '' with the other NULL. E.g. aliases a and b with fields X and Y start with
            // ((a.X = b.Y) OR (a.X IS NULL AND b.Y IS NULL) ...
            result += "(" + bef + " = " + aft + ")";
            result += " OR (" + bef + " IS NULL AND " + aft + " IS NULL)";
            result += " OR (" + bef + " = '' AND " + aft + " IS NULL)";
            result += " OR (" + bef + " IS NULL AND " + aft + " = '')";
            result = "(" + result + ")";
            return result;
        }

        public static int ServerConnectionType()
        {
            // OLE DB is used for Access, for USEOLE and whenever FORCE_OLEDB is set; every other
            // case uses the SQL Server connection type.
            if (SQL_SERVER_TYPE == SQL_SERVER_TYPE_ACCESS || SQL_SERVER_TYPE == SQL_SERVER_TYPE_USEOLE || FORCE_OLEDB) 
                return DBSource.OLECON;
            else 
                return DBSource.SQLSERVERCON;
        }
        #endregion

        #region DataTable Helper
        /// <summary>
        /// Erstellt eine DataColumn, die Float-Werte untersützt.
        /// </summary>
        /// <param name="columnName">Name der neu erstellten Column.</param>
        /// <returns>DataColumn</returns>
        public static System.Data.DataColumn BuildFloatColumn(String columnName)
        {
            // Nullable double column whose DefaultValue of 0.0 fills new rows that leave it unset.
            return new System.Data.DataColumn(columnName, System.Type.GetType("System.Double"))
            {
                AllowDBNull = true,
                DefaultValue = 0.0
            };
        }
        #endregion
        #region Copy DataRow
        public static string CopyDataRow(string tableName, DataRow dr, string keyfield)
        {
            // Inserts a copy of the row under a fresh key. Each column becomes a typed SqlHelper
            // field chosen by its DataType: NULL as an empty SqlField, decimal converted to
            // double, int reparsed from text, and anything else as invariant-culture text.
            // keyfield is then overwritten with the new key. The key is returned even when ExecSQL
            // swallows an INSERT error.
            String key = Strop.GetUniqueID();
            SqlHelper sh = new SqlHelper();
            object val;
            foreach (System.Data.DataColumn colt in dr.Table.Columns)
            {
                if (dr.IsNull(colt.ColumnName)) sh[colt.ColumnName] = new SqlField();
                else
                {
                    val = dr[colt.ColumnName];
                    if (colt.DataType == typeof(DateTime)) sh[colt.ColumnName] = new SqlTimeField(val as DateTime?);
                    else if (colt.DataType == typeof(double)) sh[colt.ColumnName] = new SqlFloatField(val as double?);
                    else if (colt.DataType == typeof(decimal)) sh[colt.ColumnName] = new SqlFloatField(((val as decimal?) == null) ? (double?)null : (double?)(val as decimal?));
                    else if (colt.DataType == typeof(bool)) sh[colt.ColumnName] = new SqlBoolField((bool)val);
                    else if (colt.DataType == typeof(int)) sh[colt.ColumnName] = new SqlIntField(Int32.Parse(val.ToString()));
                    else { sh[colt.ColumnName] = new SqlField(Convert.ToString(val, CultureInfo.InvariantCulture)); }
                }
            }
            sh[keyfield] = new SqlField(key);
            QueryTools.ExecSQL(sh.Insert(tableName));
            return key;
        }
        #endregion

        public static string ConcatFilters(string firstFilter, string secondFilter)
        {
            // Empty filters drop out, and two non-empty ones are parenthesised and joined; e.g.
            // "A=1" and "B=2" give (A=1) AND (B=2).
            if (String.IsNullOrEmpty(firstFilter)) return secondFilter;
            else if (String.IsNullOrEmpty(secondFilter)) return firstFilter;
            return "(" + firstFilter + ") AND (" + secondFilter + ")";
        }

        public static bool TableExists(string tablename)
        {
            // FireSQLExceptions is forced to true, so the GetInt, GetString and GetDataTable chain
            // rethrows instead of returning a default. Any exception then counts as the table not
            // existing, and finally restores the caller's setting.
            bool FSE = FireSQLExceptions;
            bool result = false;
            try
            {
                //Fehler provozieren
                FireSQLExceptions = true;
                try
                {
                    GetInt("SELECT COUNT(*) FROM " + tablename);
                    result = true;
                }
                catch { }
            }
            finally
            {
                //Wiederherstellung
                FireSQLExceptions = FSE;
            }
            return result;
        }

        public static bool ColumnExists(string tablename, string columnname)
        {
            // Same forced-exception probe as TableExists, but reporting whether the column exists.
            bool FSE = FireSQLExceptions;
            bool result = false;
            try
            {
                //Fehler provozieren
                FireSQLExceptions = true;
                try
                {
                    // TOP 1 limits the read. An existing column in an empty table still succeeds,
                    // because only an error counts as absence.
                    GetInt("SELECT TOP 1 " + columnname + " FROM " + tablename);
                    result = true;
                }
                catch { }
            }
            finally
            {
                //Wiederherstellung
                FireSQLExceptions = FSE;
            }
            return result;
        }

        public static string BuildGetDateSelect()
        {
            string result = "";
            // Returns the dialect's current-date function text, or "" for other dialects.
            if (SQL_SERVER_TYPE == SQL_SERVER_TYPE_ACCESS) result = "DATE()";
            if (SQL_SERVER_TYPE == SQL_SERVER_TYPE_MSSQL) result = "GETDATE()";
            return result;
        }

        public static bool IndexExists(string tableName, string indexName)
        {
            
            try
            {
                // Index metadata comes from the connection's GetSchema("Indexes") collection and
                // is filtered in memory with DataTable.Select on table_name and index_name. Any
                // error, including those columns being absent, reports false.
                DataTable schema = Datasource.MyCon.GetSchema("Indexes");

                DataRow[] rows = schema.Select("table_name=" + Strop.AQS(tableName) + " and index_name=" + Strop.AQS(indexName));
                return rows.Length > 0;
            }
            catch
            {
                return false;
            }
        }

        public static bool CreateIndex(string tableName, string indexName, string indexFieldList)
        {
            // An existing index counts as success. FireSQLExceptions is forced on so ExecSQL
            // rethrows. SqlClient and OleDb failures return false, while other exception types
            // propagate after finally restores the flag.
            if (IndexExists(tableName, indexName)) return true;
            else
            {
                String lSql = "CREATE INDEX " + indexName + " ON " + tableName + " (" + indexFieldList + ")";
                bool FSE = FireSQLExceptions;

                try
                {
                    //Fehler provozieren
                    FireSQLExceptions = true;
                    ExecSQL(lSql);
                }
                catch (SqlException)
                {
                    //Aus welchem Grund auch immer, haben wir den Index nicht anlegen können. Wahrscheinlich kann man es aus irgendeinem grund (auch für Read-only Zugriffe) nicht machen oder auch der ODBC-Treiber kann es nicht
                    return false;
                }
                catch (OleDbException)
                {
                    //Aus welchem Grund auch immer, haben wir den Index nicht anlegen können. Wahrscheinlich kann man es aus irgendeinem grund (auch für Read-only Zugriffe) nicht machen oder auch der ODBC-Treiber kann es nicht
                    return false;
                }
                finally
                {
                    //Wiederherstellung
                    FireSQLExceptions = FSE;
                }
                return true;
            }
        }

        public static bool DropIndex(string tableName, string indexName)
        {
            // Returns false when the index is not found. Otherwise it returns true once the DROP
            // is issued, which with FireSQLExceptions false also covers a DROP that failed
            // silently.
            if (!IndexExists(tableName, indexName)) return false;
            else
            {
                String lSql = "DROP INDEX " + indexName + " ON " + tableName;
                ExecSQL(lSql);
                return true;
            }
        }


        public static bool PrimaryKeyExists(string tableName, string keyColumn)
        {
            try
            {
                DataTable myColumns;
                // SchemaOnly with KeyInfo asks the provider for column metadata, including key
                // flags, without fetching rows. The command and reader are disposed before the
                // schema table is inspected.
                using (DbCommand command = Datasource.NewDbCommand("select top 1 * from " + tableName))
                using (DbDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo))
                    myColumns = reader.GetSchemaTable();

                DataRow[] dr = myColumns.Select("ColumnName=" + Strop.AQS(keyColumn));

                // True only if the schema has an IsKey column, exactly one entry matches
                // keyColumn, and its IsKey is true. Any exception, such as a missing table, gives
                // false.
                if (myColumns.Columns.Contains("IsKey") && dr != null && dr.Length == 1)
                {
                    DataRow rw = dr[0];

                    bool ret = !rw.IsNull("IsKey") && (bool)rw["IsKey"];

                    return ret;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        public static bool CreateColumn(string tableName, string columnName, string typ)
        {
            bool success = false;
            // Up to 10 ALTER TABLE attempts, sleeping 100 ms after each DbException. After ten
            // failures tries reaches 0, the loop ends and KCDbException is thrown. Errors that are
            // not DbException leave the loop at once, and the caller's FireSQLExceptions is
            // restored in finally either way.
            int tries = 10;
            bool FSE = FireSQLExceptions;
            try
            {
                //Fehler provozieren
                FireSQLExceptions = true;
                do
                {
                    try
                    {
                        --tries;
                        ExecSQL("ALTER TABLE " + tableName + " ADD " + columnName + " " + typ);
                        success = true;
                    }
                    catch (DbException)
                    {
                        Debug.WriteLine(String.Format("ALTER TABLE: Das Erzeugen der Spalte {1} vom Typ {2} in der Tabelle {0} fehlgeschlagen.", tableName, columnName, typ));
                        Thread.Sleep(100);
                    }
                }
                while (!success && tries > 0);
                if (!success) throw new KCDbException(String.Format("ALTER TABLE: Das Erzeugen der Spalte {1} vom Typ {2} in der Tabelle {0} fehlgeschlagen.", tableName, columnName, typ));
            }
            catch
            {
                throw;
            }
            finally
            {
                //Wiederherstellung
                FireSQLExceptions = FSE;
            }
            return success;
        }
    }
}
