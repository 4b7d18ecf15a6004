/*
 * Converts the char, varchar and text columns of each table in a SQL Server database to nchar,
 * nvarchar and ntext. ToUnicodeDB walks the tables, and for each one works out the columns to
 * change with GetNonUicodeFields. Inside one transaction it drops indexes on columns that can be
 * altered in place, alters those columns, and moves text columns through a temporary column. If an
 * ODBC step fails, that table's transaction is rolled back and ToUnicodeDB2 retries the table by
 * copying it into a new table with Unicode columns and swapping it in. Progress is reported
 * through availableMsg with RaiseMessageEvent and through curNum and maxNum with RaiseBarEvent,
 * and the canceled flag is read at the start of each table.
 */
using System;
using System.Text;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Data;
using System.Data.Odbc;
using System.Linq;

namespace ConvertToUnicodeDB
{
    /// <summary>
    /// Convert a MS-SQL database to Unicode
    /// </summary>
    class MSSQLUnicodeConvertor:DatabaseConvertor
    {
        public MSSQLUnicodeConvertor()
        {
            DBMY_Type = DBMS_TYPE.eMSSQL;
        }

        /// <summary>
        /// Returns false only when the table definitions can not be read; a canceled run or failed
        /// tables still return true and show up in the summary counts.
        /// </summary>
        public override bool ToUnicodeDB(OdbcConnection conn)
        {
            canceled = false;
            // Empties the shared message buffer at the start of the run; every later step appends
            // to it and then raises the message event.
            availableMsg.Remove(0, availableMsg.Length);
            availableMsg.Append("Retrieve table definition...");RaiseMessageEvent();
            List<TableDef> tableList = GetTableDef(conn);
            if (tableList == null)
            {
                availableMsg.AppendFormat("Failed{0}",Environment.NewLine);
                RaiseMessageEvent();
                return false;
            }
            else
            {
                availableMsg.AppendFormat("Succeeded{0}", Environment.NewLine);
                RaiseMessageEvent();
            }
            // Passed to ToUnicodeDB2 so that its copy table gets a name that no existing table
            // uses.
            List<string> tableNameList = new List<string>();
            foreach (TableDef item in tableList)
            {
                tableNameList.Add(item.TABLE_NAME);
            }
            StringBuilder createField = new StringBuilder();
            StringBuilder updateField = new StringBuilder();
            OdbcCommand cmd = null;
            availableMsg.AppendFormat("Enumerate tables to support unicode...{0}", Environment.NewLine);
            RaiseMessageEvent();
            this.curNum = 0;
            // Each table moves the bar through six steps. With 10 tables Maximum is 60, and the
            // table at index 2 moves curNum from 13 to 18.
            this.maxNum = tableList.Count*6;            
            int completedTblCount = 0;
            int passedTblCount = 0;
            int failedTblCount = 0;
            // Declared outside the loop because its final value is both the number of tables
            // scanned and the test for a cancel after the loop.
            int i = 0;
            for (i = 0; i < tableList.Count; i++)
            {
                if (canceled)
                    break;
                TableDef tbl = tableList[i];
                availableMsg.AppendFormat("\t [{0}]........", tbl.TABLE_NAME); RaiseMessageEvent();
                Dictionary<string, ColumnDef> columnDict = GetColumnDef(conn, tbl);
                curNum = i * 6+1;
                RaiseBarEvent();
                Dictionary<string, UnicodeFieldDef>
                    unicodeColumnDict = GetNonUicodeFields(columnDict);
                // A table with no char, varchar or text column is counted as passed and skips the
                // rest of the six steps.
                if (unicodeColumnDict.Count < 1)
                {
                    availableMsg.AppendFormat("Passed{0}", Environment.NewLine); RaiseMessageEvent();
                    passedTblCount++;
                    continue;
                }
                curNum = i * 6 + 2;
                RaiseBarEvent();
                // Each table gets its own transaction, so a failure rolls back only that table's
                // changes and earlier tables stay committed.
                OdbcTransaction transaction = conn.BeginTransaction();
                bool hasFailed = false;
                try
                {   
                    //create a temporary unicode field
                    cmd = new OdbcCommand();
                    // A timeout of 0 makes the command wait with no limit, since altering or
                    // copying a large table can take a long time.
                    cmd.CommandTimeout = 0;
                    cmd.Connection = conn;
                    cmd.Transaction = transaction;                                      
                    // These builders are shared across tables, so they are emptied for each one.
                    createField.Remove(0, createField.Length);
                    updateField.Remove(0, updateField.Length);
                    /* obtain index list */
                    cmd.CommandText = string.Format("EXEC sp_helpindex '{0}'",tbl.TABLE_NAME);
                    // indexList maps an index name to its key list, and indexKind maps the same
                    // name to the "unique " and "clustered " prefix used when it is rebuilt.
                    Dictionary<string, string> indexList = new Dictionary<string, string>();
                    Dictionary<string, string> indexKind = new Dictionary<string, string>();
                    using (OdbcDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            // sp_helpindex returns the index name in column 0, its description
                            // ("clustered, unique, ...") in column 1 and a key list such as
                            // "name, email" in column 2.
                            string iname = r.GetString(0);
                            string idesc = r.GetString(1);
                            string ifield = r.GetString(2);
                            // For the key list "name, email" this gives ",name,email,", so a
                            // search for ",name," matches but one for ",nam," does not.
                            string tmpifld = "," + ifield.Replace(", ", ",") + ",";
                            foreach (KeyValuePair<string, UnicodeFieldDef> item in unicodeColumnDict)
                            {                                
                                // Only columns altered in place are checked, because an index on
                                // such a column has to be dropped before ALTER COLUMN will run.
                                // Only a whole key name matches, not one that sits inside another.
                                if (item.Value.canAlterDirectly && (tmpifld.IndexOf("," + item.Value.name + ",") >= 0))
                                {
                                    indexList[iname] = ifield;
                                    // For a description such as "clustered, unique" the prefix
                                    // becomes "unique clustered ", which goes straight in front of
                                    // "index" in the CREATE statement below.
                                    indexKind[iname] = (idesc.Contains("unique") ? "unique " : "") + (idesc.StartsWith("clustered") ? "clustered " : "");
                                }
                            }
                        }
                    }
                    /* drop all index relevent to the column being modified */
                    foreach (KeyValuePair<string, string> item in indexList)
                    {
                        // The indexes are dropped before any ALTER COLUMN runs.
                        cmd.CommandText=string.Format("Drop index [{0}].[{1}]",tbl.TABLE_NAME,item.Key);
                        cmd.ExecuteNonQuery();
                    }
                    //end of index manipulation
                    foreach (KeyValuePair<string,UnicodeFieldDef> item in unicodeColumnDict)
                    {                        
                        // char and varchar columns are changed in place with ALTER COLUMN; text
                        // columns are collected into one ADD statement and one UPDATE statement
                        // instead.
                        if (item.Value.canAlterDirectly)
                        {
                            cmd.CommandText = string.Format("ALTER TABLE [{0}] {1} ALTER COLUMN [{2}] {3}", tbl.TABLE_NAME, Environment.NewLine, item.Value.name, item.Value.fieldDef);
                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            // With text columns a and b this builds "[a_Temp] ntext NULL" and
                            // "[b_Temp] ntext NULL" joined by a comma and newline, and the
                            // matching "[a_Temp]=[a]" assignments.
                            if (createField.Length > 0)
                                createField.AppendFormat(",{0}", Environment.NewLine);
                            createField.AppendFormat("[{0}] {1}", item.Value.tempName, item.Value.fieldDef);
                            if (updateField.Length > 0)
                                updateField.AppendFormat(",{0}", Environment.NewLine);
                            updateField.AppendFormat("[{0}]=[{1}]", item.Value.tempName, item.Value.name);
                        }
                    }
                    curNum = i * 6 + 3;
                    RaiseBarEvent();//for miles away operation
                    if (createField.Length > 0)
                    {
                        // Adds the temporary ntext columns in one statement.
                        cmd.CommandText = string.Format("ALTER TABLE [{0}] {1} ADD {2}", tbl.TABLE_NAME, Environment.NewLine, createField.ToString());
                        cmd.ExecuteNonQuery();
                    }
                    curNum = i * 6 + 4;
                    RaiseBarEvent();//for miles away operation
                    if (updateField.Length > 0)
                    {
                        // The UPDATE has no WHERE clause, so every row's old text value is copied
                        // into its temporary column.
                        cmd.CommandText = string.Format("UPDATE [{0}] SET {1} ", tbl.TABLE_NAME, updateField.ToString());
                        cmd.ExecuteNonQuery();
                    }
                    curNum = i * 6 + 5;
                    RaiseBarEvent();//for miles away operation
                    // Each original text column is dropped before its temporary column is renamed
                    // to the original name, because the name must be free first.
                    if (createField.Length>0)
                        foreach (KeyValuePair<string, UnicodeFieldDef> item in unicodeColumnDict)
                        {
                            if (!item.Value.canAlterDirectly)
                            {
                                cmd.CommandText = string.Format("ALTER TABLE [{0}] DROP COLUMN [{1}]", tbl.TABLE_NAME, item.Value.name);
                                cmd.ExecuteNonQuery();
                                cmd.CommandText = string.Format("EXEC sp_rename '[{0}].[{1}]','{2}', 'COLUMN'", tbl.TABLE_NAME, item.Value.tempName, item.Value.name);
                                cmd.ExecuteNonQuery();
                            }

                        }
                    //Re-create index
                    foreach (KeyValuePair<string, string> item in indexList)
                    {
                        // Each index is rebuilt as unique and clustered as it was before it was
                        // dropped.
                        cmd.CommandText=string.Format ("Create {3}index [{0}] on [{1}] ({2})",item.Key,tbl.TABLE_NAME,item.Value,indexKind[item.Key]);
                        cmd.ExecuteNonQuery();
                    }
                    availableMsg.AppendFormat("succeeded{0}", Environment.NewLine);RaiseMessageEvent();
                }
                catch (OdbcException odbcex)
                {
                    // Only ODBC errors are caught here; any other exception leaves ToUnicodeDB and
                    // reaches the caller.
                    availableMsg.AppendFormat("Failed{0}ODBC Error:{1}{0}", Environment.NewLine, odbcex.Message); RaiseMessageEvent();
                    hasFailed = true;
                }
                cmd.Dispose();
                if (hasFailed)
                {
                    // Undoes every drop, alter and add made for this table before the copy method
                    // tries again from the unchanged table.
                    transaction.Rollback();
                    //check if old method works?
                    availableMsg.AppendFormat("{0}\t Trying another method to convert...", Environment.NewLine); 
                    // A table that succeeds here counts as converted, and one that fails counts as
                    // failed.
                    if (ToUnicodeDB2(conn, tbl, tableNameList))
                    {
                        availableMsg.AppendFormat("Succeeded{0}", Environment.NewLine);
                        completedTblCount++;
                    }
                    else
                    {
                        failedTblCount++;
                        availableMsg.AppendFormat("Failed again!{0}", Environment.NewLine);
                    }
                    RaiseMessageEvent();
                }
                else
                {
                    transaction.Commit();
                    completedTblCount++;
                }
                // Puts the bar at the last of this table's six steps, whatever path the table
                // took.
                curNum = i * 6 + 6;
                RaiseBarEvent();//for miles away operation
                }//end for
                // Cleared so the next run starts without a pending cancel.
                canceled = false;
                // If every table is processed, i equals Count, so only a break counts as a cancel.
                if (i < tableList.Count)
                {
                    availableMsg.AppendFormat("{0}Conversion has been canceled",Environment.NewLine);
                }
                else
                {
                    availableMsg.AppendFormat("{0}Conversion has succeeded", Environment.NewLine);
                }
                availableMsg.AppendFormat("{0}-----------------------------------------------------------------------------------{0}", Environment.NewLine);
                // This count includes passed, converted and failed tables. After a cancel it is
                // the number of tables finished before the break.
                availableMsg.AppendFormat("Tables have been scanned:                            {0}{1}", i, Environment.NewLine);
                availableMsg.AppendFormat("Tables have no need to convert(Passed):              {0}{1}", passedTblCount, Environment.NewLine);
                availableMsg.AppendFormat("Tables have been successfully converted(Succeeded):  {0}{1}", completedTblCount, Environment.NewLine);
                availableMsg.AppendFormat("Tables have failed to be converted(Failed):          {0}{1}", failedTblCount, Environment.NewLine);
                RaiseMessageEvent();
                return true;
        }
        /// <summary>
        /// Get a dictionary of columns which are not using unicode type
        /// </summary>
        public Dictionary<string, UnicodeFieldDef> GetNonUicodeFields(Dictionary<string, ColumnDef> columnDict)
        {
            // A null column dictionary gives a null result instead of an empty one.
            if (columnDict == null) 
                return null;
            Dictionary<string, UnicodeFieldDef> unicodeFieldDict=new Dictionary<string, UnicodeFieldDef>();
            UnicodeFieldDef unicodeField = null;
            StringBuilder fieldDef = new StringBuilder();
            List<string> tempNameList = new List<string>();
            // char(n) maps to nchar(n) and varchar(n) to nvarchar(n), both altered in place. text
            // maps to ntext through a temporary column. Every other type, including columns that
            // are already Unicode, is left out.
            foreach (KeyValuePair<string, ColumnDef> colItem in columnDict)
            {
                ColumnDef col = colItem.Value;
                switch (col.TYPE_NAME.ToLower())
                {
                    case "char":
                        unicodeField = new UnicodeFieldDef();
                        unicodeField.canAlterDirectly=true;
                        unicodeField.name = col.COLUMN_NAME;
                        // The temporary name starts as the column name plus "_Temp".
                        // GetFieldTempName is given the table's columns and the temporary names
                        // already taken in this call, so that it can avoid both.
                        unicodeField.tempName = string.Format("{0}_Temp",col.COLUMN_NAME);
                        unicodeField.tempName = DatabaseConvertor.GetFieldTempName(columnDict, tempNameList, unicodeField.tempName);
                        fieldDef.Remove(0, fieldDef.Length);
                        fieldDef.AppendFormat("nchar ({0})",col.COLUMN_SIZE);
                        // The nullable flag is compared as the string "1", so any other value
                        // gives NOT NULL.
                        if (col.NULLABLE == "1")
                        {
                            fieldDef.Append(" NULL");
                        }
                        else
                        {
                            fieldDef.Append(" NOT NULL");
                        }                       
                        unicodeField.fieldDef = fieldDef.ToString();
                        unicodeFieldDict[unicodeField.name] = unicodeField;
                        // Recording each temporary name stops two converted columns from being
                        // given the same one.
                        tempNameList.Add(unicodeField.tempName);
                        break;
                    case "text":
                        unicodeField = new UnicodeFieldDef();
                        unicodeField.canAlterDirectly = false;
                        unicodeField.name = col.COLUMN_NAME;
                        unicodeField.tempName = string.Format("{0}_Temp", col.COLUMN_NAME);
                        unicodeField.tempName = DatabaseConvertor.GetFieldTempName(columnDict, tempNameList, unicodeField.tempName);
                        fieldDef.Remove(0, fieldDef.Length);
                        // The format has no placeholder, so the size is not used and the type is
                        // plain ntext.
                        fieldDef.AppendFormat("ntext", col.COLUMN_SIZE);
                        if (col.NULLABLE == "1")
                        {
                            fieldDef.Append(" NULL");
                        }
                        else
                        {
                            fieldDef.Append(" NOT NULL");
                        }                       
                        unicodeField.fieldDef = fieldDef.ToString();
                        unicodeFieldDict[unicodeField.name] = unicodeField;
                        tempNameList.Add(unicodeField.tempName);
                        break;
                    case "varchar":
                        unicodeField = new UnicodeFieldDef();
                        unicodeField.canAlterDirectly = true;
                        unicodeField.name = col.COLUMN_NAME;
                        unicodeField.tempName = string.Format("{0}_Temp", col.COLUMN_NAME);
                        unicodeField.tempName = DatabaseConvertor.GetFieldTempName(columnDict, tempNameList, unicodeField.tempName);
                        fieldDef.Remove(0, fieldDef.Length);
                        // For varchar(8000) the size is above 4000, the largest fixed nvarchar
                        // length, so the new type is nvarchar (MAX). For varchar(50) it is
                        // nvarchar (50).
                        int size = int.Parse(col.COLUMN_SIZE);
                        if (size > 4000)
                            fieldDef.AppendFormat("nvarchar (MAX)");
                        else
                            fieldDef.AppendFormat("nvarchar ({0})", col.COLUMN_SIZE);
                        if (col.NULLABLE == "1")
                        {
                            fieldDef.Append(" NULL");
                        }
                        else
                        {
                            fieldDef.Append(" NOT NULL");
                        }
                        unicodeField.fieldDef = fieldDef.ToString();
                        unicodeFieldDict[unicodeField.name] = unicodeField;
                        tempNameList.Add(unicodeField.tempName);
                        break;
                    default:
                        break;
                }
                
            }
            return unicodeFieldDict;
        }
        /// <summary>
        /// Perform to unicode job
        /// </summary>
        public bool ToUnicodeDB2(OdbcConnection conn, TableDef tbl, List<string> tblNameList)
        {
            // createField and updateField build the new columns and their copy; copyField lists
            // the columns carried into the new table unchanged.
            StringBuilder createField = new StringBuilder();
            StringBuilder updateField = new StringBuilder();
            StringBuilder copyField = new StringBuilder();
            //1. get index information
            Dictionary<string, IndexDef> index = GetIndexDef(conn, tbl);
            //2. get field list and generate insert...select... statement
            Dictionary<string,ColumnDef> columnList=GetColumnDef(conn,tbl);

            // The second mapping gives NOT NULL columns a DEFAULT of '' so they can be added to a
            // copy table that already has rows.
            Dictionary<string, UnicodeFieldDef>
            unicodeColumnDict = GetNonUicodeFields2(columnList);
            // With nothing to convert the method does no work and returns true.
            if (unicodeColumnDict.Count > 0)
            {
                // The copy below carries no defaults, check constraints, foreign keys or triggers,
                // so a table that has any of them is left as it is rather than lose them.
                OdbcCommand objCmd = new OdbcCommand("SELECT name FROM sys.objects WHERE parent_object_id = OBJECT_ID(?) AND type IN ('C', 'D', 'F', 'TR')", conn);
                // ODBC parameters are positional, so this value fills the single "?" and the name
                // given here is not used for matching.
                objCmd.Parameters.AddWithValue("TABLE_NAME", tbl.TABLE_NAME);
                using (objCmd)
                using (OdbcDataReader r = objCmd.ExecuteReader())
                {
                    // Any matching row stops the method before the transaction starts, with false
                    // as the result.
                    if (r.Read())
                        return false;
                }
                OdbcTransaction transaction = conn.BeginTransaction();
                bool hasFailed = false;
                OdbcCommand cmd = new OdbcCommand();
                try
                {
                    cmd.CommandTimeout = 0;
                    cmd.Connection = conn;
                    cmd.Transaction = transaction;
                    //2.1 check if a identity field exist in this table
                    string tmpIDCol = "";
                    // An identity column serves as the row key that joins the original table to
                    // its copy in the UPDATE below.
                    bool addIdentityCol = true;
                    foreach (KeyValuePair<string, ColumnDef> field in columnList)
                    {
                        ColumnDef col = field.Value;
                        string s = col.TYPE_NAME.ToUpper();                        
                        // The check uses > 0, so a type name that starts with "IDENTITY" is not
                        // matched. When no identity column is found, one is added.
                        if (s.IndexOf("IDENTITY") > 0)
                        {
                            tmpIDCol = field.Key;
                            addIdentityCol = false;
                            break;
                        }
                    }
                    if (addIdentityCol)
                    {
                        // When no identity column is found, one named from "rowID" is added,
                        // chosen by GetFieldTempName to avoid existing column names.
                        tmpIDCol = DatabaseConvertor.GetFieldTempName(columnList, null, "rowID");
                        // IDENTITY(1,1) numbers the existing rows 1, 2, 3 and so on, which gives
                        // each row a key for the join.
                        cmd.CommandText = string.Format("ALTER TABLE [{0}] {1} ADD [{2}] int IDENTITY(1,1) NOT NULL", tbl.TABLE_NAME, Environment.NewLine, tmpIDCol);
                        cmd.ExecuteNonQuery();
                    }
                    copyField.Remove(0, copyField.Length);
                    // The copy takes the key column and every column that is not being converted;
                    // converted columns are left out and added below with their Unicode types.
                    copyField.AppendFormat("[{0}]", tmpIDCol);
                    foreach (KeyValuePair<string, ColumnDef> item in columnList)
                    {
                        if (!unicodeColumnDict.ContainsKey(item.Key) && (item.Key != tmpIDCol))
                            copyField.AppendFormat(",[{0}]", item.Key);
                    }
                    // The copy table's name starts as the table name plus "_temp" and is checked
                    // by GetTableTempName against the names of existing tables.
                    String tmpTableName = DatabaseConvertor.GetTableTempName(tblNameList, null, string.Format("{0}_temp", tbl.TABLE_NAME));
                    // SELECT INTO creates the copy table and fills it in one statement.
                    cmd.CommandText = string.Format("SELECT {0} INTO [{1}] FROM [{2}]", copyField.ToString(), tmpTableName, tbl.TABLE_NAME);
                    cmd.ExecuteNonQuery();
                    //2.3 create columns with unicode type
                    createField.Remove(0, createField.Length);
                    updateField.Remove(0, updateField.Length);
                    foreach (KeyValuePair<string, UnicodeFieldDef> item in unicodeColumnDict)
                    {
                        if (createField.Length > 0)
                            createField.AppendFormat(",{0}", Environment.NewLine);
                        createField.AppendFormat("[{0}] {1}", item.Value.name, item.Value.fieldDef);
                        if (updateField.Length > 0)
                            updateField.AppendFormat(",{0}", Environment.NewLine);
                        // Each assignment reads like "[T_temp].[c]=[T].[c]", copying the old value
                        // into the new Unicode column of the matching row.
                        updateField.AppendFormat("[{0}].[{1}]=[{2}].[{1}]", tmpTableName, item.Value.name, tbl.TABLE_NAME);
                    }
                    cmd.CommandText = string.Format("ALTER TABLE [{0}] {1} ADD {2}", tmpTableName, Environment.NewLine, createField.ToString());
                    cmd.ExecuteNonQuery();
                    //2.4 update field with un-unicodefield
                    cmd.CommandText = string.Format("UPDATE [{0}] SET {1} FROM [{0}],[{2}] WHERE [{0}].[{3}]=[{2}].[{3}]", tmpTableName, updateField.ToString(), tbl.TABLE_NAME, tmpIDCol);
                    // Rows are matched on the key column, so each copied row gets the text values
                    // of its own original row.
                    cmd.ExecuteNonQuery();
                    //2.5 drop original table
                    cmd.CommandText = string.Format("DROP TABLE [{0}] ", tbl.TABLE_NAME);
                    // From here on only the copy table holds the data; a later failure still rolls
                    // this drop back with the transaction.
                    cmd.ExecuteNonQuery();
                    // The added key column was needed only for the join, so it is removed; an
                    // identity column that was already there is kept.
                    if (addIdentityCol)
                    {
                        cmd.CommandText = string.Format("ALTER TABLE [{0}] {1} DROP COLUMN [{2}]", tmpTableName, Environment.NewLine, tmpIDCol);
                        cmd.ExecuteNonQuery();
                    }
                    //2.6 rename temporary table
                    cmd.CommandText = string.Format("EXEC sp_rename '{0}','{1}','OBJECT'", tmpTableName, tbl.TABLE_NAME);
                    // Gives the copy the original table's name so later statements and other code
                    // find it under that name.
                    cmd.ExecuteNonQuery();
                    //2.6 recreate index
                    foreach (KeyValuePair<string, IndexDef> item in index)
                    {
                        IndexDef onedef = item.Value;
                        // Primary keys are restored as constraints; the other entries become
                        // unique or plain indexes depending on NON_UNIQUE.
                        if (onedef.TYPE == "1")  //it is a primary key
                        {
                            cmd.CommandText = string.Format("ALTER TABLE [{0}] ADD CONSTRAINT [{1}] PRIMARY KEY ({2})", tbl.TABLE_NAME, onedef.INDEX_NAME, onedef.IndexColumns);
                        }
                        else
                        {
                            if (onedef.NON_UNIQUE == "0")  //it is a unique index but not a primary key
                                cmd.CommandText = string.Format("CREATE UNIQUE INDEX [{0}] ON [{1}] ({2})", onedef.INDEX_NAME, tbl.TABLE_NAME, onedef.IndexColumns);
                            else
                                cmd.CommandText = string.Format("CREATE INDEX [{0}] ON [{1}] ({2})", onedef.INDEX_NAME, tbl.TABLE_NAME, onedef.IndexColumns);
                        }
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (OdbcException odbcex)
                {
                    // The message box blocks until dismissed, and the method then returns false,
                    // which ToUnicodeDB logs as a second failure.
                    MessageBox.Show(odbcex.Message); 
                    hasFailed = true;
                }
                cmd.Dispose();
                if (hasFailed)
                {
                   transaction.Rollback();
                   return false;
                }
                // After the commit, the GRANT below runs outside any transaction.
                transaction.Commit();                
                {
                    // Any error from the GRANT is swallowed, so the table still counts as
                    // converted.
                    try {
                        //fix permission
                        cmd = new OdbcCommand();
                        cmd.CommandTimeout = 0;
                        cmd.Connection = conn;                        
                        cmd.CommandText = string.Format("GRANT ALL ON [{0}] TO dbadmin", tbl.TABLE_NAME);
                        using (cmd)
                            cmd.ExecuteNonQuery();
                    }
                    catch
                    { 
                    };
                }
            }
            // True covers both a committed copy and a table with nothing to convert.
            return true;
        }
        /// <summary>
        /// return the definition of non-unicode fields
        /// </summary>
        /// <param name="columnDict"></param>
        public Dictionary<string, UnicodeFieldDef> GetNonUicodeFields2(Dictionary<string, ColumnDef> columnDict)
        {
            if (columnDict == null)
                return null;
            Dictionary<string, UnicodeFieldDef> unicodeFieldDict = new Dictionary<string, UnicodeFieldDef>();
            UnicodeFieldDef unicodeField = null;
            StringBuilder fieldDef = new StringBuilder();
            List<string> tempNameList = new List<string>();
            // Same type mapping as GetNonUicodeFields, except canAlterDirectly is not set and NOT
            // NULL columns get DEFAULT ''. For example, a NOT NULL varchar(20) becomes
            // "nvarchar(20) DEFAULT '' NOT NULL".
            foreach (KeyValuePair<string, ColumnDef> colItem in columnDict)
            {
                ColumnDef col = colItem.Value;
                switch (col.TYPE_NAME.ToLower())
                {
                    case "char":
                        unicodeField = new UnicodeFieldDef();
                        unicodeField.name = col.COLUMN_NAME;
                        unicodeField.tempName = string.Format("{0}_Temp", col.COLUMN_NAME);
                        unicodeField.tempName = DatabaseConvertor.GetFieldTempName(columnDict, tempNameList, unicodeField.tempName);
                        fieldDef.Remove(0, fieldDef.Length);
                        fieldDef.AppendFormat("nchar({0})", col.COLUMN_SIZE);
                        if (col.NULLABLE == "1")
                            fieldDef.Append(" NULL");
                        else
                            fieldDef.Append(" DEFAULT '' NOT NULL");
                        unicodeField.fieldDef = fieldDef.ToString();
                        unicodeFieldDict[unicodeField.name] = unicodeField;
                        tempNameList.Add(unicodeField.tempName);
                        break;
                    case "text":
                        unicodeField = new UnicodeFieldDef();
                        unicodeField.name = col.COLUMN_NAME;
                        unicodeField.tempName = string.Format("{0}_Temp", col.COLUMN_NAME);
                        unicodeField.tempName = DatabaseConvertor.GetFieldTempName(columnDict, tempNameList, unicodeField.tempName);
                        fieldDef.Remove(0, fieldDef.Length);
                        fieldDef.AppendFormat("ntext", col.COLUMN_SIZE);
                        if (col.NULLABLE == "1")
                            fieldDef.Append(" NULL");
                        else
                            fieldDef.Append(" DEFAULT '' NOT NULL");
                        unicodeField.fieldDef = fieldDef.ToString();
                        unicodeFieldDict[unicodeField.name] = unicodeField;
                        tempNameList.Add(unicodeField.tempName);
                        break;
                    case "varchar":
                        unicodeField = new UnicodeFieldDef();
                        unicodeField.name = col.COLUMN_NAME;
                        unicodeField.tempName = string.Format("{0}_Temp", col.COLUMN_NAME);
                        unicodeField.tempName = DatabaseConvertor.GetFieldTempName(columnDict, tempNameList, unicodeField.tempName);
                        fieldDef.Remove(0, fieldDef.Length);
                        // A size above 4000 becomes MAX; a size that is not a number makes
                        // int.Parse throw.
                        fieldDef.AppendFormat("nvarchar({0})", int.Parse(col.COLUMN_SIZE) > 4000 ? "MAX" : col.COLUMN_SIZE);
                        if (col.NULLABLE == "1")
                            fieldDef.Append(" NULL");
                        else
                            fieldDef.Append(" DEFAULT '' NOT NULL");
                        unicodeField.fieldDef = fieldDef.ToString();
                        unicodeFieldDict[unicodeField.name] = unicodeField;
                        tempNameList.Add(unicodeField.tempName);
                        break;
                    default:
                        break;
                }

            }
            return unicodeFieldDict;
        }
    }
}
