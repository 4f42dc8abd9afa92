// Stands in for Microsoft Project's automation interface (Microsoft.Office.Interop.MSProject): the application,
// its open projects, the active selection and the task filters. Only the members the project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.MSProject
{
    public enum PjCalculation
    {
        pjManual = 0,
        pjAutomatic = -1
    }

    public partial class _MSProject
    {
        private List<Project> projects = new List<Project>();
        private Project activeProject;
        private Dictionary<string, Filter> filters = new Dictionary<string, Filter>(StringComparer.OrdinalIgnoreCase) { { Filter.AllTasks, new Filter() } };
        private PjCalculation calculation = PjCalculation.pjAutomatic;

        public Project ActiveProject
        {
            get { return activeProject; }
        }

        public Selection ActiveSelection
        {
            get { return activeProject == null ? null : activeProject.Selection; }
        }

        public PjCalculation Calculation
        {
            get { return calculation; }
        }

        internal IEnumerable<string> FilterNames
        {
            get { return filters.Keys; }
        }

        /// <summary>
        /// Opens a Microsoft Project XML file and makes it the active project; a file already open is activated.
        /// </summary>
        public bool FileOpen(object Name, object ReadOnly)
        {
            string fileName = System.IO.Path.GetFullPath(Convert.ToString(Name));
            Project project = projects.FirstOrDefault(p => string.Equals(p.FullName, fileName, StringComparison.OrdinalIgnoreCase));
            if (project == null)
            {
                try
                {
                    project = Project.Load(this, fileName);
                }
                catch (Exception ex)
                {
                    throw new COMException("Microsoft Project cannot open the file \"" + fileName + "\": " + ex.Message);
                }
                projects.Add(project);
            }
            activeProject = project;
            return true;
        }

        public void WindowActivate(object WindowName, object DialogID, object TopPane)
        {
            string name = Convert.ToString(WindowName);
            Project project = projects.FirstOrDefault(p => string.Equals(p.FullName, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(p.FullName, System.IO.Path.GetFullPath(name), StringComparison.OrdinalIgnoreCase));
            if (project == null)
            {
                throw new COMException("No window named \"" + name + "\"");
            }
            activeProject = project;
        }

        /// <summary>
        /// Selects every row the applied filter shows.
        /// </summary>
        public void SelectAll()
        {
            RequireProject().SelectVisible();
        }

        /// <summary>
        /// Expands the outline; files open fully expanded and nothing here collapses them, so only the active project is checked.
        /// </summary>
        public void OutlineShowAllTasks()
        {
            RequireProject();
        }

        public void OptionsCalculation(object Automatic, object ResourceLevelAuto, object CalcAllFiles, object CalcSubAsSummary, object CalcActualCosts,
            object CalcInsertedProjects, object FixedCostAccrual, object AutoTrack, object SpreadPercentToStatusDate, object SpreadCostsToStatusDate,
            object AutoCalcCosts, object EarnedValueMethod, object CriticalSlack, object InsertedProjectsLikeSummary, object MultipleCriticalPaths, object CalcMultipleCriticalPaths)
        {
            // Only Automatic is read; every other argument is ignored here, whereas Project
            // applies each of those calculation options.
            calculation = Convert.ToBoolean(Automatic) ? PjCalculation.pjAutomatic : PjCalculation.pjManual;
        }

        /// <summary>
        /// Creates a filter (or replaces it when Create is set) with one test, or adds a test joined by Operation ("And"/"Or").
        /// </summary>
        public bool FilterEdit(string Name, bool TaskFilter, bool Create, object OverwriteExisting, object Parenthesis, object NewName,
            object FieldName, object NewFieldName, object Test, object Value, object Operation, object ShowInMenu, object ShowSummaryTasks)
        {
            string field = Convert.ToString(FieldName);
            if (!string.IsNullOrEmpty(field) && !Task.IsField(field))
            {
                throw new COMException("The field \"" + field + "\" does not exist.");
            }
            Filter filter;
            if (Create || !filters.TryGetValue(Name, out filter))
            {
                if (filters.ContainsKey(Name) && !Convert.ToBoolean(OverwriteExisting))
                {
                    throw new COMException("The filter \"" + Name + "\" already exists.");
                }
                filter = new Filter();
            }
            if (!string.IsNullOrEmpty(field))
            {
                // NewName, NewFieldName, Parenthesis and ShowInMenu are ignored here. In Project
                // they rename the filter, change a test's field, group tests in parentheses and
                // list the filter in the menu.
                filter.AddTest(field, Convert.ToString(Test), Value, Convert.ToString(Operation));
            }
            filters[Name] = filter;
            filter.ShowSummaryTasks = Convert.ToBoolean(ShowSummaryTasks);
            return true;
        }

        public bool FilterApply(string Name, object Highlight, object Value1, object Value2)
        {
            Filter filter;
            if (!filters.TryGetValue(Name, out filter))
            {
                throw new COMException("The filter \"" + Name + "\" does not exist.");
            }
            RequireProject().AppliedFilter = filter;
            return true;
        }

        public bool FilterExists(string Name)
        {
            return filters.ContainsKey(Name);
        }

        private Project RequireProject()
        {
            if (activeProject == null)
            {
                throw new COMException("There is no active project.");
            }
            return activeProject;
        }
    }

    public partial class Application : _MSProject
    {
    }
}
