// Stands in for Actipro's WPF docking controls: a dock site whose workspace holds a tabbed container of
// document windows, as the scorecard output uses them. Plain WPF controls; the docking XAML namespace maps here.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/docking", "ActiproSoftware.Windows.Controls.Docking")]

namespace ActiproSoftware.Windows.Controls.Docking
{
    public class DockSite : ContentControl
    {
        private List<DocumentWindow> documentWindows = new List<DocumentWindow>();

        public List<DocumentWindow> DocumentWindows
        {
            get { return documentWindows; }
        }

        public List<DocumentWindow> Documents
        {
            get { return documentWindows; }
        }

        public DockingWindow ActiveWindow
        {
            get { return documentWindows.FirstOrDefault(w => w.IsSelected); }
        }

        internal void AddDocument(DocumentWindow window)
        {
            documentWindows.Add(window);
            Workspace workspace = Content as Workspace;
            TabbedMdiContainer container = (workspace == null) ? null : workspace.Content as TabbedMdiContainer;
            if (container != null)
            {
                container.Items.Add(window);
            }
        }
    }

    public class Workspace : ContentControl
    {
    }

    public class TabbedMdiContainer : TabControl
    {
        public DockSite DockSite
        {
            get
            {
                DependencyObject parent = LogicalTreeHelper.GetParent(this);
                while (parent != null && !(parent is DockSite))
                {
                    parent = LogicalTreeHelper.GetParent(parent);
                }
                return parent as DockSite;
            }
        }
    }

    public class DockingWindow : TabItem
    {
        public string Title
        {
            get { return Header as string; }
            set { Header = value; }
        }

        public void Activate(bool focus)
        {
            IsSelected = true;
            if (focus)
            {
                Focus();
            }
        }
    }

    public class DocumentWindow : DockingWindow
    {
        public DocumentWindow(DockSite dockSite)
        {
            dockSite.AddDocument(this);
        }
    }
}
