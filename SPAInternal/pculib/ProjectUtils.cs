/*
 * Wraps Microsoft Project automation calls so that failures come back as error texts rather than
 * exceptions. Callers treat an empty string as success and test it with Length or IsNullOrEmpty.
 * It also builds the names of the numbered custom fields, and reads the active project's task
 * filter list through the Project instance that PCUtil shares.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.MSProject;

namespace pculib
{
    /// <summary>
    /// Project automation calls that return an error text (empty on success) instead of throwing.
    /// </summary>
    public class ProjectUtils
    {
        /// <summary>
        /// Applying this filter by name shows the unfiltered task list again after another filter
        /// was applied.
        /// </summary>
        public const string AllTasksFilter = "All Tasks";

        public static string TryOpenFile(_MSProject app, string fileName, bool readOnly)
        {
            try
            {
                app.FileOpen(fileName, readOnly);
                return "";
            }
            catch (Exception ex)
            {
                // Only the exception message is kept. The exception type and stack are not passed
                // on.
                return ex.Message;
            }
        }

        public static string TryApplyAllTasksFilter(_MSProject app)
        {
            return TryFilterApply(app, AllTasksFilter, false, "", "");
        }

        public static string TryShowAllTasks(_MSProject app)
        {
            try
            {
                app.OutlineShowAllTasks();
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public static string TryFilterApply(_MSProject app, string name, bool highlight, string value1, string value2)
        {
            try
            {
                // The highlight flag and the two values go through unchanged. The callers shown
                // pass false and empty values.
                app.FilterApply(name, highlight, value1, value2);
                return "";
            }
            catch (Exception ex)
            {
                // The filter name is put in front of the message, so callers can show the text to
                // the user as it is.
                return "Unable to apply the filter \"" + name + "\": " + ex.Message;
            }
        }

        public static string TryFilterEdit(_MSProject app, string name, bool taskFilter, bool create, bool overwriteExisting, bool parenthesis,
            string newName, string fieldName, string newFieldName, string test, object value, string operation, bool showInMenu, bool showSummaryTasks)
        {
            try
            {
                // The arguments are passed straight through in the order that FilterEdit takes
                // them, so callers must keep that order.
                app.FilterEdit(name, taskFilter, create, overwriteExisting, parenthesis, newName, fieldName, newFieldName, test, value, operation, showInMenu, showSummaryTasks);
                return "";
            }
            catch (Exception ex)
            {
                return "Unable to define the filter \"" + name + "\": " + ex.Message;
            }
        }

        public static List<string> GetUserDefinableFlagFields()
        {
            // Returns "Flag1" through "Flag20".
            return NumberedFields("Flag", 20);
        }

        public static List<string> GetUserDefinableStringFields()
        {
            // Returns "Text1" through "Text30".
            return NumberedFields("Text", 30);
        }

        /// <summary>
        /// Task filters of the active project in the running Project.
        /// </summary>
        public List<string> GetFilterList()
        {
            Application app = new PCUtil().LaunchProject();
            // With no project open, the result is an empty list rather than null.
            if (app.ActiveProject == null)
            {
                return new List<string>();
            }
            return app.ActiveProject.TaskFilterList;
        }

        private static List<string> NumberedFields(string prefix, int count)
        {
            List<string> fields = new List<string>();
            // The loop counts from 1 to count inclusive. A count of 0 or less gives an empty list.
            for (int i = 1; i <= count; i++)
            {
                fields.Add(prefix + i);
            }
            return fields;
        }
    }
}
