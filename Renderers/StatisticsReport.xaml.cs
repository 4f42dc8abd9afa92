/*
 * Dialog window that holds three task mappings (LOE, discrete and PPkg), each made of a
 * relationship, a field name and a field value. The caller sets these properties before showing
 * the window and reads them back afterwards. Each hyperlink opens a TaskMappingDefinition dialog
 * seeded with its mapping's current values and labelled for that kind of task. Values are copied
 * back only when that inner dialog is confirmed. OK closes the window with a true dialog result.
 */
using System.Windows;
using System.Windows.Controls;
using SPAInternal;
using SPACommon;
using SPACommon.Objects;


namespace Renderers
{
    /// <summary>
    /// Interaction logic for StatisticsReport.xaml
    /// </summary>
    public partial class StatisticsReport : Window
    {
        public string LastError { get; set; }
        /// <summary>
        /// Each mapping is kept as a relationship plus the field name and field value that go with
        /// it; the three groups are edited independently.
        /// </summary>
        public MappingRelationship PPkgMappingRelationship { get; set; }
        public MappingRelationship LOEMappingRelationship { get; set; }
        public MappingRelationship DiscreteMappingRelationship { get; set; }

        public string LOEFieldName { get; set; }
        public string LOETextFieldValue { get; set; }
        public string PPkgFieldName { get; set; }
        public string PPkgFieldValue { get; set; }
        public string DiscreteFieldName { get; set; }
        public string DiscreteFieldValue { get; set; }
        
        public StatisticsReport()
        {
            // Owner is set to the application's main window so the dialog stays tied to it.
            this.Owner = System.Windows.Application.Current.MainWindow;
            InitializeComponent();

        }

        /// <summary>
        /// Seeds the inner dialog with the current LOE values, so reopening it shows the earlier
        /// choice. Cancelling keeps all three LOE properties unchanged.
        /// </summary>
        private void hyperLinkSetLOETasks_Click(object sender, RoutedEventArgs e)
        {
            TaskMappingDefinition taskMappingDefinition = new TaskMappingDefinition(LOEMappingRelationship, LOEFieldName, LOETextFieldValue);
            taskMappingDefinition.MappingHeaderText = "LOE Tasks";
            taskMappingDefinition.NotIdentifiedText = "LOE Tasks are not identified in this file:";
            taskMappingDefinition.CustomFlagText = "LOE is a Custom flag field:";
            taskMappingDefinition.CustomTextFieldText = "LOE is a custom text field:";
            taskMappingDefinition.CustomFilterText = "LOE is a filter:";

            bool? result = taskMappingDefinition.ShowDialog();

            // TextValue is written to LOETextFieldValue, the LOE counterpart of the other groups'
            // FieldValue properties.
            if (result == true && result != null)
            {
                LOEMappingRelationship = taskMappingDefinition.Relationship;
                LOETextFieldValue = taskMappingDefinition.TextValue;
                LOEFieldName = taskMappingDefinition.FieldName;
            }
        }

        /// <summary>
        /// Same flow as the LOE link, but it reads and writes the discrete mapping properties.
        /// </summary>
        private void hyperLinkSetDiscreteTasks_Click(object sender, RoutedEventArgs e)
        {
            TaskMappingDefinition taskMappingDefinition = new TaskMappingDefinition(DiscreteMappingRelationship, DiscreteFieldName, DiscreteFieldValue);
            taskMappingDefinition.MappingHeaderText = "Discrete Tasks";
            taskMappingDefinition.NotIdentifiedText = "Discrete Tasks are not identified in this file:";
            taskMappingDefinition.CustomFlagText = "Discrete is a Custom flag field:";
            taskMappingDefinition.CustomTextFieldText = "Discrete is a custom text field:";
            taskMappingDefinition.CustomFilterText = "Discrete is a filter:";

            bool? result = taskMappingDefinition.ShowDialog();
            if (result == true && result != null)
            {
                DiscreteMappingRelationship = taskMappingDefinition.Relationship;
                DiscreteFieldValue = taskMappingDefinition.TextValue;
                DiscreteFieldName = taskMappingDefinition.FieldName;
            }

        }

        /// <summary>
        /// Same flow again for the PPkg mapping properties. Only a true result from the inner
        /// dialog replaces the three values.
        /// </summary>
        private void hyperLinkSetPPkgTasks_Click(object sender, RoutedEventArgs e)
        {
            TaskMappingDefinition taskMappingDefinition = new TaskMappingDefinition(PPkgMappingRelationship, PPkgFieldName, PPkgFieldValue);
            taskMappingDefinition.MappingHeaderText = "PPkg Tasks";
            taskMappingDefinition.NotIdentifiedText = "PPkg Tasks are not identified in this file:";
            taskMappingDefinition.CustomFlagText = "PPkg is a Custom flag field:";
            taskMappingDefinition.CustomTextFieldText = "PPkg is a custom text field:";
            taskMappingDefinition.CustomFilterText = "PPkg is a filter:";

            bool? result = taskMappingDefinition.ShowDialog();
            if (result == true && result != null)
            {
                PPkgMappingRelationship = taskMappingDefinition.Relationship;
                PPkgFieldValue = taskMappingDefinition.TextValue;
                PPkgFieldName = taskMappingDefinition.FieldName;
            }

        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // The true DialogResult is what the caller sees as the return of ShowDialog, and is
            // the signal to read the mapping properties.
            this.DialogResult = true;
            this.Close();
        }

      }
}
