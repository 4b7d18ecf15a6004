using System;
using System.Windows.Forms;

namespace ConvertToUnicodeDB
{
    public partial class FormMain : Form
    {
        public FormMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the conversion in FormProgress, which closes itself when done; this window stays.
        /// </summary>
        private void buttonConvert_Click(object sender, EventArgs e)
        {
            using (FormProgress fp = new FormProgress())
            {
                fp.DSN = textBoxDSN.Text;
                fp.userID = textBoxUserID.Text;
                fp.password = textBoxPassword.Text;
                fp.ShowDialog(this);
            }
        }
    }
}
