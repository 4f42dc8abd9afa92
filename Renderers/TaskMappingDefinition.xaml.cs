/*
 * A WPF dialog that chooses how a kind of task is recognised in a file: not at all, by a FlagN
 * field, by a TextN field holding a given value, or by a named filter. The constructor takes the
 * current relationship, field name and value. The caller must also set the five caption properties
 * before the window loads, because Window_Loaded copies them into the header and radio buttons. On
 * OK the three result properties are rebuilt from the checked radio button, and DialogResult is
 * set to true.
 */
using System.Linq;
using System.Windows;
using SPAInternal;

namespace Renderers
{
    /// <summary>
    /// Interaction logic for TaskMappingDefinition.xaml: how a kind of task is identified in a file
    /// (not at all, by a flag field, by a text field value or by a filter)
    /// </summary>
    public partial class TaskMappingDefinition : Window
    {
        public string MappingHeaderText { get; set; }
        public string NotIdentifiedText { get; set; }
        public string CustomFlagText { get; set; }
        public string CustomTextFieldText { get; set; }
        public string CustomFilterText { get; set; }

        public MappingRelationship Relationship { get; set; }
        public string FieldName { get; set; }
        public string TextValue { get; set; }

        public TaskMappingDefinition(MappingRelationship relationship, string fieldName, string value)
        {
            InitializeComponent();
            this.Owner = System.Windows.Application.Current.MainWindow;
            Relationship = relationship;
            FieldName = fieldName;
            TextValue = value;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            textBlockHeader.Text = MappingHeaderText;
            radioButtonNotIdentified.Content = NotIdentifiedText;
            radioButtonFlagField.Content = CustomFlagText;
            radioButtonTextField.Content = CustomTextFieldText;
            radioButtonFilter.Content = CustomFilterText;

            // The combo boxes list Flag1 to Flag20 and Text1 to Text30; the FieldName selected
            // below must equal one of these strings exactly to be shown as selected.
            comboBoxFlagField.ItemsSource = Enumerable.Range(1, 20).Select(i => "Flag" + i).ToList();
            comboBoxTextField.ItemsSource = Enumerable.Range(1, 30).Select(i => "Text" + i).ToList();

            switch (Relationship)
            {
                case MappingRelationship.FlagField:
                    radioButtonFlagField.IsChecked = true;
                    comboBoxFlagField.SelectedItem = FieldName;
                    break;
                case MappingRelationship.TextField:
                    radioButtonTextField.IsChecked = true;
                    comboBoxTextField.SelectedItem = FieldName;
                    textBoxTextValue.Text = TextValue;
                    break;
                case MappingRelationship.Filter:
                    radioButtonFilter.IsChecked = true;
                    // In Filter mode the filter name travels in FieldName, and TextValue is used
                    // only in TextField mode.
                    textBoxFilterName.Text = FieldName;
                    break;
                // Any value not listed, NotIdentified included, checks the "not identified"
                // button.
                default:
                    radioButtonNotIdentified.IsChecked = true;
                    break;
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // The results are reset first so values from another mode do not carry over: switching
            // from TextField to Filter leaves TextValue as "". With no button checked the result
            // is NotIdentified with empty strings.
            TextValue = "";
            FieldName = "";
            Relationship = MappingRelationship.NotIdentified;
            if (radioButtonFlagField.IsChecked == true)
            {
                Relationship = MappingRelationship.FlagField;
                // The as-cast yields null when nothing is selected, so FieldName can be null in
                // flag and text modes.
                FieldName = comboBoxFlagField.SelectedItem as string;
            }
            else if (radioButtonTextField.IsChecked == true)
            {
                Relationship = MappingRelationship.TextField;
                FieldName = comboBoxTextField.SelectedItem as string;
                TextValue = textBoxTextValue.Text;
            }
            else if (radioButtonFilter.IsChecked == true)
            {
                Relationship = MappingRelationship.Filter;
                FieldName = textBoxFilterName.Text;
            }
            this.DialogResult = true;
        }
    }
}
