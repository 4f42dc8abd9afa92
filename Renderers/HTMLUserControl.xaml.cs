/*
 * Renders report templates into finished HTML files by loading each template into a hidden WPF
 * WebBrowser and rewriting its DOM through MSHTML. GenerateHTMLFiles stores the shared settings in
 * fields and calls RunReport once per project key, or once with a null key for comparison reports.
 * RunReport creates a fresh browser, waits for it to initialise, navigates to the template, then
 * polls until browser_LoadCompleted has run HandleReportOutput. HandleReportOutput chooses the
 * simple, matrix or comparison generator by report type. It then appends any task sheets those
 * generators registered, strips local file prefixes from links, and writes the page and its
 * accompanying files to the output directory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;
using mshtml;
using SPACommon;
using SPACommon.Objects;
using SPAInternal;
using Windows = System.Windows;

namespace Renderers
{
    /// <summary>
    /// Interaction logic for HTMLUserControl.xaml
    /// </summary>
    public partial class HTMLUserControl : Windows.Window
    {
        /// <summary>
        /// Error text from the last failure, kept across calls; the key loop in GenerateHTMLFiles
        /// and the polling loop in RunReport read a non-empty value as the signal to stop.
        /// </summary>
        public string LastError { get; set; }
        /// <summary>
        /// Path of the written report; RunReport clears it before each run and HandleReportOutput
        /// sets it, so a non-empty value tells the polling loop the page was generated.
        /// </summary>
        private string outputFile = "";
        /// <summary>
        /// Report data shared by every generator; GenerateHTMLFiles sets it, together with the
        /// fields below, before any report runs.
        /// </summary>
        private ReportOutput reportOutput;
        private string templateFile;
        private string outputDirectory;
        /// <summary>
        /// Files copied next to the output report; may be null, and then nothing is copied.
        /// </summary>
        private List<string> accompanyingFiles;
        private WebBrowser browser;
        /// <summary>
        /// Set in the finally of HandleReportOutput, so it is signalled whether generation
        /// succeeded or failed.
        /// </summary>
        private ManualResetEvent htmlParseDone;
        /// <summary>
        /// RunReport blocks on this until browser_Initialized sets it, so navigation only starts on
        /// an initialised browser.
        /// </summary>
        private ManualResetEvent htmlLoadDone;
        /// <summary>
        /// When true, generators turn non-zero scores into links to task tables appended at the end
        /// of the page.
        /// </summary>
        private bool createTaskSheet;
        /// <summary>
        /// Project key of the current run, used to index each item's Score; it is null for
        /// comparison reports, which span all projects.
        /// </summary>
        private ExtractedTaskInformation key;
        /// <summary>
        /// Task lists keyed by a fresh GUID string, which doubles as the anchor name linked from a
        /// report cell; cleared before every generation.
        /// </summary>
        private Dictionary<string, List<TaskInformation>> sheetInformation = new Dictionary<string, List<TaskInformation>>();
        /// <summary>
        /// Heading text for each task sheet, under the same GUID key as sheetInformation.
        /// </summary>
        private Dictionary<string, string> sheetNames = new Dictionary<string, string>();

        public HTMLUserControl()
        {
            // Set before InitializeComponent so the error checks never meet a null string.
            LastError = "";
            InitializeComponent();
        }

        /// <summary>
        /// Returns one OutputDefinition per run, or none if an exception escapes before a run
        /// completes; afterwards LastError holds the message of any failure.
        /// </summary>
        public List<OutputDefinition> GenerateHTMLFiles(ReportOutput reportOutput,
                                                       string templateFile,
                                                       string outputDirectory,
                                                       List<string> accompanyingFiles,
                                                       bool createTaskSheet)
        {
            List<OutputDefinition> outputDefinitions = new List<OutputDefinition>();

            try
            {
                this.reportOutput = reportOutput;
                this.templateFile = templateFile;
                this.outputDirectory = outputDirectory;
                this.accompanyingFiles = accompanyingFiles;
                this.createTaskSheet = createTaskSheet;

                // Non-comparison reports produce a separate file per project key; comparison
                // reports make one file over all keys, with a null key.
                if (reportOutput.ReportTypeId != ReportTypeIds.ComparisonId)
                {
                    foreach (ExtractedTaskInformation key in reportOutput.ProjectKeys)
                    {
                        outputDefinitions.AddRange(RunReport(key));
                        // Stops at the first key that leaves LastError set, so keys after a
                        // failure get no output; LastError is never cleared here, so an error left
                        // from an earlier call also stops the loop after the first key.
                        if (string.IsNullOrEmpty(LastError) == false)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    /*
                     * comparison type runs a single report over all project keys
                     */
                    outputDefinitions.AddRange(RunReport(null));
                }
                
            }
            catch (Exception ex)
            {
                // Releases any waiter on the parse event so the failure does not leave it
                // unsignalled.
                this.htmlParseDone.Set();
                this.LastError = ex.Message;
            }

            return outputDefinitions;
        }

        /// <summary>
        /// Generates one report for the given key (null for comparison) and returns the single
        /// OutputDefinition describing the result, whether or not a file was written.
        /// </summary>
        private List<OutputDefinition> RunReport(ExtractedTaskInformation key)
        {
            List<OutputDefinition> outputDefinitions = new List<OutputDefinition>();
            this.key = key;
            this.outputFile = "";
            // Both events are recreated per run so a signal from the previous run cannot release
            // this one.
            this.htmlLoadDone = new ManualResetEvent(false);
            this.htmlParseDone = new ManualResetEvent(false);
            // A new browser per run; it is removed from the panel and disposed at the end of this
            // method.
            this.browser = new WebBrowser();
            // The window only hosts the browser for DOM work, so it is kept hidden.
            this.Visibility = System.Windows.Visibility.Hidden;

            // Handlers are attached before the browser joins the panel, so an Initialized event
            // raised while adding it reaches browser_Initialized.
            this.browser.LoadCompleted += browser_LoadCompleted;
            this.browser.Initialized += browser_Initialized;
            this.browser.Navigating += browser_Navigating;

            stackPanelBrowser.Children.Add(this.browser);
            // Blocks this thread until browser_Initialized sets htmlLoadDone.
            this.htmlLoadDone.WaitOne();

            // The template path must be absolute; a relative one throws UriFormatException, which
            // GenerateHTMLFiles catches into LastError.
            Uri url = new Uri(this.templateFile, UriKind.Absolute);
            this.browser.Navigate(url);

            bool taskOutputDisplayed = false;
            string inputName = "";

            // A per-key run is named after its file, e.g. "C:\plans\site.mpp" gives "site"; a null
            // key or one without a file name takes the combined display names of all project keys.
            if(key == null || string.IsNullOrEmpty(key.FileName))
            {
                inputName = RendererCommon.GetDisplayNames(reportOutput.ProjectKeys);
            }
            else
            {
                inputName = Path.GetFileNameWithoutExtension(key.FileName);
            }

            // Waits at most ten rounds of about one second for browser_LoadCompleted to finish the
            // report.
            for (int index = 0; index < 10; index++)
            {
                // Pumps pending window messages on this thread so the navigation can progress and
                // browser_LoadCompleted can run while this method is still waiting.
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(1000);

                // A non-empty outputFile means HandleReportOutput wrote the report during the
                // wait.
                if (string.IsNullOrEmpty(outputFile) == false)
                {
                    taskOutputDisplayed = true;

                    outputDefinitions.Add(new OutputDefinition
                    {
                        OutputFileName = this.outputFile,
                        HasOutputDisplay = false,
                        InputName = inputName,
                        HasOutputFile = true,
                        DisplayName = inputName
                    });

                    break;
                }
                else if(string.IsNullOrEmpty(LastError) == false)
                {
                    // On error the definition carries an empty file name; LastError holds the
                    // reason.
                    outputDefinitions.Add(new OutputDefinition
                    {
                        OutputFileName = "",
                        HasOutputDisplay = false,
                        InputName = inputName,
                        HasOutputFile = true,
                        DisplayName = inputName
                    });

                    taskOutputDisplayed = true;
                    break;
                }
            }

            // About ten seconds passed with neither a file nor an error, so the report is
            // generated directly from whatever document the browser holds now.
            if (taskOutputDisplayed == false)
            {
                // If this call fails, outputFile stays empty, so the definition below has an empty
                // file name.
                HandleReportOutput();

                outputDefinitions.Add(new OutputDefinition
                {
                    OutputFileName = this.outputFile,
                    HasOutputDisplay = false,
                    InputName = inputName,
                    HasOutputFile = true,
                    DisplayName = inputName
                });
            }

            // Detaches and disposes this run's browser; the next run creates its own.
            stackPanelBrowser.Children.Remove(this.browser);
            this.browser.Dispose();
            return outputDefinitions;
        }

        void browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            
        }

        /// <summary>
        /// Fires once the template document has loaded and performs the whole generation on the UI
        /// thread; RunReport's polling loop picks up the outputFile or LastError it leaves behind.
        /// </summary>
        void browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            HandleReportOutput();
        }

        /// <summary>
        /// Fills the loaded template and writes it to disk, setting outputFile on success and
        /// LastError on any failure; every exit releases htmlParseDone.
        /// </summary>
        private void HandleReportOutput()
        {
            try
            {
                var doc = browser.Document as HTMLDocument;
                // Report type IDs without an entry in ReportTypeIds.ReportType are rejected before
                // the document is touched.
                if (ReportTypeIds.ReportType.ContainsKey(reportOutput.ReportTypeId) == false)
                {
                    LastError = "Unsupported report type of ID: " + reportOutput.ReportTypeId;
                    return;
                }

                var reportType = ReportTypeIds.ReportType[reportOutput.ReportTypeId];
                // The generators fill these dictionaries while they build links, so they are
                // cleared to drop sheets from an earlier run.
                this.sheetInformation.Clear();
                this.sheetNames.Clear();
                bool generated = true;

                // Each generator rewrites the template cells first; GenerateTaskSheets then
                // appends one table for every sheet that generator registered, so its links
                // resolve within the same page.
                switch (reportType)
                {
                    case InternalReportType.Simple:
                        generated = this.GenerateSimpleReport(doc);
                        this.GenerateTaskSheets(doc);
                        break;
                    case InternalReportType.Matrix:
                        generated = this.GenerateMatrixReport(doc);
                        this.GenerateTaskSheets(doc);
                        break;
                    case InternalReportType.Comparison:
                        generated = this.GenerateComparisonReport(doc);
                        this.GenerateTaskSheets(doc);
                        break;
                }

                // the report's LastError tells why
                if (generated == false)
                {
                    return;
                }

                // Serialises the edited DOM; innerHTML of the root element holds the head and body
                // but not the html tag itself.
                string cleanDocument = CleanHTML(doc.documentElement.innerHTML);
                // outputFile is assigned here even when outputDirectory is empty, in which case
                // nothing is written below.
                outputFile = RendererCommon.GenerateUniqueFileName(templateFile,
                                                                  outputDirectory,
                                                                  reportOutput.ReportName,
                                                                  "");

                if (string.IsNullOrEmpty(outputDirectory) == false)
                {
                    File.WriteAllText(outputFile, cleanDocument);

                    // Each accompanying file is copied flat into the output directory under its
                    // own file name, overwriting any existing copy.
                    if (accompanyingFiles != null)
                    {
                        foreach (string fileName in accompanyingFiles)
                        {
                            string destinationFile = Path.Combine(outputDirectory, Path.GetFileName(fileName));
                            File.Copy(fileName, destinationFile , true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The stack trace is kept together with the message in LastError.
                LastError = ex.Message + Environment.NewLine + ex.StackTrace;
            }
            finally
            {
                // Signalled on every path, including the early return for an unsupported report
                // type.
                htmlParseDone.Set();
            }
        }

        private string CleanHTML(string document)
        {
            string changedDocument = document;

            int startFile = changedDocument.IndexOf("file://");

            while(startFile != -1)
            {
                // The search for "#" begins after the prefix start; if none follows, the loop
                // stops and that prefix and all later ones are left unchanged.
                int endFile = changedDocument.IndexOf("#", startFile + 1);

                if(endFile != -1)
                {
                    changedDocument = changedDocument.Remove(startFile, endFile - startFile);
                    // Searching again from the same index is safe because the text now begins at
                    // the kept "#" fragment.
                    startFile = changedDocument.IndexOf("file://", startFile);
                }
                else
                {
                    break;
                }
            }

            return changedDocument;
        }

        /// <summary>
        /// Appends one anchored task table per registered sheet to the end of the body, in the
        /// dictionary's enumeration order.
        /// </summary>
        private void GenerateTaskSheets(HTMLDocument doc)
        {
            if (this.sheetInformation != null && this.sheetInformation.Count > 0)
            {
                // Iterates the keys and looks up each list; the dictionary is not changed while
                // this runs.
                foreach (string anchorName in this.sheetInformation.Keys)
                {
                    var tasks = this.sheetInformation[anchorName];
                    this.GenerateTaskTable(doc, anchorName, tasks);
                }
            }
        }

        /// <summary>
        /// Adds a named anchor, an h2 heading and a table of the tasks to the end of the body, so
        /// links to "#" plus the anchor name jump to this table.
        /// </summary>
        private void GenerateTaskTable(HTMLDocument doc, string tableAnchorName, List<TaskInformation> tasks)
        {
            // Passes a full start tag to MSHTML createElement so the anchor's name attribute is
            // set when the element is created.
            var anchor = doc.createElement("<a name=\"" + tableAnchorName + "\">");
            var headlineItem = doc.createElement("<h2>");
            // Throws KeyNotFoundException if the anchor has no sheet name; the generators add both
            // entries together.
            headlineItem.innerText = this.sheetNames[tableAnchorName];

            var body = doc.body as HTMLBody;
            body.appendChild((IHTMLDOMNode)anchor);
            body.appendChild((IHTMLDOMNode)headlineItem);
            // Header and task rows go straight into the table element with no tbody added here.
            var table = doc.createElement("table") as HTMLTable;
            
            var header = doc.createElement("tr") as HTMLTableRow;
            header.className = "InfoHeader";
            header.appendChild((IHTMLDOMNode)GenerateHeaderCell(doc, "Unique ID"));
            header.appendChild((IHTMLDOMNode)GenerateHeaderCell(doc, "Name"));
            header.appendChild((IHTMLDOMNode)GenerateHeaderCell(doc, "Duration"));
            header.appendChild((IHTMLDOMNode)GenerateHeaderCell(doc, "Start Date"));
            header.appendChild((IHTMLDOMNode)GenerateHeaderCell(doc, "Finish Date"));
            header.appendChild((IHTMLDOMNode)GenerateHeaderCell(doc, "Predecessors"));
            header.appendChild((IHTMLDOMNode)GenerateHeaderCell(doc, "Resource Names"));
            table.appendChild((IHTMLDOMNode)header);

            int index = 0;

            foreach (var task in tasks)
            {
                var row = doc.createElement("tr") as HTMLTableRow;
                table.appendChild((IHTMLDOMNode)row);
                // The row class comes from index.Even(), with index starting at 0 for the first
                // task and rising by one per task.
                row.className = index.Even() ? "even" : "odd";

                string uniqueId = task.UniqueIdentifier;
                // Identifiers may carry a prefix before the first "|", which is dropped from the
                // display.
                int separatorIndex = task.UniqueIdentifier.IndexOf("|");
                if (separatorIndex != -1)
                {
                    // Keeps the text after the separator, e.g. "plan|42" (length 7, separator at
                    // 4) gives Substring(5, 2) = "42"; identifiers without "|" are shown as they
                    // are.
                    uniqueId = uniqueId.Substring(separatorIndex + 1, uniqueId.Length - separatorIndex - 1);
                }

                row.appendChild((IHTMLDOMNode)GenerateTaskCellItem(doc, uniqueId));

                row.appendChild((IHTMLDOMNode)GenerateTaskCellItem(doc, task.TaskName));
                row.appendChild((IHTMLDOMNode)GenerateTaskCellItem(doc, task.Duration.ToString()));
                row.appendChild((IHTMLDOMNode)GenerateTaskCellItem(doc, task.StartDate.ToShortDateString()));
                row.appendChild((IHTMLDOMNode)GenerateTaskCellItem(doc, task.FinishDate.ToShortDateString()));
                row.appendChild((IHTMLDOMNode)GenerateTaskCellItem(doc, task.Predecessors));
                row.appendChild((IHTMLDOMNode)GenerateTaskCellItem(doc, task.ResourceNames));
                index++;
            }

            // The table is attached only after all rows are built.
            body.appendChild((IHTMLDOMNode)table);
        }

        /// <summary>
        /// Returns a th element holding the given text; innerText sets it as plain text, not
        /// markup.
        /// </summary>
        private IHTMLElement GenerateHeaderCell(HTMLDocument doc, string name)
        {
            var cellHeader = doc.createElement("th");
            cellHeader.innerText = name;
            return cellHeader;
        }

        /// <summary>
        /// Returns a td element holding the given text as plain text.
        /// </summary>
        private HTMLTableCell GenerateTaskCellItem(HTMLDocument doc, string name)
        {
            var cell = doc.createElement("td") as HTMLTableCell;
            cell.innerText = name;
            return cell;
        }

        /*
         *  handle the scoring matrix
         */
        private bool GenerateMatrixReport(HTMLDocument doc)
        {
            // Fills a matrix template: a "{ScoringMatrix}" cell becomes a row-by-column table of
            // match counts, and any other braced cell is replaced by a single field for the
            // current key. Returns false with LastError set if an exception occurs.
            bool isSuccessful = true;
            HTMLBody body = doc.body as HTMLBody;
            IHTMLElementCollection rows = body.getElementsByTagName("tr");

            try
            {
                HTMLTable matrix = null;
                // Trimming braces and spaces, then lowercasing, turns "{ ScoringMatrix }" into
                // "scoringmatrix".
                char[] trimChars = new char[] { '{', '}', ' ' };

                foreach (IHTMLElement element in rows)
                {
                    if (element is HTMLTableRow == false)
                    {
                        continue;
                    }

                    HTMLTableRow row = element as HTMLTableRow;
                    if (row == null || row.cells == null || row.cells.length == 0)
                    {
                        continue;
                    }

                    foreach (IHTMLElement cell in row.cells)
                    {
                        if (cell is HTMLTableCell == false)
                        {
                            continue;
                        }

                        HTMLTableCell tableCell = cell as HTMLTableCell;

                        // Only cells whose trimmed text starts with "{" and ends with "}" are
                        // template tags; other cells are left untouched.
                        if (string.IsNullOrEmpty(tableCell.innerText) == true ||
                            tableCell.innerText.Trim().StartsWith("{") == false ||
                            tableCell.innerText.Trim().EndsWith("}") == false)
                        {
                            continue;
                        }

                        string innerValue = tableCell.innerText.Trim(trimChars).ToLower();
                        if (innerValue == "scoringmatrix")
                        {
                            // The tag text is cleared and a nested table is built inside the same
                            // cell.
                            tableCell.innerText = "";
                            var htmlMatrix = doc.createElement("table");
                            tableCell.appendChild((IHTMLDOMNode)htmlMatrix);
                            matrix = htmlMatrix as HTMLTable;

                            // create the lables on top
                            var topRow = doc.createElement("tr");
                            var topHeader = topRow as HTMLTableRow;
                            var firstCell = doc.createElement("td");
                            topHeader.appendChild((IHTMLDOMNode)firstCell);

                            // Items with a positive ColumnNumber form the columns, and items with
                            // a positive RowNumber form the rows, each sorted by that number; an
                            // item can appear on both axes, and items with neither are left out.
                            var orderedColumns = reportOutput.OutputItems.Where(p => p.ColumnNumber > 0).OrderBy(p => p.ColumnNumber).ToList();
                            var orderedRows = reportOutput.OutputItems.Where(p => p.RowNumber > 0).OrderBy(p => p.RowNumber).ToList();

                            // The top row holds an empty corner cell followed by one header cell
                            // per column item, filled with its criteria name.
                            foreach (var columnOutputItem in orderedColumns)
                            {
                                var columnHeaderCell = doc.createElement("td") as IHTMLDOMNode;
                                topHeader.appendChild(columnHeaderCell);
                                HTMLTableCell columnHeaderTableCell = columnHeaderCell as HTMLTableCell;

                                columnHeaderTableCell.innerHTML = columnOutputItem.Criteria.Name;
                            }

                            matrix.appendChild((IHTMLDOMNode)topRow);

                            // Each matrix row starts with the row item's criteria name, followed
                            // by one count cell per column.
                            foreach (var rowOutputItem in orderedRows)
                            {
                                var matrixRow = doc.createElement("tr") as IHTMLDOMNode;
                                var matrixRowHeader = doc.createElement("td") as IHTMLDOMNode;
                                matrixRow.appendChild(matrixRowHeader);
                                HTMLTableCell matrixRowHeaderCell = matrixRowHeader as HTMLTableCell;
                                matrixRowHeaderCell.innerHTML = rowOutputItem.Criteria.Name;

                                foreach (var columnOutputItem in orderedColumns)
                                {
                                    var matrixCellItem = doc.createElement("td") as IHTMLDOMNode;
                                    matrixRow.appendChild(matrixCellItem);
                                    HTMLTableCell matrixCell = matrixCellItem as HTMLTableCell;

                                    // Each count is the number of the row item's matched IDs that
                                    // also appear in the column item's matched IDs for this key,
                                    // e.g. row {1,2,3} and column {2,3,5} give "2".
                                    var matchedRowIds = rowOutputItem.Score[this.key].MatchedIds;
                                    var matchingIds = (from v in matchedRowIds
                                                        where columnOutputItem.Score[this.key].MatchedIds.Contains(v) == true
                                                        select v).ToList();

                                    /*
                                     * task sheets are a bit complicated because we do a cross product matrix in here
                                     * we are removing the "empty" values (no matches) from the comparison below and 
                                     * create a new ordered list based on as we just did with the matchingIds.
                                     * 
                                     * if this ends up empty, then we remove the task link
                                     */
                                    if (this.createTaskSheet == true && columnOutputItem.Score[this.key].Raw > 0f)
                                    {
                                        // Pairs row and column matched tasks by UniqueIdentifier,
                                        // keeping the row's task object for each pair.
                                        var tasks = (from t in rowOutputItem.Score[this.key].MatchedTasks
                                                     join o in columnOutputItem.Score[this.key].MatchedTasks on t.UniqueIdentifier equals o.UniqueIdentifier
                                                     select t).ToList();

                                        // A sheet is only registered when the join finds tasks;
                                        // otherwise the count is shown without a link.
                                        if (tasks.Count > 0)
                                        {
                                            string id = System.Guid.NewGuid().ToString();
                                            this.sheetInformation.Add(id, tasks);
                                            this.sheetNames.Add(id, rowOutputItem.Criteria.Name);
                                            // The GUID both names the sheet and forms the link
                                            // target, and the sheet takes its heading from the row
                                            // criteria.
                                            matrixCell.innerHTML = "<a href=\"#" + id + "\">" + matchingIds.Count.ToString() + "</a>";
                                        }
                                        else
                                        {
                                            // No shared tasks were found, so the count stays plain
                                            // text.
                                            matrixCell.innerHTML = matchingIds.Count.ToString();
                                        }
                                    }
                                    else
                                    {
                                        matrixCell.innerHTML = matchingIds.Count.ToString();
                                    }
                                }

                                matrix.appendChild(matrixRow);
                            }
                        }
                        else
                        {
                            // Any other braced tag is replaced by the single-field text for the
                            // current key, with the lowercased tag name passed in.
                            tableCell.innerText = RendererCommon.GetSingleFieldText(innerValue, InternalReportType.Matrix, reportOutput, this.key);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops processing of the rest of the template; HandleReportOutput
                // then returns without writing a file.
                this.LastError = ex.Message + Environment.NewLine + ex.StackTrace;
                isSuccessful = false;
            }

            return isSuccessful;
        }

        /*
         *  handle the Comparison report
         */
        private bool GenerateComparisonReport(HTMLDocument doc)
        {
            // Fills a comparison template: a "{ScoringMatrix}" cell becomes a criteria-by-project
            // table of raw scores, and other braced cells get single-field text with a null key.
            // Returns false with LastError set on any exception.
            bool isSuccessful = true;
            HTMLBody body = doc.body as HTMLBody;
            IHTMLElementCollection rows = body.getElementsByTagName("tr");

            // Braces and spaces are trimmed before tags are compared, as in the matrix report.
            char[] trimChars = new char[] { '{', '}', ' ' };
            HTMLTable htmlMatrix = null;

            try
            {
                foreach (IHTMLElement element in rows)
                {
                    if (element is HTMLTableRow == false)
                    {
                        continue;
                    }

                    HTMLTableRow row = element as HTMLTableRow;
                    if (row == null || row.cells == null || row.cells.length == 0)
                    {
                        continue;
                    }

                    foreach (IHTMLElement cell in row.cells)
                    {
                        if (cell is HTMLTableCell == false)
                        {
                            continue;
                        }

                        HTMLTableCell tableCell = cell as HTMLTableCell;

                        if (string.IsNullOrEmpty(tableCell.innerText) == true ||
                            tableCell.innerText.Trim().StartsWith("{") == false ||
                            tableCell.innerText.Trim().EndsWith("}") == false)
                        {
                            continue;
                        }

                        // Lowercased so the tag comparison ignores case.
                        string cellValue = tableCell.innerText.Trim(trimChars).ToLower();

                        // Only the exact tag "scoringmatrix" builds the table; every other tag
                        // takes the single-field path below.
                        if (cellValue == "scoringmatrix")
                        {
                            tableCell.innerText = "";
                            var newChildTable = doc.createElement("table");
                            tableCell.appendChild(newChildTable as IHTMLDOMNode);
                            htmlMatrix = newChildTable as HTMLTable;

                            IHTMLElement topRow = doc.createElement("tr");
                            HTMLTableRow topHeader = topRow as HTMLTableRow;
                            IHTMLElement firstCell = doc.createElement("td");
                            topHeader.appendChild((IHTMLDOMNode)firstCell);

                            // make the columns
                            List<ExtractedTaskInformation> orderedKeys = new List<ExtractedTaskInformation>();
                            // The project columns and their order come from the first output
                            // item's FullScoresByProject keys; an empty OutputItems list throws
                            // here, and the catch turns that into LastError and a false result.
                            foreach (var pKey in reportOutput.OutputItems[0].FullScoresByProject.Keys)
                            {
                                orderedKeys.Add(pKey);
                            }

                            // Each column heading is the file name of that project key, without
                            // its directory.
                            foreach (var pKey in orderedKeys)
                            {
                                var columnHeaderCell = doc.createElement("td") as IHTMLDOMNode;
                                topHeader.appendChild(columnHeaderCell);
                                HTMLTableCell columnHeaderTableCell = columnHeaderCell as HTMLTableCell;
                                // Path.GetFileName keeps the extension, e.g. "C:\plans\site.mpp"
                                // shows as "site.mpp".
                                columnHeaderTableCell.innerHTML = Path.GetFileName(pKey.FileName);
                            }

                            htmlMatrix.appendChild(topRow as IHTMLDOMNode);

                            //make the rows
                            foreach (var outputItem in reportOutput.OutputItems)
                            {
                                var matrixRow = doc.createElement("tr") as IHTMLDOMNode;
                                var matrixRowHeader = doc.createElement("td") as IHTMLDOMNode;
                                matrixRow.appendChild(matrixRowHeader);
                                HTMLTableCell matrixRowHeaderCell = matrixRowHeader as HTMLTableCell;
                                matrixRowHeaderCell.innerHTML = outputItem.Criteria.Name;

                                foreach (var pKey in orderedKeys)
                                {
                                    // Looks up each project in the current item's scores; an item
                                    // that lacks a project from the first item's keys throws
                                    // KeyNotFoundException, which the catch turns into LastError.
                                    List<Score> scores = outputItem.FullScoresByProject[pKey];
                                    foreach (Score score in scores)
                                    {
                                        // skip any scores that don't belong
                                        if (score.CriteriaId != outputItem.Criteria.FilterId)
                                        {
                                            continue;
                                        }

                                        // One cell is added per score whose CriteriaId equals the
                                        // item's FilterId, so a project with no matching score
                                        // adds no cell and one with several adds several.
                                        var matrixCellItem = doc.createElement("td") as IHTMLDOMNode;
                                        matrixRow.appendChild(matrixCellItem);
                                        HTMLTableCell matrixCell = matrixCellItem as HTMLTableCell;

                                        // A positive raw score with task sheets enabled registers
                                        // that score's matched tasks under a new GUID.
                                        if (this.createTaskSheet == true && score.Raw > 0f)
                                        {
                                            string id = System.Guid.NewGuid().ToString();
                                            sheetInformation.Add(id, score.MatchedTasks);
                                            this.sheetNames.Add(id, outputItem.Criteria.Name);
                                            // Raw is shown with one decimal place, e.g. 4.27
                                            // appears as "4.3".
                                            matrixCell.innerHTML = "<a href=\"#" + id + "\">" + score.Raw.ToString("f1") + "</a>";
                                        }
                                        else
                                        {
                                            // Zero or negative scores, or runs without task
                                            // sheets, show the number without a link.
                                            matrixCell.innerHTML = score.Raw.ToString("f1");
                                        }
                                    }

                                    htmlMatrix.appendChild(matrixRow);
                                }
                            }
                        }
                        else
                        {
                            // cellValue is already lowercase; the null key is used because this
                            // report spans all projects.
                            tableCell.innerText = RendererCommon.GetSingleFieldText(cellValue.ToLower(),
                                                                                   InternalReportType.Comparison,
                                                                                   reportOutput,
                                                                                   null);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // The first exception ends the scan, and the cells after it keep their template
                // text.
                this.LastError = ex.Message + Environment.NewLine + ex.StackTrace;
                isSuccessful = false;
            }

            return isSuccessful;
        }

        /*
         *  handle the 'simple' report
         */
        private bool GenerateSimpleReport(HTMLDocument doc)
        {
            // Fills a simple template. "{Item:attr}" cells take one attribute of a named output
            // item. The first keyword cell such as "{name}" turns its row into a repeating row
            // with one copy per output item, and other braced cells take single-field text.
            // Returns false with LastError set on failure.
            HTMLBody body = doc.body as HTMLBody;
            IHTMLElementCollection rows = body.getElementsByTagName("tr");

            /*
             * 
             * this keeps track of all the tags we need for data
             * 
             * insideData = state to repeat the last row (matching #)
             * foundTag = at least one tag found (we need this for the logic in insideData)
             * 
             * character to trim from innerText
             * 
             * dictionary of known filter items
             */
            char[] trimChars = new char[] { '{', '}', ' ' };
            bool insideData = false;
            bool foundTag = false;
            bool isSuccessful = true;
            // Built before the try, so duplicate criteria names throw ArgumentException here;
            // HandleReportOutput catches it and records it in LastError.
            var nameDictionary = this.reportOutput.OutputItems.ToDictionary(p => p.Criteria.Name, p => p);

            /*
             * loop thru all the rows
             */
            try
            {
                // Rows are scanned in document order, and each braced cell is handled by the first
                // case that fits: colon tag, the first keyword, then the single-field fallback.
                foreach (IHTMLElement element in rows)
                {
                    if (element is HTMLTableRow == false)
                    {
                        continue;
                    }

                    HTMLTableRow row = element as HTMLTableRow;
                    if (row == null || row.cells == null || row.cells.length == 0)
                    {
                        continue;
                    }

                    /*
                     * loop thru all the cells in the row
                     */
                    foreach (IHTMLElement cell in row.cells)
                    {
                        if (cell is HTMLTableCell == false)
                        {
                            continue;
                        }

                        HTMLTableCell tableCell = cell as HTMLTableCell;

                        // Cells whose trimmed text is not wrapped in braces are left unchanged.
                        if (string.IsNullOrEmpty(tableCell.innerText) == true ||
                            tableCell.innerText.Trim().StartsWith("{") == false ||
                            tableCell.innerText.Trim().EndsWith("}") == false)
                        {
                            continue;
                        }

                        /*
                         *
                         * handles the filter tags in brackets and a : which will have the filter name before : and the attirbute tag after
                         */
                        int index = tableCell.innerText.IndexOf(":");

                        // A colon selects the item-specific form, which is handled before the
                        // keyword check and never starts a repeating row.
                        if (index > -1)
                        {
                            // For "{Cost:Score}" the colon is at 5, so Substring(0, 5) = "{Cost"
                            // trims to "Cost".
                            string reportOutputItemName = tableCell.innerText.Substring(0, index).Trim(trimChars);
                            // The same example gives Substring(6, 6) = "Score}", which trims to
                            // "Score" and is lowercased to "score" below.
                            string reportOutputAttributes = tableCell.innerText.Substring(index + 1, tableCell.innerText.Length - index - 1).Trim(trimChars);

                            /*
                             * lookup the filter name in our dictionary and set the inner text accordingly
                             */
                            ReportOutputItem item = nameDictionary[reportOutputItemName];
                            // A name with no matching criteria throws KeyNotFoundException, which
                            // the catch turns into LastError.
                            tableCell.innerText = RendererCommon.GetFieldText(reportOutputAttributes.ToLower(),
                                                                              InternalReportType.Simple,
                                                                              item,
                                                                              this.key);
                            continue;
                        }

                        /*
                         * handles the key words of 'name,' 'description' and 'count' without the :
                         */
                        string cellFieldName = tableCell.innerText.Trim(trimChars).ToLower();
                        // Seven keywords mark a repeating data row; any other tag without a colon
                        // takes the single-field fallback.
                        switch (cellFieldName)
                        {
                            case "name":
                            case "description":
                            case "count":
                            case "threshold1":
                            case "threshold2":
                            case "gradetype":
                            case "score":
                                // foundTag is never reset, so it stays true for the rest of the
                                // scan.
                                foundTag = true; // a key word field is found
                                break;
                        }

                        /*
                         * only create "new" rows if we have a tag that is NOT filter specific
                         *    example (!foo:name) != (name)
                         */
                        if (foundTag == true && insideData == false)
                        {
                            // Only the first keyword cell in the document builds the repeated
                            // rows; later keyword cells fall through to the single-field fallback.
                            insideData = true;

                            /*
                             * create a collection of cells from the template
                             * we loop thru these to fill in the proper values
                             */
                            List<string> orderedCellNames = new List<string>();
                            // The cell layout is read from every td in the template row, including
                            // cells without braces, each trimmed and lowercased; this is taken
                            // before any cell is overwritten.
                            var templateRowCells = row.getElementsByTagName("td");
                            foreach (IHTMLElement ieCell in templateRowCells)
                            {
                                if (ieCell is HTMLTableCell == true)
                                {
                                    HTMLTableCell htmlCell = ieCell as HTMLTableCell;
                                    orderedCellNames.Add(htmlCell.innerText.Trim(trimChars).ToLower());
                                }
                            }

                            /*
                             * make copies of the the row tag and all cell data in the row
                             */
                            bool handledCopyRow = true;
                            // The first output item reuses the template row's own cells, and each
                            // later item gets a new row with one empty cell per template cell.
                            IHTMLElementCollection collection = null;
                            foreach (ReportOutputItem outputItem in this.reportOutput.OutputItems)
                            {
                                //we already have cells, so skip the copy
                                if (handledCopyRow == true)
                                {
                                    // Flips the flag so only the first output item writes into the
                                    // template row.
                                    handledCopyRow = false;
                                    collection = row.getElementsByTagName("td");
                                }
                                else
                                {
                                    // A new row gets exactly as many cells as orderedCellNames, so
                                    // cellIndex stays in range.
                                    var newRow = doc.createElement("tr") as IHTMLDOMNode;

                                    // now copy it to the table
                                    foreach (string cellName in orderedCellNames)
                                    {
                                        var newCell = doc.createElement("td") as IHTMLDOMNode;
                                        newRow.appendChild(newCell);
                                    }

                                    // New rows are appended to the end of the template row's table
                                    // section, after any rows already in it, and are not attached
                                    // when the parent is not a section.
                                    if (element.parentElement is HTMLTableSection)
                                    {
                                        HTMLTableSection section = element.parentElement as HTMLTableSection;
                                        section.appendChild(newRow as IHTMLDOMNode);
                                    }

                                    // The cells of the new row are then filled by the same loop as
                                    // the template row.
                                    collection = (newRow as HTMLTableRow).getElementsByTagName("td");
                                }

                                // cellIndex ties each cell to the template name at the same
                                // position, e.g. a template "{name} | {count}" fills cell 0 with
                                // name and cell 1 with count.
                                int cellIndex = 0;
                                foreach (IHTMLElement ieCell in collection)
                                {
                                    if (ieCell is HTMLTableCell == false)
                                    {
                                        continue;
                                    }

                                    HTMLTableCell htmlCell = ieCell as HTMLTableCell;
                                    // Throws if the item has no score for the current key; the
                                    // catch then records the error.
                                    Score currentScore = outputItem.Score[this.key];

                                    // Only the name column becomes a task-sheet link, and only for
                                    // a positive raw score with task sheets enabled.
                                    if (orderedCellNames[cellIndex].ToLower() == "name" && this.createTaskSheet == true && currentScore.Raw > 0f)
                                    {
                                        // The GUID is the anchor that GenerateTaskTable writes,
                                        // and the sheet takes the item's criteria name as its
                                        // heading.
                                        string id = System.Guid.NewGuid().ToString();
                                        sheetInformation.Add(id, currentScore.MatchedTasks);
                                        this.sheetNames.Add(id, outputItem.Criteria.Name);
                                        ieCell.innerHTML = "<a href=\"#" + id + "\">" + RendererCommon.GetFieldText(orderedCellNames[cellIndex],
                                                                                                                    InternalReportType.Simple,
                                                                                                                    outputItem,
                                                                                                                    this.key) + "</a>";
                                    }
                                    else
                                    {
                                        // All other columns, and names without a link, are set as
                                        // plain text via GetFieldText.
                                        htmlCell.innerText = RendererCommon.GetFieldText(orderedCellNames[cellIndex],
                                                                                           InternalReportType.Simple,
                                                                                           outputItem,
                                                                                           this.key);
                                    }

                                    cellIndex++;
                                }
                            }

                            continue;
                        }

                        // index is -1 on this path, since colon tags continued above, so
                        // Substring(0, Length) keeps the whole lowercased tag.
                        string tag = cellFieldName.Substring(index + 1, cellFieldName.Length - index - 1).Trim(trimChars);
                        tableCell.innerText = RendererCommon.GetSingleFieldText(tag.ToLower(),
                                                                               InternalReportType.Simple,
                                                                               null,
                                                                               this.key);
                    }
                }
            }
            catch(Exception ex)
            {
                // Records the error and releases the parse event; the remaining template cells
                // keep their tags.
                LastError = ex.Message + Environment.NewLine + ex.StackTrace;
                htmlParseDone.Set();
                isSuccessful = false;
            }

            return isSuccessful;
        }

        /// <summary>
        /// Releases RunReport, which is waiting on htmlLoadDone before it navigates.
        /// </summary>
        void browser_Initialized(object sender, EventArgs e)
        {
            htmlLoadDone.Set();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
