/*
 * Applies filters to the project open in the Microsoft Project instance that PCUtil shares.
 * RunFilter applies a filter by name. RunCustomFilter defines a one-condition filter under a fixed
 * name and then applies it. PerformFilterOnTasks sets each task's Marked flag and applies a filter
 * on Marked. Each call stores an error text in lastError, where empty means success, and the bool
 * it returns is just that emptiness test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.MSProject;
using pculib;
using SPACommon;

namespace SPATasks
{
    /// <summary>
    /// Task provider plug-in: filters the tasks of the project open in Microsoft Project.
    /// </summary>
    public class MSProjectTaskProvider : ITaskProvider
    {
        /// <summary>
        /// The name is fixed and the definition is written with overwrite on, so each
        /// RunCustomFilter call replaces the same filter instead of adding another.
        /// </summary>
        private const string CustomFilterName = "SPA: Custom Filter";
        private const string MarkedFilterName = "SPA: Marked Tasks";
        /// <summary>
        /// Empty after a successful call, because each public method overwrites it before
        /// returning.
        /// </summary>
        private string lastError = "";

        public string Id
        {
            get { return "E42E8CE9-86BB-4e9a-9241-A5DA8D04CCD7"; }
        }

        public string LastError
        {
            get { return lastError; }
        }

        public bool RunFilter(string filterName)
        {
            // TryFilterApply returns "" on success, so the length check below gives the result.
            lastError = ProjectUtils.TryFilterApply(new PCUtil().LaunchProject(), filterName, false, "", "");
            return lastError.Length == 0;
        }

        /// <param name="arguments">field, test ("equals", "is less than", ...) and value</param>
        public bool RunCustomFilter(List<string> arguments)
        {
            // Only the first three arguments are used, as field, test and value. Any further ones
            // are ignored.
            if (arguments == null || arguments.Count < 3)
            {
                lastError = "A custom filter needs a field, a test and a value";
                return false;
            }
            Application app = new PCUtil().LaunchProject();
            // The filter is defined as a task filter, created or overwritten, with one condition.
            // It is applied only when the definition succeeded, so a failed definition leaves the
            // current view as it was.
            lastError = ProjectUtils.TryFilterEdit(app, CustomFilterName, true, true, true, false, "", arguments[0], "", arguments[1], arguments[2], "And", false, false);
            if (lastError.Length == 0)
            {
                lastError = ProjectUtils.TryFilterApply(app, CustomFilterName, false, "", "");
            }
            return lastError.Length == 0;
        }

        /// <summary>
        /// Marks the given tasks ("file|uid") of each file, unmarks the others and shows only the marked ones.
        /// </summary>
        public bool PerformFilterOnTasks(List<string> uniqueIds)
        {
            lastError = "";
            Application app = new PCUtil().LaunchProject();
            try
            {
                // The file part of each id is the text before the last '|'. For example,
                // "C:\a.mpp|12" gives "C:\a.mpp". An id without '|' makes Substring throw, and the
                // catch below turns that into lastError.
                List<string> files = uniqueIds.Select(id => id.Substring(0, id.LastIndexOf('|'))).Distinct().ToList();
                // An empty id list still processes the active project, so all its tasks are
                // unmarked and the filter then shows none.
                if (files.Count == 0 && app.ActiveProject != null)
                {
                    files.Add(app.ActiveProject.FullName);
                }
                foreach (string file in files)
                {
                    // Activating the file's window makes it ActiveProject, which the task loop
                    // below reads.
                    app.WindowActivate(file, Type.Missing, Type.Missing);
                    foreach (Task task in app.ActiveProject.Tasks)
                    {
                        if (task != null)
                        {
                            // Matching is by exact text "file|uid", so the file part must be
                            // spelled as it was used to build the id.
                            task.Marked = uniqueIds.Contains(file + "|" + task.UniqueID);
                        }
                    }
                    // The Marked filter is created once and reused on later calls and files.
                    if (!app.FilterExists(MarkedFilterName))
                    {
                        app.FilterEdit(MarkedFilterName, true, true, true, false, "", "Marked", "", "equals", 1, "And", false, false);
                    }
                    app.FilterApply(MarkedFilterName, false, "", "");
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining files, but marks already set on earlier files
                // stay.
                lastError = ex.Message;
            }
            return lastError.Length == 0;
        }
    }
}
