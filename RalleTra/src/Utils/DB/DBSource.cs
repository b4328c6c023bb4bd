/*
 * Wraps one ADO.NET connection, either OLE DB or SQL Server, chosen once in the constructor, and
 * hands out commands and data adapters of the matching provider. ConStr reaches the connection
 * only when Connect runs, so it must be set before that call. CommandTimeout is copied onto the
 * commands and adapters built from SQL text, and -1 leaves the provider default. SqlField holds
 * one value as text together with its SQLFieldType.
 */
using System;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data;

namespace RalleTra.Utils.DB
{
    public class DBSource
    {
        //allgemeine Verbindungseinstellungen
        public DataSet MyDS;
        public String ConStr { get; set; }
        public DbConnection MyCon { get; set; }
        private int serverConnectionType;
        private bool isConnected = false;
        public const int OLECON = 1;
        public const int SQLSERVERCON = 2;
        /// <summary>
        /// Starts at 0, which is passed on as is; ADO.NET treats a timeout of 0 as no limit.
        /// </summary>
        private int commandTimeout = 0;

        public bool IsConnected  { get { return isConnected; }}
        public int CommandTimeout { get{ return commandTimeout;} set { commandTimeout = value; }}

        //! <summary>
        //! DBSource()
        //! </summary>
        public DBSource(int connectionType)
        {
            ConStr = "";
            MyDS = new DataSet();
            serverConnectionType = connectionType;
            switch (serverConnectionType)
            {
                // Any other connectionType leaves MyCon null, and the methods that choose by
                // connection type then throw.
                case OLECON: MyCon = new OleDbConnection(ConStr); break;
                case SQLSERVERCON: MyCon = new SqlConnection(ConStr); break;
            }
            isConnected = false;
        }
        public int Connect()
        {
            MyCon.ConnectionString = ConStr;
            // If Open throws, the exception reaches the caller and isConnected stays false;
            // otherwise the result is 0.
            MyCon.Open();
            isConnected = true;
            return 0;
        }

        public int Disconnect() {
            // Closes only after a successful Connect, so repeated calls do nothing more.
            if (isConnected) MyCon.Close();
            isConnected = false;
            return 0;
        }

        public bool IsOleConnection()
        {
            return (serverConnectionType == OLECON);
        }
        public bool IsSQLServerConnection()
        {
            return (serverConnectionType == SQLSERVERCON);
        }
        public DbCommand NewDbCommand(string sqlCommand)
        {
            DbCommand ret; 
            if (IsOleConnection()) {
                ret = new OleDbCommand(sqlCommand, MyCon as OleDbConnection);
            }
            else if (IsSQLServerConnection()) {
                ret = new SqlCommand(sqlCommand, MyCon as SqlConnection);
            } else throw new Exception("Inbekannter Treiber für den Datenbank-Zugriff (weder OLE noch SQL-Server)!");
            // -1 keeps the provider default; any other value, 0 included, replaces it.
            if (CommandTimeout != -1) ret.CommandTimeout = CommandTimeout;
            return ret;
        }
        public DbDataAdapter NewDbDataAdapter(string sqlCommand)
        {
            DbDataAdapter ret;
            if (IsOleConnection()) {
                ret =  new OleDbDataAdapter(sqlCommand, MyCon as OleDbConnection);
            }
            else if (IsSQLServerConnection()) {
                ret =  new SqlDataAdapter(sqlCommand, MyCon as SqlConnection);
            }
            else throw new Exception("Unbekannter Treiber für den Datenbank-Zugriff (weder OLE noch SQL-Server)!");
            // An adapter built from SELECT text has only SelectCommand set, so only that command
            // gets the timeout.
            return setDbDataAdapterCommandTimeout(ret);
        }
        /// <summary>
        /// Chooses the provider from the runtime type of the given connection, not from the type
        /// chosen in the constructor.
        /// </summary>
        public DbDataAdapter NewDbDataAdapter(DbConnection myCon, string sqlCommand)
        {
            DbDataAdapter ret;
            if (myCon is OleDbConnection) {
                ret =  new OleDbDataAdapter(sqlCommand, myCon as OleDbConnection);
            }
            else if (myCon is SqlConnection) {
                ret =  new SqlDataAdapter(sqlCommand, myCon as SqlConnection);
            }
            else throw new Exception("Inbekannter Treiber für den Datenbank-Zugriff (weder OLE noch SQL-Server)!");
            return setDbDataAdapterCommandTimeout(ret);
        }

        /// <summary>
        /// Sets the timeout on each adapter command that exists at this moment; commands attached
        /// later keep their own.
        /// </summary>
        private DbDataAdapter setDbDataAdapterCommandTimeout(DbDataAdapter dataAdapter)
        {
            // -1 keeps the provider's default timeout, as in NewDbCommand.
            if (CommandTimeout == -1) return dataAdapter;
            if (dataAdapter != null && dataAdapter.SelectCommand != null) dataAdapter.SelectCommand.CommandTimeout = CommandTimeout; 
            if (dataAdapter != null && dataAdapter.InsertCommand != null) dataAdapter.InsertCommand.CommandTimeout = CommandTimeout;
            if (dataAdapter != null && dataAdapter.UpdateCommand != null) dataAdapter.UpdateCommand.CommandTimeout = CommandTimeout;
            if (dataAdapter != null && dataAdapter.DeleteCommand != null) dataAdapter.DeleteCommand.CommandTimeout = CommandTimeout;

            return dataAdapter;
        }

        /// <summary>
        /// Uses the given command as it stands, so its own CommandTimeout is kept.
        /// </summary>
        public DbDataAdapter NewDbDataAdapter(DbCommand command)
        {
            if (IsOleConnection()) {
                return new OleDbDataAdapter(command as OleDbCommand);
            }
            else if (IsSQLServerConnection()) {
                return new SqlDataAdapter(command as SqlCommand);
            }
            else throw new Exception("Inbekannter Treiber für den Datenbank-Zugriff (weder OLE noch SQL-Server)!");
        }
    }
}

namespace RalleTra.Utils.DB
{
    public class SqlField
    {
        private String content;
        public override string ToString()
        {
            // A null Content prints as the text null.
            if (this != null && content != null)
            {
            return content;
            }
            else return "null";
        }
        public String Content
        {
            get { return content; }
            // Each assignment also stores the text length in Typ.FieldLen, or 0 for null, so Typ
            // must exist before Content is set.
            set { content = value; if (content != null) Typ.FieldLen = content.Length; else Typ.FieldLen = 0;}
        }
        public SQLFieldType Typ { get; set; }
        public String FieldValue
        {
            get
            {
                return Typ.ToSQL(Content);
            }
        }
        public SqlField()
        {
            Typ = new SQLFieldType { FieldType = SQLFieldType.FIELDTYPES.FT_VARCHAR };
        }
        public SqlField(String content)
        {
            // Typ is created first because the Content setter writes to it.
            Typ = new SQLFieldType { FieldType = SQLFieldType.FIELDTYPES.FT_VARCHAR };
            Content = content;
        }
    }
}
