/*
 * Checks the field rules, the connection helpers and DBMS detection without a converted database:
 * Columns builds catalog rows by hand, and the assertions read the fieldDef, canAlterDirectly and
 * tempName each column gets.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace ConvertToUnicodeDB.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Columns from "name type size nullable" specs, as GetColumnDef gives them
        /// </summary>
        static Dictionary<string, ColumnDef> Columns(params string[] specs)
        {
            // This dictionary is case-sensitive, unlike the one GetColumnDef builds; each spec
            // must split on single spaces into exactly name, type, size and nullable.
            Dictionary<string, ColumnDef> columns = new Dictionary<string, ColumnDef>();
            foreach (string spec in specs)
            {
                string[] f = spec.Split(' ');
                columns[f[0]] = new ColumnDef { COLUMN_NAME = f[0], TYPE_NAME = f[1], COLUMN_SIZE = f[2], NULLABLE = f[3] };
            }
            return columns;
        }

        [Fact]
        public void SqlServerFieldsAlterCharAndVarcharInPlaceAndTextThroughAFreeTemporaryColumn()
        {
            Dictionary<string, UnicodeFieldDef> fields = new MSSQLUnicodeConvertor().GetNonUicodeFields(
                Columns("id int 10 0", "code char 10 1", "name varchar 200 0", "notes varchar 5000 1", "memo text 2147483647 1", "memo_Temp int 10 1"));
            // id, an int, is left out; char and varchar alter in place while text goes through a
            // temporary column, and because memo_Temp is already a column the temporary name
            // becomes memo_Temp1.
            Assert.Equal(new[] { "code", "name", "notes", "memo" }, fields.Keys);
            Assert.Equal("nchar (10) NULL", fields["code"].fieldDef);
            Assert.Equal("nvarchar (200) NOT NULL", fields["name"].fieldDef);
            // A varchar of 5000 comes out as MAX, while one of 200 keeps its size.
            Assert.Equal("nvarchar (MAX) NULL", fields["notes"].fieldDef);
            Assert.Equal("ntext NULL", fields["memo"].fieldDef);
            Assert.True(fields["name"].canAlterDirectly);
            Assert.False(fields["memo"].canAlterDirectly);
            Assert.Equal("memo_Temp1", fields["memo"].tempName);
        }

        [Fact]
        public void SqlServerSecondMethodGivesNotNullColumnsADefault()
        {
            Dictionary<string, UnicodeFieldDef> fields = new MSSQLUnicodeConvertor().GetNonUicodeFields2(
                Columns("code char 3 0", "title varchar 50 1", "memo text 2147483647 0", "id int 10 0"));
            // NOT NULL columns get DEFAULT '', nullable ones get none, and the int is skipped,
            // leaving three fields.
            Assert.Equal(3, fields.Count);
            Assert.Equal("nchar(3) DEFAULT '' NOT NULL", fields["code"].fieldDef);
            Assert.Equal("nvarchar(50) NULL", fields["title"].fieldDef);
            Assert.Equal("ntext DEFAULT '' NOT NULL", fields["memo"].fieldDef);
        }

        [Fact]
        public void OracleFieldsTurnLongTextToNclobThroughAShortTemporaryName()
        {
            // VARCHAR2 of 3999 is altered in place, but 4000 becomes NCLOB through a temporary
            // column, and being NOT NULL it gets DEFAULT ' '.
            Dictionary<string, UnicodeFieldDef> fields = new OracleUnicodeConvertor("scott").GetNonUicodeFields(
                Columns("CODE CHAR 10 1", "NAME VARCHAR2 3999 1", "NOTES VARCHAR2 4000 0", "A_VERY_LONG_COLUMN_NAME CLOB 0 1", "ID NUMBER 22 0"));
            Assert.Equal(4, fields.Count);
            Assert.Equal("NCHAR (10)", fields["CODE"].fieldDef);
            Assert.Equal("NVARCHAR2 (3999)", fields["NAME"].fieldDef);
            Assert.True(fields["NAME"].canAlterDirectly);
            Assert.Equal("NCLOB DEFAULT ' ' NOT NULL", fields["NOTES"].fieldDef);
            Assert.False(fields["NOTES"].canAlterDirectly);
            Assert.Equal("NCLOB NULL", fields["A_VERY_LONG_COLUMN_NAME"].fieldDef);
            // The temporary name keeps the first 20 characters of the 23-character name and adds
            // "_Temp", 25 characters in all.
            Assert.Equal("A_VERY_LONG_COLUMN_N_Temp", fields["A_VERY_LONG_COLUMN_NAME"].tempName);
        }

        [Fact]
        public void AnSQLiteDatabaseIsNotSupported()
        {
            // The SQLite3 driver name matches none of the prefixes GetDBMS checks, so the result
            // is eNone.
            string file = Path.GetTempFileName();
            using (System.Data.Odbc.OdbcConnection conn = DatabaseConvertor.CreateConnection("Driver=SQLite3;Database=" + file))
            {
                Assert.Equal(DBMS_TYPE.eNone, DatabaseConvertor.GetDBMS(conn));
            }
            File.Delete(file);
        }

        [Fact]
        public void AnUnknownDataSourceGivesNoConnection()
        {
            // Opening an unknown DSN throws inside CreateConnection, which disposes the connection
            // and returns null; TestConnection then returns false.
            Assert.Null(DatabaseConvertor.CreateConnection("DSN=NoSuchDsn;UID=dbadmin;PWD=Secret123"));
            Assert.False(DatabaseConvertor.TestConnection("DSN=NoSuchDsn;UID=dbadmin;PWD=Secret123"));
        }

        [Fact]
        public void AccessConversionReportsSuccess()
        {
            // Access conversion is expected to report success even with no connection passed.
            Assert.True(new AccessUnicodeConvertor().ToUnicodeDB(null));
        }
    }
}
