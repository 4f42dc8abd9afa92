/*
 * Fills Excel workbook templates with report results and records the files it produces. Initialize
 * (or ShowCustomSettingsForm) loads the template path, output folder, target sheet name and
 * task-sheet flag into fields. RenderOutput then calls ProcessReport once per project, or once for
 * a comparison. ProcessReport resolves the template, works on a uniquely named copy when an output
 * folder is set, and hands the sheet to the matrix, simple or comparison filler chosen by report
 * type. Each filler replaces {tag} cells and can add linked task worksheets. DoOutputFile later
 * reopens a recorded file in a running or new Excel instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SPACommon;
using SPACommon.Objects;
using SPAInternal;

using Microsoft.Office.Interop.Excel;

namespace Renderers
{
    /// <summary>
    /// One instance carries state across calls: settings from Initialize, the Excel handle in app,
    /// and outputFileName. ProcessReport writes outputFileName and RenderOutput reads it
    /// immediately afterwards, so the two must run in that order on the same instance.
    /// </summary>
    public class ExcelGraphicsDriver : IOutputRenderer
    {
        #region Variables
        // Template file name
        private string fileName = "";
        // Output file folder location
        private string outputDirectory = "";
        // Name of the sheet to render the output
        private string sheetName = "";
        // Automation variables
        private Object missing = Type.Missing;
        private Object otrue = true;
        private Object ofalse = false;
        /// <summary>
        /// Set by ProcessReport through GenerateUniqueFileName on every run that gets past opening
        /// the template. RenderOutput copies it into FinalReportOutputInformation and into the
        /// OutputDefinition for that run.
        /// </summary>
        private string outputFileName = "";
        /// <summary>
        /// Holds the message from the most recent failing step in any method. Nothing in this class
        /// resets it, so after a later success it can still hold an older message.
        /// </summary>
        private string lastError = "";
        /// <summary>
        /// Shared helper used by all three fillers to build the per-result task worksheets.
        /// ProcessReport creates a separate ReportUtils for opening the template so it can read
        /// that call's LastError on its own.
        /// </summary>
        private ReportUtils reportUtils = new ReportUtils();
        /// <summary>
        /// Set by ProcessReport and DoOutputFile from OfficeUtils.GetExcelInstance. ProcessReport
        /// sets it back to null only after a fully successful render.
        /// </summary>
        private Microsoft.Office.Interop.Excel._Application app;
        #endregion

        /// <summary>
        /// Exposes lastError so the caller can show why RenderOutput or DoOutputFile returned
        /// false.
        /// </summary>
        public string LastError
        {
            get { return lastError; }
        }

        /// <summary>
        /// Outgoing request not allowed for this renderer
        /// </summary>
        public event OutputRequestDelegate OutputRequest;

        /// <summary>
        /// This is the image filename which will be part of the output definition
        /// </summary>
        public string ImageFileName { get { return "Excel-64.png"; } }
        /// <summary>
        /// This is the small filename to use in the output display tab
        /// </summary>
        public string SmallImageFileName { get { return "excel.png"; } }
        /// <summary>
        /// Renderer name to appear in the output definition view
        /// </summary>
        public string RendererName { get { return "Excel"; } }
        /// <summary>
        /// Renderer author to appear in the output definition view
        /// </summary>
        public string Author { get { return Globals.Author; } }
        /// <summary>
        /// Renderer company to appear in the output definition view
        /// </summary>
        public string Company { get { return Globals.Author; } }
        /// <summary>
        /// Renderer version to appear in the output definition view
        /// </summary>
        public string Version { get { return Globals.Version; } }
        /// <summary>
        /// Returns false to indicate no output location is needed for this output
        /// </summary>
        public bool RequiresOutput { get { return false; } }
        /// <summary>
        /// This driver doesn't support copy
        /// </summary>
        public bool CanCopy { get { return false; } }
        /// <summary>
        /// This driver doesn't support print directly
        /// </summary>
        public bool CanPrint { get { return false; } }
        /// <summary>
        /// The unique guid for this driver
        /// </summary>
        public string Id { get { return "{50B01824-30A3-453c-8E3B-B6A9690840F9}"; } }
        /// <summary>
        /// Nothing to do here
        /// </summary>
        public void DoCopy() { }
        /// <summary>
        /// Nothing to do here, already printed directly
        /// </summary>
        public void DoPrint() { }
        /// <summary>
        /// This driver has custom settings
        /// </summary>
        public bool HasCustomSettings { get { return true; } }
        /// <summary>
        /// When true, the fillers create a worksheet listing the matched tasks for every non-zero
        /// result. They also hyperlink the result cell to that sheet. It keeps its previous value
        /// whenever the settings carry no CreateTaskSheets entry.
        /// </summary>
        private bool createTaskSheet = false;
        /// <summary>
        /// Displays the custom settings form to enter the setup information for this driver.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns></returns>
        public bool ShowCustomSettingsForm(ref Dictionary<string, string> settings)
        {
            string templateFile = "";
            string outputDir = "";
            string sheetName = "";
            string createTaskSheets = "";
            bool ok = false;

            // Get the values if they are present
            settings.TryGetValue("TemplateFile", out templateFile);
            // Each TryGetValue sets its local to null when the key is absent, replacing the
            // empty-string start value. The form can therefore receive null for any of these
            // fields.
            settings.TryGetValue("OutputDirectory", out outputDir);
            settings.TryGetValue("SheetName", out sheetName);
            settings.TryGetValue("CreateTaskSheets", out createTaskSheets);

            // bool.Parse accepts only "True" or "False" in any letter case, surrounded by optional
            // whitespace; any other text throws FormatException out of this method. Reading the
            // flag also changes this driver's createTaskSheet field before the dialog is shown.
            if (!String.IsNullOrEmpty(createTaskSheets))
            {
                createTaskSheet = bool.Parse(createTaskSheets);
            }
            // Pop the custom settings for this driver
            ExcelGraphicsDriverSettings form = new ExcelGraphicsDriverSettings();
            form.OutputDirectory = outputDir;
            form.TemplateDocument = templateFile;
            form.SheetName = sheetName;
            form.CreateTaskSheets = createTaskSheet;

            // ShowDialog returns a nullable bool, so a cancelled or closed dialog (false or null)
            // leaves settings untouched and the method returns false.
            if (form.ShowDialog() == true)
            {
                // On confirmation all four keys are overwritten, or added if missing, from the
                // form. CreateTaskSheets is stored as "True" or "False", which Initialize can
                // parse back.
                templateFile = form.TemplateDocument;
                outputDir = form.OutputDirectory;
                // Set the values
                settings["TemplateFile"] = form.TemplateDocument;
                settings["OutputDirectory"] = form.OutputDirectory;
                settings["SheetName"] = form.SheetName;
                settings["CreateTaskSheets"] = form.CreateTaskSheets.ToString();
                ok = true;
            }

            // True only when the user confirmed the dialog and the dictionary was updated.
            return ok;
        }

        /// <summary>
        /// Initializes the driver with the custom settings
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns></returns>
        public bool Initialize(Dictionary<string, string> settings)
        {
            string createTaskSheets = "";
            // Set the values from the driver settings
            settings.TryGetValue("TemplateFile", out fileName);
            // Values go straight into the driver fields; a missing key leaves that field null. A
            // null or empty TemplateFile later makes ProcessReport fail with "No output template
            // file defined." A null or empty OutputDirectory makes ProcessReport edit the opened
            // template in place instead of a copy.
            settings.TryGetValue("OutputDirectory", out outputDirectory);
            settings.TryGetValue("SheetName", out sheetName);
            settings.TryGetValue("CreateTaskSheets", out createTaskSheets);
            // With no sheet name, every filler works on a sheet called "Sheet1", which
            // GetSheetByName creates if the workbook lacks it.
            if (String.IsNullOrEmpty(sheetName))
            {
                sheetName = "Sheet1";
            }

            // Same parsing rule as in ShowCustomSettingsForm: an unparsable value throws here
            // rather than returning false.
            if (!String.IsNullOrEmpty(createTaskSheets))
            {
                createTaskSheet = bool.Parse(createTaskSheets);
            }
            // Always reports success; bad paths are only detected when ProcessReport runs.
            return true;
        }

        /// <summary>
        /// Renders the output.
        /// </summary>
        /// <param name="reportOutput">The report output.</param>
        /// <param name="finalReportInformation">The final report information.</param>
        /// <returns></returns>
        public bool RenderOutput(ReportOutput reportOutput, FinalReportOutputInformation finalReportInformation)
        {
            // Produces one output file per project, or a single file for a comparison report. Each
            // success appends one entry to FinalOutputs.
            Globals.Log.WriteLogLine(LogType.Verbose, "Entering RenderOutput for ExcelGraphicsDriver");
            // If this was a comparison then output one file for all of the projects
            if (reportOutput.ReportTypeId != ReportTypeIds.ComparisonId)
            {
                // Foreach project do an individual file output
                foreach (ExtractedTaskInformation key in reportOutput.ProjectKeys)
                {
                    // The first project that fails stops the loop and returns false. Entries
                    // already appended for earlier projects stay in FinalOutputs.
                    if (!ProcessReport(reportOutput, key))
                    {
                        return false;
                    }
                    // Overwritten on each pass, so after several projects it names the last
                    // project's file.
                    finalReportInformation.FileName = outputFileName;
                    // HasOutputDisplay is false because this driver shows results only through
                    // DoOutputFile, never through DoOutputDisplay.
                    FinalOutputs.Add(new OutputDefinition { HasOutputFile = true, InputName = key.FileName, DisplayName = System.IO.Path.GetFileNameWithoutExtension(key.FileName), HasOutputDisplay = false, OutputFileName = outputFileName });
                }
            }
            else
            {
                // A null key tells ProcessReport that the data spans all projects. The comparison
                // filler reads per-project scores itself.
                if (!ProcessReport(reportOutput, null))
                {
                    return false;
                }
                finalReportInformation.FileName = outputFileName;
                // InputName joins every project file name with ", ", for example "a.mpp, b.mpp".
                // The display name comes from RendererCommon.
                FinalOutputs.Add(new OutputDefinition { HasOutputFile = true, InputName = string.Join(", ", reportOutput.ProjectKeys.Select(p => p.FileName).ToArray()), DisplayName = RendererCommon.GetDisplayNames(reportOutput.ProjectKeys), HasOutputDisplay = false, OutputFileName = outputFileName });
            }
            return true;
        }

        /// <summary>
        /// The main processing for the report
        /// </summary>
        /// <param name="reportOutput"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private bool ProcessReport(ReportOutput reportOutput, ExtractedTaskInformation key)
        {
            // Get the criteria dictionary for each output item
            List<ReportOutputItem> criteria = reportOutput.OutputItems.Distinct(new ReportOutputItemNameComparer()).ToList();
            // create a dictionary of the output criteria with the name as the key
            Dictionary<string, ReportOutputItem> outputCriteria = criteria.ToDictionary(p => p.Criteria.Name, p => p);

            // Set only on the connection-failure branch and in the catch. Checks that fail inside
            // the try return false directly, which skips the foreground step at the end.
            bool fError = false;
            // Check to see if excel is installed
            if (!SPAInternal.OfficeUtils.IsExcelInstalled())
            {
                // Checked before any Excel instance is requested, so a machine without Excel fails
                // here with a fixed message.
                lastError = "Could not find an Excel installation";
                Globals.Log.WriteLogLine(LogType.Error, lastError);
                return false;
            }


            // Try to attach to an instance of Excel if there is one, if not create a new one
            app = SPAInternal.OfficeUtils.GetExcelInstance();
            // Any exception from template handling, saving or the fillers ends up in lastError
            // through the catch below.
            try
            {
                if (fError == false)
                {
                    if (app != null)
                    {
                        // Check to see if the filename exists that we should use for the template
                        if (!File.Exists(fileName))
                        {
                            // Resolution order: the path as given, then the same name under the
                            // application folder. For example, "Templates\x.xls" that does not
                            // exist relative to the current directory is retried as
                            // Path.Combine(GetSPALocation(), "Templates\x.xls"). The resolved full
                            // path is stored back into fileName, so later calls on this instance
                            // start from it.
                            if (String.IsNullOrEmpty(fileName))
                            {
                                lastError = "No output template file defined.";
                                Globals.Log.WriteLogLine(LogType.Error, lastError);
                                return false;
                            }
                            //...not a fully qualified filename?
                            //construct the filename with the application directory
                            fileName = Path.Combine(Win32Helper.GetSPALocation(), fileName);
                            if (!File.Exists(fileName))
                            {
                                lastError = "Unable to locate template file " + fileName;
                                Globals.Log.WriteLogLine(LogType.Error, lastError);
                                return false;
                            }
                        }

                        // Make sure we have a full path name
                        fileName = System.IO.Path.GetFullPath(fileName);
                        // Excel is made visible before the template opens, so the user watches the
                        // workbook being filled.
                        app.Visible = true;

                        Globals.Log.WriteLogLine(LogType.Verbose, "Opening template file: " + fileName);
                        ReportUtils ru = new ReportUtils();
                        // A null workbook counts as failure only when ReportUtils reports an
                        // error. Otherwise processing goes on against whatever workbook Excel has
                        // active.
                        Microsoft.Office.Interop.Excel.Workbook workBook = ru.OpenWorkbook(app, fileName);
                        if (workBook == null && !String.IsNullOrEmpty(ru.LastError))
                        {
                            lastError = ru.LastError;
                            Globals.Log.WriteLogLine(LogType.Error, lastError);
                            return false;
                        }

                        // The unique name is built from the template name, the output folder and
                        // the report name. Each run therefore writes a new file instead of
                        // overwriting an earlier result.
                        outputFileName = RendererCommon.GenerateUniqueFileName(fileName, outputDirectory, reportOutput.ReportName, null);
                        if (!String.IsNullOrEmpty(outputDirectory))
                        {
                            // The active workbook, which is the freshly opened template, is saved
                            // under the output name first. Then the template is closed without
                            // saving and the copy is opened. All later edits land in the copy and
                            // the template file stays unchanged.
                            SPAInternal.ExcelUtils.TrySaveCopyAs(app.ActiveWorkbook, outputFileName);
                            Globals.Log.WriteLogLine(LogType.Verbose, "Saving a copy as: " + outputFileName);

                            if (workBook != null)
                            {
                                Globals.Log.WriteLogLine(LogType.Verbose, "Closing the template workbook: " + workBook.Name);
                                // Closing with false discards any change, which keeps the template
                                // file as it was on disk.
                                SPAInternal.ExcelUtils.TryCloseWorkbook(workBook, false);
                            }

                            // Open up the new file name
                            Globals.Log.WriteLogLine(LogType.Verbose, "Trying to open final output workbook: " + outputFileName);
                            // After this call the copy is the active workbook. GetSheetByName, the
                            // save and the sheet rename below all rely on that.
                            SPAInternal.ExcelUtils.TryOpenWorkbook(app, outputFileName);
                        }

                        bool processComplete = false;
                        // Check to see if we have any output
                        if (reportOutput.OutputItems.Count() == 0)
                        {
                            // This check runs after the output copy has already been written to
                            // disk, so an empty item list still leaves that copy in the output
                            // folder.
                            lastError = "No report items to generate";
                            Globals.Log.WriteLogLine(LogType.Error, lastError);
                            return false;
                        }

                        // Only report types listed in ReportTypeIds.ReportType that map to Matrix,
                        // Simple or Comparison are filled. Any other ID fails with the same "not
                        // supported" message from either branch.
                        if (ReportTypeIds.ReportType.ContainsKey(reportOutput.ReportTypeId))
                        {
                            InternalReportType type = ReportTypeIds.ReportType[reportOutput.ReportTypeId];
                            switch (type)
                            {
                                case InternalReportType.Matrix:
                                    processComplete = ProcessMatrixReport(app, reportOutput, key);
                                    break;
                                case InternalReportType.Simple:
                                    processComplete = ProcessSimpleReport(app, outputCriteria, reportOutput, key);
                                    break;
                                case InternalReportType.Comparison:
                                    // The comparison filler takes no key because it walks every
                                    // project found in the first item's FullScoresByProject.
                                    processComplete = ProcessComparisonReport(app, reportOutput);
                                    break;
                                default:
                                    lastError = "Report type ID:" + reportOutput.ReportTypeId + " is not supported by this output driver.";
                                    Globals.Log.WriteLogLine(LogType.Error, lastError);
                                    return false;
                            }
                        }
                        else
                        {
                            lastError = "Report type ID:" + reportOutput.ReportTypeId + " is not supported by this output driver.";
                            Globals.Log.WriteLogLine(LogType.Error, lastError);
                            return false;
                        }

                        if (!processComplete)
                        {
                            return false;
                        }

                        if (!string.IsNullOrEmpty(outputDirectory))
                        {
                            // Saving happens only in copy mode. Without an output folder the
                            // filled template is left open and unsaved for the user.
                            app.Save(outputFileName);
                        }
                        // The configured sheet is renamed to a unique name derived from "Main" and
                        // then selected. The report therefore opens on the filled sheet even when
                        // task sheets were added in front of it.
                        Microsoft.Office.Interop.Excel.Worksheet reportSheet = app.ActiveWorkbook.Sheets[sheetName] as Worksheet;
                        string uniqueSheetName = SPAInternal.ReportUtils.GetUniqueTaskSheetName(app.ActiveWorkbook, "Main");
                        reportSheet.Name = uniqueSheetName;

                        if (reportSheet != null)
                        {
                            reportSheet.Select(missing);
                        }

                        // Clearing the field drops this object's reference to Excel once the
                        // workbook is finished. The foreground call below fetches a fresh instance
                        // instead.
                        app = null;
                    }
                    else
                    {
                        lastError = "Error connecting to Microsoft Excel";
                        Globals.Log.WriteLogLine(LogType.Error, lastError);
                        fError = true;
                    }
                }
            }
            catch (Exception objError)
            {
                // Only the exception message is kept; it is not logged here, unlike the errors
                // detected inside the try.
                lastError = objError.Message;
                fError = true;
            }
            // Force Excel to be in the foreground after the report is done
            if (!fError)
            {
                // Runs only when no error was flagged, bringing the Excel window in front of the
                // calling application.
                SPAInternal.OfficeUtils.ForceExcelToForeground(SPAInternal.OfficeUtils.GetExcelInstance());
            }
            return !fError;

        }

        /// <summary>
        /// Gets the worksheet object by name
        /// </summary>
        /// <param name="app">Microsoft.Office.Interop.Excel._Application</param>
        /// <param name="sheetName">The name of the sheet to retreive</param>
        /// <returns></returns>
        private Worksheet GetSheetByName(Microsoft.Office.Interop.Excel._Application app, string sheetName)
        {
            // Searches the active workbook's worksheets for an exact, case-sensitive name match
            // and stops at the first match.
            Worksheet ws = null;
            foreach (Worksheet sheet in app.ActiveWorkbook.Worksheets)
            {
                if (sheet.Name == sheetName)
                {
                    ws = sheet;
                    break;
                }
            }
            if (ws == null)
            {
                // Sheet not found add one
                ws = app.ActiveWorkbook.Worksheets.Add(missing, missing, missing, missing) as Worksheet;
                // With every argument missing, Worksheets.Add inserts a new sheet before the
                // active sheet. The sheet is then given the requested name, so a template without
                // the configured sheet still gets one to fill.
                ws.Name = sheetName;
            }
            return ws;
        }

        /// <summary>
        /// Process the matrix report.
        /// </summary>
        /// <param name="app">Microsoft.Office.Interop.Excel._Application</param>
        /// <param name="reportOutput">The report output.</param>
        /// <returns>bool - success if the file is written properly</returns>
        private bool ProcessMatrixReport(Microsoft.Office.Interop.Excel._Application app, ReportOutput reportOutput, ExtractedTaskInformation key)
        {
            // Builds a cross table. Column criteria run across from the {x-axis} cell, and row
            // criteria run down from the row below it at the {y-axis} column. Each cell holds how
            // many tasks two criteria share for this project.
            bool error = false;
            try
            {
                // Get the sheet by name for output
                Worksheet worksheet = GetSheetByName(app, sheetName);

                // For searching for fields
                var charsToTrim = new char[] { '{', '}' };
                // Find the x and y axis' tage in the 
                int tagStartingX = -1, tagStartingY = -1;
                int yAxisX = -1, yAxisY = -1;


                // Every used cell is scanned once. Text wrapped in braces is either an axis marker
                // or a known field that RendererCommon replaces with report-level text, such as a
                // heading.
                foreach (Range range in worksheet.UsedRange)
                {
                    if (range.Value2 != null)
                    {
                        string str = range.Value2.ToString();
                        // All of the tags will be contained within a curly bracket
                        if (str.StartsWith("{") && str.EndsWith("}"))
                        {
                            str = str.Trim(charsToTrim);
                            // Axis tags match in any letter case, so {X-Axis} and {x-axis} behave
                            // the same. Their cell text is not replaced here but is overwritten
                            // later by the first heading or count written there.
                            if (str.ToLower() == "x-axis")
                            {
                                tagStartingX = range.Column;
                                tagStartingY = range.Row;
                            }
                            if (str.ToLower() == "y-axis")
                            {
                                yAxisX = range.Column;
                                yAxisY = range.Row;
                            }
                            // Now check to see if we have a tag we know about
                            if (RendererCommon.IsKnownField(str.ToLower()))
                            {
                                // Now replace the text
                                range.Value2 = RendererCommon.GetSingleFieldText(str.ToLower(), InternalReportType.Matrix, reportOutput, key);
                            }
                        }
                        // Once both axis tags are located the scan stops. Brace cells reached
                        // after that point keep their tag text.
                        if (tagStartingY > -1 && tagStartingX > -1 && yAxisX > -1 && yAxisY > -1)
                        {
                            break;
                        }
                    }

                }
                // Both markers are required. Without either one the filler fails with an
                // explanatory lastError and writes nothing more.
                if (tagStartingY == -1 || tagStartingX == -1 || yAxisX == -1 || yAxisY == -1)
                {
                    lastError = "For a matrix report the starting x and y axis must be defined.  The proper tags that must exist are {x-axis} and {y-axis}.";
                    return false;
                }
                // Items with ColumnNumber above zero become column headings, and items with
                // RowNumber above zero become row headings, each sorted by its number. An item
                // with both numbers set appears on both axes.
                var columnOutputItems = reportOutput.OutputItems.Where(p => p.ColumnNumber > 0).OrderBy(p => p.ColumnNumber).ToList();
                var rowOutputItems = reportOutput.OutputItems.Where(p => p.RowNumber > 0).OrderBy(p => p.RowNumber).ToList();
                // First go across the column headings
                int currentX = tagStartingX;
                int currentY = tagStartingY;
                // Worked example: with {x-axis} at C2 and two column items, the names go in bold
                // into C2 and D2, and each column is auto-fitted to its heading.
                foreach (ReportOutputItem columnOutputItem in columnOutputItems)
                {
                    Range cell = worksheet.Cells[currentY, currentX] as Range;
                    cell.Value2 = columnOutputItem.Criteria.Name;
                    cell.Font.Bold = true;
                    cell.EntireColumn.AutoFit();
                    currentX++;
                }
                // Rows start one line below the x-axis row. With {y-axis} at B3, the first row
                // name goes to B3 and its counts to C3 and D3. Counts therefore start one column
                // right of the y-axis marker, whatever column the x-axis marker is in.
                currentY++;
                foreach (ReportOutputItem rowOutputItem in rowOutputItems)
                {
                    // currentX is reset for every row so each row's counts realign under the
                    // column headings.
                    currentX = yAxisX;
                    Range cell = worksheet.Cells[currentY, currentX] as Range;
                    cell.Value2 = rowOutputItem.Criteria.Name;
                    cell.Font.Bold = true;
                    cell.EntireColumn.AutoFit();
                    currentX++;

                    foreach (ReportOutputItem columnOutputItem in columnOutputItems)
                    {
                        var rowIds = rowOutputItem.Score[key].MatchedIds;
                        var common = rowIds.Where(v => columnOutputItem.Score[key].MatchedIds.Contains(v)).ToList();
                        // The count is a join on UniqueIdentifier between the row item's and the
                        // column item's matched tasks for this project. A task listed twice in
                        // either list is counted once per matching pair. Score[key] must contain
                        // this project for both items, or the lookup throws and the catch reports
                        // the message.
                        var commonTasksAll = rowOutputItem.Score[key].MatchedTasks.Join(columnOutputItem.Score[key].MatchedTasks, t => t.UniqueIdentifier, o => o.UniqueIdentifier, (t, o) => t).ToList();
                        cell = worksheet.Cells[currentY, currentX] as Range;
                        cell.Value2 = commonTasksAll.Count.ToString();
                        // A task sheet is built only for non-empty intersections, named
                        // "row-column" from the two criteria names.
                        if (commonTasksAll.Count > 0 && createTaskSheet)
                        {
                            Worksheet ws = reportUtils.CreateExcelTaskWorksheet(app, commonTasksAll, rowOutputItem.Criteria.Name + "-" + columnOutputItem.Criteria.Name);
                            // The hyperlink targets cell A1 of the new sheet, quoted so names with
                            // spaces or hyphens work. Its screen tip reads "N tasks" and the cell
                            // keeps showing the count.
                            cell.Hyperlinks.Add(cell, "", "'" + ws.Name + "'" + "!A1", commonTasksAll.Count.ToString() + " tasks", commonTasksAll.Count.ToString());
                        }
                        currentX++;
                    }
                    currentY++;
                }
            }
            catch (Exception objError)
            {
                lastError = objError.Message;
                error = true;
            }

            return !error;
        }

        /// <summary>
        /// Process comparison reports in Excel 
        /// </summary>
        /// <param name="app">Microsoft.Office.Interop.Excel._Application</param>
        /// <param name="reportOutput">The report output.</param>
        /// <returns></returns>
        private bool ProcessComparisonReport(Microsoft.Office.Interop.Excel._Application app, ReportOutput reportOutput)
        {
            // Builds a table with one column per project and one row per output item. Each cell
            // holds the item's raw score in that project.
            try
            {
                // Get the sheet by name for output
                Worksheet worksheet = GetSheetByName(app, sheetName);

                // For searching for fields
                var charsToTrim = new char[] { '{', '}' };
                // Find the x and y axis' tage in the 
                int tagStartingX = -1, tagStartingY = -1;
                int yAxisX = -1, yAxisY = -1;


                // Same tag scan as the matrix filler. Here the trimmed tag is lowercased once, and
                // known fields are filled with comparison-level text without a project key.
                foreach (Range range in worksheet.UsedRange)
                {
                    if (range.Value2 != null)
                    {
                        string str = range.Value2.ToString();
                        // All of the tags will be contained within a curly bracket
                        if (str.StartsWith("{") && str.EndsWith("}"))
                        {
                            str = str.Trim(charsToTrim).ToLower();
                            if (str == "x-axis")
                            {
                                tagStartingX = range.Column;
                                tagStartingY = range.Row;
                            }
                            if (str == "y-axis")
                            {
                                yAxisX = range.Column;
                                yAxisY = range.Row;
                            }
                            // Now check to see if we have a tag we know about
                            if (RendererCommon.IsKnownField(str))
                            {
                                // Now replace the text
                                range.Value2 = RendererCommon.GetSingleFieldText(str.ToLower(), InternalReportType.Comparison, reportOutput, null);
                            }
                        }
                        // Scanning stops as soon as both axis tags are known. Later brace cells
                        // keep their tag text.
                        if (tagStartingX > -1 && tagStartingY > -1 && yAxisX > -1 && yAxisY > -1)
                        {
                            break;
                        }
                    }

                }
                if (tagStartingX == -1 || tagStartingY == -1 || yAxisX == -1 || yAxisY == -1)
                {
                    lastError = "For a comparison report the starting x and y axis must be defined.  The proper tags that must exist are {x-axis} and {y-axis}.";
                    return false;
                }

                // Unlike the matrix filler, this one checks for items itself, because it indexes
                // OutputItems[0] below.
                if (reportOutput.OutputItems.Count() == 0)
                {
                    lastError = "No report items to generate";
                    return false;
                }

                int currentX = tagStartingX;
                int currentY = tagStartingY;

                // Project headings come from the first item's FullScoresByProject keys, shown as
                // bare file names in bold starting at the {x-axis} cell. Every other item is read
                // with these same keys, so each item must have scores for all of them or the
                // lookup throws.
                foreach (ExtractedTaskInformation key in reportOutput.OutputItems[0].FullScoresByProject.Keys)
                {
                    // Get the file name of the project for the column heading
                    string displayFileName = System.IO.Path.GetFileName(key.FileName);

                    Range cell = worksheet.Cells[currentY, currentX] as Range;
                    cell.Value2 = displayFileName;
                    cell.Font.Bold = true;
                    currentX++;
                }

                currentY++;

                foreach (ReportOutputItem outputItem in reportOutput.OutputItems)
                {
                    // currentX is reset to the y-axis column for the row label. Each value
                    // advances it by one before writing, so the first value lands one column to
                    // its right.
                    currentX = yAxisX;
                    Range cell = worksheet.Cells[currentY, currentX] as Range;
                    cell.Value2 = outputItem.Criteria.Name;
                    cell.Font.Bold = true;
                    // Items
                    foreach (ExtractedTaskInformation key in reportOutput.OutputItems[0].FullScoresByProject.Keys)
                    {
                        // Only scores whose CriteriaId equals the item's FilterId are written.
                        // Each match takes the next column, so a project with two matches uses two
                        // columns. A project with none uses no column, and the next project's
                        // value then sits one column further left.
                        var scores = outputItem.FullScoresByProject[key];
                        foreach (Score score in scores)
                        {
                            if (score.CriteriaId == outputItem.Criteria.FilterId)
                            {
                                currentX++;
                                cell = worksheet.Cells[currentY, currentX] as Range;
                                cell.Value2 = score.Raw;
                                // The task sheet is named from the project file name without
                                // extension plus the criterion, for example "Plan-Late Tasks".
                                // This local name hides the sheetName field only inside this
                                // block.
                                if ((Double)score.Raw > 0 && createTaskSheet)
                                {
                                    string sheetName = System.IO.Path.GetFileNameWithoutExtension(key.FileName) + "-" + outputItem.Criteria.Name;
                                    Worksheet ws = reportUtils.CreateExcelTaskWorksheet(app, score.MatchedTasks, sheetName);
                                    cell.Hyperlinks.Add(cell, "", "'" + ws.Name + "'" + "!A1", score.Raw.ToString() + " tasks", score.Raw.ToString());
                                }
                            }
                        }

                    }
                    currentY++;
                }
                // Activating the filled sheet after any task sheets were added brings the
                // comparison table back to the front.
                worksheet.Activate();
            }
            catch (Exception objError)
            {
                lastError = objError.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Process simple report type 
        /// </summary>
        /// <param name="app">Microsoft.Office.Interop.Excel._Application</param>
        /// <param name="outputCriteria">The output criteria.</param>
        /// <param name="reportOutput">The report output.</param>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        private bool ProcessSimpleReport(Microsoft.Office.Interop.Excel._Application app, Dictionary<string, ReportOutputItem> outputCriteria, ReportOutput reportOutput, ExtractedTaskInformation key)
        {
            // To trim off the start and end of the tags
            var charsToTrim = new char[] { '{', '}' };
            // Fills two kinds of tag: {criterion:field} cells that show one value of a named
            // criterion, and a single list row that is repeated once per output item.
            // foundListStart ensures only the first list row found is expanded.
            bool error = false;
            bool foundListStart = false;
            try
            {
                // Get the sheet by name for output
                Worksheet worksheet = GetSheetByName(app, sheetName);
                // Start with the first used cell
                foreach (Range range in worksheet.UsedRange)
                {
                    if (range.Value2 != null)
                    {
                        string str = range.Value2.ToString();
                        // All of the tags will be contained within a curly bracket
                        if (str.StartsWith("{") && str.EndsWith("}"))
                        {
                            // A colon marks a per-criterion tag. The criterion part is looked up
                            // in outputCriteria by exact name, and the field part is lowercased
                            // before being passed to GetFieldText.
                            int index = str.IndexOf(":");
                            if (index > -1)
                            {
                                // Worked example: "{Late Tasks:count}" has its colon at index 11.
                                // The criterion becomes "Late Tasks" after trimming the leading
                                // brace, and the field becomes "count" after trimming the trailing
                                // brace. A criterion not in the dictionary leaves the cell
                                // unchanged.
                                string criterion = str.Substring(0, index).Trim(charsToTrim);
                                string field = str.Substring(index + 1, str.Length - index - 1).Trim(charsToTrim);

                                // Paste the value
                                if (outputCriteria.ContainsKey(criterion))
                                {
                                    ReportOutputItem outputItem = outputCriteria[criterion];
                                    range.Value2 = RendererCommon.GetFieldText(field.ToLower(), InternalReportType.Simple, outputItem, key);
                                }
                            }
                            else
                            {
                                bool found = false;
                                // These seven names, matched in any case, mark a list row. Any
                                // other brace tag without a colon falls through to the
                                // single-field branch below.
                                switch (str.Trim(charsToTrim).ToLower())
                                {
                                    case "name":
                                        found = true;
                                        break;
                                    case "description":
                                        found = true;
                                        break;
                                    case "count":
                                        found = true;
                                        break;
                                    case "threshold1":
                                        found = true;
                                        break;
                                    case "threshold2":
                                        found = true;
                                        break;
                                    case "gradetype":
                                        found = true;
                                        break;
                                    case "score":
                                        found = true;
                                        break;
                                }
                                // We want to loop from the current cell for columns, going to the limit of
                                // report items
                                if (found && !foundListStart)
                                {
                                    // The whole row holding the first recognised list tag becomes
                                    // the template row. Every brace cell in that row, read left to
                                    // right, supplies one field name.
                                    foundListStart = true;
                                    List<string> fieldList = new List<string>();
                                    // Get the column number
                                    int startCol = -1;
                                    int startRow = -1;
                                    Thread thisThread = Thread.CurrentThread;
                                    System.Globalization.CultureInfo oldInfo = thisThread.CurrentCulture;
                                    // The thread culture is switched to en-US while rows are
                                    // filled and copied. The finally block restores the caller's
                                    // culture even when an Excel call throws.
                                    thisThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                                    try
                                    {
                                        startRow = range.Row;
                                        Range insertRow = worksheet.Cells[startRow, 1] as Range;
                                        insertRow = insertRow.EntireRow;
                                        // startCol is the column of the leftmost brace cell. Field
                                        // names keep their original case here, which matters for
                                        // the "Name" check below.
                                        foreach (Range header in insertRow.Cells)
                                        {
                                            if (header.Value2 != null && !string.IsNullOrEmpty(header.Value2.ToString()))
                                            {
                                                string fName = header.Value2.ToString();
                                                if (fName.StartsWith("{") && fName.EndsWith("}"))
                                                {
                                                    if (startCol == -1)
                                                    {
                                                        startCol = header.Column;
                                                    }
                                                    string fieldName = fName.Trim(charsToTrim);
                                                    fieldList.Add(fieldName);
                                                }
                                            }
                                        }
                                        Range insertHere = insertRow;
                                        // Each item writes its fields into consecutive columns
                                        // starting at startCol. A template with tags in B5 and D5
                                        // therefore gets values in B and C.
                                        foreach (ReportOutputItem outputItem in reportOutput.OutputItems)
                                        {
                                            int runningCol = startCol;
                                            foreach (string fieldName in fieldList)
                                            {
                                                Range cell = insertHere.Cells[1, runningCol] as Range;
                                                string fieldValue = RendererCommon.GetFieldText(fieldName, InternalReportType.Simple, outputItem, key);
                                                cell.Value2 = fieldValue;
                                                // Only a field named exactly "Name", case-sensitive,
                                                // gets the task-sheet hyperlink. It is added only
                                                // when the item's raw score for this project is
                                                // above zero. The link's display text stays the
                                                // field value.
                                                if (createTaskSheet == true && fieldName == "Name")
                                                {
                                                    Score singleScore = outputItem.Score[key];
                                                    if ((Double)singleScore.Raw > 0 && createTaskSheet)
                                                    {
                                                        Worksheet ws = reportUtils.CreateExcelTaskWorksheet(app, singleScore.MatchedTasks, outputItem.Criteria.Name);
                                                        cell.Hyperlinks.Add(cell, "", "'" + ws.Name + "'" + "!A1", singleScore.Raw.ToString() + " tasks", fieldValue);
                                                    }
                                                }
                                                runningCol++;
                                            }

                                            // The filled row is copied into the row below, which
                                            // becomes the next item's row and is overwritten
                                            // there. Worked example: with three items and the
                                            // template on row 5, rows 5, 6 and 7 hold the items.
                                            // Row 8 holds a leftover copy, which the Delete after
                                            // the loop removes by shifting the cells below up.
                                            insertHere.EntireRow.Copy(missing);
                                            insertHere = insertHere.Offset[1, 0];
                                            insertHere.PasteSpecial(XlPasteType.xlPasteAll, XlPasteSpecialOperation.xlPasteSpecialOperationNone, missing, missing);
                                        }
                                        // Delete the last row that we duplicated to add all the items
                                        insertHere.Delete(missing);
                                    }
                                    finally
                                    {
                                        // Restores the culture that was active before the list was
                                        // filled.
                                        thisThread.CurrentCulture = oldInfo;
                                    }
                                }
                                else
                                {
                                    // Paste the value
                                    string field = str.Substring(index + 1, str.Length - index - 1).Trim(charsToTrim);
                                    // Here index is -1, so Substring starts at 0 and takes the
                                    // whole tag before trimming; {abc} becomes "abc". No item is
                                    // passed, so the text is report-level. This branch also
                                    // handles list names that appear after the list row has
                                    // already been expanded.
                                    range.Value2 = RendererCommon.GetSingleFieldText(field.ToLower(), InternalReportType.Simple, null, key);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception objError)
            {
                // Any interop or lookup exception stops filling at that point and leaves the sheet
                // partly filled.
                error = true;
                lastError = objError.Message;
            }

            return !error;
        }

        public System.Windows.Controls.UserControl DoOutputDisplay(OutputDefinition outputDefinition)
        {
            // Returns no control, matching HasOutputDisplay = false on every definition this
            // driver records.
            return null;
        }

        /// <summary>
        /// Open the output file in Excel
        /// </summary>
        /// <param name="outputDefinition"></param>
        /// <returns></returns>
        public bool DoOutputFile(OutputDefinition outputDefinition)
        {
            // Opens a recorded output file in Excel, or just brings it forward if it is already
            // the active workbook. Returns false when the file is missing, when Excel is
            // unavailable, or when opening fails.
            bool fContinue = true;
            // Check to see if the file exists, if not exit gracefully
            if (!System.IO.File.Exists(outputDefinition.OutputFileName))
            {
                // The file may have been moved or deleted since it was rendered, so its existence
                // is checked before Excel is touched.
                lastError = RendererCommon.ReturnOutputFileNotFoundError(outputDefinition.OutputFileName);
                return false;
            }
            // Check to see if excel is installed
            if (!SPAInternal.OfficeUtils.IsExcelInstalled())
            {
                lastError = "Could not find an Excel installation";
                return false;
            }

            // Try to attach to an instance of Excel if there is one, if not create a new one
            app = SPAInternal.OfficeUtils.GetExcelInstance();
            // Verify that we have an instance of excel attached
            if (app == null)
            {
                lastError = "Error connecting to Microsoft Excel";
                return false;
            }

            // See if the file we're going to open is already open
            Microsoft.Office.Interop.Excel.Worksheet activeSheet = null;
            Microsoft.Office.Interop.Excel.Workbook workbook = null;
            try
            {
                // Reading the active workbook can fail when Excel has nothing open. Any failure
                // leaves both values null, which simply leads to the open path below.
                workbook = app.ActiveWorkbook;
                activeSheet = app.ActiveWorkbook.ActiveSheet as Microsoft.Office.Interop.Excel.Worksheet;
            }
            catch (Exception)
            { }

            bool fOpen = false;
            // Full paths are compared ignoring case. When the file is already active, only
            // visibility, sheet activation and selection of A1 are done, and it is not reopened.
            if (workbook != null && activeSheet != null && workbook.FullName.ToLower() == outputDefinition.OutputFileName.ToLower())
            {
                app.Visible = true;
                activeSheet.Activate();
                Microsoft.Office.Interop.Excel.Range cell = activeSheet.Cells[1, 1] as Microsoft.Office.Interop.Excel.Range;
                cell.Select();
                fOpen = true;
            }

            bool fSuccess = true;
            if (!fOpen)
            {
                // Open the workbook
                SPAInternal.ExcelUtils.TryOpenWorkbook(app, outputDefinition.OutputFileName);
                // ExcelUtils reports failure only through its LastError text. A non-empty value
                // after the open attempt is copied here and makes the method return false.
                if (!String.IsNullOrEmpty(SPAInternal.ExcelUtils.LastError))
                {
                    lastError = SPAInternal.ExcelUtils.LastError;
                    fSuccess = false;
                    fContinue = false;
                }
            }

            // Force Excel to be in the foreground after the report is done
            if (fSuccess)
            {
                // Runs both when the workbook was already open and after a successful open.
                app.Visible = true;
                SPAInternal.OfficeUtils.ForceExcelToForeground(app);
            }
            return fContinue;
        }

        public bool HasDefaultSettings { get { return true; } }
        /// <summary>
        /// Supplies the same four keys that Initialize and ShowCustomSettingsForm read. "True"
        /// parses with bool.Parse, so task sheets are on by default.
        /// </summary>
        public Dictionary<string, string> GetDefaultSettings(string reportId)
        {
            var settings = new Dictionary<string, string>();
            settings.Add("TemplateFile", GetDefaultTemplate(reportId));
            settings.Add("OutputDirectory", SPAInternal.Win32Helper.GetSPADocumentOutputLocation());
            settings.Add("SheetName", "Sheet1");
            settings.Add("CreateTaskSheets", "True");

            return settings;
        }

        private string GetDefaultTemplate(string reportId)
        {
            // An unrecognised report ID yields an empty path. ProcessReport then fails with "No
            // output template file defined." until a template is chosen.
            string defaultDoc = "";
            if (reportId == ReportTypeIds.SimpleListId)
            {
                // Simple List
                defaultDoc = Path.Combine(SPAInternal.Win32Helper.GetSPALocation(), "Templates", "Simple List", "Excel", "Excel-Simple-Report-Template.xls");
            }
            else if (reportId == ReportTypeIds.MatrixId)
            {
                // Matrix
                defaultDoc = Path.Combine(SPAInternal.Win32Helper.GetSPALocation(), "Templates", "Matrix", "Excel", "Excel-Matrix-Report-Template.xls");
            }
            else if (reportId == ReportTypeIds.ComparisonId)
            {
                // Comparison
                defaultDoc = Path.Combine(SPAInternal.Win32Helper.GetSPALocation(), "Templates", "Comparison", "Excel", "Excel-Comparison-Report-Template.xls");
            }
            return defaultDoc;
        }

        /// <summary>
        /// The list is created on first access and only appended to by RenderOutput. Nothing in
        /// this class clears it, so entries from earlier renders on the same instance remain.
        /// </summary>
        public List<OutputDefinition> FinalOutputs
        {
            get
            {
                if (finalOutputs == null)
                {
                    finalOutputs = new List<OutputDefinition>();
                }
                return finalOutputs;
            }
        }
        private List<OutputDefinition> finalOutputs = null;
    }
}
