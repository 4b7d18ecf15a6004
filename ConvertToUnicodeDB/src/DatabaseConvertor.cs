using System;
using System.Text;
using System.Collections.Generic;
using System.Data.Odbc;

namespace ConvertToUnicodeDB
{
    /// <summary>
    /// Base class of the unicode database convertors: connection, DBMS detection, catalog reading
    /// and progress reporting
    /// </summary>
    public abstract class DatabaseConvertor : IUnicodeDBConvertor
    {
        /// <summary>
        /// The DBMS this convertor works on
        /// </summary>
        public DBMS_TYPE DBMY_Type = DBMS_TYPE.eNone;
        /// <summary>
        /// The owner of the tables (Oracle)
        /// </summary>
        public string schema = "";
        /// <summary>
        /// Set to stop the conversion before the next table
        /// </summary>
        public bool canceled = false;
        /// <summary>
        /// Messages not yet handed to the message event's handler
        /// </summary>
        public StringBuilder availableMsg = new StringBuilder();
        /// <summary>
        /// Progress: current step and number of steps
        /// </summary>
        public int curNum = 0;
        public int maxNum = 0;

        /// <summary>
        /// Raised when the progress changes
        /// </summary>
        public event ProgressBarEvent BarEvent;
        /// <summary>
        /// Raised when messages are available
        /// </summary>
        public event ProgressMessageEvent MessageEvent;

        /// <summary>
        /// Maximum value of the progress bar
        /// </summary>
        public int MaxValue
        {
            get { return maxNum; }
        }

        /// <summary>
        /// Current value of the progress bar
        /// </summary>
        public int CurValue
        {
            get { return curNum; }
        }

        protected void RaiseBarEvent()
        {
            if (BarEvent != null)
                BarEvent(this);
        }

        protected void RaiseMessageEvent()
        {
            if (MessageEvent != null)
                MessageEvent(this);
        }

        /// <summary>
        /// Return the messages appended since the last call and empty the buffer
        /// </summary>
        public string GetAvailableMessage()
        {
            string msg = availableMsg.ToString();
            availableMsg.Remove(0, availableMsg.Length);
            return msg;
        }

        /// <summary>
        /// Convert the database to unicode
        /// </summary>
        /// <param name="conn">Connection object</param>
        /// <returns>true: succeeded, false: failed</returns>
        public abstract bool ToUnicodeDB(OdbcConnection conn);

        bool IUnicodeDBConvertor.TestConnection(string connectionString)
        {
            return TestConnection(connectionString);
        }

        OdbcConnection IUnicodeDBConvertor.CreateConnection(string connectionString)
        {
            return CreateConnection(connectionString);
        }

        /// <summary>
        /// Create and open a database connection
        /// </summary>
        /// <param name="connectionString">Connection string</param>
        /// <returns>An open connection, null when it can not be opened</returns>
        public static OdbcConnection CreateConnection(string connectionString)
        {
            OdbcConnection conn = new OdbcConnection(connectionString);
            try
            {
                conn.Open();
                return conn;
            }
            catch (Exception)
            {
                conn.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Test whether a connection can be opened with the connection string
        /// </summary>
        public static bool TestConnection(string connectionString)
        {
            OdbcConnection conn = CreateConnection(connectionString);
            if (conn == null)
                return false;
            conn.Close();
            return true;
        }

        /// <summary>
        /// Identify the DBMS behind a connection from the name of its ODBC driver
        /// </summary>
        public static DBMS_TYPE GetDBMS(OdbcConnection conn)
        {
            string driver = conn.Driver.ToUpper();
            if (driver.StartsWith("SQLSRV32.DLL") || driver.StartsWith("SQLNCLI") || driver.StartsWith("MSODBCSQL") || driver.StartsWith("LIBTDSODBC.SO"))
                return DBMS_TYPE.eMSSQL;
            if (driver.StartsWith("SQORA"))
                return DBMS_TYPE.eORACLE;
            if (driver.StartsWith("ODBCJT32.DLL") || driver.StartsWith("ACEODBC.DLL") || driver.StartsWith("LIBMDBODBC"))
                return DBMS_TYPE.eACCESS;
            if (driver.StartsWith("MYODBC") || driver.StartsWith("LIBMAODBC"))
                return DBMS_TYPE.eMYSQL;
            return DBMS_TYPE.eNone;
        }

        /// <summary>
        /// Get the user tables of the database (for Oracle, those of the schema)
        /// </summary>
        /// <returns>The tables, null when they can not be read</returns>
        public List<TableDef> GetTableDef(OdbcConnection conn)
        {
            OdbcCommand cmd = new OdbcCommand();
            cmd.Connection = conn;
            if (DBMY_Type == DBMS_TYPE.eORACLE)
            {
                cmd.CommandText = "SELECT TABLE_NAME, 'TABLE' AS TABLE_TYPE FROM ALL_TABLES WHERE OWNER = ? ORDER BY TABLE_NAME";
                cmd.Parameters.AddWithValue("OWNER", schema.ToUpper());
            }
            else
            {
                cmd.CommandText = "{call sp_tables}";
            }
            List<TableDef> tables = new List<TableDef>();
            try
            {
                using (cmd)
                using (OdbcDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        if (Convert.ToString(r["TABLE_TYPE"]) != "TABLE")
                            continue;
                        TableDef tbl = new TableDef();
                        tbl.TABLE_NAME = Convert.ToString(r["TABLE_NAME"]);
                        tables.Add(tbl);
                    }
                }
            }
            catch (OdbcException)
            {
                return null;
            }
            return tables;
        }

        /// <summary>
        /// Get the columns of a table in column order
        /// </summary>
        /// <returns>Column name -> column definition</returns>
        public Dictionary<string, ColumnDef> GetColumnDef(OdbcConnection conn, TableDef tbl)
        {
            OdbcCommand cmd = new OdbcCommand();
            cmd.Connection = conn;
            if (DBMY_Type == DBMS_TYPE.eORACLE)
            {
                cmd.CommandText = "SELECT COLUMN_NAME, DATA_TYPE AS TYPE_NAME, TO_CHAR(CHAR_LENGTH) AS \"PRECISION\", DECODE(NULLABLE, 'Y', '1', '0') AS NULLABLE FROM ALL_TAB_COLUMNS WHERE OWNER = ? AND TABLE_NAME = ? ORDER BY COLUMN_ID";
                cmd.Parameters.AddWithValue("OWNER", schema.ToUpper());
            }
            else
            {
                cmd.CommandText = "{call sp_columns (?)}";
            }
            cmd.Parameters.AddWithValue("TABLE_NAME", tbl.TABLE_NAME);
            Dictionary<string, ColumnDef> columns = new Dictionary<string, ColumnDef>(StringComparer.OrdinalIgnoreCase);
            using (cmd)
            using (OdbcDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    ColumnDef col = new ColumnDef();
                    col.COLUMN_NAME = Convert.ToString(r["COLUMN_NAME"]);
                    col.TYPE_NAME = Convert.ToString(r["TYPE_NAME"]);
                    col.COLUMN_SIZE = Convert.ToString(r["PRECISION"]);
                    col.NULLABLE = Convert.ToString(r["NULLABLE"]);
                    columns[col.COLUMN_NAME] = col;
                }
            }
            return columns;
        }

