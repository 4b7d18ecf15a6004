/*
 * Each test starts a fresh server through StandIn and runs the SQL Server convertor on it, either
 * by direct calls or by starting the program from the command line or through FormMain. Results
 * are read back with the convertor's own GetColumnDef and GetIndexDef, with RowCount, and with the
 * text of the log or of the message event. RunMainWindow hosts the forms on a thread of their own
 * and counts the message boxes they raise.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ConvertToUnicodeDB.Tests
{
    /// <summary>
    /// The SQL Server jobs, on the stand-in's sample: Country (char primary key), Customer
    /// (char, varchar, text, an index on name) and Orders (nothing to convert)
    /// </summary>
    public class ConversionTests
    {
        /// <summary>
        /// Lists "name type" pairs joined with ", " in the order the GetColumnDef dictionary
        /// enumerates them, so one comparison checks every column of the table.
        /// </summary>
        static string Types(DatabaseConvertor convertor, OdbcConnection conn, string table)
        {
            List<string> types = new List<string>();
            foreach (ColumnDef col in convertor.GetColumnDef(conn, new TableDef { TABLE_NAME = table }).Values)
                types.Add(col.COLUMN_NAME + " " + col.TYPE_NAME);
            return string.Join(", ", types);
        }

        /// <summary>
        /// Counts by reading every row; the name goes into the SQL unquoted, so it must be a plain
        /// table name.
        /// </summary>
        static int RowCount(OdbcConnection conn, string table)
        {
            int count = 0;
            using (OdbcDataReader r = new OdbcCommand("SELECT * FROM " + table, conn).ExecuteReader())
            {
                while (r.Read())
                    count++;
            }
            return count;
        }

        [Fact]
        public void ConvertsEveryTableThroughTheInterface()
        {
            using (new StandIn())
            {
                IUnicodeDBConvertor convertor = new MSSQLUnicodeConvertor();
                Assert.True(convertor.TestConnection(StandIn.ConnectionString));
                using (OdbcConnection conn = convertor.CreateConnection(StandIn.ConnectionString))
                {
                    Assert.True(convertor.ToUnicodeDB(conn));
                    DatabaseConvertor db = (DatabaseConvertor)convertor;
                    // id keeps int identity while each char, varchar and text column comes out as
                    // its n-type.
                    Assert.Equal("id int identity, name nchar, email nvarchar, notes nvarchar, memo ntext", Types(db, conn, "Customer"));
                    Assert.Equal("2147483647", db.GetColumnDef(conn, new TableDef { TABLE_NAME = "Customer" })["notes"].COLUMN_SIZE);
                    Assert.Equal("code nchar, title nvarchar", Types(db, conn, "Country"));
                    Assert.Equal(3, RowCount(conn, "Customer"));
                    Assert.Equal(3, RowCount(conn, "Country"));
                    // GetIndexDef joins key columns with commas, so "name" means the index kept
                    // exactly one key column; NON_UNIQUE "0" below means the email index is still
                    // unique.
                    Assert.Equal("name", db.GetIndexDef(conn, new TableDef { TABLE_NAME = "Customer" })["IX_Customer_name"].IndexColumns);
                    Assert.Equal("0", db.GetIndexDef(conn, new TableDef { TABLE_NAME = "Customer" })["UX_Customer_email"].NON_UNIQUE);
                }
            }
        }

        [Fact]
        public void SecondMethodRecreatesThePrimaryKey()
        {
            using (new StandIn())
            using (OdbcConnection conn = DatabaseConvertor.CreateConnection(StandIn.ConnectionString))
            {
                // ToUnicodeDB2 converts one table and is given every table name of the database.
                MSSQLUnicodeConvertor convertor = new MSSQLUnicodeConvertor();
                TableDef country = new TableDef { TABLE_NAME = "Country" };
                Assert.True(convertor.ToUnicodeDB2(conn, country, new List<string> { "Country", "Customer", "Orders" }));
                Assert.Equal("code nchar, title nvarchar", Types(convertor, conn, "Country"));
                // TYPE "1" marks the clustered key, rebuilt over the converted code column.
                IndexDef key = convertor.GetIndexDef(conn, country)["PK_Country"];
                Assert.Equal("1", key.TYPE);
                Assert.Equal("code", key.IndexColumns);
                Assert.Equal(3, RowCount(conn, "Country"));
                // A copy would lose the default, so the table stays as it is
                new OdbcCommand("CREATE TABLE Product (code char(4) NOT NULL, state char(1) NOT NULL DEFAULT 'A')", conn).ExecuteNonQuery();
                // The list now includes Product; failure must be reported and Product's column
                // types left as they were.
                Assert.False(convertor.ToUnicodeDB2(conn, new TableDef { TABLE_NAME = "Product" }, new List<string> { "Country", "Customer", "Orders", "Product" }));
                Assert.Equal("code char, state char", Types(convertor, conn, "Product"));
            }
        }

        [Fact]
        public void CancelBeforeTheLastTableIsReported()
        {
            using (new StandIn())
            using (OdbcConnection conn = DatabaseConvertor.CreateConnection(StandIn.ConnectionString))
            {
                MSSQLUnicodeConvertor convertor = new MSSQLUnicodeConvertor();
                StringBuilder log = new StringBuilder();
                // GetAvailableMessage empties the buffer on each event, so no message is appended
                // to log twice.
                convertor.MessageEvent += obj => log.Append(obj.GetAvailableMessage());
                // Sets canceled once CurValue reaches MaxValue - 6, and |= keeps it set on later
                // steps; the log must then report the cancel with two tables scanned and never
                // reach Orders, while ToUnicodeDB still returns true.
                convertor.BarEvent += obj => obj.canceled |= obj.CurValue == obj.MaxValue - 6;
                Assert.True(convertor.ToUnicodeDB(conn));
                Assert.Contains("Conversion has been canceled", log.ToString());
                Assert.Contains("Tables have been scanned:                            2", log.ToString());
                Assert.DoesNotContain("[Orders]", log.ToString());
            }
        }

        [Fact]
        public void UnattendedStartWritesTheLog()
        {
            using (new StandIn())
            {
                // Installed in a folder whose path holds spaces
                string exe = Path.Combine(Path.GetTempPath(), "Convert To Unicode DB", "ConvertToUnicodeDB.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(exe));
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConvertToUnicodeDB.exe"), exe, true);
                string log = Path.ChangeExtension(exe, ".log");
                // Deleting an old log makes the checks read only this run's output.
                File.Delete(log);
                // Quoting keeps the spaces in the path from splitting it into several arguments;
                // the DSN, user ID and password follow as arguments, and the run has at most a
                // minute to finish.
                Process run = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" TxCRMDB dbadmin Secret123") { UseShellExecute = false });
                Assert.True(run.WaitForExit(60000));
                string text = File.ReadAllText(log);
                // Country, with its char primary key, fails the first method and is converted by
                // the second; Orders has nothing to convert and is passed.
                Assert.Contains("[Country]........Failed", text);
                Assert.Contains("Trying another method to convert...Succeeded", text);
                Assert.Contains("[Customer]........succeeded", text);
                Assert.Contains("[Orders]........Passed", text);
                Assert.Contains("Conversion has succeeded", text);
            }
        }

        [Fact]
        public void MainWindowRunsTheConversion()
        {
            using (new StandIn())
            {
                // The log sits beside the executable, ".log" taking the place of the last four
                // characters, ".exe".
                string log = Application.ExecutablePath.Substring(0, Application.ExecutablePath.Length - 4) + ".log";
                File.Delete(log);
                // Success shows no message box, and two tables count as converted.
                Assert.Equal(0, RunMainWindow());
                Assert.Contains("Tables have been successfully converted(Succeeded):  2", File.ReadAllText(log));
                // A log that can not be written is reported in a message box, and the windows close
                File.Delete(log);
                // A directory at the log's path stops the file being written, which must raise
                // exactly one message box.
                Directory.CreateDirectory(log);
                try
                {
                    Assert.Equal(1, RunMainWindow());
                }
                finally
                {
                    // Removed even when the assert fails, so the log path is usable again
                    // afterwards.
                    Directory.Delete(log);
                }
            }
        }

        /// <summary>
        /// Types the stand-in's DSN into FormMain and presses its button; returns the number of
        /// message boxes that were shown (and closed)
        /// </summary>
        static int RunMainWindow()
        {
            int messages = 0;
            Exception error = null;
            // Windows Forms needs an STA thread, set below before Start.
            Thread ui = new Thread(() =>
            {
                FormMain form = new FormMain();
                // A Windows Forms timer ticks on the UI thread, so it keeps running inside the
                // modal loops of FormProgress and of any message box, and can close the boxes.
                System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 200 };
                closer.Tick += (s, e) =>
                {
                    // Any open form other than FormMain and FormProgress counts as a message box;
                    // ToList copies the list first because closing a form removes it from
                    // OpenForms.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => !(f is FormMain) && !(f is FormProgress)).ToList())
                    {
                        messages++;
                        box.Close();
                    }
                };
                closer.Start();
                // PerformClick returns only when the modal FormProgress has closed; closing
                // FormMain then ends Application.Run.
                form.Shown += (s, e) =>
                {
                    form.Controls["textBoxDSN"].Text = "TxCRMDB";
                    form.Controls["textBoxUserID"].Text = "dbadmin";
                    form.Controls["textBoxPassword"].Text = "Secret123";
                    ((Button)form.Controls["buttonConvert"]).PerformClick();
                    form.Close();
                };
                try
                {
                    Application.Run(form);
                }
                catch (Exception ex)
                {
                    // An exception on this thread would not fail the test by itself, so it is kept
                    // and asserted null after Join.
                    error = ex;
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(60000));
            Assert.Null(error);
            return messages;
        }
    }
}
