/*
 * Runs one conversion as soon as the form appears, then closes itself. ConvertJob builds an ODBC
 * connection string from the three public fields, asks DatabaseConvertor which database product is
 * behind the connection, and creates the matching convertor subclass. It subscribes to that
 * convertor's bar and message events and runs ToUnicodeDB synchronously on the UI thread. The two
 * event handlers copy progress into the bar and the text box and call DoEvents, which is what lets
 * a Cancel click reach the convertor's canceled flag during the run. Afterwards the connection is
 * closed and the log is written next to the executable.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Data.Odbc;

namespace ConvertToUnicodeDB
{
    public partial class FormProgress : Form
    {
        /// <summary>
        /// These are public so a caller can set the data source, user and password after
        /// construction but before the form is shown; the values here apply otherwise.
        /// </summary>
        public string DSN= "TxCRMDB";
        public string userID = "dbadmin";
        public string password = "YOUR_PASSWORD";
        /// <summary>
        /// Holds a convertor only while ConvertJob is running; outside that window it is null, and
        /// Cancel then does nothing.
        /// </summary>
        DatabaseConvertor dbConvertor=null;
        public FormProgress()
        {
            InitializeComponent();
        }

        private void FormProgress_Shown(object sender, EventArgs e)
        {            
            // Starting the job from Shown rather than the constructor or Load lets the window
            // paint before the long synchronous call takes over the UI thread.
            ConvertJob();
        }
        private void buttonCancel_Click(object sender, EventArgs e)
        {            
            // This click is handled in the middle of the conversion only because the progress
            // handlers pump messages with DoEvents; the convertor reads the flag between tables.
            if (dbConvertor != null)
                dbConvertor.canceled = true;
        }

        private void buttonFinish_Click(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Saves whatever the text box holds at the moment, so during a run it is a partial log.
        /// </summary>
        private void buttonSaveLog_Click(object sender, EventArgs e)
        {            
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter = "Text file(*.txt)|*.txt";
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                using (StreamWriter writer = new StreamWriter(saveFileDialog1.FileName))
                {
                    // RichTextBox text uses bare "\n" line breaks, so they are widened to "\r\n"
                    // for the text file.
                    writer.WriteLine(richTextMsg.Text.Replace("\n", "\r\n"));
                }
                
            }
            saveFileDialog1.Dispose();
            saveFileDialog1 = null;
        }
        private void ConvertJob()
         {
            // Save Log and Finish stay disabled for the whole job; the form closes at the end
            // without enabling them again.
            this.Cursor = Cursors.WaitCursor;
            buttonSaveLog.Enabled = false;
            buttonCancel.Enabled = true;
            buttonFinish.Enabled = false;
            OdbcConnectionStringBuilder conStrBld = new OdbcConnectionStringBuilder();
            conStrBld.Dsn = DSN;
            conStrBld["UID"] = userID;
            conStrBld["PWD"] = password;
            // A null result means the connection could not be made, which takes the else branch
            // below.
            OdbcConnection conn = DatabaseConvertor.CreateConnection(conStrBld.ConnectionString);
            if (conn != null)
            {
                try
                {
                    DBMS_TYPE dbs = DatabaseConvertor.GetDBMS(conn);
                    switch (dbs)
                    {
                        case DBMS_TYPE.eMSSQL:
                            dbConvertor = new MSSQLUnicodeConvertor();
                            break;
                        case DBMS_TYPE.eACCESS:
                            dbConvertor = new AccessUnicodeConvertor();
                            break;
                        case DBMS_TYPE.eORACLE:
                            // The Oracle convertor is the only one built with the user ID.
                            dbConvertor = new OracleUnicodeConvertor(userID);
                            break;
                        // Leaves dbConvertor null, so no conversion runs, but the finally block
                        // still closes the connection and writes the log.
                        default:
                            MessageBox.Show("Can not identify the product or it is not in support list of this application");
                            break;
                    }
                    if (dbConvertor != null)
                    {
                        dbConvertor.BarEvent += ProgressBar_Event;
                        dbConvertor.MessageEvent += ProgressMessage_Event;
                        // Blocks until every table is handled or Cancel is seen; progress arrives
                        // through the two handlers at the bottom.
                        dbConvertor.ToUnicodeDB(conn);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    conn.Close();
                    // Cleared so that a Cancel click after the job no longer reaches a finished
                    // convertor.
                    dbConvertor = null;
                    string execFullName = Application.ExecutablePath;
                    // The log goes next to the executable with the same base name; the last four
                    // characters (".exe") are replaced with ".log". It overwrites any earlier log
                    // on every run that connects. A log that can not be written is reported, and
                    // the form still closes.
                    execFullName = execFullName.Substring(0, execFullName.Length - 4) + ".log";
                    try
                    {
                        using (StreamWriter writer = new StreamWriter(execFullName))
                        {
                            writer.WriteLine(richTextMsg.Text.Replace("\n", "\r\n"));
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }

                }
            }
            else
            {
                MessageBox.Show("Can not connect to provided Data Source Name");
            }
            
            // Runs on every path, including a failed connection.
            Close();
         }
        void ProgressMessage_Event(DatabaseConvertor obj)
        {
            richTextMsg.AppendText(obj.GetAvailableMessage());
            Application.DoEvents();
        }
        void ProgressBar_Event(DatabaseConvertor obj)
        {
            // Maximum is set before Value because a ProgressBar throws when Value is outside
            // Minimum..Maximum.
            progressBar1.Maximum= obj.MaxValue;
            progressBar1.Value = obj.CurValue;
            Application.DoEvents();
        }
    }
}
