/*
 * Modal settings window for HTML output: the caller sets the template path, output directory,
 * task-sheet flag and extra-file list before showing it, Window_Loaded copies them into the
 * controls, and buttonOK_Click copies the controls back and closes with DialogResult true.
 * Template and directory edits stay in the text boxes until OK, but the extra-file list is edited
 * in place by the add and remove buttons. As a result, files added or removed remain changed even
 * when the dialog is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SPAInternal;
using Microsoft.Win32;
using System.IO;

namespace Renderers
{
    /// <summary>
    /// Interaction logic for HTMLDriverSettings.xaml
    /// </summary>
    public partial class HTMLDriverSettings : Window
    {
        /// <summary>
        /// Backing list for AdditionalFiles; it stays null until first read, or holds whatever list
        /// the caller assigned.
        /// </summary>
        private List<String> additionalFiles;

        /// <summary>
        /// OutputDirectory
        /// </summary>
        public String OutputDirectory
        {
            get;
            set;
        }

        /// <summary>
        /// Template Document
        /// </summary>
        public String TemplateDocument
        {
            get;
            set;
        }

        /// <summary>
        /// Creates the task sheets
        /// </summary>
        public bool CreateTaskSheets
        {
            get; set;
        }

        /// <summary>
        /// AdditionalFiles
        /// </summary>
        public List<String> AdditionalFiles
        {
            get
            {
                // Lazy creation means the getter never returns null unless null was assigned and
                // not yet read.
                if (additionalFiles == null)
                {
                    additionalFiles = new List<string>();
                }
                return additionalFiles;
            }
            set
            {
                additionalFiles = value;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public HTMLDriverSettings()
        {
            InitializeComponent();
            // Makes the application's main window the owner, so the dialog stays above it.
            this.Owner = Application.Current.MainWindow;
        }

        /// <summary>
        /// Initialize screen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Empty or null values leave the text box with its XAML default instead of blanking
            // it.
            if (!String.IsNullOrEmpty(TemplateDocument))
            {
                this.textBoxHTMLTemplate.Text = TemplateDocument;
            }
            if (!String.IsNullOrEmpty(OutputDirectory))
            {
                this.textBoxOutputDirectory.Text = OutputDirectory;
            }
            // Binds the list itself, so the add and remove handlers below edit the same instance
            // the caller reads afterwards.
            this.listBoxFileList.ItemsSource = AdditionalFiles;
            this.checkBoxCreateTaskSheets.IsChecked = CreateTaskSheets;
        }

        /// <summary>
        /// AddFiles click handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonAddFiles_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog(); ;
            // The first filter entry restricts the dialog to HTML, CSS and image files; the second
            // allows any file.
            dialog.Filter = "Content and Style Files (*.htm; *.html; *.css; *.gif; *.bmp; *.png; *.jpg; *.jpeg)|*.htm;*.html;*.css;*.gif;*.bmp;*.png;*.jpg;*.jpeg" +
                "|All Files|*.*";

            dialog.Multiselect = true;
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                this.AdditionalFiles.AddRange(dialog.FileNames.ToList<String>());
                // List<T> raises no change notifications, so clearing and reassigning ItemsSource
                // is what makes the list box show the new entries.
                this.listBoxFileList.ItemsSource = null;
                this.listBoxFileList.ItemsSource = AdditionalFiles;
            }
        }

        /// <summary>
        /// RemoveFile click handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonRemove_Click(object sender, RoutedEventArgs e)
        {
            // Snapshot of the highlighted entries; removal below matches them by string equality.
            System.Collections.IList files = this.listBoxFileList.SelectedItems;

            // RemoveAll drops every entry equal to a selected path, so a path added twice
            // disappears entirely in one click.
            this.AdditionalFiles.RemoveAll(p=> { return files.Contains(p); });
            this.listBoxFileList.ItemsSource = null;
            this.listBoxFileList.ItemsSource = AdditionalFiles;

        }

        /// <summary>
        /// Selection Changed event
        /// Enable/Disable additional buttons
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, which keeps Remove disabled until an
            // entry is picked.
            this.buttonRemove.IsEnabled = this.listBoxFileList.SelectedIndex > -1;
        }


        /// <summary>
        /// Browse for a new template document
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonBrowseTemplate_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Reset();
            fileDialog.Filter = "HTML Files (*.htm; *.html)|*.htm;*.html";
            fileDialog.Multiselect = false;
            // Starts browsing in the Templates folder under the location returned by
            // Win32Helper.GetSPALocation.
            fileDialog.InitialDirectory = Path.Combine(Win32Helper.GetSPALocation(),"Templates");
            bool? result = fileDialog.ShowDialog();
            if (result.HasValue && result.Value)
            {
                this.textBoxHTMLTemplate.Text = fileDialog.FileName;
            }
        }

        /// <summary>
        /// Save options and close box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            this.OutputDirectory = textBoxOutputDirectory.Text;
            this.TemplateDocument = textBoxHTMLTemplate.Text;
            bool? createSheets = this.checkBoxCreateTaskSheets.IsChecked;
            // An indeterminate (null) check box state is stored as false.
            this.CreateTaskSheets = (createSheets.HasValue && createSheets.Value);
            // Setting DialogResult on a window shown with ShowDialog closes it and returns true to
            // the caller.
            this.DialogResult = true;
        }

        /// <summary>
        /// Cancel and close
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Browse for the output directory
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            // Seeds the folder browser from the OutputDirectory property, not from the text box,
            // so an unsaved typed path is not used as the start.
            dialog.SelectedPath = this.OutputDirectory;
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                this.textBoxOutputDirectory.Text = dialog.SelectedPath;
            }
            // FolderBrowserDialog is a Windows Forms component and is disposed explicitly after
            // use.
            dialog.Dispose();
        }
   }
}
