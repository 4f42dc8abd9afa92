using System;
using Microsoft.Office.Interop.MSProject;

namespace pculib
{
    /// <summary>
    /// Project automation calls on the application that do not throw.
    /// </summary>
    public static class ProjectExtensions
    {
        /// <summary>
        /// The active selection, or null when there is none.
        /// </summary>
        public static Selection TryGetActiveSelection(this _MSProject app)
        {
            // Any exception from the automation call becomes null, so callers test for null
            // instead of catching.
            try
            {
                return app.ActiveSelection;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string TryOpenFile(this _MSProject app, string fileName)
        {
            // Always opens read-write; the result is error text, empty on success.
            return ProjectUtils.TryOpenFile(app, fileName, false);
        }

        public static string TryShowAllTasks(this _MSProject app)
        {
            return ProjectUtils.TryShowAllTasks(app);
        }
    }
}
