using System;
using System.Collections.Generic;
using System.Linq;
using SPACommon;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;

namespace SPAInternal
{
    /// <summary>
    /// Builds the parts of Word and Excel reports: tables at the selection, task tables and task sheets.
    /// </summary>
    public class ReportUtils
    {
        private static readonly string[] taskHeaders = { "Unique ID", "Name", "Duration", "Start Date", "Finish Date", "Predecessors", "Resource Names" };
        /// <summary>
        /// Passed by ref for optional COM parameters that are left at their defaults.
        /// </summary>
        private object missing = Type.Missing;
        /// <summary>
        /// Kept per instance, unlike ExcelUtils.LastError, which all callers share.
        /// </summary>
        private string lastError = "";

        public string LastError
        {
            get { return lastError; }
        }

        public Word._Application StartWord()
        {
            return OfficeUtils.GetWordInstance();
        }

        /// <summary>
        /// A table in place of the selection, in the given format.
        /// </summary>
        public Word.Table CreateWordTable(Word.Document doc, int columns, int rows, Word.WdTableFormat format)
        {
            object autoFit = Word.WdAutoFitBehavior.wdAutoFitWindow;
            // The table takes the place of the selection's range. wdAutoFitWindow makes its width
            // follow the window.
            Word.Table table = doc.Tables.Add(doc.ActiveWindow.Selection.Range, rows, columns, ref missing, ref autoFit);
            object tableFormat = format;
            object yes = true;
            object no = false;
            // The flags follow Word's order: borders, shading, font, color and heading rows are
            // applied, and last row, first column and last column are not. The final flag
            // autofits.
            table.AutoFormat(ref tableFormat, ref yes, ref yes, ref yes, ref yes, ref yes, ref no, ref no, ref no, ref yes);
            return table;
        }

        /// <summary>
        /// At the selection: the title, then a table of the tasks marked with the bookmark that links point to.
        /// </summary>
        public void CreateWordTaskTable(Word.Document doc, List<TaskInformation> tasks, string bookmark, string title)
        {
            doc.ActiveWindow.Selection.TypeText(title);
            // One row per task plus the header row, so an empty task list gives a table with only
            // the header.
            Word.Table table = CreateWordTable(doc, taskHeaders.Length, tasks.Count + 1, Word.WdTableFormat.wdTableFormatWeb1);
            object range = table.Range;
            // The bookmark spans the whole table, so links that point to it select all the tasks.
            doc.Bookmarks.Add(bookmark, ref range);
            List<string[]> rows = new List<string[]> { taskHeaders };
            rows.AddRange(tasks.Select(TaskValues));
            for (int r = 0; r < rows.Count; r++)
            {
                for (int c = 0; c < taskHeaders.Length; c++)
                {
                    // Word rows and cells count from 1. rows[0] is the header.
                    table.Rows[r + 1].Cells[c + 1].Range.Text = rows[r][c];
                }
            }
        }

        /// <summary>
        /// A new sheet of the active workbook listing the tasks under a bold header row.
        /// </summary>
        public Excel.Worksheet CreateExcelTaskWorksheet(Excel._Application app, List<TaskInformation> tasks, string sheetName)
        {
            Excel.Workbook book = app.ActiveWorkbook;
            // With every argument missing, Excel adds the sheet before the active sheet and makes
            // it active.
            Excel.Worksheet sheet = (Excel.Worksheet)book.Worksheets.Add(missing, missing, missing, missing);
            // The name is made valid and unused first, because Excel throws when a sheet is given
            // a name it rejects or one already taken.
            sheet.Name = GetUniqueTaskSheetName(book, sheetName);
            List<string[]> rows = new List<string[]> { taskHeaders };
            rows.AddRange(tasks.Select(TaskValues));
            for (int r = 0; r < rows.Count; r++)
            {
                for (int c = 0; c < taskHeaders.Length; c++)
                {
                    // Cells count from 1, and each cell is a separate COM call.
                    Excel.Range cell = (Excel.Range)sheet.Cells[r + 1, c + 1];
                    cell.Value2 = rows[r][c];
                    cell.Font.Bold = r == 0;
                }
            }
            return sheet;
        }

        private static string[] TaskValues(TaskInformation task)
        {
            // Keeps the text after the first '|'. For example, "3|42" gives "42". With no '|',
            // IndexOf returns -1 and the whole string is kept.
            string uniqueId = task.UniqueIdentifier.Substring(task.UniqueIdentifier.IndexOf('|') + 1);
            // Dates follow the current culture's short date format.
            return new[] { uniqueId, task.TaskName, task.Duration.ToString(), task.StartDate.ToShortDateString(),
                task.FinishDate.ToShortDateString(), task.Predecessors, task.ResourceNames };
        }

        /// <summary>
        /// Opens the workbook, or returns null with LastError set.
        /// </summary>
        public Excel.Workbook OpenWorkbook(Excel._Application app, string fileName)
        {
            // Cleared first, so a successful open reports empty.
            lastError = "";
            try
            {
                return app.Workbooks.Open(fileName);
            }
            catch (Exception e)
            {
                lastError = "Unable to open workbook " + fileName + ": " + e.Message;
                return null;
            }
        }

        /// <summary>
        /// The name made into one Excel accepts for a sheet (at most 31 characters, none of : \ / ? * [ ]) that no
        /// sheet of the workbook has yet, numbering it " (2)", " (3)"... when taken.
        /// </summary>
        public static string GetUniqueTaskSheetName(Excel.Workbook workbook, string name)
        {
            // For example, "Q1/Q2 [late]*" becomes "Q1Q2 late".
            string clean = new string(name.Where(c => ":\\/?*[]".IndexOf(c) < 0).ToArray());
            string unique = clean.Length > 31 ? clean.Substring(0, 31) : clean;
            // Compared ignoring case, as Excel does for sheet names. The base is cut so that name
            // and suffix fit in 31 characters: a 40-character name that is taken gives its first
            // 27 characters plus " (2)", and from " (10)" on the base is 26 characters.
            for (int n = 2; workbook.Worksheets.Cast<Excel.Worksheet>().Any(s => String.Equals(s.Name, unique, StringComparison.OrdinalIgnoreCase)); n++)
            {
                string suffix = " (" + n + ")";
                unique = (clean.Length > 31 - suffix.Length ? clean.Substring(0, 31 - suffix.Length) : clean) + suffix;
            }
            return unique;
        }
    }
}
