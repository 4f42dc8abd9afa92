/*
 * A Windows Forms dialog for the Word output's template document, output directory and task-table
 * option, with its controls built in code. The caller sets the three properties, the Load handler
 * copies them into the controls, and buttonOK_Click copies them back. The OK and Cancel buttons
 * carry DialogResult values, so ShowDialog closes the form and returns OK or Cancel without
 * further code. The properties change only when OK is clicked.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SPAInternal;

namespace Renderers
{
    /// <summary>
    /// Settings form of the Word renderer: template document, output directory and task tables
    /// </summary>
    public class WordDriverSettings : Form
    {
        private TextBox textBoxTemplate;
        private TextBox textBoxOutputDirectory;
        private CheckBox checkBoxCreateTaskSheets;

        /// <summary>
        /// OutputDirectory
        /// </summary>
        public string OutputDirectory { get; set; }

        /// <summary>
        /// Template Document
        /// </summary>
        public string TemplateDocument { get; set; }

        /// <summary>
        /// Creates the task tables
        /// </summary>
        public bool CreateTaskSheets { get; set; }

        public WordDriverSettings()
        {
            this.Text = "Word Output Settings";
            this.ClientSize = new Size(480, 170);
            // A fixed-size dialog with no maximize or minimize box and no taskbar entry, centred
            // on the owner passed to ShowDialog.
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;

            // Controls use absolute pixel positions: the 375-wide text boxes end at x 385, leaving
            // room for the Browse buttons at x 395 in the 480-wide client area.
            textBoxTemplate = new TextBox() { Location = new Point(10, 28), Width = 375 };
            textBoxOutputDirectory = new TextBox() { Location = new Point(10, 78), Width = 375 };
            checkBoxCreateTaskSheets = new CheckBox() { Location = new Point(10, 108), Width = 300, Text = "Create task tables" };
            Button buttonBrowseTemplate = new Button() { Location = new Point(395, 26), Text = "Browse..." };
            Button buttonBrowse = new Button() { Location = new Point(395, 76), Text = "Browse..." };
            // Because OK carries DialogResult.OK, clicking it runs buttonOK_Click and then closes
            // the form; AcceptButton and CancelButton below map Enter and Escape to these buttons.
            Button buttonOK = new Button() { Location = new Point(315, 138), Text = "OK", DialogResult = DialogResult.OK };
            Button buttonCancel = new Button() { Location = new Point(395, 138), Text = "Cancel", DialogResult = DialogResult.Cancel };
            buttonBrowseTemplate.Click += buttonBrowseTemplate_Click;
            buttonBrowse.Click += buttonBrowse_Click;
            buttonOK.Click += buttonOK_Click;

            this.Controls.Add(new Label() { Location = new Point(10, 10), AutoSize = true, Text = "Word Template:" });
            this.Controls.Add(new Label() { Location = new Point(10, 60), AutoSize = true, Text = "Output Directory:" });
            this.Controls.AddRange(new Control[] { textBoxTemplate, textBoxOutputDirectory, checkBoxCreateTaskSheets, buttonBrowseTemplate, buttonBrowse, buttonOK, buttonCancel });
            this.AcceptButton = buttonOK;
            this.CancelButton = buttonCancel;
            // Filling the controls on Load instead of in the constructor shows property values set
            // after construction but before ShowDialog.
            this.Load += WordDriverSettings_Load;
        }

        private void WordDriverSettings_Load(object sender, EventArgs e)
        {
            textBoxTemplate.Text = TemplateDocument;
            textBoxOutputDirectory.Text = OutputDirectory;
            checkBoxCreateTaskSheets.Checked = CreateTaskSheets;
        }

        private void buttonBrowseTemplate_Click(object sender, EventArgs e)
        {
            // This is the Windows Forms OpenFileDialog, so its result is compared with
            // DialogResult.OK; it lists .dot and .doc files from the Templates folder.
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "Word Templates (*.dot; *.doc)|*.dot;*.doc";
            fileDialog.InitialDirectory = Path.Combine(Win32Helper.GetSPALocation(), "Templates");
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                textBoxTemplate.Text = fileDialog.FileName;
            }
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            // The folder browser starts at the directory already typed.
            dialog.SelectedPath = textBoxOutputDirectory.Text;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                textBoxOutputDirectory.Text = dialog.SelectedPath;
            }
            dialog.Dispose();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            this.TemplateDocument = textBoxTemplate.Text;
            this.OutputDirectory = textBoxOutputDirectory.Text;
            // Cancel has no handler, so a cancelled dialog leaves these properties as the caller
            // set them.
            this.CreateTaskSheets = checkBoxCreateTaskSheets.Checked;
        }
    }
}
