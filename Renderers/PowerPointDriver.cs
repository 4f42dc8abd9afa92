/*
 * Fills PowerPoint presentation templates with report data through Office automation and saves
 * each result as a new file. RenderOutput checks that a suitable PowerPoint is installed, then
 * calls ProcessReport once per project, or once for a comparison report. ProcessReport opens the
 * template read-only and runs PreprocessReport to replace brace placeholders in plain text shapes.
 * It then hands the presentation to the matrix, simple or comparison filler for the report type,
 * and each filler writes values into table cells and calls SplitTableAcrossSlides to move rows
 * that run past the slide bottom onto new blank slides. The template path and output folder come
 * from Initialize, and the fields fileName, outputFileName, app and lastError carry state between
 * these steps.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing;


using System.Reflection;
using SPACommon;
using SPACommon.Objects;
using SPAInternal;

using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using PPT = Microsoft.Office.Interop.PowerPoint;
using MSProject = Microsoft.Office.Interop.MSProject;

namespace Renderers
{
    public class PowerPointDriver : IOutputRenderer
    {
        #region IOutputDriver implementation
        /// <summary>
        /// Template path from the "TemplateFile" setting. ProcessReport may replace a relative
        /// value with its resolved full path, so later calls use the resolved one. Initialize sets
        /// it to null when the setting is missing.
        /// </summary>
        string fileName = "";
        /// <summary>
        /// Folder for saved output, from the "OutputDirectory" setting. When it is null or empty,
        /// ProcessReport fills the presentation but does not save it.
        /// </summary>
        string outputDirectory = "";

        public event OutputRequestDelegate OutputRequest;

        object missing = Type.Missing;
        object otrue = true;
        object ofalse = false;

        /// <summary>
        /// PowerPoint application obtained in ProcessReport or DoOutputFile. CopyBorder reads its
        /// Version, so it has to be set before any table is split.
        /// </summary>
        Microsoft.Office.Interop.PowerPoint._Application app;

        /// <summary>
        /// Tables already expanded as dynamic tables by ReplaceTextRange. Only the key lookup is
        /// used; the value repeats the key. ReplaceTextRange is called once per cell, so this stops
        /// the other cells of the same table from expanding it again. Entries stay for the life of
        /// this driver instance.
        /// </summary>
        Dictionary<Microsoft.Office.Interop.PowerPoint.Table, Microsoft.Office.Interop.PowerPoint.Table> processedTables = new Dictionary<Microsoft.Office.Interop.PowerPoint.Table, Microsoft.Office.Interop.PowerPoint.Table>();

        /// <summary>
        /// Path of the output file built by ProcessReport for the current project. RenderOutput
        /// copies it into the report information and the output definition right after each
        /// ProcessReport call.
        /// </summary>
        string outputFileName = "";

        /// <summary>
        /// Message of the most recent rendering or DoOutputFile failure. Success paths do not clear
        /// it, so it can still hold an older message.
        /// </summary>
        string lastError = "";
        public string LastError
        {
            get { return lastError; }
        }

        public string ImageFileName
        {
            get { return "PowerPnt-64.png"; }
        }

        public string SmallImageFileName
        {
            get { return "powerpoint.png"; }
        }

        public string RendererName
        {
            get { return "PowerPoint 2007"; }
        }

        public string Author
        {
            get { return Globals.Author; }
        }

        public string Company
        {
            get { return Globals.Author; }
        }

        public string Version
        {
            get { return Globals.Version; }
        }

        public bool RequiresOutput
        {
            get { return false; }
        }

        public bool CanCopy
        {
            get { return false; }
        }

        public bool CanPrint
        {
            get { return false; }
        }

        public string Id
        {
            get { return "{92E010F0-5618-4c00-B5B4-39D58A4E1894}"; }
        }

        /// <summary>
        /// CanCopy and CanPrint return false, so this and DoPrint are left empty.
        /// </summary>
        public void DoCopy()
        {

        }

        public void DoPrint()
        {

        }

        public bool HasCustomSettings
        {
            get { return true; }
        }

        /// <summary>
        /// Reads the current template and folder, shows the settings dialog with them, and writes
        /// both back into the same dictionary only when the dialog returns true. On cancel or close
        /// it returns false and leaves the settings untouched. TryGetValue sets a missing key's
        /// local to null, so the dialog may receive nulls.
        /// </summary>
        public bool ShowCustomSettingsForm(ref Dictionary<string, string> settings)
        {
            string templateFile="";
            string outputDirectory="";

            bool settingsSet = false;

            settings.TryGetValue("TemplateFile", out templateFile);
            settings.TryGetValue("OutputDirectory", out outputDirectory);

            PowerPointDriverSettings dlg = new PowerPointDriverSettings();
            dlg.OutputDirectory = outputDirectory;
            dlg.TemplateDocument = templateFile;

            // ShowDialog returns a nullable bool, and GetValueOrDefault treats null like false, so
            // only an explicit true confirms the dialog.
            bool? result = dlg.ShowDialog();
            if (result.GetValueOrDefault())
            {
                templateFile = dlg.TemplateDocument;
                outputDirectory = dlg.OutputDirectory;

                // The indexer adds the keys when they are absent and overwrites them when present.
                // The caller's dictionary is changed in place; the ref parameter itself is not
                // reassigned.
                settings["TemplateFile"] = dlg.TemplateDocument;
                settings["OutputDirectory"] = dlg.OutputDirectory;

                settingsSet = true;
            }

            return settingsSet;
        }

        /// <summary>
        /// Stores the template path and output folder for later rendering, and a missing key sets
        /// the field to null. It always returns true, so an unusable path is only reported when
        /// ProcessReport runs.
        /// </summary>
        public bool Initialize(Dictionary<string, string> settings)
        {
            settings.TryGetValue("TemplateFile", out fileName);
            settings.TryGetValue("OutputDirectory", out outputDirectory);

            return true;
        }

        List<OutputDefinition> finalOutputs;
        /// <summary>
        /// Created on first read and appended to by every RenderOutput call on this instance, so
        /// outputs from earlier runs stay in the list.
        /// </summary>
        public List<OutputDefinition> FinalOutputs
        {
            get
            {
                if (finalOutputs == null)
                    finalOutputs = new List<OutputDefinition>();

                return finalOutputs;
            }
        }
        /// <summary>
        /// Produces one presentation per project key, or a single one for comparison reports, and
        /// adds an OutputDefinition for each. Returns false with lastError set in these cases:
        /// there are no items, PowerPoint is missing or older than version 12, a ProcessReport call
        /// fails, or an exception is thrown.
        /// </summary>
        public bool RenderOutput(ReportOutput  reportOutput, FinalReportOutputInformation finalReportInformation)
        {
            if (reportOutput.OutputItems.Count() == 0)
            {
                lastError = "No report items to generate";
                return false;
            }

            bool succeeded = true;

            if (!OfficeUtils.IsPowerPointInstalled())
            {
                lastError = "Could not find a Microsoft PowerPoint installation";
                return false;
            }

            string version = OfficeUtils.GetPowerPointVersion();
            if (Convert.ToDouble(version, System.Globalization.CultureInfo.InvariantCulture) < 12)
            {
                lastError = "SPA requires Microsoft PowerPoint 2007 or later to produce native PowerPoint output.";
                return false;
            }

            try
            {
                // Every report type except comparison gets a separate presentation for each
                // project key.
                if (reportOutput.ReportTypeId != ReportTypeIds.ComparisonId)
                {
                    foreach (ExtractedTaskInformation key in reportOutput.ProjectKeys)
                    {
                        // Returning here stops the loop at once. Projects handled earlier keep
                        // their entries in FinalOutputs, and later ones are not rendered.
                        if (!ProcessReport(reportOutput, key))
                        {
                            return false;
                        }

                        // Overwritten for each key, so after the loop it names the last project's
                        // file.
                        finalReportInformation.FileName = outputFileName;

                        FinalOutputs.Add(new OutputDefinition()
                        {
                            HasOutputFile = true,
                            InputName = key.FileName,
                            DisplayName = Path.GetFileNameWithoutExtension(key.FileName),
                            HasOutputDisplay = false,
                            OutputFileName = outputFileName
                        });
                    }
                }
                else
                {
                    // Matrix/Comparison Report
                    if (!ProcessReport(reportOutput, null))
                    {
                        return false;
                    }

                    finalReportInformation.FileName = outputFileName;

                    // One output covers all projects. InputName joins their file names with ", ",
                    // for example "alpha.mpp, beta.mpp".
                    FinalOutputs.Add(new OutputDefinition()
                    {
                        HasOutputFile = true, 
                        InputName = string.Join(", ", reportOutput.ProjectKeys.Select(p=>  p.FileName).ToArray()), 
                        HasOutputDisplay = false, 
                        OutputFileName = outputFileName,
                        DisplayName = RendererCommon.GetDisplayNames(reportOutput.ProjectKeys)
                    });
                }
            }
            catch (Exception ex)
            {
                // lastError holds both the message and the stack trace, so whoever shows it can
                // see where the exception came from.
                lastError = ex.Message + System.Environment.NewLine + ex.StackTrace;
                succeeded = false;
            }

            return succeeded;
        }

        /// <summary>
        /// Opens the template and fills it for one project, or for all projects when key is null,
        /// then saves it under a unique name in the output folder. It returns false at the first
        /// error. Failures after opening close the presentation, except when Open yields null,
        /// where PowerPoint itself is quit.
        /// </summary>
        private bool ProcessReport(ReportOutput reportOutput, ExtractedTaskInformation key)
        {
            bool anyFailures = false;

            // An existing path is used as is. Otherwise a non-empty value is tried relative to the
            // install folder from Win32Helper.GetSPALocation. Path.Combine returns the second
            // argument unchanged when it is rooted, so an absolute path that doesn't exist fails
            // the second check. The resolved path is stored back into fileName.
            if (!File.Exists(fileName))
            {
                if (string.IsNullOrEmpty(fileName))
                {
                    lastError = "No output template file defined.";
                    Globals.Log.WriteLogLine(LogType.Error, lastError);
                    return false;
                }
                fileName = Path.Combine(Win32Helper.GetSPALocation(), fileName);
                if (!File.Exists(fileName))
                {
                    lastError = "Unable to locate template file " + fileName;
                    Globals.Log.WriteLogLine(LogType.Error, lastError);
                    return false;
                }
            }

            app = OfficeUtils.GetPowerPointInstance();
            // anyFailures is still false at this point, so only the app check decides the branch.
            if (!anyFailures && app != null)
            {
                app.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
                // The Presentations.Open arguments are ReadOnly, Untitled and WithWindow. The
                // template opens read-only with a window, so edits reach disk only through SaveAs
                // under the new name.
                PPT.Presentation presentation = app.Presentations.Open(fileName, Microsoft.Office.Core.MsoTriState.msoTrue, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue);

                // The name is built before the presentation is checked and before the report type
                // is validated. It is logged even when nothing will be saved.
                outputFileName = RendererCommon.GenerateUniqueFileName(fileName, outputDirectory, reportOutput.ReportName, Path.GetExtension(fileName));
                bool saveFinalOutput = true;

                // Without an output folder, the filled presentation is left open in PowerPoint and
                // is not saved.
                if (string.IsNullOrEmpty(outputDirectory))
                {
                    saveFinalOutput = false;
                }

                Globals.Log.WriteLogLine(LogType.Info, "Final Output File: " + outputFileName);

                if (presentation == null)
                {
                    lastError = "Error opening presentation template: " + fileName;
                    Globals.Log.WriteLogLine(LogType.Error, lastError);
                    app.Quit();
                    return false;
                }
                bool processResult = false;

                // ReportType maps the report ID to an internal kind. An unknown ID stops here,
                // before any text is replaced.
                if (!ReportTypeIds.ReportType.ContainsKey(reportOutput.ReportTypeId))
                {
                    lastError = "Unsupported report type of ID: " + reportOutput.ReportTypeId;
                    Globals.Log.WriteLogLine(LogType.Error, lastError);
                    presentation.Close();
                    return false;
                }

                InternalReportType reportType = ReportTypeIds.ReportType[reportOutput.ReportTypeId];

                // Plain text placeholders are replaced before the type-specific table filling.
                // When this fails, PreprocessReport has already set lastError.
                if (!PreprocessReport(presentation, reportOutput, key))
                {
                    Globals.Log.WriteLogLine(LogType.Error, lastError);
                    presentation.Close();
                    return false;
                }

                switch (reportType)
                {
                    case InternalReportType.Matrix:
                        processResult = ProcessMatrixReport(presentation, reportOutput, key);
                        break;
                    case InternalReportType.Simple:
                        processResult = ProcessSimpleReport(presentation, reportOutput, key);
                        break;
                    case InternalReportType.Comparison:
                        processResult = ProcessComparisonReport(presentation, reportOutput);
                        break;
                    default:
                        {
                            lastError = "Report type " + reportOutput.ReportTypeId + " is not supported by this output driver.";
                            Globals.Log.WriteLogLine(LogType.Error, lastError);
                            presentation.Close();
                            return false;
                        }
                }
                // Saving happens before processResult is checked, so a partly filled presentation
                // is still written when filling failed. The edited copy is then closed, and the
                // saved file is reopened read-only without a window.
                if (saveFinalOutput)
                {
                    presentation.SaveAs(outputFileName,
                            Microsoft.Office.Interop.PowerPoint.PpSaveAsFileType.ppSaveAsPresentation,
                            Microsoft.Office.Core.MsoTriState.msoTrue);
                    presentation.Close();
                    app.Presentations.Open(outputFileName, Microsoft.Office.Core.MsoTriState.msoTrue, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse);
                }

                // The filling result is reported only after the save step has run.
                if (!processResult)
                    return false;

            }
            else
            {
                anyFailures = true;
                lastError = "Unable to connect to PowerPoint instance";
                Globals.Log.WriteLogLine(LogType.Error, lastError);
            }
            return !(anyFailures);
        }

        /// <summary>
        /// Preprocess the reports text
        /// </summary>
        /// <param name="presentation"></param>
        private bool PreprocessReport(PPT.Presentation presentation, ReportOutput reportOutput, ExtractedTaskInformation key)
        {
            // Only the first brace pair in a shape counts. The text between the first "{" and the
            // first "}" is lowercased, stripped of braces and spaces at its ends, and passed to
            // GetSingleFieldText. The result replaces the shape's whole text.
            bool replaceTextWithValuesResult = true;

            #region Replace Text with Values

            InternalReportType reportType = ReportTypeIds.ReportType[reportOutput.ReportTypeId];

            try
            {
                foreach (PPT.Slide slide in presentation.Slides)
                {
                    foreach (PPT.Shape shape in slide.Shapes)
                    {
                        // Tables are skipped here and filled later by the report-specific method.
                        if (shape.HasTable == Microsoft.Office.Core.MsoTriState.msoFalse && shape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue)
                        {
                            char[] removeChars = { '{', '}', ' ' };
                            PPT.TextRange range = shape.TextFrame.TextRange;
                            if (shape.TextFrame.TextRange.Text != null &&
                                shape.TextFrame.TextRange.Text.Contains("{") &&
                                shape.TextFrame.TextRange.Text.Contains("}"))
                            {
                                PPT.TextRange prange = shape.TextFrame.TextRange;
                                string content = prange.Text;
                                int openBrace = content.IndexOf("{");
                                int closeBrace = content.IndexOf("}");

                                // A "}" before the first "{", as in "} x {", fails this check and
                                // leaves the text as it is.
                                if (openBrace != -1 && closeBrace != -1 && openBrace < closeBrace)
                                {
                                    // Example: for "Project: { Name }" the key is "name". Spaces
                                    // inside the braces are trimmed only at the ends, and the
                                    // "Project: " prefix is lost when the text is replaced.
                                    content = content.Substring(openBrace + 1, (closeBrace - openBrace - 1)).ToLower().Trim(removeChars);

                                    prange.Text = RendererCommon.GetSingleFieldText(content, reportType, reportOutput, key);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the scan. Shapes already replaced keep their new text.
                lastError = ex.ToFormattedExceptionString();
                replaceTextWithValuesResult = false;
            }
            #endregion

            return replaceTextWithValuesResult;
        }
        /// <summary>
        /// Fills every table cell holding a whole-cell placeholder for one project. A
        /// "{ScoringMatrix}" cell turns its table into a grid of criteria, and other placeholders
        /// get their single value from GetSingleFieldText. Tables that received a grid are then
        /// split across slides.
        /// </summary>
        private bool ProcessMatrixReport(PPT.Presentation presentation, ReportOutput reportOutput, ExtractedTaskInformation key)
        {
            bool result = true;
            try
            {

                // replace the fields in the tables 
                var tablesToSplit = new List<PPT.Shape>();
                foreach (PPT.Slide slide in presentation.Slides)
                {
                    foreach (PPT.Shape shape in slide.Shapes)
                    {
                        if (shape.HasTable == Microsoft.Office.Core.MsoTriState.msoTrue)
                        {
                            // The width is read before columns are added so it can be put back
                            // afterwards.
                            float width = shape.Width;
                            foreach (PPT.Row row in shape.Table.Rows)
                            {
                                foreach (PPT.Cell cell in row.Cells)
                                {
                                    if (cell.Shape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue)
                                    {
                                        char[] removeChars = { '{', '}' };
                                        PPT.TextRange range = cell.Shape.TextFrame.TextRange;
                                        // The placeholder must be the whole cell text, starting
                                        // with "{" and ending with "}". Text with words around a
                                        // placeholder is left alone.
                                        if (cell.Shape.TextFrame.TextRange.Text != null &&
                                            cell.Shape.TextFrame.TextRange.Text.StartsWith("{") &&
                                            cell.Shape.TextFrame.TextRange.Text.EndsWith("}"))
                                        {
                                            PPT.TextRange prange = cell.Shape.TextFrame.TextRange;
                                            // Trim removes braces from both ends, and lowercasing
                                            // makes the match case-insensitive, so
                                            // "{ScoringMatrix}" becomes "scoringmatrix". Spaces
                                            // are not trimmed, so "{ scoringmatrix }" does not
                                            // match.
                                            string content = prange.Text.Trim(removeChars).ToLower();
                                            if (content == "scoringmatrix")
                                            {
                                                PPT.Table scoreMatrix = shape.Table;
                                                tablesToSplit.Add(shape);
                                                // Items with a positive ColumnNumber become columns
                                                // and items with a positive RowNumber become rows,
                                                // each list sorted by its number. An item can appear
                                                // in both lists.
                                                var criteria = reportOutput.OutputItems.Where(p => p.ColumnNumber > 0).OrderBy(p => p.ColumnNumber).ToList();
                                                var rowItems = reportOutput.OutputItems.Where(p => p.RowNumber > 0).OrderBy(p => p.RowNumber).ToList();
                                                cell.Shape.TextFrame.TextRange.Text = "";
                                                foreach (var c in criteria)
                                                {
                                                    // Columns.Add appends at the right, and row 1 of
                                                    // each new column gets the criterion name. The first
                                                    // row therefore acts as the header, and the emptied
                                                    // placeholder cell is the top-left corner.
                                                    Microsoft.Office.Interop.PowerPoint.Column column = scoreMatrix.Columns.Add();
                                                    column.Cells[1].Shape.TextFrame.TextRange.Text = c.Criteria.Name; 
                                                }

                                                foreach (var rowItem in rowItems)
                                                {
                                                    int i = 1;
                                                    // Each new row is appended at the bottom, and its
                                                    // cell 1 holds the row criterion's name.
                                                    Microsoft.Office.Interop.PowerPoint.Row matrixRow = scoreMatrix.Rows.Add();
                                                    matrixRow.Cells[1].Shape.TextFrame.TextRange.Text = rowItem.Criteria.Name;

                                                    foreach (var col in criteria)
                                                    {
                                                        // i starts at 1 and rises before each write, so
                                                        // counts go into columns 2 onward in criteria order.
                                                        // They line up under the added headers when the
                                                        // template table starts with a single column.
                                                        i++;
                                                        var set = rowItem.Score[key].MatchedIds;
                                                        // Counts how many of the row item's matched IDs the
                                                        // column criterion also matched for this project.
                                                        // For example, row IDs {4, 7, 9} and column IDs {7,
                                                        // 9, 12} give "2".
                                                        matrixRow.Cells[i].Shape.TextFrame.TextRange.Text = set.Where(v=> col.Score[key].MatchedIds.Contains(v)).ToList().Count.ToString();
                                                    }
                                                }

                                            }
                                            else
                                            {
                                                cell.Shape.TextFrame.TextRange.Text = RendererCommon.GetSingleFieldText(content, InternalReportType.Matrix, reportOutput, key);
                                            }
                                        }
                                    }
                                }
                            }
                            // Columns.Add grows the table, so restoring the width read at the
                            // start keeps the shape at its template width.
                            shape.Width = width;
                        }
                    }

                    // Splitting runs after this slide's shapes have been scanned, over every table
                    // gathered so far.
                    foreach (var shape in tablesToSplit)
                    {
                        SplitTableAcrossSlides(presentation, shape);
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                lastError = ex.Message + System.Environment.NewLine + ex.StackTrace;
            }
            return result;
        }

        /// <summary>
        /// Fills tables for a comparison report, where one presentation covers all projects. A
        /// "{ScoringMatrix}" cell becomes a grid of criteria against project files. Other
        /// whole-cell placeholders get single values resolved with no project key.
        /// </summary>
        private bool ProcessComparisonReport(PPT.Presentation presentation, ReportOutput reportOutput)
        {
            bool result = true;

            try
            {
                // replace the fields in the tables 
                var tablesToSplit = new List<PPT.Shape>();
                foreach (PPT.Slide slide in presentation.Slides)
                {
                    foreach (PPT.Shape shape in slide.Shapes)
                    {
                        if (shape.HasTable == Microsoft.Office.Core.MsoTriState.msoTrue)
                        {
                            float width = shape.Width;
                            foreach (PPT.Row row in shape.Table.Rows)
                            {
                                foreach (PPT.Cell cell in row.Cells)
                                {
                                    if (cell.Shape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue)
                                    {
                                        char[] removeChars = { '{', '}' };
                                        PPT.TextRange range = cell.Shape.TextFrame.TextRange;
                                        if (cell.Shape.TextFrame.TextRange.Text != null &&
                                            cell.Shape.TextFrame.TextRange.Text.StartsWith("{") &&
                                            cell.Shape.TextFrame.TextRange.Text.EndsWith("}"))
                                        {
                                            PPT.TextRange prange = cell.Shape.TextFrame.TextRange;
                                            string content =    prange.Text.Trim(removeChars).ToLower();

                                            if (content == "scoringmatrix")
                                            {
                                                PPT.Table scoreMatrix = shape.Table;
                                                tablesToSplit.Add(shape);
                                                cell.Shape.TextFrame.TextRange.Text = "";

                                                List<ExtractedTaskInformation> keys = new List<ExtractedTaskInformation>();
                                                // Project columns come from the first output item's
                                                // FullScoresByProject keys, so that item decides
                                                // which projects appear and in what order.
                                                // RenderOutput has already rejected an empty item
                                                // list. Copying the keys into a list keeps one fixed
                                                // order for both headers and values.
                                                foreach (ExtractedTaskInformation key in reportOutput.OutputItems[0].FullScoresByProject.Keys)
                                                    keys.Add(key);

                                                foreach (var key in keys)
                                                {
                                                    Microsoft.Office.Interop.PowerPoint.Column column = scoreMatrix.Columns.Add();
                                                    // Headers show only the file name, so
                                                    // "projects\alpha.mpp" gives "alpha.mpp".
                                                    column.Cells[1].Shape.TextFrame.TextRange.Text = System.IO.Path.GetFileName(key.FileName);
                                                }

                                                foreach(var outputItem in reportOutput.OutputItems)
                                                {
                                                    int i = 1;
                                                    Microsoft.Office.Interop.PowerPoint.Row matrixRow = scoreMatrix.Rows.Add();
                                                    matrixRow.Cells[1].Shape.TextFrame.TextRange.Text = outputItem.Criteria.Name;
                                                    i++;

                                                    foreach(var key in keys)
                                                    {
                                                        var scores = outputItem.FullScoresByProject[key];
                                                        // i is 2 after the name cell. Only scores whose
                                                        // CriteriaId equals the row criterion's FilterId
                                                        // take a cell, each match moving one column right.
                                                        // With exactly one match per project, the values
                                                        // line up under their project headers.
                                                        foreach(var score in scores)
                                                        {
                                                            if (score.CriteriaId == outputItem.Criteria.FilterId)
                                                            {
                                                                // "f1" gives one decimal place in the current
                                                                // culture's format, so 2.46 becomes "2.5".
                                                                matrixRow.Cells[i].Shape.TextFrame.TextRange.Text = score.Raw.ToString("f1");
                                                                i++;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Comparison fields are resolved without a project
                                                // key because their values span every project.
                                                cell.Shape.TextFrame.TextRange.Text = RendererCommon.GetSingleFieldText(content, InternalReportType.Comparison, reportOutput, null);
                                            }
                                        }
                                    }
                                }
                            }
                            // The width is restored here for the same reason as in
                            // ProcessMatrixReport.
                            shape.Width = width;
                        }
                    }
                }

                // Unlike the matrix path, splitting waits until all slides have been scanned.
                foreach (var shape in tablesToSplit)
                {
                    SplitTableAcrossSlides(presentation, shape);
                }
            }
            catch (Exception ex)
            {
                result = false;
                lastError = ex.Message + System.Environment.NewLine + ex.StackTrace;
            }
            return result;
        }

        /// <summary>
        /// For a simple list report, passes every table cell and text shape to ReplaceTextRange.
        /// That method fills "{Criterion:Field}" placeholders and expands dynamic tables. Every
        /// table is then split across slides, whether or not it changed.
        /// </summary>
        private bool ProcessSimpleReport(PPT.Presentation presentation, ReportOutput reportOutput, ExtractedTaskInformation key)
        {
            try
            {
                //// split the table rows up per criteria
                List<PPT.Shape> tablesToSplit = new List<PPT.Shape>();

                // Output items are keyed by criterion name, and ReplaceTextRange looks them up
                // with the default case-sensitive comparison. Two items with the same name make
                // ToDictionary throw, and the catch turns that into a false result.
                var outputCriteria = reportOutput.OutputItems.ToDictionary(p => p.Criteria.Name, p=> p);

                foreach (PPT.Slide slide in presentation.Slides)
                {
                    foreach (PPT.Shape shape in slide.Shapes)
                    {
                        if (shape.HasTable == Microsoft.Office.Core.MsoTriState.msoTrue)
                        {
                            tablesToSplit.Add(shape);

                            // Each cell gets its own call. A dynamic table is expanded once, on
                            // its first colon-less placeholder cell. After that, processedTables
                            // makes further such cells in that table return at once.
                            foreach (PPT.Row row in shape.Table.Rows)
                            {
                                foreach (PPT.Cell cell in row.Cells)
                                {
                                    if (cell.Shape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue)
                                    {
                                        var range = cell.Shape.TextFrame.TextRange;
                                        ReplaceTextRange(range, reportOutput, outputCriteria, shape, key);
                                    }
                                }
                            }
                        }

                        if (shape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue)
                        {
                            var range = shape.TextFrame.TextRange;
                            ReplaceTextRange(range, reportOutput, outputCriteria, shape, key);
                        }
                    }
                }

                // Splitting waits until all replacements are done, so rows added by dynamic tables
                // are measured too.
                foreach (var shape in tablesToSplit)
                {
                    SplitTableAcrossSlides(presentation, shape);
                }
            }
			catch(Exception ex){
                lastError = ex.Message + System.Environment.NewLine + ex.StackTrace;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Finds where a table first runs past the bottom of the slide, starting from the shape's
        /// top and adding row heights in order. It returns the overflowing row's index minus 2, or
        /// 0 when all rows fit. Example: slide height 540, top 100, rows 100 high. Rows 1 to 4
        /// reach 500, and row 5 would reach 600, so the result is 3.
        /// </summary>
        private int GetRowOverFlowIndex(PPT.Shape shape, PPT.Presentation presentation)
        {
            int rowOverFlowIndex = 0;
            float slideHeight = presentation.PageSetup.SlideHeight;
            // Rows are taken to start at shape.Top with no gap, so only the table's own row
            // heights are summed.
            float runningHeight = shape.Top;
       
            rowOverFlowIndex = 1;
            bool overFlow = false;
            //set an overflow index
            for (rowOverFlowIndex = 1; rowOverFlowIndex <= shape.Table.Rows.Count; rowOverFlowIndex++)
            {
                if (runningHeight + shape.Table.Rows[rowOverFlowIndex].Height > slideHeight)
                {
                    overFlow = true;
                    break;
                }
                runningHeight += shape.Table.Rows[rowOverFlowIndex].Height;
            }

            // An overflow at row 1, 2 or 3 gives -1, 0 or 1. SplitTableAcrossSlides treats these,
            // like 0, as no split.
            if (overFlow)
                rowOverFlowIndex -= 2;
            else
                rowOverFlowIndex = 0;
	
            return rowOverFlowIndex;
        }

        /// <summary>
        /// Builds a table on the given slide holding rows rowIndex through the last row of the
        /// source, at the source's position and width. It copies text, font settings, fill colors,
        /// borders, column widths and row heights cell by cell. For example, a 10-row source with
        /// rowIndex 3 yields an 8-row table.
        /// </summary>
        private void CopyToNewTable(PPT.Slide slide, PPT.Shape shape, int rowIndex)
        {
            // The height passed is 0; each row's height is set explicitly in the loop below.
            PPT.Shape newShape = slide.Shapes.AddTable(shape.Table.Rows.Count - rowIndex + 1, shape.Table.Columns.Count, shape.Left, shape.Top, shape.Width, 0);
            for (int y = 1; y < newShape.Table.Rows.Count + 1; y++)
            {
                for (int x = 1; x < newShape.Table.Columns.Count + 1; x++)
                {
                    // Destination row y maps to source row rowIndex + y - 1, so destination row 1
                    // is the source's rowIndex row.
                    PPT.Cell sourceCell = shape.Table.Cell(rowIndex + y - 1, x);
                    PPT.Cell destCell = newShape.Table.Cell(y, x);

                    // Text travels through the Windows clipboard via Copy and Paste, so whatever
                    // the clipboard held before is replaced.
                    sourceCell.Shape.TextFrame.TextRange.Copy();
                    destCell.Shape.TextFrame.TextRange.Paste();

                    #region copy paragraph options

                    // Font settings are read from the source cell's whole text range and applied
                    // to the whole destination text.
                    destCell.Shape.TextFrame.TextRange.Font.Bold         = sourceCell.Shape.TextFrame.TextRange.Font.Bold;
                    destCell.Shape.TextFrame.TextRange.Font.Italic       = sourceCell.Shape.TextFrame.TextRange.Font.Italic;
                    destCell.Shape.TextFrame.TextRange.Font.Name         = sourceCell.Shape.TextFrame.TextRange.Font.Name;
                    destCell.Shape.TextFrame.TextRange.Font.Size         = sourceCell.Shape.TextFrame.TextRange.Font.Size;
                    destCell.Shape.TextFrame.TextRange.Font.Subscript    = sourceCell.Shape.TextFrame.TextRange.Font.Subscript;
                    destCell.Shape.TextFrame.TextRange.Font.Superscript  = sourceCell.Shape.TextFrame.TextRange.Font.Superscript;

                    destCell.Shape.Fill.BackColor.RGB = sourceCell.Shape.Fill.BackColor.RGB;
                    destCell.Shape.Fill.ForeColor.RGB = sourceCell.Shape.Fill.ForeColor.RGB;

                    CopyBorders(sourceCell, destCell);

                    #endregion

                    // Column widths are set again in every row, so they already match the source
                    // after the first row.
                    newShape.Table.Columns[x].Width = shape.Table.Columns[x].Width;
                }
                // Source row heights are copied so the moved rows keep their template spacing.
                newShape.Table.Rows[y].Height = shape.Table.Rows[rowIndex + y - 1].Height;
            }
        }

        /// <summary>
        /// Copies the four border sides in order: bottom, left, right, top. An exception from any
        /// side ends the copying for this cell and is ignored, so the sides after the failing one
        /// keep their defaults.
        /// </summary>
        private void CopyBorders(PPT.Cell sourceCell, PPT.Cell destCell)
        {
            try
            {
                CopyBorder(sourceCell, destCell, PPT.PpBorderType.ppBorderBottom);
                CopyBorder(sourceCell, destCell, PPT.PpBorderType.ppBorderLeft);
                CopyBorder(sourceCell, destCell, PPT.PpBorderType.ppBorderRight);
                CopyBorder(sourceCell, destCell, PPT.PpBorderType.ppBorderTop);
            }
            catch (Exception)
            {
                // this just fails when creating new tables, not precise enough to figure out when
            }
        }

        /// <summary>
        /// Copies back color, fore color, style, transparency, visibility and weight of one border
        /// side. It depends on the app field having been set by ProcessReport.
        /// </summary>
        private void CopyBorder(PPT.Cell sourceCell, PPT.Cell destCell, PPT.PpBorderType borderType)
        {
            if (app.Version != "11.0") //x2003 doesn't support this property
            {
                destCell.Borders[borderType].BackColor.RGB      = sourceCell.Borders[borderType].BackColor.RGB;
                destCell.Borders[borderType].ForeColor          = sourceCell.Borders[borderType].ForeColor;
                destCell.Borders[borderType].Style              = sourceCell.Borders[borderType].Style;
                destCell.Borders[borderType].Transparency       = sourceCell.Borders[borderType].Transparency;
                destCell.Borders[borderType].Visible            = sourceCell.Borders[borderType].Visible;
                destCell.Borders[borderType].Weight             = sourceCell.Borders[borderType].Weight;
            }
        }

        /// <summary>
        /// Moves the overflowing rows of a table to a blank slide inserted right after the table's
        /// slide, trims them from the original, and repeats on the new table until it fits.
        /// Continuing the GetRowOverFlowIndex example, an index of 3 keeps rows 1 and 2 on the
        /// first slide and moves the rest.
        /// </summary>
        private void SplitTableAcrossSlides(PPT.Presentation presentation, PPT.Shape shape)
        {
            int rowOverFlowIndex = GetRowOverFlowIndex(shape, presentation);
            PPT.Slide newSlide;

            // A split happens only for values above 1, that is, when the first overflowing row is
            // row 4 or later.
            while (rowOverFlowIndex > 1)
            {
                PPT.Slide oldSlide = shape.Parent as PPT.Slide;
                // The new slide is placed directly after the slide that owns the current table. It
                // uses the blank layout, so it starts with no shapes.
                newSlide = presentation.Slides.Add(oldSlide.SlideIndex + 1, PPT.PpSlideLayout.ppLayoutBlank);

                CopyToNewTable(newSlide, shape, rowOverFlowIndex);
               
                // Rows rowOverFlowIndex through the last are deleted from the bottom up, so each
                // deletion leaves the indexes of the rows still to delete unchanged.
                for (int y = shape.Table.Rows.Count; y > rowOverFlowIndex - 1; y--)
                    shape.Table.Rows[y].Delete();

                // the moved rows may overflow the new slide in turn
                shape = newSlide.Shapes[newSlide.Shapes.Count];
                // The table just added is the last shape on the new slide, and the check repeats
                // from the same Top position on that slide.
                rowOverFlowIndex = GetRowOverFlowIndex(shape, presentation);
            }
        }

        /// <summary>
        /// Fills one text range. Text of the form "{Criterion:Field}" takes the named field of the
        /// output item with that criterion name. Braced text without a colon inside a table marks a
        /// dynamic table: the row holding it becomes a template row repeated for each output item.
        /// Any other text is left unchanged.
        /// </summary>
        private void ReplaceTextRange(PPT.TextRange textRange, ReportOutput reportOutput, Dictionary<string, ReportOutputItem> outputCriteria, PPT.Shape shape, ExtractedTaskInformation key)
        {
            if (textRange != null && textRange.Text != null && textRange.Text.Length > 0)
            {
                // An unknown report type sets lastError and returns without signalling failure, so
                // ProcessSimpleReport still reports success.
                if (!ReportTypeIds.ReportType.ContainsKey(reportOutput.ReportTypeId))
                {
                    lastError = "Unsupported report type of ID: " + reportOutput.ReportTypeId;
                    return;
                }
                InternalReportType reportType = ReportTypeIds.ReportType[reportOutput.ReportTypeId];
                char[] removeChars = { '{', '}' };
                string content = textRange.Text;
                // The whole text must be one braced expression.
                if (content.StartsWith("{") && content.EndsWith("}"))
                {
                    int colonIndex = content.IndexOf(":");
                    if (colonIndex > -1)
                    {
                        // Example: "{Cost:Actual}" gives criterion "Cost" and field "Actual". Only
                        // the first colon splits, so "{A:B:C}" gives "A" and "B:C". Trim removes
                        // braces at the ends only.
                        string criterion = content.Substring(0, colonIndex).Trim(removeChars);
                        string field = content.Substring(colonIndex + 1, content.Length - colonIndex - 1).Trim(removeChars);

                        // An unknown criterion leaves the placeholder text in place.
                        if (outputCriteria.ContainsKey(criterion))
                        {
                            ReportOutputItem outputItem = outputCriteria[criterion];

                            textRange.Text = RendererCommon.GetFieldText(field, reportType, outputItem, key);
                        }
                    }
                    else
                    {
                        // this must be a dynamic table
                        List<string> fields = new List<string>();
                        // Outside a table, a colon-less placeholder is left as it is.
                        if (shape.HasTable == Microsoft.Office.Core.MsoTriState.msoTrue)
                        {
                            if (processedTables.ContainsKey(shape.Table))
                                return;

                            // The table is recorded before it is filled, so later cells of the
                            // same table return at the check above.
                            processedTables.Add(shape.Table, shape.Table);
                            // Every braced cell of the table becomes a field, in row then column
                            // order. The fields land in matching columns when all placeholders sit
                            // in the one template row, one per column from the left.
                            foreach (PPT.Row row in shape.Table.Rows)
                                foreach (PPT.Cell cell in row.Cells)
                                    if (cell.Shape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue)
                                        if (cell.Shape.TextFrame.TextRange.Text != null &&
                                            cell.Shape.TextFrame.TextRange.Text.StartsWith("{") &&
                                            cell.Shape.TextFrame.TextRange.Text.EndsWith("}"))
                                        {
                                            fields.Add(cell.Shape.TextFrame.TextRange.Text.Trim(removeChars));
                                        }
                        }
                        else
                        {
                            return;
                        }
                        // firstRowIndex counts rows until it reaches the one holding a cell whose
                        // text equals this placeholder. After a match it stops increasing, which
                        // gives that row's 1-based index. Example: a header in row 1 and
                        // placeholders in row 2 give 2.
                        int firstRowIndex = 1;
                        bool rowFound = false;

                        foreach (PPT.Row row in shape.Table.Rows)
                        {
                            foreach (PPT.Cell cell in row.Cells)
                            {
                                if (cell.Shape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue &&
                                    cell.Shape.TextFrame.HasText == Microsoft.Office.Core.MsoTriState.msoTrue &&
                                    cell.Shape.TextFrame.TextRange.Text == textRange.Text)
                                {
                                    rowFound = true;
                                    break;
                                }
                            }
                            if (!rowFound)
                            {
                                firstRowIndex++;
                            }
                        }

                        // When no cell matches the text, nothing is filled, though the table is
                        // still recorded as processed.
                        if (!rowFound)
                        {
                            return;
                        }

                        bool firstRow = true;

                        // The template row takes the first output item, and each further item
                        // appends a row at the bottom. For example, three items fill row 2 and add
                        // two rows after the last existing row.
                        foreach (var outputItem in reportOutput.OutputItems)
                        {
                            PPT.Row row = null;

                            if (firstRow)
                            {
                                row = shape.Table.Rows[firstRowIndex];
                                firstRow = false;
                            }
                            else
                            {
                                row = shape.Table.Rows.Add();
                            }

                            // Field n is written to column n of the current row, using
                            // GetFieldText for the current output item.
                            int colIndex = 1;
                            foreach (string field in fields)
                            {
                                PPT.Cell cell = row.Cells[colIndex];
                                cell.Shape.TextFrame.TextRange.Text = RendererCommon.GetFieldText(field, reportType, outputItem, key);

                                colIndex++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Outputs are created with HasOutputDisplay false, and this returns null.
        /// </summary>
        public System.Windows.Controls.UserControl DoOutputDisplay(OutputDefinition outputDefinition)
        {
            return null;
        }

        /// <summary>
        /// Opens a saved output in PowerPoint for the user: the file opens editable without a
        /// window, and NewWindow then shows it. It returns false only when the file is missing or
        /// PowerPoint can't be reached; a null presentation still returns true.
        /// </summary>
        public bool DoOutputFile(OutputDefinition outputDefinition)
        {
            bool succeeded = true;
            if (!File.Exists(outputDefinition.OutputFileName))
            {
                lastError = RendererCommon.ReturnOutputFileNotFoundError(outputDefinition.OutputFileName);
                return false;
            }

            app = OfficeUtils.GetPowerPointInstance();
            if (app == null)
            {
                lastError = "Error connecting to PowerPoint";
                return false;
            }
            app.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
            PPT.Presentation presentation = app.Presentations.Open(outputDefinition.OutputFileName, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse);

            if (presentation != null)
            {
                presentation.NewWindow();
            }
            return succeeded;
        }

        public bool HasDefaultSettings
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Maps a report type ID to its bundled template under the install folder's Templates
        /// directory. An unrecognized ID gives an empty path, which ProcessReport reports as "No
        /// output template file defined."
        /// </summary>
        private string GetDefaultTemplate(string reportId)
        {
            string path = "";
            if (reportId == ReportTypeIds.SimpleListId)
            {
                path = Path.Combine(Win32Helper.GetSPALocation(), "Templates", "Simple List", "PowerPoint", "Simple-List-Report-Template-Style-1.ppt");
            }
            else if (reportId == ReportTypeIds.MatrixId)
            {
                path = Path.Combine(Win32Helper.GetSPALocation(), "Templates", "Matrix", "PowerPoint", "Matrix-Report-Template-Style-1.ppt");
            }
            else if (reportId == ReportTypeIds.ComparisonId)
            {
                path = Path.Combine(Win32Helper.GetSPALocation(), "Templates", "Comparison", "PowerPoint", "Comparison-Report-Template-Style-1.ppt");
            }
            return path;
        }

        /// <summary>
        /// The keys match those read by Initialize and ShowCustomSettingsForm, so these defaults
        /// feed straight into rendering.
        /// </summary>
        public Dictionary<string, string> GetDefaultSettings(string reportId)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>() {       
                {"TemplateFile", GetDefaultTemplate(reportId)},
                {"OutputDirectory", Win32Helper.GetSPADocumentOutputLocation()},
            };
            return settings;
        }

        #endregion
    }
}
