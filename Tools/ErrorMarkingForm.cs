/*
 * Builds a dialog entirely in code that shows the given tasks in a three-column table, with a
 * caption above the table and an OK button below it.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SPA.Tools
{
    /// <summary>
    /// Lists the tasks that Microsoft Project refused to mark
    /// </summary>
    public class ErrorMarkingForm : Form
    {
        public ErrorMarkingForm(List<ErrorTasks> errorTasks)
        {
            Text = "Tasks Not Marked";
            Size = new Size(520, 360);
            StartPosition = FormStartPosition.CenterParent;

            var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            list.Columns.Add("UID", 60);
            list.Columns.Add("Project", 160);
            list.Columns.Add("Name", 260);
            foreach (ErrorTasks task in errorTasks)
            {
                // The cell order (unique ID, project, name) must match the column headers added
                // above.
                list.Items.Add(new ListViewItem(new[] { task.UniqueID.ToString(), task.Project, task.Name }));
            }

            var label = new Label { Dock = DockStyle.Top, Height = 28, Text = "These tasks could not be marked in Microsoft Project:" };
            var buttonOK = new Button { Dock = DockStyle.Bottom, Text = "OK", DialogResult = DialogResult.OK };
            // The Fill list is added first so that it takes the space left over after the label
            // and the button dock to the top and the bottom.
            Controls.Add(list);
            Controls.Add(label);
            Controls.Add(buttonOK);
            // Pressing Enter clicks OK, and the button's DialogResult closes the form when it is
            // shown with ShowDialog.
            AcceptButton = buttonOK;
        }
    }
}
