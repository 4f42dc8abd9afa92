using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.IO;
using System.Windows;
using Microsoft.Office.Interop.Word;
using SPAInternal;
using SPACommon;
using SPACommon.Objects;
namespace Renderers
{
    /// <summary>
    /// This class provides the Word renderering capabilities for the SPA software. It is intended to be loaded by the SPA executable
    /// at runtime to provice reporting capabilities for the suite.
    /// </summary>
    public class WordDriver : IOutputRenderer
    {
        #region "Constants and Variables"

        //local store of report template filename
        string fileName = "";

        //local store of report output directory
        string outputDirectory = "";

        //whether to create a task table
        bool createTaskSheet = false;

        //the wrapper instance for the office functions
        object missing = System.Type.Missing;

        //used for template file reference not found
        object otrue = true;

        //used for document open readonly not found
        object ofalse = false;

        //the current Word Application instance
        private Microsoft.Office.Interop.Word._Application app;

        //variable for storing the output file name
        private string outputFileName = "";

        //store the list of final output files
        List<OutputDefinition> finalOutputs;

        //store the last error message in the process of processing
        private string lastError = "";

        //get a copy of the report utils for creating sections
        ReportUtils reportUtils = new ReportUtils();
        #endregion

        #region IOutputRenderer
        /// <summary>
        /// Gets error string for output task displayed in error marquee.
        /// </summary>
        public string LastError
        {
            get
            {
                return this.lastError;
            }
        }
        /// <summary>
        /// Event to request input and output files from SPA
        /// </summary>
        public event OutputRequestDelegate OutputRequest;

        /// <summary>
        /// Gets the friendly display name of this renderer.
        /// </summary>
        public string RendererName
        {
            get { return "Microsoft Word"; }
        }

        /// <summary>
        /// Gets the list of final outputs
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

        /// <summary>
        /// Gets the author(s) of renderer.
        /// </summary>
        public string Author
        {

            get { return Globals.Author; }
        }

        /// <summary>
        /// Gets the company the renderer was written for.
        /// </summary>
        public string Company
        {
            get { return Globals.Author; }
        }

        /// <summary>
        /// Gets the version string of the renderer.
        /// </summary>
        public string Version
        {
            get { return Globals.Version; }
        }

        /// <summary>
        /// Gets the large image for the renderer.
        /// </summary>
        public string ImageFileName
        {
            get
            {
                return @"Word-64.png";
            }
        }

        /// <summary>
        /// Gets the small 16x16 image for the renderer.
        /// </summary>
        public string SmallImageFileName
        {
            get
            {
                return @"word.png";
            }
        }

        /// <summary>
        ///  Gets whether the renderer requires output from the task engine.
        /// </summary>
        public bool RequiresOutput
        {
            get { return false; }
        }

        /// <summary>
        /// Gets whether the renderer has default settings.
        /// </summary>
        public bool HasDefaultSettings
        {
            // GetDefaultSettings supplies a template, output directory and task sheet flag for
            // each report type.
            get { return true; }
        }

        /// <summary>
        /// Gets whether the renderer can copy its display.
        /// </summary>
        public bool CanCopy
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets whether the renderer can print.
        /// </summary>
        public bool CanPrint
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a unique id for this renderer GUID type.
        /// </summary>
        public string Id
        {
            get { return "{6C818566-AED2-43eb-B7ED-43518425623C}"; }
        }

        /// <summary>
        /// Called to copy the component display to the clipboard.
        /// </summary>
        public void DoCopy()
        {
           
        }

        /// <summary>
        /// Called to print to default printer.
        /// </summary>
        public void DoPrint()
        {
           
        }

        /// <summary>
        /// Gets whether the renderer has settings.
        /// </summary>
        public bool HasCustomSettings
        {
            get { return true; }
        }

