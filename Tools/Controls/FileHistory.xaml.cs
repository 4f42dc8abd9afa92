/*
 * A WPF control whose combo box is bound to a collection of file paths. Picking a file with the
 * browse dialog, or setting SelectedFile, moves that path to the front and selects it. Every
 * selection change in the combo box raises FileSelectionChanged, and the host can read
 * SelectedFile from there.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace SPA.Tools.Controls
{
    /// <summary>
    /// Picks a project file from the recently used ones or by browsing; the chosen file moves to the top of the history
    /// </summary>
    public partial class FileHistory : UserControl
    {
        private ObservableCollection<string> fileNameHistory = new ObservableCollection<string>();

        public event RoutedEventHandler FileSelectionChanged;

        public FileHistory()
        {
            InitializeComponent();
            // The default collection is bound here, so the combo box works before the host assigns
            // a history.
            comboBoxFiles.ItemsSource = fileNameHistory;
        }

        public ObservableCollection<string> FileNameHistory
        {
            get { return fileNameHistory; }
            set
            {
                fileNameHistory = value;
                // Replacing the collection rebinds the combo box. After that, SelectedFile edits
                // the new collection.
                comboBoxFiles.ItemsSource = value;
            }
        }

        public string SelectedFile
        {
            get { return comboBoxFiles.SelectedItem as string; }
            set
            {
                // Removing the path before inserting it keeps each path in the list once. A path
                // that is not yet listed is simply inserted.
                fileNameHistory.Remove(value);
                fileNameHistory.Insert(0, value);
                // Selecting index 0 raises comboBoxFiles_SelectionChanged, which passes the new
                // choice on to FileSelectionChanged.
                comboBoxFiles.SelectedIndex = 0;
            }
        }

        private void buttonBrowse_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "Microsoft Project files (*.mpp;*.xml)|*.mpp;*.xml|All files (*.*)|*.*" };
            // ShowDialog returns a nullable bool, and Cancel leaves both the history and the
            // selection unchanged.
            if (dialog.ShowDialog() == true)
            {
                SelectedFile = dialog.FileName;
            }
        }

        private void comboBoxFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FileSelectionChanged != null)
            {
                FileSelectionChanged(this, new RoutedEventArgs());
            }
        }
    }
}
