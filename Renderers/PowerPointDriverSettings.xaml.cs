/*
 * A WPF dialog for the PowerPoint output's template document and output directory. The caller sets
 * both properties, Window_Loaded shows them, the browse buttons fill only the text boxes, and
 * buttonOK_Click writes the text back and sets DialogResult to true, which closes the window.
 * Cancelling leaves both properties as the caller set them.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using SPAInternal;

namespace Renderers
{
    /// <summary>
    /// Interaction logic for PowerPointDriverSettings.xaml
    /// </summary>
    public partial class PowerPointDriverSettings : Window
    {
        /// <summary>
        /// OutputDirectory
        /// </summary>
        public String OutputDirectory { get; set; }

        /// <summary>
        /// Template Document
        /// </summary>
        public String TemplateDocument { get; set; }

        public PowerPointDriverSettings()
        {
            InitializeComponent();
            // Owning the dialog by the main window keeps it above that window.
            this.Owner = Application.Current.MainWindow;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.textBoxTemplate.Text = TemplateDocument;
            this.textBoxOutputDirectory.Text = OutputDirectory;
        }

        private void buttonBrowseTemplate_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            // Only .ppt and .pot files are listed, starting in the Templates folder under the
            // location from Win32Helper.GetSPALocation.
            fileDialog.Filter = "PowerPoint Files (*.ppt; *.pot)|*.ppt;*.pot";
            fileDialog.InitialDirectory = Path.Combine(Win32Helper.GetSPALocation(), "Templates");
            if (fileDialog.ShowDialog() == true)
            {
                this.textBoxTemplate.Text = fileDialog.FileName;
            }
        }

        private void buttonBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            // The browser opens at the directory already typed, if any.
            dialog.SelectedPath = this.textBoxOutputDirectory.Text;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.textBoxOutputDirectory.Text = dialog.SelectedPath;
            }
            dialog.Dispose();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            this.TemplateDocument = textBoxTemplate.Text;
            this.OutputDirectory = textBoxOutputDirectory.Text;
            // Setting DialogResult on a window shown with ShowDialog closes it and makes
            // ShowDialog return true.
            this.DialogResult = true;
        }
    }
}