        /// <summary>
        /// Get the indexes of a table (SQL Server)
        /// </summary>
        /// <returns>Index name -> index definition, its key columns in key order</returns>
        public Dictionary<string, IndexDef> GetIndexDef(OdbcConnection conn, TableDef tbl)
        {
            OdbcCommand cmd = new OdbcCommand("{call sp_statistics (?)}", conn);
            cmd.Parameters.AddWithValue("TABLE_NAME", tbl.TABLE_NAME);
            Dictionary<string, IndexDef> indexes = new Dictionary<string, IndexDef>();
            using (cmd)
            using (OdbcDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    // The row of TYPE 0 holds the table's statistics and names no index.
                    string name = Convert.ToString(r["INDEX_NAME"]);
                    if (name.Length == 0)
                        continue;
                    IndexDef index;
                    if (indexes.TryGetValue(name, out index))
                    {
                        index.IndexColumns += "," + Convert.ToString(r["COLUMN_NAME"]);
                        continue;
                    }
                    index = new IndexDef();
                    index.INDEX_NAME = name;
                    index.TYPE = Convert.ToString(r["TYPE"]);
                    index.NON_UNIQUE = Convert.ToString(r["NON_UNIQUE"]);
                    index.IndexColumns = Convert.ToString(r["COLUMN_NAME"]);
                    indexes[name] = index;
                }
            }
            return indexes;
        }

        /// <summary>
        /// A column name that no column of the table and no taken name has
        /// </summary>
        /// <param name="columns">The table's columns</param>
        /// <param name="taken">Names already handed out, may be null</param>
        /// <param name="name">The wanted name</param>
        /// <returns>name itself, or name with the first number that makes it free</returns>
        public static string GetFieldTempName(Dictionary<string, ColumnDef> columns, List<string> taken, string name)
        {
            string tempName = name;
            for (int n = 1; columns.ContainsKey(tempName) || (taken != null && taken.Contains(tempName)); n++)
                tempName = name + n;
            return tempName;
        }

        /// <summary>
        /// A table name that no table and no taken name has
        /// </summary>
        /// <param name="tables">The database's table names</param>
        /// <param name="taken">Names already handed out, may be null</param>
        /// <param name="name">The wanted name</param>
        /// <returns>name itself, or name with the first number that makes it free</returns>
        public static string GetTableTempName(List<string> tables, List<string> taken, string name)
        {
            string tempName = name;
            for (int n = 1; tables.Contains(tempName) || (taken != null && taken.Contains(tempName)); n++)
                tempName = name + n;
            return tempName;
        }
    }

    /// <summary>
    /// Table definition
    /// </summary>
    public class TableDef
    {
        public string TABLE_NAME;
    }

    /// <summary>
    /// Column definition, values as the ODBC catalog gives them
    /// </summary>
    public class ColumnDef
    {
        public string COLUMN_NAME;
        public string TYPE_NAME;
        /// <summary>
        /// Length in characters
        /// </summary>
        public string COLUMN_SIZE;
        /// <summary>
        /// "1" nullable, "0" not nullable
        /// </summary>
        public string NULLABLE;
    }

    /// <summary>
    /// Index definition
    /// </summary>
    public class IndexDef
    {
        public string INDEX_NAME;
        /// <summary>
        /// "1" clustered (primary key)
        /// </summary>
        public string TYPE;
        /// <summary>
        /// "0" unique
        /// </summary>
        public string NON_UNIQUE;
        /// <summary>
        /// Key columns joined with commas in key order
        /// </summary>
        public string IndexColumns;
    }

    /// <summary>
    /// Definition of a column converted to a unicode type
    /// </summary>
    public class UnicodeFieldDef
    {
        public string name;
        public string tempName;
        /// <summary>
        /// The unicode type with its size and nullability
        /// </summary>
        public string fieldDef;
        /// <summary>
        /// true: altered in place, false: through a temporary column
        /// </summary>
        public bool canAlterDirectly;
    }
}
