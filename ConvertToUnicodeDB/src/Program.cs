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
            // Element 0 is the executable, whatever folder it is in. With three or more arguments,
            // the job runs unattended on the DSN, user ID and password given.
            string[] cmdArr = Environment.GetCommandLineArgs();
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
