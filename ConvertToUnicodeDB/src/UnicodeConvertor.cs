/*
 * Converts an Oracle schema's character columns to national character types, and provides an
 * Access convertor that does nothing. The Oracle run works through the tables from GetTableDef one
 * at a time. GetNonUicodeFields decides, for each CHAR, VARCHAR, VARCHAR2 or CLOB column, whether
 * it can be changed in place or must go through a temporary column. ToUnicodeDB then issues
 * MODIFY, ADD, UPDATE, DROP and RENAME statements in that order inside one transaction per table.
 * Progress is shared with listeners through the inherited availableMsg, curNum, maxNum and
 * canceled fields and the Raise*Event calls.
 */
using System;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ConvertToUnicodeDB
{
   /// <summary>
   /// Oracle Unicode database convertor
   /// </summary>
    class OracleUnicodeConvertor : DatabaseConvertor
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public OracleUnicodeConvertor(string _schema)
            : base()
        {
            this.DBMY_Type = DBMS_TYPE.eORACLE;
            this.schema = _schema;
        }

        #endregion

        #region main conversion functions

        /// <summary>
        /// Convert the database to unicode
        /// </summary>
        /// <param name="conn">Connection object</param>
        /// <returns>true: succeeded, false: failed</returns>
        public override bool ToUnicodeDB(OdbcConnection conn)
        {
            List<TableDef> tables;
            Dictionary<string, ColumnDef> columnDict;
            Dictionary<string, UnicodeFieldDef> newColumnDict;
            OdbcCommand cmd = null;
            OdbcTransaction trans;
            StringBuilder SQL_All = new StringBuilder();
            StringBuilder SQL_Type = new StringBuilder();
            StringBuilder SQL_Update = new StringBuilder();
            int i, j, k;
            int beginPos;
            bool hasError;

            // The cancel flag is reset so an earlier cancel does not stop this run; it is checked
            // only at the top of each table, so a cancel takes effect between tables and never in
            // the middle of one.
            this.canceled = false;
            // The message buffer is cleared only here, so later appends build one running log for
            // the whole conversion.
            this.availableMsg.Remove(0,availableMsg.Length);
            this.availableMsg.Append("Retrieve table definition...");
            this.RaiseMessageEvent();
            tables = GetTableDef(conn);
            // A null table list is the only path that returns false; every other outcome,
            // including failed or canceled tables, returns true.
            if (tables == null)
            {
                this.availableMsg.AppendFormat("Failed{0}",Environment.NewLine);
                this.RaiseMessageEvent();
                return false;
            }
            this.availableMsg.AppendFormat("Succeeded{0}", Environment.NewLine);
            this.RaiseMessageEvent();
            availableMsg.AppendFormat("Enumerate tables to support unicode...{0}", Environment.NewLine);
            RaiseMessageEvent();
            curNum = 0;
            // Each table has six progress steps, set as beginPos * 6 + 1 through + 6; with 10
            // tables maxNum is 60 and the table at index 3 moves curNum through 19 to 24.
            maxNum = tables.Count * 6;
            // i counts converted tables, j counts tables with nothing to convert and k counts
            // failed tables; they feed the summary at the end.
            i = j = k = 0;
            for (beginPos = 0; beginPos < tables.Count; beginPos++)
            {
                if (canceled)
                    break;
                TableDef tableDef = tables[beginPos];
                availableMsg.AppendFormat("\t [{0}]........", tableDef.TABLE_NAME);
                RaiseMessageEvent();

                columnDict = GetColumnDef(conn, tableDef);
                curNum = beginPos * 6 + 1;
                RaiseBarEvent();
                newColumnDict = GetNonUicodeFields(columnDict);
                // A table with no convertible columns is counted as passed without opening a
                // transaction, and its remaining progress steps are skipped.
                if (newColumnDict.Count < 1)
                {
                    availableMsg.AppendFormat("Passed{0}", Environment.NewLine);
                    RaiseMessageEvent();
                    j++;
                    continue;
                }
                curNum = beginPos * 6 + 2;
                RaiseBarEvent();
                // Each table gets its own transaction, so an ODBC error rolls back only the
                // current table and the loop continues with the next one.
                trans = conn.BeginTransaction();
                hasError = false;
                try
                {
                    cmd = new OdbcCommand();
                    // A timeout of zero means the command is never timed out, since the full-table
                    // UPDATE can run for a long time on large tables.
                    cmd.CommandTimeout = 0;
                    cmd.Connection = conn;
                    cmd.Transaction = trans;
                    SQL_All.Remove(0, SQL_All.Length);      // ALTER TABLE statements for direct alteration
                    SQL_Type.Remove(0, SQL_Type.Length);    // ALTER TABLE statements for rename
                    SQL_Update.Remove(0, SQL_Update.Length);  // UPDATE    statements

                    foreach (KeyValuePair<string, UnicodeFieldDef> kvp in newColumnDict)
                    {
                        // Columns that can be altered directly are gathered into a single MODIFY
                        // list; the rest need a temporary column that is added, filled, and then
                        // renamed over the original after it is dropped.
                        if (kvp.Value.canAlterDirectly)
                        {
                            if (SQL_All.Length > 0)
                            {
                                SQL_All.AppendFormat(",{0}", Environment.NewLine);
                            }
                            // Each entry looks like "NAME" NVARCHAR2 (50), with any double quote
                            // in the name doubled by QuoteIdentifier.
                            SQL_All.AppendFormat("\"{0}\" {1}", QuoteIdentifier(kvp.Value.name), kvp.Value.fieldDef);
                        }
                        else
                        {
                            if (SQL_Type.Length > 0)
                            {
                                SQL_Type.AppendFormat(",{0}", Environment.NewLine);
                            }
                            SQL_Type.AppendFormat("\"{0}\" {1}", QuoteIdentifier(kvp.Value.tempName), kvp.Value.fieldDef);
                            if (SQL_Update.Length > 0)
                            {
                                SQL_Update.AppendFormat(",{0}", Environment.NewLine);
                            }
                            // Each assignment copies the original column into its temporary column
                            // through TO_NCLOB, for example "NOTE_Temp"=TO_NCLOB("NOTE").
                            SQL_Update.AppendFormat("\"{0}\"=TO_NCLOB(\"{1}\")", QuoteIdentifier(kvp.Value.tempName), QuoteIdentifier(kvp.Value.name));
                        }
                    }
                    if (SQL_All.Length > 0)
                    {
                        // For example: ALTER TABLE "T" MODIFY ("NAME" NVARCHAR2 (50), "CODE" NCHAR
                        // (10)).
                        cmd.CommandText = String.Format("ALTER TABLE \"{0}\" {1} MODIFY ({2}) ", QuoteIdentifier(tableDef.TABLE_NAME), Environment.NewLine,SQL_All.ToString());
                        cmd.ExecuteNonQuery();
                    }
                    curNum = beginPos * 6 + 3;
                    RaiseBarEvent();

                    // add fields
                    if (SQL_Type.Length > 0)
                    {
                        cmd.CommandText = String.Format("ALTER TABLE \"{0}\" {1} ADD ({2})", QuoteIdentifier(tableDef.TABLE_NAME), Environment.NewLine, SQL_Type.ToString());
                        cmd.ExecuteNonQuery();
                    }
                    curNum = beginPos * 6 + 4;
                    RaiseBarEvent();

                    // update the value for the new fields
                    if (SQL_Update.Length > 0)
                    {
                        // The UPDATE has no WHERE clause, so every row's temporary columns are
                        // filled in one statement.
                        cmd.CommandText = string.Format("UPDATE \"{0}\" SET {1} ", QuoteIdentifier(tableDef.TABLE_NAME), SQL_Update.ToString());
                        cmd.ExecuteNonQuery();
                    }
                    curNum = beginPos * 6 + 5;
                    RaiseBarEvent();

                    // drop their former types
                    if (SQL_Type.Length > 0)
                    {
                        // For each temporary column the original is dropped first and then the
                        // temporary one is renamed; the rename would fail if the original name
                        // were still in use.
                        foreach (KeyValuePair<string, UnicodeFieldDef> kvp in newColumnDict)
                        {
                            if (!kvp.Value.canAlterDirectly)
                            {
                                // CASCADE CONSTRAINTS also drops any constraints that involve the
                                // original column.
                                cmd.CommandText = string.Format("ALTER TABLE \"{0}\" DROP(\"{1}\") CASCADE CONSTRAINTS", QuoteIdentifier(tableDef.TABLE_NAME), QuoteIdentifier(kvp.Value.name));
                                cmd.ExecuteNonQuery();

                                cmd.CommandText = string.Format("ALTER TABLE \"{0}\" RENAME COLUMN \"{1}\" TO \"{2}\"", QuoteIdentifier(tableDef.TABLE_NAME), QuoteIdentifier(kvp.Value.tempName), QuoteIdentifier(kvp.Value.name));
                                cmd.ExecuteNonQuery();
                            }
                        }

                    }
                    availableMsg.AppendFormat("succeeded{0}", Environment.NewLine);
                    RaiseMessageEvent();
                }
                catch (OdbcException ex)
                {
                    // Only ODBC errors are caught; the error text is logged and the table is
                    // counted as failed below.
                    this.availableMsg.AppendFormat("Failed{0}ODBC Error:{1}{0}", Environment.NewLine, ex.Message);
                    RaiseMessageEvent();
                    hasError = true;
                }
                // A new command is created for each table, so the current one is disposed here
                // before the commit or rollback.
                cmd.Dispose();
                if (hasError)
                {
                    trans.Rollback();
                    k++;
                }
                else
                {
                    trans.Commit();
                    i++;
                }
                curNum = beginPos * 6 + 6;
                RaiseBarEvent();
            }
            // The flag is cleared so a cancel does not carry over into the next call.
            canceled = false;
            // beginPos can stop short of the table count only when the loop broke on the cancel
            // flag.
            if (beginPos < tables.Count)
            {
                this.availableMsg.AppendFormat("{0}Conversion has been canceled",Environment.NewLine);
            }
            else
            {
                this.availableMsg.AppendFormat("{0}Conversion has succeeded", Environment.NewLine);
            }
            this.availableMsg.AppendFormat("{0}-----------------------------------------------------------------------------------{0}", Environment.NewLine);
            // beginPos equals the number of tables reached, which is every table unless the run
            // was canceled.
            this.availableMsg.AppendFormat("Tables have been scanned:                            {0}{1}",beginPos,Environment.NewLine);
            this.availableMsg.AppendFormat("Tables have no need to convert(Passed):              {0}{1}", j,Environment.NewLine);
            this.availableMsg.AppendFormat("Tables have been successfully converted(Succeeded):  {0}{1}", i,Environment.NewLine);
            this.availableMsg.AppendFormat("Tables have failed to be converted(Failed):          {0}{1}", k,Environment.NewLine);
            RaiseMessageEvent();
            return true;

        }


        /// <summary>
        /// Ger non unicode fields from the given table
        /// </summary>
        /// <param name="columnDict">Column definitions</param>
        /// <returns>A dictionary with name->definition mappings</returns>
        public Dictionary<string, UnicodeFieldDef> GetNonUicodeFields(Dictionary<string, ColumnDef> columnDict)
        {
            int length;
            // Returns null for a null input; otherwise returns a map keyed by column name holding
            // only CHAR, CLOB, VARCHAR and VARCHAR2 columns, with other types skipped, so an empty
            // map means nothing to convert.
            if (columnDict == null)
                return null;
            Dictionary<string, UnicodeFieldDef> ret = new Dictionary<string, UnicodeFieldDef>();
            UnicodeFieldDef newDef = null;
            StringBuilder typeFormat = new StringBuilder();
            List<string> TempFieldList = new List<string>();
            string tempName;
            ColumnDef column;
            foreach (KeyValuePair<string, ColumnDef> kvp in columnDict)
            {
                column = kvp.Value;
                switch (column.TYPE_NAME.ToUpper())
                {
                    case "CHAR":
                        newDef = new UnicodeFieldDef();
                        newDef.canAlterDirectly = true;
                        newDef.name = column.COLUMN_NAME;
                        // The base name is cut to 20 characters before "_Temp" is added, so a
                        // 24-character name keeps its first 20 characters and the result is 25
                        // characters long.
                        tempName = column.COLUMN_NAME;
                        if (tempName.Length > 20)
                            tempName = tempName.Substring(0, 20);
                        newDef.tempName = string.Format("{0}_Temp", tempName);
                        // GetFieldTempName receives the table's columns and the temporary names
                        // already chosen for this table, and its result replaces the formatted
                        // name.
                        newDef.tempName = DatabaseConvertor.GetFieldTempName(columnDict, TempFieldList, newDef.tempName);
                        typeFormat.Remove(0, typeFormat.Length);
                        // CHAR(n) becomes NCHAR (n), using COLUMN_SIZE exactly as the metadata
                        // reported it.
                        typeFormat.AppendFormat("NCHAR ({0})", column.COLUMN_SIZE);
                        newDef.fieldDef = typeFormat.ToString();
                        ret[newDef.name] = newDef;
                        // Each chosen temporary name is recorded so later columns in the same
                        // table can be checked against it.
                        TempFieldList.Add(newDef.tempName);
                        break;
                    case "CLOB":
                        newDef = new UnicodeFieldDef();
                        // CLOB columns cannot be changed in place, so they take the
                        // temporary-column path in ToUnicodeDB.
                        newDef.canAlterDirectly = false;
                        newDef.name = column.COLUMN_NAME;
                        tempName = column.COLUMN_NAME;
                        if (tempName.Length > 20)
                            tempName = tempName.Substring(0, 20);
                        newDef.tempName = string.Format("{0}_Temp", tempName);
                        newDef.tempName = DatabaseConvertor.GetFieldTempName(columnDict, TempFieldList, newDef.tempName);
                        typeFormat.Remove(0, typeFormat.Length);
                        // The format string has no placeholder, so COLUMN_SIZE is ignored and the
                        // result is plain NCLOB.
                        typeFormat.AppendFormat("NCLOB", column.COLUMN_SIZE);
                        // Only a NULLABLE value of "1" gives a nullable column; any other value
                        // gives NOT NULL with a single-space default, which lets the column be
                        // added to a table that already has rows before the UPDATE fills it.
                        if (column.NULLABLE == "1")
                        {
                            typeFormat.Append(" NULL");
                        }
                        else
                        {
                            typeFormat.Append(" DEFAULT ' ' NOT NULL");
                        }
                        newDef.fieldDef = typeFormat.ToString();
                        ret[newDef.name] = newDef;
                        TempFieldList.Add(newDef.tempName);
                        break;
                    case "VARCHAR":
                        newDef = new UnicodeFieldDef();
                        newDef.canAlterDirectly = true;
                        newDef.name = column.COLUMN_NAME;
                        tempName = column.COLUMN_NAME;
                        if (tempName.Length > 20)
                            tempName = tempName.Substring(0, 20);
                        newDef.tempName = string.Format("{0}_Temp", tempName);
                        newDef.tempName = DatabaseConvertor.GetFieldTempName(columnDict, TempFieldList, newDef.tempName);
                        typeFormat.Remove(0, typeFormat.Length);
                        // VARCHAR(n) becomes NVARCHAR2 (n) and is changed in place.
                        typeFormat.AppendFormat("NVARCHAR2 ({0})", column.COLUMN_SIZE);
                        newDef.fieldDef = typeFormat.ToString();
                        ret[newDef.name] = newDef;
                        TempFieldList.Add(newDef.tempName);
                        break;
                    case "VARCHAR2":
                        // If COLUMN_SIZE does not parse, length stays 0 and the column takes the
                        // in-place NVARCHAR2 branch.
                        int.TryParse(column.COLUMN_SIZE, out length);
                        // The split is at 4000: a size of 4000 or more goes to NCLOB through a
                        // temporary column, while 255 becomes NVARCHAR2 (255) in place.
                        if (length >= 4000)
                        {
                            newDef = new UnicodeFieldDef();
                            newDef.canAlterDirectly = false;
                            newDef.name = column.COLUMN_NAME;
                            tempName = column.COLUMN_NAME;
                            if (tempName.Length > 20)
                                tempName = tempName.Substring(0, 20);
                            newDef.tempName = string.Format("{0}_Temp", tempName);
                            newDef.tempName = DatabaseConvertor.GetFieldTempName(columnDict, TempFieldList, newDef.tempName);
                            typeFormat.Remove(0, typeFormat.Length);
                            typeFormat.AppendFormat("NCLOB", column.COLUMN_SIZE);
                            if (column.NULLABLE == "1")
                            {
                                typeFormat.Append(" NULL");
                            }
                            else
                            {
                                typeFormat.Append(" DEFAULT ' ' NOT NULL");
                            }
                            newDef.fieldDef = typeFormat.ToString();
                            ret[newDef.name] = newDef;
                            TempFieldList.Add(newDef.tempName);
                        }
                        else
                        {
                            newDef = new UnicodeFieldDef();
                            newDef.canAlterDirectly = true;
                            newDef.name = column.COLUMN_NAME;
                            tempName = column.COLUMN_NAME;
                            if (tempName.Length > 20)
                                tempName = tempName.Substring(0, 20);
                            newDef.tempName = string.Format("{0}_Temp", tempName);
                            newDef.tempName = DatabaseConvertor.GetFieldTempName(columnDict, TempFieldList, newDef.tempName);
                            typeFormat.Remove(0, typeFormat.Length);
                            typeFormat.AppendFormat("NVARCHAR2 ({0})", column.COLUMN_SIZE);
                            newDef.fieldDef = typeFormat.ToString();
                            ret[newDef.name] = newDef;
                            TempFieldList.Add(newDef.tempName);
                        }
                        break;
                    default:
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Escape an identifier for use inside double quotes
        /// </summary>
        /// <param name="name">Identifier</param>
        /// <returns>The escaped identifier</returns>
        private static string QuoteIdentifier(string name)
        {
            // Doubling embedded quotes lets a name sit inside double quotes, so a"b is emitted as
            // "a""b"; a null name is returned as null.
            return name == null ? null : name.Replace("\"", "\"\"");
        }

        #endregion
    }

    /// <summary>
    /// Access Unicode database convertor
    /// </summary>
    class AccessUnicodeConvertor : DatabaseConvertor
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AccessUnicodeConvertor()
        {
            // Only the database type is set; no schema is stored for Access.
            this.DBMY_Type = DBMS_TYPE.eACCESS;
        }

        /// <summary>
        /// Convert Access datanase to unicode
        /// </summary>
        /// <param name="conn">ODBC connection object</param>
        /// <returns>true:success, false:fail</returns>
        public override bool ToUnicodeDB(OdbcConnection conn)
        {
            // Returns success without touching the database and without raising any message or
            // progress events.
            return true;
        }
    }
}
