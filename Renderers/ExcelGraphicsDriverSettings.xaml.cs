/*
 * A WPF dialog that edits the Excel output's template document, sheet name, output directory and
 * task-sheet option. The caller sets the four public properties before showing the window, and
 * Window_Loaded copies them into the controls. The browse buttons change only the text boxes.
 * buttonOK_Click copies the controls back and sets DialogResult to true, which closes the modal
 * window. The properties are assigned only there, so they keep their incoming values unless OK is
 * pressed.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using SPAInternal;

namespace Renderers
{
    /// <summary>
    /// Interaction logic for ExcelGraphicsDriverSettings.xaml
    /// </summary>
    public partial class ExcelGraphicsDriverSettings : Window
    {
        /// <summary>
        /// OutputDirectory
        /// </summary>
        public String OutputDirectory { get; set; }

        /// <summary>
        /// Template Document
        /// </summary>
        public String TemplateDocument { get; set; }

        /// <summary>
        /// Sheet the report is written to
        /// </summary>
        public String SheetName { get; set; }

        /// <summary>
        /// Creates the task sheets
        /// </summary>
        public bool CreateTaskSheets { get; set; }

        public ExcelGraphicsDriverSettings()
        {
            InitializeComponent();
            // The main window becomes the owner, so this dialog stays above it and is minimized
            // and closed along with it.
            this.Owner = Application.Current.MainWindow;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.textBoxTemplate.Text = TemplateDocument;
            this.textBoxSheetName.Text = SheetName;
            this.textBoxOutputDirectory.Text = OutputDirectory;
            this.checkBoxCreateTaskSheets.IsChecked = CreateTaskSheets;
        }

        private void buttonBrowseTemplate_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "Excel Files (*.xls; *.xlt)|*.xls;*.xlt";
            // The file dialog opens in the Templates folder under the location returned by
            // Win32Helper.GetSPALocation and lists only .xls and .xlt files.
            fileDialog.InitialDirectory = Path.Combine(Win32Helper.GetSPALocation(), "Templates");
            if (fileDialog.ShowDialog() == true)
            {
                this.textBoxTemplate.Text = fileDialog.FileName;
            }
        }

        private void buttonBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            // Starting the folder browser at the current text lets the user pick near an existing
            // path; an empty text leaves the dialog at its default start.
            dialog.SelectedPath = this.textBoxOutputDirectory.Text;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.textBoxOutputDirectory.Text = dialog.SelectedPath;
            }
            // The Windows Forms dialog holds native resources, so it is disposed once its result
            // has been read.
            dialog.Dispose();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            this.TemplateDocument = textBoxTemplate.Text;
            this.SheetName = textBoxSheetName.Text;
            this.OutputDirectory = textBoxOutputDirectory.Text;
            // IsChecked is a nullable bool; comparing it with true turns both false and the
            // indeterminate null into false.
            this.CreateTaskSheets = this.checkBoxCreateTaskSheets.IsChecked == true;
            this.DialogResult = true;
        }
    }
}
