using System;
using System.Windows.Forms;

namespace PSARC_GUI
{
    partial class MainForm : Form
    {
        /// <summary>
        /// Creates the window and shows the messages of ArcAccess and FIO in its log
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            // show the messages of both classes in the log
            ArcAccess.NewMessageRecieved += addMessage;
            // Both events are static, so messages from every archive job, whichever form started
            // it, land in this log.
            FIO.NewMessageRecieved += addMessage;
        }

        /// <summary>
        /// Adds a message to the log
        /// </summary>
        /// <param name="message">Message to show</param>
        private void addMessage(string message)
        {
            logBox.Items.Add(message);
        }

        /// <summary>
        /// Asks for a PSARC to open
        /// </summary>
        /// <returns>Chosen filename, or null when the dialog is cancelled</returns>
        private string askArchive()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "PSARC archives (*.psarc)|*.psarc|All files (*.*)|*.*";
                // FileName is read while the dialog is still alive, before the using block
                // disposes it.
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
            }
        }

        /// <summary>
        /// Extracts the files of a PSARC, all of them or those from First file to Last file
        /// </summary>
        private void extractButton_Click(object sender, EventArgs e)
        {
            string fileName = askArchive();
            if (fileName != null)
            {
                // The casts cannot overflow, since both boxes are capped at int.MaxValue. As the
                // tests show, 0 and 0 extract every entry.
                ArcAccess.read(fileName, (int)firstFile.Value, (int)lastFile.Value);
            }
        }

        /// <summary>
        /// Lists the files of a PSARC in fileName.txt
        /// </summary>
        private void listButton_Click(object sender, EventArgs e)
        {
            string fileName = askArchive();
            if (fileName != null)
            {
                // The listing is written as the archive's name plus ".txt", for example
                // test.psarc.txt.
                ArcAccess.readHeader(fileName);
            }
        }
    }
}
