/*
 * Runs each workbook operation through one helper. The helper catches any exception, stores the
 * failure text plus the exception message in a shared static LastError, and returns whether the
 * step worked.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace SPAInternal
{
    /// <summary>
    /// Workbook steps that report a failure in LastError (empty after a step that worked) instead of throwing.
    /// </summary>
    public class ExcelUtils
    {
        /// <summary>
        /// Because this is static, it reflects only the latest call made by any caller.
        /// </summary>
        private static string lastError = "";

        public static string LastError
        {
            get { return lastError; }
        }

        public static bool TrySaveCopyAs(Excel.Workbook workbook, string fileName)
        {
            return Try(() => workbook.SaveCopyAs(fileName), "Unable to save a copy as " + fileName);
        }

        public static bool TryCloseWorkbook(Excel.Workbook workbook, bool saveChanges)
        {
            // The message, including workbook.Name, is built before Try runs the step.
            return Try(() => workbook.Close(saveChanges), "Unable to close workbook " + workbook.Name);
        }

        public static bool TryOpenWorkbook(Excel._Application app, string fileName)
        {
            return Try(() => app.Workbooks.Open(fileName), "Unable to open workbook " + fileName);
        }

        private static bool Try(Action step, string failure)
        {
            // Cleared first, so a success after a failure reports an empty LastError.
            lastError = "";
            try
            {
                step();
            }
            catch (Exception e)
            {
                lastError = failure + ": " + e.Message;
            }
            // Success means no exception set the message.
            return lastError == "";
        }
    }
}
