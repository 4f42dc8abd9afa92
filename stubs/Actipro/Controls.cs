// Stands in for Actipro's shared WPF controls (ActiproSoftware.Shared.Wpf30): the progress bar, radio
// button list and date picker that the tools' windows name in XAML and code. Plain WPF controls.
using System;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls
{
    public enum OperationState
    {
        Normal
    }

    public class AnimatedProgressBar : ProgressBar
    {
        public OperationState State { get; set; }
    }

    public class RadioButtonList : ListBox
    {
    }
}

namespace ActiproSoftware.Windows.Controls.Calendar
{
    public class DateTimePicker : DatePicker
    {
        public DateTime? Value
        {
            get { return SelectedDate; }
            set { SelectedDate = value; }
        }
    }
}

namespace ActiproSoftware.Windows.Controls.Navigation
{
    // the tools import this namespace without naming any of its types
    internal class NavigationPlaceholder
    {
    }
}
