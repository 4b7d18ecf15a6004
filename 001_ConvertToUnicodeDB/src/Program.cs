using System;
using System.Windows.Forms;

namespace ConvertToUnicodeDB
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Arguments are split on spaces from the raw command line, so element 0 is the
            // executable. With three or more arguments, the job runs unattended on the DSN, user
            // ID and password given. A value that contains a space breaks this split.
            string cmdLine=Environment.CommandLine;
            char[] sep = { ' ' };
            string[] cmdArr = cmdLine.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            Form form = null;
            if (cmdArr.Length > 3)
            {
                FormProgress fp = new FormProgress();
                fp.DSN = cmdArr[1];
                fp.userID = cmdArr[2];
                fp.password = cmdArr[3];
                form = fp;
            }
            else
            {
                form = new FormMain();
            }            
            Application.Run(form);
        }
    }
}