        /// <summary>
        /// Shows the settings form and stores the chosen settings.
        /// </summary>
        public bool ShowCustomSettingsForm(ref Dictionary<string, string> settings)
        {
            // These locals hide the fields of the same names, so createTaskSheet is the only field
            // this method changes; template and directory reach the fields through Initialize.
            string templateFile = "";
            string outputDirectory = "";
            bool ret = false;

            // A missing key sets the out value to null, so the dialog may receive null paths.
            settings.TryGetValue("TemplateFile", out templateFile);
            settings.TryGetValue("OutputDirectory", out outputDirectory);

            string createsheets = "";

            settings.TryGetValue("CreateTaskSheets", out createsheets);
            if (!String.IsNullOrEmpty(createsheets))
            {
                // Boolean.Parse accepts only "True" or "False", ignoring case and surrounding
                // white space; anything else throws FormatException. A missing or empty value
                // leaves createTaskSheet as it was.
                this.createTaskSheet = Boolean.Parse(createsheets);
            }

            WordDriverSettings wordSettings = new WordDriverSettings();

            wordSettings.OutputDirectory = outputDirectory;
            wordSettings.TemplateDocument = templateFile;
            wordSettings.CreateTaskSheets = this.createTaskSheet;

            // The settings dictionary is changed only when the dialog ends with OK, and only then
            // does this method return true.
            if (wordSettings.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                templateFile = wordSettings.TemplateDocument;
                outputDirectory = wordSettings.OutputDirectory;
                this.createTaskSheet = wordSettings.CreateTaskSheets;

                settings["TemplateFile"] = wordSettings.TemplateDocument;
                settings["OutputDirectory"] = wordSettings.OutputDirectory;
                // Stored as "True" or "False", the form Boolean.Parse reads back.
                settings["CreateTaskSheets"] = wordSettings.CreateTaskSheets.ToString();

                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// called to initialize the renderer with settings from SPA.
        /// </summary>
        /// <param name="settings">the settings dictionary</param>
        /// <returns>True</returns>
        public bool Initialize(Dictionary<string, string> settings)
        {
            string createsheets = "";
            // A missing key sets fileName or outputDirectory to null; ProcessReport then reports
            // that no template is defined, and a null directory means nothing is saved.
            settings.TryGetValue("TemplateFile", out fileName);
            settings.TryGetValue("OutputDirectory", out outputDirectory);
            settings.TryGetValue("CreateTaskSheets", out createsheets);

            if (!String.IsNullOrEmpty(createsheets))
            {
                // As in ShowCustomSettingsForm, createTaskSheet keeps its value when this setting
                // is absent or empty.
                this.createTaskSheet = Boolean.Parse(createsheets);
            }
           
            // Always true; problems with the settings surface only when rendering.
            return true;
        }

        /// <summary>
        /// Renders the given output using the user selected ReportType controller and command definition destinations
        /// </summary>
        /// <param name="reportOutput">the analyzed report output information containing the outputs</param>
        /// <param name="finalOutputInfo">receives the file name created for later use</param>
        /// <returns></returns>
        public bool RenderOutput(ReportOutput reportOutput, FinalReportOutputInformation finalOutputInfo)
        {
            //check for again the environment - we could have gotten here based upon a configuration error
            if (!OfficeUtils.IsWordInstalled())
            {
                // Word is checked on every render, before anything is added to FinalOutputs.
                this.lastError = "Could not find a Microsoft Word installation";
                return false;
            }

            //check to see if the local collection of report items has elements
            if (reportOutput.OutputItems.Count() == 0)
            {
                // Unlike the scorecard renderer, an empty report adds nothing to FinalOutputs.
                this.lastError = "No report items to generate";
                return false;
            }

            //return value - if the user cancels the file open window, return true, as thats
            //not a fatal error or something that requeires remediation
            bool ret = true;

            //check the report type from the report output - if its a comparison - output once
            if (reportOutput.ReportTypeId == ReportTypeIds.ComparisonId)
            {
                //use collections to keep track of output messages
                if (ProcessReport(reportOutput, null))
                {
                    // A comparison makes one document covering all files, so ProcessReport gets a
                    // null key.
                    finalOutputInfo.FileName = outputFileName;

                    // InputName lists every input file, separated by ", ".
                    FinalOutputs.Add(new OutputDefinition()
                    {
                        HasOutputFile = true,
                        InputName = String.Join(", ", reportOutput.ProjectKeys.Select(p => p.FileName).ToArray()),
                        HasOutputDisplay = false,
                        OutputFileName = outputFileName,
                        DisplayName = RendererCommon.GetDisplayNames(reportOutput.ProjectKeys)
                    });
                }
                else
                {
                    ret = false;
                }
            }
            else
            {
                //loop the outputitems collection to process each output
                foreach (ExtractedTaskInformation key in reportOutput.ProjectKeys)
                {
                    //If we have an error - break out of the loop
                    if (!ProcessReport(reportOutput, key))
                    {
                        // The first file that fails stops the loop: later files are not processed,
                        // entries already added stay in FinalOutputs, and finalOutputInfo.FileName
                        // holds the last document that succeeded.
                        ret = false;
                        break;
                    }
                    else
                    {
                        //value to hold 1st successful file - might need it for tempalates later on
                        finalOutputInfo.FileName = outputFileName;

                        //use collections to keep track of output messages
                        FinalOutputs.Add(new OutputDefinition()
                        {
                            HasOutputFile = true,
                            InputName = key.FileName,
                            HasOutputDisplay = false,
                            OutputFileName = outputFileName,
                            DisplayName = Path.GetFileNameWithoutExtension(key.FileName)
                        });
                    }
                }
            }

            //return the value from the process reports loop - ret will be true if nothing has any false conditions
            return ret;
        }

        /// <summary>
        /// Process creating a renderering for a single item of report output
        /// </summary>
        /// <param name="reportOutput">the ReportOutput defininition - could have 1 to n files</param>
        /// <param name="key">the ExtractedTaskInformation - could be null for comparison</param>
        /// <returns>returns true or false based upon the evaluation of errors</returns>
        private bool ProcessReport(ReportOutput reportOutput, ExtractedTaskInformation key)
        {
            //error flag
            bool failed = false;

            //try to process the output - we have to be sure and safely close the files
            //regardless of if it worked or not, otherwise Word will crash on the 2nd run
            try
            {
                #region Startup Validation
                //get a handle for the Microsoft Word application
                this.app = OfficeUtils.GetWordInstance();

                //validate the resulting instance for success
                if (app == null)
                {
                    // No document exists yet, so returning here leaves nothing open.
                    this.lastError = "Error connecting to Microsoft Word";
                    return false;
                }

                //check the report type against known lits of reports
                if (!ReportTypeIds.ReportType.ContainsKey(reportOutput.ReportTypeId))
                {
                    // This check keeps the ReportType lookup below from failing on an unknown id.
                    this.lastError = "Unsupported report type of ID: " + reportOutput.ReportTypeId;
                    return false;
                }

                //check to see if the file name or directory is missing / defaulted
                if (!File.Exists(this.fileName))
                {
                    //if its empty - we have a configuration problem
                    if (String.IsNullOrEmpty(this.fileName))
                    {
                        // File.Exists is false for a null or empty name, so this catches a
                        // template that was never configured, including the empty default for an
                        // unknown report type.
                        this.lastError = "No output template file defined.";
                        return false;
                    }

                    //build the path based upon the SPA exe path
                    this.fileName = Path.Combine(Win32Helper.GetSPALocation(), this.fileName);

                    // A relative name is resolved against the SPA install folder and stored back
                    // in fileName, so later renders find it directly; Path.Combine returns an
                    // absolute name unchanged.
                    if(!File.Exists(this.fileName))
                    {
                        this.lastError = "Unable to locate template file " + this.fileName;
                        return false;
                    }
                }
                #endregion

                #region Document Creation and Initialization
                //determine the report type from the id to get the correct location for the template
                InternalReportType reportType = ReportTypeIds.ReportType[reportOutput.ReportTypeId];

                //make the local copy visible - not the COM object
                app.Visible = true;

                //needed bypass
                object templateFile = this.fileName;

                //add a new document, from the validated template - or error out
                Microsoft.Office.Interop.Word.Document doc = app.Documents.Add(ref templateFile,
                   ref this.missing, ref this.missing, ref this.missing);

                //determine the file name
                this.outputFileName = RendererCommon.GenerateUniqueFileName(this.fileName, this.outputDirectory, reportOutput.ReportName, ".doc");

                // The name is generated even without an output directory and is still reported to
                // callers, though this method then writes nothing to it.
                object outputFile = this.outputFileName;

                //only save as when an output directory is set
                if (!String.IsNullOrEmpty(this.outputDirectory))
                {
                    // Saving before the fields are filled gives the new document its file name, so
                    // the doc.Save after filling writes to that same file.
                    doc.SaveAs(ref outputFile, ref this.missing, ref this.missing, ref this.missing, ref this.missing,
                        ref this.missing, ref this.missing, ref this.missing, ref this.missing, ref this.missing,
                        ref this.missing, ref this.missing, ref this.missing, ref this.missing,
                        ref this.missing, ref this.missing);
                }
                #endregion

                #region Field Evaluation

                bool fieldResult = false;

                //branch
                switch (reportType)
                {
                    // Matrix and simple reports are made per file; the comparison branch ignores
                    // key.
                    case InternalReportType.Matrix:

                        //process the document
                        fieldResult = this.DoMatrixReport(doc, reportOutput, key);
                        break;

                    case InternalReportType.Simple:

                        //process the document
                        fieldResult = this.DoSimpleReport(doc, reportOutput, key);
                        break;

                    case InternalReportType.Comparison:

                        //process the document
                        fieldResult = this.DoComparisonReport(doc, reportOutput);
                        break;

                    default:

                        //we shouldn't get here, but just to be sure
                        this.lastError = "Report type " + reportOutput.ReportTypeId + " is not supported by this output driver.";
                        // Reached only for a report type listed in ReportTypeIds that this driver
                        // has no branch for.
                        return false;
                }

                // Each report method returns true whenever it completes; a failure inside one
                // arrives as an exception handled below.
                if (!fieldResult)
                {
                    //set error flag
                    failed = true;
                }
                else
                {

                    #region Save and Cleanup
                    //only save when an output directory is set
                    if (!String.IsNullOrEmpty(this.outputDirectory))
                    {
                        //implicitly saves the file as well - in case we had issues elsewhere
                        doc.Save();
                    }

                    //show the app - show the document
                    this.app.Visible = true;
                    #endregion
                }
                #endregion
            }
            catch (Exception e)
            {
                // lastError receives the message and stack trace; the document is not closed here
                // and stays in Word as far as it was filled.
                failed = true;
                this.lastError = e.Message + Environment.NewLine + e.StackTrace;
            }

            //return the proper value
            return !failed;
        }

        /// <summary>
        /// Processes a matrix report
        /// </summary>
        /// <param name="doc">the word document COM object</param>
        /// <param name="reportOutput">the report output object for the current project</param>
        /// <returns>true</returns>
        private bool DoMatrixReport(Microsoft.Office.Interop.Word.Document doc, ReportOutput reportOutput, ExtractedTaskInformation key)
        {
            //process the field codes
            foreach (Microsoft.Office.Interop.Word.Field field in doc.Fields)
            {
                //get a range from the found field code - the range contains the instruction
                Microsoft.Office.Interop.Word.Range codeRange = field.Code;

                //turn it into a usable string
                string code = codeRange.Text;

                //create a dictionary to hold additional directives
                Dictionary<string, string> directives = new Dictionary<string, string>();

                //check for the magic field designation
                if (code.StartsWith(" MERGEFIELD"))
                {
                    //find the next slash
                    int switchIndex = code.IndexOf("\\");

                    //determine the proper substring length
                    int codeLength = code.Length;

                    //grab the substring for the proper evaluation
                    string fieldName = code.Substring(11, (switchIndex == -1 ? codeLength : switchIndex) - 11);

                    //trim any extra spaces
                    fieldName = fieldName.Trim();

                    //remove any quotes
                    fieldName = fieldName.Trim('"');

                    //force to lowercase for ease of compare when we evaluate
                    fieldName = fieldName.ToLower();

                    //branch based upon the value in the field
                    switch (fieldName)
                    {
                        // Field names reach this switch trimmed, unquoted and lowercased: the name
                        // is the text after the 11-character " MERGEFIELD" up to the first
                        // backslash, so ' MERGEFIELD "ScoringMatrix" \* MERGEFORMAT' gives
                        // "scoringmatrix". This field is replaced by a table of rows + 1 by
                        // columns + 1, built only from items with RowNumber or ColumnNumber above
                        // 0, in that number's order; e.g. 3 rows and 4 columns give a 4 by 5 table
                        // whose first row and first column hold criterion names. Each data cell
                        // shows how many matched ids the row and the column share for this file.
                        case "scoringmatrix":

                            //local counter for linking sheets
                            int counter = 1;

                            //create a dictionary to hold all the table sheets per instance
                            Dictionary<string, List<TaskInformation>> tblSheets = new Dictionary<string, List<TaskInformation>>();

                            //get the ordered list of columns
                            List<ReportOutputItem> columns = reportOutput.OutputItems.Where(p => p.ColumnNumber > 0).OrderBy(p => p.ColumnNumber).ToList();

                            //get the ordered list of rows
                            List<ReportOutputItem> rows = reportOutput.OutputItems.Where(p => p.RowNumber > 0).OrderBy(p => p.RowNumber).ToList();

                            //define the special object
                            object objAutoFitBehavior = WdAutoFitBehavior.wdAutoFitWindow;

                            //select the range to put the table in
                            field.Select();

                            //add our new table and assign it to the tbl object - due to .net we must create new variables
                            Microsoft.Office.Interop.Word.Table tbl = doc.Tables.Add(doc.ActiveWindow.Selection.Range, rows.Count + 1, columns.Count + 1, ref this.missing, ref objAutoFitBehavior);

                            //another special object type - use this to autoformat the table per input
                            object autoFormat = WdTableFormat.wdTableFormatProfessional;

                            //apply the preset format style
                            tbl.AutoFormat(ref autoFormat, ref otrue, ref otrue, ref otrue, ref otrue, ref otrue, ref ofalse, ref ofalse, ref ofalse, ref otrue);

                            //go through first row from index 2 to max cells, but we're only drawing top line - from index 1s
                            for (int c = 2; c < tbl.Rows[1].Cells.Count + 1; c++)
                            {
                                //create a temporary local variable for each cell
                                Microsoft.Office.Interop.Word.Cell cell = tbl.Rows[1].Cells[c];

                                //insert the matching column text from the report output in the corresponding cell
                                cell.Range.Text = columns[c - 2].Criteria.Name;

                                //set the cells text to bold in the header
                                cell.Range.Font.Bold = 1;
                            }

                            //go through first column from index 2 to max cells, but we're only drawing left line from index 1
                            int rowIndex = 2;

                            //loop all the rows
                            foreach (ReportOutputItem row in rows)
                            {
                                // Cell 1 holds the row's criterion name; colIndex is raised before
                                // each data cell, so column item k (counting from 0) lands in cell
                                // k + 2, matching the header written from columns[c - 2].
                                int colIndex = 1;
                                // insert the matching column text from the report output in the corresponding cell
                                //create a temporary local variable for each cell
                                Microsoft.Office.Interop.Word.Cell cell = tbl.Rows[rowIndex].Cells[colIndex];

                                //insert the matching column text from the report output in the corresponding cell
                                cell.Range.Text = row.Criteria.Name;

                                //set the cells text to bold in the header
                                cell.Range.Font.Bold = 1;

                                //loop all the columns
                                foreach (ReportOutputItem columnOutputItem in columns)
                                {
                                    //move to the next column
                                    colIndex++;

                                    //find the intersect
                                    List<string> criteria = row.Score[key].MatchedIds;

                                    //locate the criteria as the ones associated with the individual cells from the model
                                    List<string> colMatchedIds = criteria.Where(v => columnOutputItem.Score[key].MatchedIds.Contains(v)).ToList();

                                    // The cell shows the count of shared matched ids, while the
                                    // task sheet lists tasks paired by UniqueIdentifier; Join
                                    // emits one entry per matching pair, so an identifier repeated
                                    // on either side appears more than once. A cell with shared
                                    // tasks becomes a link to sub-address "tableN", the same name
                                    // passed to CreateWordTaskTable, where N counts linked cells
                                    // from 1 in row-then-column order across the whole matrix.
                                    List<TaskInformation> intersectMatchedTasks = row.Score[key].MatchedTasks.Join(columnOutputItem.Score[key].MatchedTasks, t => t.UniqueIdentifier, o => o.UniqueIdentifier, (t, o) => t).ToList();
                                    
                                    //create a temporary local variable for each cell
                                    cell = tbl.Rows[rowIndex].Cells[colIndex];

                                    //check to see if we should create the task table
                                    if (intersectMatchedTasks.Count > 0 && createTaskSheet)
                                    {
                                        //modify the count by the table sheet counter
                                        string tableSheet = "table" + counter.ToString();

                                        //increment
                                        counter++;

                                        //set the cell text
                                        object text = colMatchedIds.Count.ToString();

                                        //add the item to the hyperlink dictionary
                                        tblSheets.Add(tableSheet, intersectMatchedTasks);

                                        //store in local dictionary for later loop to recreate the tables
                                        directives.Add(tableSheet, row.Criteria.Name + "/" + columnOutputItem.Criteria.Name);

                                        //create the hyperlink to the table sheets
                                        object address = tableSheet;

                                        //add the hyperlink
                                        doc.Hyperlinks.Add(tbl.Rows[rowIndex].Cells[colIndex].Range, ref this.missing, ref address, ref this.missing, ref text, ref this.missing);
                                    }
                                    else
                                    {
                                        //add the cell with count only
                                        cell.Range.Text = colMatchedIds.Count.ToString();
                                    }
                                }

                                //move to the next row
                                rowIndex++;
                            }

                            // Task sheets come after everything else: a page break at the end of
                            // the document, then each sheet followed by its own page break, in the
                            // order the links were made.
                            if (tblSheets.Count > 0)
                            {
                                //move to last page
                                object direction = WdGoToDirection.wdGoToLast;

                                //define the go to object
                                object goToItem = WdGoToItem.wdGoToPage;

                                //move the cursor to the end of the document
                                doc.GoTo(ref goToItem, ref direction, ref this.missing, ref this.missing);

                                //define the break type
                                object pageBreakType = WdBreakType.wdPageBreak;

                                //and the unit
                                object storyUnit = WdUnits.wdStory;

                                //move to the end of the document
                                doc.ActiveWindow.Selection.EndKey(ref storyUnit, ref this.missing);

                                //add the page break
                                doc.ActiveWindow.Selection.Range.InsertBreak(ref pageBreakType);

                                //move to the end of the line so as to go down the left hand side
                                doc.ActiveWindow.Selection.EndKey(ref storyUnit, ref this.missing);

                                //loop all the same
                                foreach (string tableSheet in tblSheets.Keys)
                                {
                                    //create the actual table section
                                    reportUtils.CreateWordTaskTable(doc, tblSheets[tableSheet], tableSheet, directives[tableSheet]);

                                    //move to the end of the line so as to go down the left hand side
                                    doc.ActiveWindow.Selection.EndKey(ref storyUnit, ref this.missing);

                                    //add the page break
                                    doc.ActiveWindow.Selection.Range.InsertBreak(ref pageBreakType);

                                    //move to the end of the line so as to go down the left hand side
                                    doc.ActiveWindow.Selection.EndKey(ref storyUnit, ref this.missing);
                                }
                            }
                            break;

                        default:
                            //select it then replace the text with the selection
                            //this lets the style from the template remain intact
                            field.Select();

                            // Any other field is replaced by its single value for this file; the
                            // field is selected first because TypeText writes over the selection.
                            string fieldResult = RendererCommon.GetSingleFieldText(fieldName, InternalReportType.Matrix, reportOutput, key);

                            app.Selection.TypeText(fieldResult);
                            break;
                    }
                }
            }

            //indicate success
            return true;
        }

        /// <summary>
        /// Processes a very simple comparison report
        /// </summary>
        /// <param name="doc">the word document</param>
        /// <param name="reportOutput">the report output with all output items</param>
        /// <returns></returns>
        private bool DoComparisonReport(Microsoft.Office.Interop.Word.Document doc, ReportOutput reportOutput)
        {
            //process the field codes
            foreach (Microsoft.Office.Interop.Word.Field field in doc.Fields)
            {
                //get a range from the found field code - the range contains the instruction
                Microsoft.Office.Interop.Word.Range codeRange = field.Code;

                //turn it into a usable string
                string code = codeRange.Text;

                //check for the magic field designation
                if (code.StartsWith(" MERGEFIELD"))
                {
                    //find the next slash
                    int switchIndex = code.IndexOf("\\");

                    //determine the proper substring length
                    int codeLength = code.Length;

                    //grab the substring for the proper evaluation
                    string fieldName = code.Substring(11, (switchIndex == -1 ? codeLength : switchIndex) - 11);

                    //trim any extra spaces
                    fieldName = fieldName.Trim();

                    //remove any quotes
                    fieldName = fieldName.Trim('"');

                    //branch based upon the lowercase value in the field
                    switch (fieldName.ToLower())
                    {
                        // Comparison columns are the files keyed in the first output item's
                        // FullScoresByProject, in that dictionary's order, and every item must
                        // hold scores for the same files; RenderOutput rejects an empty report, so
                        // item 0 exists. E.g. 5 criteria over 2 files give 6 rows by 3 columns,
                        // counting the header row and the criteria column.
                        case "scoringmatrix":

                            List<ExtractedTaskInformation> keys = new List<ExtractedTaskInformation>();

                            //build the project cached list
                            foreach (KeyValuePair<ExtractedTaskInformation, List<Score>> kvp in reportOutput.OutputItems[0].FullScoresByProject)
                            {
                                keys.Add(kvp.Key);
                            }
                            //define the special object
                            object objAutoFitBehavior = WdAutoFitBehavior.wdAutoFitWindow;

                            //select the range to put the table in
                            field.Select();

                            //add our new table and assign it to the tbl object - due to .net we must create new variables
                            Microsoft.Office.Interop.Word.Table tbl = doc.Tables.Add(doc.ActiveWindow.Selection.Range, reportOutput.OutputItems.Count + 1, keys.Count + 1, ref this.missing, ref objAutoFitBehavior);

                            //another special object type - use this to autoformat the table per input
                            object autoFormat = WdTableFormat.wdTableFormatProfessional;

                            //apply the preset format style
                            tbl.AutoFormat(ref autoFormat, ref otrue, ref otrue, ref otrue, ref otrue, ref otrue, ref ofalse, ref ofalse, ref ofalse, ref otrue);

                            //go through first row from index 2 to max cells, but we're only drawing top line - from index 1s
                            for (int c = 2; c < tbl.Rows[1].Cells.Count + 1; c++)
                            {
                                //create a temporary local variable for each cell
                                Microsoft.Office.Interop.Word.Cell cell = tbl.Rows[1].Cells[c];

                                //insert the matching column text from the report output in the corresponding cell
                                cell.Range.Text = Path.GetFileName(keys[c - 2].FileName);

                                //set the cells text to bold in the header
                                cell.Range.Font.Bold = 1;
                            }

                            //go through first column from index 2 to max cells, but we're only drawing left line from index 1
                            int rowIndex = 2;

                            //loop all the rows
                            foreach (ReportOutputItem roi in reportOutput.OutputItems)
                            {
                                // Cell 1 takes the criterion name; file columns start at cell 2.
                                int colIndex = 1;

                                //insert the current row's criteria name in the first cell
                                tbl.Rows[rowIndex].Cells[colIndex].Range.Text = roi.Criteria.Name;

                                colIndex++;

                                //loop all th keys in the list of projects
                                foreach (ExtractedTaskInformation eti in keys)
                                {
                                    //get the scores for this project from the output item
                                    List<Score> scores = roi.FullScoresByProject[eti];

                                    //loop the scores for the actual data
                                    foreach (Score score in scores)
                                    {
                                        //skip any scores that arent the same criteria - skip the score information
                                        if (score.CriteriaId != roi.Criteria.FilterId)
                                        {
                                            // Only a score whose CriteriaId equals the row
                                            // criterion's FilterId is written, to one decimal,
                                            // e.g. 3.46 as "3.5". Each written score moves one
                                            // cell right, so cells line up with the header only
                                            // when each file has exactly one such score.
                                            continue;
                                        }

                                        //assign and increment index
                                        tbl.Rows[rowIndex].Cells[colIndex].Range.Text = score.Raw.ToString("f1");
                                        colIndex++;
                                    }
                                }

                                //increment the row index
                                rowIndex++;
                            }

                            break;

                        default:
                            field.Select();
                            // A comparison spans all files, so single fields get a null key.
                            string fieldResult = RendererCommon.GetSingleFieldText(fieldName, InternalReportType.Comparison, reportOutput, null);

                            app.Selection.TypeText(fieldResult);
                            break;
                    }
                }
            }

            //indicate success
            return true;
        }

        /// <summary>
        /// Processes a very simple list report
        /// </summary>
        /// <param name="doc">the Word document</param>
        /// <param name="reportOutput">the report output with all output items</param>
        /// <returns>true</returns>
        private bool DoSimpleReport(Microsoft.Office.Interop.Word.Document doc, ReportOutput reportOutput, ExtractedTaskInformation key)
        {
            //create a dictionary of report output items with the key the criteria name
            Dictionary<string, ReportOutputItem> outputs = reportOutput.OutputItems.ToDictionary(p => p.Criteria.Name, p => p);

            //return result
            bool createdSheet = false;

            //process the field codes
            foreach (Microsoft.Office.Interop.Word.Field field in doc.Fields)
            {
                //get a range from the found field code - the range contains the instruction
                Microsoft.Office.Interop.Word.Range codeRange = field.Code;

                //turn it into a usable string
                string code = codeRange.Text;

                //check for the magic field designation
                if (code.StartsWith(" MERGEFIELD"))
                {
                    //find the next slash
                    int switchIndex = code.IndexOf("\\");

                    //determine the proper substring length
                    int codeLength = code.Length;

                    //grab the substring for the proper evaluation
                    string fieldName = code.Substring(11, (switchIndex == -1 ? codeLength : switchIndex) - 11);

                    //trim any extra spaces
                    fieldName = fieldName.Trim();

                    //remove any quotes
                    fieldName = fieldName.Trim('"');

                    //look for the split
                    int split = fieldName.IndexOf(":");

                    //if we have this then its in the format either:
                    //##Name## (done elsewhere) or
                    //##Criteria:Condition## - so grab those elements and check
                    if (split != -1)
                    {
                        //grab the criteria match
                        string name = fieldName.Substring(0, split);

                        //grab the condition
                        string condition = fieldName.Substring(split + 1, fieldName.Length - (split+1));

                        //check our existing list to get the outupt and then call the output function
                        if (outputs.ContainsKey(name))
                        {
                            //get the item reference
                            ReportOutputItem outputItem = outputs[name];

                            //evaluate the condition for that item and return the display value
                            string val = RendererCommon.GetFieldText(condition, InternalReportType.Simple, outputItem, key);

                            //select it then replace the text with the selection
                            //this lets the style from the template remain intact
                            field.Select();

                            //set the value
                            app.Selection.TypeText(val);
                        }
                    }
                    else if (createdSheet == false)
                    {
                        //determine if we have a per row simple item here or not - if we do not, then
                        //we can process as going to the next code
                        bool isRowItem = false;

                        // Only names without ':' reach this branch. The first row-field name met
                        // turns on row mode, which fills every table in the document at once;
                        // after that createdSheet stays true and later plain fields are left as
                        // they are. Name:Condition fields, e.g. "Cost:Score", look up the
                        // criterion named "Cost" exactly as written, because the ToDictionary keys
                        // compare case-sensitively, and an unknown name leaves the field
                        // unchanged. ToDictionary also throws if two output items share a
                        // criterion name.
                        switch (fieldName.ToLower())
                        {
                            case "name":
                            case "description":
                            case "count":
                            case "threshold1":
                            case "threshold2":
                            case "gradetype":
                            case "score":
                                isRowItem = true;
                                break;
                        }

                        //determine what action to take
                        if (isRowItem)
                        {
                            //create a counter for task tables
                            int counter = 1;
                            // Shared by every table, so link names continue table1, table2 and so
                            // on across tables. When createTaskSheet is on, each item with matched
                            // tasks gets one sheet, linked from its first field's cell, while its
                            // other cells get plain text.
                            Dictionary<string, List<TaskInformation>> tblSheets = new Dictionary<string, List<TaskInformation>>();
                            Dictionary<string, string> directives = new Dictionary<string, string>();

                            //clear the flag - we only want to do this once
                            createdSheet = true;

                            //loop the tables in this document
                            for (int t = 0; t < doc.Tables.Count; t ++)
                            {
                                //get a local reference to the table for ease of use later on
                                Microsoft.Office.Interop.Word.Table table = doc.Tables[t + 1];

                                //create a list of fields in each row to control adding them in
                                List<string> fieldNames = new List<string>();

                                //loop the fields in the current table
                                foreach (Microsoft.Office.Interop.Word.Field f in table.Range.Fields)
                                {
                                    //check for the magic field designation
                                    if (f.Code.Text.StartsWith(" MERGEFIELD"))
                                    {
                                        //find the next slash
                                        int cellSwitchIndex = f.Code.Text.IndexOf("\\");

                                        //determine the proper substring length
                                        int cellCodeLength = f.Code.Text.Length;

                                        //grab the substring for the proper evaluation
                                        string cellFieldName = f.Code.Text.Substring(11, (cellSwitchIndex == -1 ? cellCodeLength : cellSwitchIndex) - 11);

                                        //trim any extra spaces
                                        cellFieldName = cellFieldName.Trim();

                                        //remove any quotes
                                        cellFieldName = cellFieldName.Trim('"');

                                        //add the name to the list
                                        fieldNames.Add(cellFieldName);
                                    }
                                }

                                //the template row that gets copied for each output item
                                Microsoft.Office.Interop.Word.Row row = null;

                                //loop all the rows in the table - keeping the last row with a registered code
                                foreach (Microsoft.Office.Interop.Word.Row r in table.Rows)
                                {
                                    //loop the fields
                                    foreach (Microsoft.Office.Interop.Word.Field f in r.Range.Fields)
                                    {
                                        //check for the magic field designation
                                        if (f.Code.Text.StartsWith(" MERGEFIELD"))
                                        {
                                            //bind and break
                                            row = r;

                                            // This break leaves only the field loop; the row loop
                                            // goes on, so the last row holding a MERGEFIELD
                                            // becomes the template. Field names are gathered from
                                            // the whole table in document order and written to
                                            // cells 1, 2 and onward of each new row, so the
                                            // template row needs one field per cell.
                                            break;
                                        }
                                    }
                                }

                                //skip tables without any field codes
                                if (row == null)
                                {
                                    // A table without merge fields is left untouched.
                                    continue;
                                }

                                //select the new section
                                row.Select();

                                //create a range
                                object rg = row.Range;

                                //add the row
                                Microsoft.Office.Interop.Word.Row reportOutputRow = table.Rows.Add(ref rg);

                                //loop the output items in the collection
                                foreach (ReportOutputItem roi in reportOutput.OutputItems)
                                {
                                    //create a flag to keep track of how many files were created
                                    bool isTasksCreated = false;
                                    //start the target cell index for the new row - always starts at 1
                                    int cellIndex = 1;

                                    //loop the field names list - we are in report row mode - so we need to add a
                                    //new row for each one - inserting text in its corresponding cell
                                    foreach (string fn in fieldNames)
                                    {
                                        //local reference to the cell in the new row via the cell index
                                        Microsoft.Office.Interop.Word.Cell cell = reportOutputRow.Cells[cellIndex];

                                        //get the column values in the current row
                                        string fieldResult = RendererCommon.GetFieldText(fn, InternalReportType.Simple, roi, key);

                                        //create the task sheets for the row
                                        if (roi.Score[key].MatchedTasks.Count > 0 && createTaskSheet == true && isTasksCreated == false)
                                        {
                                            //set the income switch so we don't enter here again
                                            isTasksCreated = true;
                                            //modify the count by the table sheet counter
                                            string tableSheet = "table" + counter.ToString();

                                            //increment
                                            counter++;

                                            //set the insert range for the cell
                                            object text = fieldResult;

                                            //add the item to the hyperlink dictionary
                                            tblSheets.Add(tableSheet, roi.Score[key].MatchedTasks);

                                            //store in local dictionary for later loop to recreate the tables
                                            directives.Add(tableSheet, roi.Criteria.Name);

                                            //create the hyperlink to the table sheets
                                            object address = tableSheet;

                                            //add the hyperlink
                                            doc.Hyperlinks.Add(cell.Range, ref this.missing, ref address, ref this.missing, ref text, ref this.missing);
                                        }
                                        else
                                        {
                                            //set the cell text
                                            cell.Range.InsertAfter(fieldResult);
                                        }

                                        //increment the cell index
                                        cellIndex += 1;
                                    }

                                    //create a range
                                    rg = row.Range;

                                    //add the row
                                    reportOutputRow = table.Rows.Add(ref rg);
                                }

                                //delete the row we used for copies, and the row added after the last item
                                row.Delete();
                                // Rows.Add inserts each new row before the template row, so items
                                // appear in order above it. One more row is added than there are
                                // items: e.g. 3 items add 4 rows, and the empty last one is
                                // deleted here together with the template row.
                                reportOutputRow.Delete();
                            }

                            //check the task sheet count
                            if(tblSheets.Count > 0)
                            {
                                //move to last page
                                object direction = WdGoToDirection.wdGoToLast;

                                //define the go to object
                                object goToItem = WdGoToItem.wdGoToPage;

                                //move the cursor to the end of the document
                                doc.GoTo(ref goToItem, ref direction, ref this.missing, ref this.missing);
				
                                //define the break type
                                object pageBreakType = WdBreakType.wdPageBreak;

                                //and the unit
                                object storyUnit = WdUnits.wdStory;

                                //move to the end of the document
                                doc.ActiveWindow.Selection.EndKey(ref storyUnit, ref this.missing);

                                //add the page break
                                doc.ActiveWindow.Selection.Range.InsertBreak(ref pageBreakType);

                                //move to the end of the line so as to go down the left hand side
                                doc.ActiveWindow.Selection.EndKey(ref storyUnit, ref this.missing);

                                //loop all the same
                                foreach (string tableSheet in tblSheets.Keys)
                                {
                                    //create the actual table section
                                    reportUtils.CreateWordTaskTable(doc, tblSheets[tableSheet], tableSheet, directives[tableSheet]);

                                    //move to the end of the line so as to go down the left hand side
                                    doc.ActiveWindow.Selection.EndKey(ref storyUnit, ref this.missing);

                                    //add the page break
                                    doc.ActiveWindow.Selection.Range.InsertBreak(ref pageBreakType);

                                    //move to the end of the line so as to go down the left hand side
                                    doc.ActiveWindow.Selection.EndKey(ref storyUnit, ref this.missing);
                                }
                            }
                        }
                        else
                        {
                            //select it then replace the text with the selection
                            //this lets the style from the template remain intact
                            field.Select();

                            //default report output item
                            string fieldResult = RendererCommon.GetSingleFieldText(fieldName, InternalReportType.Simple, reportOutput, key);

                            app.Selection.TypeText(fieldResult);
                        }
                    }
                }
            }
            //return - we dont really care about the result - word either gets it or not.
            return true;
        }

        /// <summary>
        /// Called to do display the output from the renderer. Should return a UserControl to display in a main tab.
        /// </summary>
        /// <param name="outputDefinition">outputDefinition</param>
        public System.Windows.Controls.UserControl DoOutputDisplay(OutputDefinition outputDefinition)
        {
            // Word output is only a file; the definitions this driver creates have
            // HasOutputDisplay false.
            return null;
        }

        /// <summary>
        /// Called to open the output file of the renderer in Word.
        /// </summary>
        /// <param name="outputDefinition">outputDefinition</param>
        public bool DoOutputFile(OutputDefinition outputDefinition)
        {
            //return result
            bool ret = true;

            // The outer handler covers the file check and Word startup; the inner one covers
            // opening the document.
            try
            {
                //validate the passed in output file exists before trying to show - shame on the caller for putting
                //this logic here and not in base controller
                if (!File.Exists(outputDefinition.OutputFileName))
                {
                    // A missing file gives a false result with lastError set, before Word is
                    // started.
                    this.lastError = RendererCommon.ReturnOutputFileNotFoundError(outputDefinition.OutputFileName);

                    return false;
                }

                //only create a new instance of the application if one isn't already in existence
                if (this.app == null)
                {
                    // ProcessReport leaves its Word instance in app, so a later open reuses it.
                    this.app = OfficeUtils.GetWordInstance();
                }

                //process the doc into an object reference
                object outputFile = outputDefinition.OutputFileName;

                // Opened read-only and kept off Word's recent files list.
                try
                {
                    //open the specific file
                    this.app.Documents.Open(ref outputFile, ref this.missing, ref this.otrue, ref this.ofalse, ref this.missing, ref this.missing,
                        ref this.missing, ref this.missing, ref this.missing, ref this.missing, ref this.missing, ref this.missing,
                        ref this.missing, ref this.missing, ref this.missing, ref this.missing);

                    OfficeUtils.ForceWordToForeground(this.app);
                }
                catch (Exception e)
                {
                    ret = false;
                    this.lastError = e.ToFormattedExceptionString();
                }
            }
            catch (Exception e)
            {
                this.lastError = e.ToFormattedExceptionString();
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Called to get default settings for a given report type id
        /// </summary>
        /// <param name="reportId">the report type for the settings</param>
        /// <returns>report results settings</returns>
        public Dictionary<string, string> GetDefaultSettings(string reportId)
        {
            //set directory and file here
            return new Dictionary<string, string>
            {
                {"TemplateFile", GetDefaultTemplate(reportId)},
                {"OutputDirectory", Win32Helper.GetSPADocumentOutputLocation()},
                {"CreateTaskSheets", Boolean.TrueString}
            };
        }
        #endregion

        #region "Helper Functions"

        /// <summary>
        /// Gets the default template file for the given report type
        /// </summary>
        /// <param name="reportId">the report type id</param>
        /// <returns>returns the template path, or empty if the report type is unknown</returns>
        private string GetDefaultTemplate(string reportId)
        {
            //check to see if the file name or directory is missing / defaulted
            string templatePath = "";

            //set the new locatio if we got one
            if (reportId == ReportTypeIds.SimpleListId)
            {
                // Unknown report ids return "", which ProcessReport reports as no template
                // defined. Each known type's template lives under the SPA install folder, e.g.
                // Templates\Matrix\Word\ for matrix reports.
                templatePath = Path.Combine(Win32Helper.GetSPALocation(), "Templates", "Simple List", "Word", "Simple-List-Report-Template-Style-1.dot");
            }
            else if (reportId == ReportTypeIds.MatrixId)
            {
                templatePath = Path.Combine(Win32Helper.GetSPALocation(), "Templates", "Matrix", "Word", "Matrix-Report-Template-Style-1.dot");
            }
            else if (reportId == ReportTypeIds.ComparisonId)
            {
                templatePath = Path.Combine(Win32Helper.GetSPALocation(), "Templates", "Comparison", "Word", "Comparison-Report-Template-Style-1.dot");
            }

            //return
            return templatePath;
        }
        #endregion
    }
}
