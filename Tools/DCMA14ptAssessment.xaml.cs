/*
 * A window that runs a fourteen-point schedule assessment on a Microsoft Project file and shows
 * the findings as an HTML report in an embedded web browser. The user picks a file from a history
 * list, chooses how level-of-effort tasks are identified and which detail planning period applies,
 * then presses Analyze. The click handler opens the file, packs those choices into a DCMASettings
 * object and starts a BackgroundWorkerEx, whose DoWork builds a DCMATool and stores it in the
 * shared dcmaTool field. On completion, DisplayResults reads that tool's counts, scores and task
 * dictionaries, writes an HTML file to the app data folder and points the browser at it. "Filter
 * in Project" links in the page are caught by the Navigating handler, which maps a short code to
 * one of the tool's task dictionaries and passes the matching tasks to the first task provider for
 * filtering; the file history is loaded from user settings on load and saved back on close.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.Windows.Navigation;
using System.IO;
using ActiproSoftware.Windows.Controls.Calendar;
using ActiproSoftware.Windows.Controls.Navigation;

using MSProject = Microsoft.Office.Interop.MSProject;

using SPA.Tools.dcma;
using pculib;
using SPAInternal;
using SPACommon;
using SPATasks;
using SPA.Tools.Controls;
using SPACommon.Metrics;
using Microsoft.Win32;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Cursors = System.Windows.Input.Cursors;


namespace SPA.Tools
{
    public partial class DCMA14ptAssessment : Window
    {
        /// <summary>
        /// Created in Window_Loaded, not at construction, so the help handler can log only once the
        /// window has loaded; it writes to 14pt.log in the app data folder.
        /// </summary>
        private SPLog log;
        /// <summary>
        /// Instance helper, needed because GetFilterList is called on an instance while the other
        /// ProjectUtils calls here are static.
        /// </summary>
        private ProjectUtils projectUtils = new ProjectUtils();
        /// <summary>
        /// Holds the results of the most recent analysis. It is assigned on the worker thread in
        /// backgroundWorker_DoWork and read on the UI thread by DisplayResults and by the link
        /// handler in WebBrowserResults_Navigating, so report links act on whatever run last
        /// finished.
        /// </summary>
        private DCMATool dcmaTool;

        private string appDataFolder;
        private string appName;
        /// <summary>
        /// The Project application used to open files and to read the active project's name and
        /// path; when the second constructor is used it stays null until Window_Loaded launches
        /// Project.
        /// </summary>
        private MSProject._MSProject app;
        /// <summary>
        /// A fresh worker is created for each analysis, so event handlers attached in
        /// buttonAnalyze_Click never pile up on one instance across runs.
        /// </summary>
        private BackgroundWorkerEx backgroundWorker;
        /// <summary>
        /// Set when the user asks to cancel and reset at the start of each analysis; it blocks
        /// repeated stop requests and stops progress updates from moving the bar once cancellation
        /// has begun.
        /// </summary>
        private bool cancelling;

        /// <summary>
        /// Takes an already running Project application. Owner is set to the application's main
        /// window so this dialog stays in front of it.
        /// </summary>
        public DCMA14ptAssessment(MSProject._MSProject app, string appDataFolder, string appName)
        {
            this.app = app;
            this.appDataFolder = appDataFolder;
            this.appName = appName;

            this.Owner = System.Windows.Application.Current.MainWindow;
            InitializeComponent();
        }

        /// <summary>
        /// Variant without a Project instance; Window_Loaded sees the null app and launches Project
        /// through PCUtil.
        /// </summary>
        public DCMA14ptAssessment(string appDataFolder, string appName)
        {
            this.app = null;
            this.appDataFolder = appDataFolder;
            this.appName = appName;

            this.Owner = System.Windows.Application.Current.MainWindow;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Verbose logging goes to 14pt.log under the app data folder supplied to the
            // constructor.
            log = new SPLog(appDataFolder, "14pt.log", LogType.Verbose);

            // Without an application from the constructor, a Project instance is started here, so
            // later code can use app freely.
            if (app == null)
            {
                pculib.PCUtil util = new pculib.PCUtil();
                app = util.LaunchProject();
            }

            // Print and copy act on the generated page through its script functions, so they stay
            // off until DisplayResults has written and loaded a report.
            buttonPrint.IsEnabled = false;
            buttonCopyToClipboard.IsEnabled = false;

            // Setup available fields for Level of Effort identification
            comboBoxLOEFlagField.ItemsSource = ProjectUtils.GetUserDefinableFlagFields();
            // The LOE combo boxes are filled with Project's user-definable flag and text field
            // names and the project's filter list; buttonAnalyze_Click later reads the selected
            // item of whichever box matches the checked radio button.
            comboBoxLOETextFieldName.ItemsSource = ProjectUtils.GetUserDefinableStringFields();
            comboBoxLOEFilterName.ItemsSource = projectUtils.GetFilterList();
            // Default mode is that LOE tasks are not identified. UpdateControls runs from the
            // radio buttons' click handlers below, not from this line.
            radioButtonLOENotIdentified.IsChecked = true;

            // On first use the stored history can be null; creating an empty collection keeps the
            // copy below and the Clear in Window_Closing from dereferencing null.
            if (Tools.Properties.Settings.Default.DCMAMRU == null)
            {
                Tools.Properties.Settings.Default.DCMAMRU = new StringCollection();
            }
            // The history control gets its own observable copy of the stored strings; the user's
            // edits to it are written back to settings only in Window_Closing.
            fileHistoryControl.FileNameHistory = new ObservableCollection<string>(
                SPAInternal.CollectionExtensions.ToObservableCollection<string>(
                    SPAInternal.CollectionExtensions.ToList<string>(Tools.Properties.Settings.Default.DCMAMRU)));

            // Preselects the file of the project already open in Project, so the user can analyze
            // it directly; when its name is exactly "Project1", nothing is preselected.
            if (app.ActiveProject != null)
            {
                if (app.ActiveProject.Name != "Project1")
                {
                    fileHistoryControl.SelectedFile = app.ActiveProject.FullName;
                }
            }
            this.Activate();
        }

        /// <summary>
        /// Enables only the combo box that belongs to the checked LOE radio button and disables the
        /// other two. The checks are independent, so if no button is checked the current enabled
        /// states are left as they are.
        /// </summary>
        private void UpdateControls()
        {                                                
            if (radioButtonLOENotIdentified.IsChecked == true)
            {
                comboBoxLOEFlagField.IsEnabled = false;
                comboBoxLOETextFieldName.IsEnabled = false;
                comboBoxLOEFilterName.IsEnabled = false;
            }
            if (radioButtonLOECustomFlag.IsChecked == true)
            {
                comboBoxLOEFlagField.IsEnabled = true;
                comboBoxLOETextFieldName.IsEnabled = false;
                comboBoxLOEFilterName.IsEnabled = false;
            }
            if (radioButtonLOECustomTextField.IsChecked == true)
            {
                comboBoxLOEFlagField.IsEnabled = false;
                comboBoxLOETextFieldName.IsEnabled = true;
                comboBoxLOEFilterName.IsEnabled = false;
            }
            if (radioButtonLOEFilter.IsChecked == true)
            {
                comboBoxLOEFlagField.IsEnabled = false;
                comboBoxLOETextFieldName.IsEnabled = false;
                comboBoxLOEFilterName.IsEnabled = true;
            }
        }

        private void buttonAnalyze_Click(object sender, RoutedEventArgs e)
        {
            // TryOpenFile reports success with an empty or null string and failure with an error
            // text, which is shown to the user before the analysis is abandoned.
            string result = ProjectUtils.TryOpenFile(app, fileHistoryControl.SelectedFile, false);
            if (!String.IsNullOrEmpty(result))
            {
                MessageBox.Show("Unable to open file: " + fileHistoryControl.SelectedFile + ". " + result);
                return;
            }

            // Clears any cancel state left from the previous run, so progress updates from the new
            // worker are shown again.
            cancelling = false;
            animatedProgressBar1.IsEnabled = true;
            animatedProgressBar1.Value = 0;

            try
            {
                // The wait cursor covers only the setup below; the finally block restores the
                // arrow as soon as RunWorkerAsync returns, while the analysis itself keeps running
                // in the background.
                this.Cursor = Cursors.Wait;
            
                // change the button role to cancel
                buttonAnalyze.Click -= new RoutedEventHandler(buttonAnalyze_Click);
                buttonAnalyze.Click += new RoutedEventHandler(buttonAnalyzeCancel_Click);
                buttonAnalyze.Content = "Cancel";

                MappingRelationship relMapping = GetRelationshipMapping();

                // The text value is taken in every mode; only the field name and filter name below
                // depend on the checked option.
                string loeFieldValue = textBoxLOETextFieldValue.Text;
                string loeFieldName = "";
                string loeFilterName = "";

                // The filter name is passed whenever a filter is selected, even in a non-filter
                // mode; LOEMappingRelationship tells the tool which of the values applies.
                if (comboBoxLOEFilterName.SelectedItem != null)
                {
                    loeFilterName = comboBoxLOEFilterName.SelectedItem.ToString();
                }
                
                // The text-field and flag options are radio buttons, so at most one of these two
                // assignments runs. The Checked handlers at the end of the file select the first
                // list entry when none is selected, which gives SelectedItem a value here.
                if (radioButtonLOECustomTextField.IsChecked == true)
                {
                    loeFieldName = comboBoxLOETextFieldName.SelectedItem.ToString();
                }
                if (radioButtonLOECustomFlag.IsChecked == true)
                {
                    loeFieldName = comboBoxLOEFlagField.SelectedItem.ToString();
                }

                // Defaults mean no planning period and an open-ended end date; DateTime.MaxValue
                // stands for no upper limit.
                DetailPlanningPeriod planningPeriod = DetailPlanningPeriod.NoPlanningPeriod;
                DateTime periodEndDate = DateTime.MaxValue;

                if (radioButtonDDP.IsChecked == true)
                {
                    planningPeriod = DetailPlanningPeriod.SixMonthsFromStatus;
                }

                // With a custom range the end date comes from the picker and falls back to
                // DateTime.MaxValue when the picker is empty. Because this check comes last, it
                // wins if both options were somehow checked.
                if (radioButtonDateRange.IsChecked == true)
                {
                    planningPeriod = DetailPlanningPeriod.CustomDateRange;
                    periodEndDate = dateTimePickerDPPTo.Value ?? System.DateTime.MaxValue;
                }

                // Progress reporting and cancellation are both enabled, because the progress bar
                // and the Cancel role of the Analyze button depend on them.
                backgroundWorker = new BackgroundWorkerEx();
                backgroundWorker.WorkerReportsProgress = true;
                backgroundWorker.WorkerSupportsCancellation = true;

                backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
                backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
                backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);

                // All user choices travel to the worker as one settings object read through
                // e.Argument in backgroundWorker_DoWork, so the worker thread never touches the
                // window's controls.
                backgroundWorker.RunWorkerAsync(new DCMASettings()
                {
                    ProjectFileName = fileHistoryControl.SelectedFile,
                    ApplicationFolder = appDataFolder,
                    LOEMappingRelationship = relMapping,
                    LOEFieldName = loeFieldName,
                    LOEFieldValue = loeFieldValue,
                    LOEFilterName = loeFilterName,
                    PlanningPeriod = planningPeriod,
                    DetailPeriodEndDate = periodEndDate
                });                
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Maps the checked LOE radio button to a MappingRelationship. Later checks override
        /// earlier ones, and NotIdentified is returned when nothing is checked; for example, with
        /// the text-field button checked the result is TextField.
        /// </summary>
        private MappingRelationship GetRelationshipMapping()
        {
            MappingRelationship relMapping = MappingRelationship.NotIdentified;

            if (radioButtonLOENotIdentified.IsChecked == true)
            {
                relMapping = MappingRelationship.NotIdentified;
            }
            if (radioButtonLOEFilter.IsChecked == true)
            {
                relMapping = MappingRelationship.Filter;
            }
            if (radioButtonLOECustomFlag.IsChecked == true)
            {
                relMapping = MappingRelationship.FlagField;
            }
            if (radioButtonLOECustomTextField.IsChecked == true)
            {
                relMapping = MappingRelationship.TextField;
            }

            return relMapping;
        }


        private void buttonAnalyzeCancel_Click(object sender, RoutedEventArgs e)
        {
            // The worker can already have finished between the click and this handler, in which
            // case there is nothing to stop.
            if (backgroundWorker.IsBusy == true)
            {
                // Setting cancelling before StopImmediately makes repeated clicks, and any
                // progress events still queued, see that a stop is already under way.
                if (backgroundWorker.CancellationPending == false && cancelling == false) // in case they press many times
                {
                    cancelling = true;
                    backgroundWorker.StopImmediately();
                }
            }
        }

        /// <summary>
        /// Moves the progress bar only while a run is live and not being cancelled. Zero or
        /// negative percentages are ignored, so a report of 0 does not reset a bar that has already
        /// advanced.
        /// </summary>
        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (backgroundWorker.CancellationPending == false && cancelling == false)
            {
                if (backgroundWorker.IsBusy == true)
                {
                    if (e.ProgressPercentage > 0)
                    {
                        animatedProgressBar1.Value = e.ProgressPercentage;
                    }
                }
            }
        }

        private void backgroundWorker_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            // Exactly one of three outcomes is handled: error, normal finish or cancellation.
            // Error must be tested before Result is read, because
            // RunWorkerCompletedEventArgs.Result throws when the work failed or was cancelled.
            try
            {
                this.Cursor = Cursors.Wait;

                // check if the analysis failed or was cancelled
                if (e.Error != null)
                {
                    // On failure the message is shown and the browser is blanked by navigating to
                    // a null Uri, which WebBrowserResults_Navigating lets through.
                    MessageBox.Show("Unable to complete the 14 Point Assessment: " + e.Error.Message);
                    WebBrowserResults.Navigate((Uri)null);
                }
                else if (e.Cancelled == false)
                {
                    // The worker's result is treated as whether there is any data to report;
                    // Convert.ToBoolean turns a null result into false, which still gives a report
                    // with details and messages but no metric sections.
                    bool haveData = Convert.ToBoolean(e.Result);
                    DisplayResults(haveData);
                }
                else
                { 
                    // clear the webform
                    WebBrowserResults.Navigate((Uri)null);
                }
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }

            // restore button text and state at the end of the current operation
            buttonAnalyze.Click += new RoutedEventHandler(buttonAnalyze_Click);
            buttonAnalyze.Click -= new RoutedEventHandler(buttonAnalyzeCancel_Click);
            buttonAnalyze.Content = "Analyze";

            // The bar is filled and then disabled whatever the outcome, showing that the run is
            // over.
            animatedProgressBar1.Value = 100;
            animatedProgressBar1.IsEnabled = false;
        }

        /// <summary>
        /// Runs on the worker thread. The tool receives the settings and the worker itself, and its
        /// calculate result becomes e.Result, read in backgroundWorker_RunWorkerCompleted once the
        /// run completes normally.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            dcmaTool = new DCMATool(null, e.Argument as DCMASettings, backgroundWorker);
            e.Result = dcmaTool.calculate();
        }

        /// <summary>
        /// Builds the whole report page as one string, writes it to 14ptAssessment.html in the app
        /// data folder and loads that file into the browser. When haveData is false only the
        /// header, report details and tool messages are written. With no finished analysis, nothing
        /// is shown.
        /// </summary>
        private void DisplayResults(bool haveData)
        {
            if (dcmaTool == null)
                return;

            StringBuilder sb = new StringBuilder();
            
            sb.AppendLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
            sb.AppendLine("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
            sb.AppendLine("<head>");
            sb.AppendLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");
            sb.AppendLine("<title>Belrovel Project Analyzer - 14 Point Assessment</title>");

            // printPage and copy_to_clipboard are called by name through InvokeScript in
            // buttonPrint_Click and buttonCopyToClipboard_Click, so renaming them here breaks
            // those buttons.
            sb.AppendLine("<script type=\"text/javascript\"> ");
            sb.AppendLine("function printPage() { window.print(); } ");
            sb.AppendLine("function copy_to_clipboard() ");
            sb.AppendLine("{ ");
            sb.AppendLine("document.execCommand(\"SelectAll\") ");
            sb.AppendLine("document.execCommand(\"Copy\") ");
            sb.AppendLine("document.execCommand(\"Unselect\") ");
            sb.AppendLine("} ");
            sb.AppendLine("</script> ");

            // A two-column layout with a contents sidebar and main area; the compliant and
            // noncompliant classes color each score span green or red depending on the threshold
            // test made just before it is written.
            sb.AppendLine("<style type=\"text/css\"> ");
            sb.AppendLine("<!-- ");

            sb.AppendLine("body  {font: 80% Verdana, Arial, Helvetica, sans-serif; background: white; margin: 0; padding: 0; text-align: center; color: #000000;}");

            sb.AppendLine(".twoColElsLtHdr #container { width: 60em; background: #FFFFFF; margin: 0 auto; border: 1px solid #000000; text-align: left;} ");
            sb.AppendLine(".twoColElsLtHdr #header { background: #DDDDDD; padding: 0 10px; } ");
            sb.AppendLine(".twoColElsLtHdr #header h1 { margin: 0; padding: 10px 0; }");
            sb.AppendLine(".twoColElsLtHdr #sidebar1 {\tfloat: left; width: 18em; background: #EBEBEB; padding: 15px 0; }");
            sb.AppendLine(".twoColElsLtHdr #sidebar1 h3, .twoColElsLtHdr #sidebar1 p {\tmargin-left: 10px; margin-right: 10px;}");
            sb.AppendLine(".twoColElsLtHdr #mainContent {margin: 0 1.5em 0 19em; } ");
            sb.AppendLine(".twoColElsLtHdr #footer { padding: 0 10px; background:#DDDDDD;} ");
            sb.AppendLine(".twoColElsLtHdr #footer p {\tmargin: 0; padding: 10px 0; }");
            sb.AppendLine(".fltrt { float: right;\tmargin-left: 8px;}");
            sb.AppendLine(".fltlft { float: left;\tmargin-right: 8px;}");
            sb.AppendLine(".clearfloat { clear:both; height:0; font-size: 1px; line-height: 0px;}");
            sb.AppendLine(".style1 {color: #FF0000;font-weight: bold;}");
            sb.AppendLine(".style2 {color: #990000}");

            sb.AppendLine(".noncompliant {color: red; font-weight: bold; }");
            sb.AppendLine(".compliant {color: DarkGreen; font-weight: bold; }");

            sb.AppendLine("--> ");
            sb.AppendLine("</style>");

            // The saved-from-url comment puts the local file in the Internet zone, which lets the
            // web browser control run the page's script without the block it applies to active
            // content in local files.
            sb.AppendLine("<!-- saved from url=(0014)about:internet -->");
            sb.AppendLine("</head>");

            sb.AppendLine("<body class=\"twoColElsLtHdr\">");


            sb.AppendLine("<div id=\"container\">");
            sb.AppendLine(" <div id=\"header\"><h1>14 Point Assessment</h1></div>");
            sb.AppendLine("<div id=\"sidebar1\"><h3>Contents</h3>");
            sb.AppendLine("<p>Report Details</p>");

            // Contents links point at named anchors written further down, so each href here must
            // match an a name in the metric sections.
            if (haveData)
            {
                sb.AppendLine("<p>1: <a href=\"#ml\">Missing Logic</a> </p>");
                sb.AppendLine("<p>2: <a href=\"#haveleads\">Have Leads (Negative Lags)</a></p>");
                sb.AppendLine("<p>3: <a href=\"#havelags\">Have Lags</a></p>");
                sb.AppendLine("<p>4: <a href=\"#reltypes\">Relationship Types</a></p>");
                sb.AppendLine("<p>5: <a href=\"#hc\">Hard Constraints</a></p>");
                sb.AppendLine("<p>6: <a href=\"#hf\">High Float</a></p>");
                sb.AppendLine("<p>7: <a href=\"#nf\">Negative Float</a></p>");
                sb.AppendLine("<p>8: <a href=\"#hd\">High Duration</a></p>");
                sb.AppendLine("<p>9: <a href=\"#id\">Invalid Dates</a></p>");
                sb.AppendLine("<p>10: <a href=\"#nar\">No Assigned Resources</a></p>");
                sb.AppendLine("<p>11: <a href=\"#mt\">Missed Tasks</a></p>");
                sb.AppendLine("<p>12: <a href=\"#cpt\">Critical Path Test</a></p>");
                sb.AppendLine("<p>13: <a href=\"#cpli\">Critical Path Length Index</a></p>");
                sb.AppendLine("<p>14: <a href=\"#bei\">Baseline Execution Index</a></p>");
            }
            sb.AppendLine("</div>");

            sb.AppendLine("<div id=\"mainContent\">");

            sb.AppendLine("<h2>Report Details</h2>");
            // The date uses the current culture's short date format. The project name comes from
            // the active project at display time and is HTML-encoded because names can contain
            // markup characters.
            sb.AppendLine("<p>Date of Report: <strong>" + System.DateTime.Now.ToShortDateString()
                + "</strong><br />Project File: <strong>" + System.Net.WebUtility.HtmlEncode(app.ActiveProject.Name) + "</strong></p>");

            // The tool's messages go into their own table before the metrics and appear even when
            // there is no data to score.
            if (dcmaTool.messageCount() > 0)
            {
                sb.AppendLine("<table width=\"90%\" border=\"1\" cellspacing=\"0\" cellpadding=\"4\">");

				foreach (string msg in dcmaTool.Messages)
                {
                    sb.AppendLine("<tr><td>" + msg + "</td></tr>");
                }
                sb.AppendLine("</table><br />&nbsp;<br />");
            }

            // The summary table gives the task and link counts that the percentage scores below
            // refer to.
            if (haveData)
            {
                sb.AppendLine("<table width=\"90%\" border=\"1\" cellspacing=\"0\" cellpadding=\"4\">");
                sb.AppendLine("<tr>");
                sb.AppendLine("<td valign=\"top\">Total Tasks</td>");
                sb.AppendLine("<td valign=\"top\"><strong>" + dcmaTool.numTotalTasks() + "</strong></td>");
                sb.AppendLine("<td valign=\"top\">Non-summary, non-subproject, non-LOE, non-milestone.</td>");
                sb.AppendLine("</tr>");
                sb.AppendLine("<tr>");
                sb.AppendLine("<td valign=\"top\">Complete Tasks</td>");
                sb.AppendLine("<td valign=\"top\"><strong>" + dcmaTool.numCompleteTasks() + "</strong></td>");
                sb.AppendLine("<td valign=\"top\">Of Total Tasks, tasks that are 100% complete.</td>");
                sb.AppendLine("</tr>");
                sb.AppendLine("<tr>");
                sb.AppendLine("<td valign=\"top\">Incomplete Tasks</td>");
                sb.AppendLine("<td valign=\"top\"><strong>" + dcmaTool.numIncompleteTasks() + "</strong></td>");
                sb.AppendLine("<td valign=\"top\">Of Total Tasks, tasks that are not 100% complete.</td>");
                sb.AppendLine("</tr>");
                sb.AppendLine("<tr>");
                sb.AppendLine("<td valign=\"top\">Baselined as Complete Tasks</td>");
                sb.AppendLine("<td valign=\"top\"><strong>" + dcmaTool.numBaselineTasks() + "</strong></td>");
                sb.AppendLine("<td valign=\"top\">Of Total Tasks, tasks that are baselined to finish on or before the status date.</td>");
                sb.AppendLine("</tr>");
                sb.AppendLine("<tr>");
                sb.AppendLine("<td valign=\"top\">Relationship Count</td>");
                sb.AppendLine("<td valign=\"top\"><strong>" + dcmaTool.numTotalLinks() + "</strong></td>");
                sb.AppendLine("<td valign=\"top\">Of Total Tasks that are incomplete, the number of dependencies between tasks.</td>");
                sb.AppendLine("</tr>");

                sb.AppendLine("</table>");

                sb.AppendLine("<a name=\"ml\">");
                sb.AppendLine("<h2>1. Missing Logic</h2>");
                sb.AppendLine("This metric helps you see how well the tasks in the schedule are linked together.  A schedule with more than 5% of its tasks missing predecessors or successors may indicate problems with its logic.<p>");
                sb.AppendLine("The links should be examined to make sure that they make sense.<p>");

                // Each metric follows the same pattern: read the score, choose the CSS class by
                // comparing it with the goal, and print it with two decimals. Here 5.00 is
                // compliant and 5.01 is noncompliant, since only values above 5.0 fail.
                sb.AppendLine("Score: ");
                Single score = dcmaTool.MissingLogicScore;
                string resultcode = (score > 5.0) ? "noncompliant" : "compliant";
                sb.Append("<span class=\"" + resultcode + "\">");
                sb.Append(score.ToString("f2"));
                sb.AppendLine("%</span>");
                sb.AppendLine("<p>");
                
                // When tasks are flagged, the count links to the task table below, the word Task
                // gets an s unless the count is 1, and a data URI link ending in a short code asks
                // WebBrowserResults_Navigating to filter those tasks in Project.
                if (dcmaTool.MissingLogicTasks.Count > 0)
                {   
                    sb.Append("Missing Logic: <a href=\"#mltasks\">" + dcmaTool.MissingLogicTasks.Count);
                    sb.AppendLine(" Task" + ((dcmaTool.MissingLogicTasks.Count == 1) ? "" : "s") + "</a>");
                    sb.AppendLine("&nbsp;&nbsp;&nbsp;<a href=\"data:text/html;charset=utf-8,1\">Filter in Project</a>");
                }
                else
                {
                    sb.AppendLine("Missing Logic: 0 Tasks");
                }

                sb.AppendLine("<a name=\"haveleads\" />");
                sb.AppendLine("<h2>2. Have Leads (Negative Lag)</h2>");
                sb.AppendLine("Having leads (negative lag) in a schedule makes it harder to analyze the critical path, distorts the total float in a schedule, and may cause resource conflicts. For these reasons, using leads in a schedule is not encouraged and the goal is 0%.<p>");

                sb.AppendLine("Score: ");
                // Leads are judged by link count, not percentage: a single lead link makes the
                // score noncompliant whatever the percentage shows.
                int taskCount = dcmaTool.HaveLeadTasks.Count;
                int leadCount = dcmaTool.numTotalLeads();
                resultcode = (leadCount > 0) ? "noncompliant" : "compliant";
                sb.Append("<span class=\"" + resultcode + "\">");
                sb.Append(leadCount + " (");
                score = dcmaTool.HaveLeadScore;
                sb.Append(score.ToString("f2"));
                sb.Append("%)");
                sb.AppendLine("</span><p>");

                if (leadCount == 0)
                {
                    sb.AppendLine("Have Leads: 0 links");
                }
                else
                {
                    sb.Append("Have Leads: <a href=\"#haveleadtasks\">" + taskCount);
                    sb.AppendLine(" Task" + ((taskCount == 1) ? "" : "s") + "</a>");
                    sb.AppendLine("&nbsp;&nbsp;&nbsp;<a href=\"data:text/html;charset=utf-8,2\">Filter in Project</a>");
                }

                sb.AppendLine("<a name=\"havelags\" />");
                sb.AppendLine("<h2>3. Have Lags</h2>");
                sb.AppendLine("Having lags in a schedule makes it harder to analyze the critical path and can be used to manipulate float or constrain the schedule.  The goal is 5% or less.<p>");

                sb.AppendLine("Score: ");
                int lagTaskCount = dcmaTool.HaveLagTasks.Count;
                // lagCount counts links and lagTaskCount counts tasks; the link count is shown in
                // the score and decides the zero message, while the task count labels the link to
                // the flagged-task table.
                int lagCount = dcmaTool.numTotalLags();
                score = dcmaTool.HaveLagScore;
                resultcode = (score > 5.0) ? "noncompliant" : "compliant";
                sb.Append("<span class=\"" + resultcode + "\">");
                sb.Append(lagCount + " (");
                sb.Append(score.ToString("f2"));
                sb.AppendLine("%)</span>");
                sb.AppendLine("<p>");

                if (lagCount == 0)
                {
                    sb.AppendLine("Have Lags: 0 Links");
                }
                else
                {
                    sb.Append("Have Lags: <a href=\"#havelagtasks\">" + lagTaskCount);
                    sb.AppendLine(" Task" + ((lagTaskCount == 1) ? "" : "s") + "</a>");
                    sb.AppendLine("&nbsp;&nbsp;&nbsp;<a href=\"data:text/html;charset=utf-8,3\">Filter in Project</a>");
                }

                sb.AppendLine("<a name=\"reltypes\" />");
                sb.AppendLine("<h2>4. Relationship Types</h2>");
                sb.AppendLine("The Finish-to-Start relationship should account for at least 90% of the links ");
                sb.AppendLine("between tasks.  Finish-to-Finish and Start-to-Start relationships should be used sparingly (goal: < 10% combined). ");
                sb.AppendLine("Start-to-Finish relationship types should only be used with good justification (goal: 0%).<p>");

                sb.AppendLine("Scores:<p>");
                sb.AppendLine("<table border=\"1\" cellspacing=\"0\" cellpadding=\"2\">");
                sb.AppendLine("<tr>");
                sb.AppendLine("<td align=\"left\" valign=\"middle\">FS Links</td>");
                sb.AppendLine("<td align=\"right\" valign=\"middle\">" + dcmaTool.getLinksByType("FS") + "</td>");
                sb.AppendLine("<td align=\"right\" valign=\"middle\">");
                // Finish-to-start must exceed 90 percent, so exactly 90.00 is noncompliant because
                // the test is less than or equal.
                Single fsscore = dcmaTool.FSScore;
                resultcode = (fsscore <= 90.0) ? "noncompliant" : "compliant";
                sb.Append("<span class=\"" + resultcode + "\">");
                sb.Append(fsscore.ToString("f2") + "</span></td>");
                sb.Append("</tr>");

                sb.Append("<tr>");
                sb.Append("<td align=\"left\" valign=\"middle\">FF Links</td>");
                sb.Append("<td align=\"right\" valign=\"middle\">" + dcmaTool.getLinksByType("FF") + "</td>");
                // Finish-to-finish and start-to-start share one combined score cell that spans
                // both rows, so the SS row that follows has no score cell of its own.
                sb.Append("<td rowspan=\"2\" align=\"right\" valign=\"middle\">");
                Single ffssscore = dcmaTool.FFSSScore;
                resultcode = (ffssscore > 10.0) ? "noncompliant" : "compliant";
                sb.Append("<span class=\"" + resultcode + "\">");
                sb.Append(ffssscore.ToString("f2") + "</span></td>");

                sb.Append("</tr>");

                sb.Append("<tr>");
                sb.Append("<td align=\"left\" valign=\"middle\">SS Links</td>");
                sb.Append("<td align=\"right\" valign=\"middle\">" + dcmaTool.getLinksByType("SS") + "</td>");
                sb.Append("</tr>");
                
                // Any start-to-finish share above zero is noncompliant.
                Single sfscore = dcmaTool.SFScore;
                resultcode = (sfscore > 0.0) ? "noncompliant" : "compliant";
                sb.AppendLine("<tr>");
                sb.AppendLine("<td align=\"left\" valign=\"middle\">SF Links</td>");
                sb.AppendLine("<td align=\"right\" valign=\"middle\">" + dcmaTool.getLinksByType("SF") + "</td>");
                sb.AppendLine("<td align=\"right\" valign=\"middle\">");
                sb.Append("<span class=\"" + resultcode + "\">");
                sb.Append(sfscore.ToString("f2") + "</span></td>");
                sb.Append("</tr>");

                sb.Append("</table><p>");
                if (dcmaTool.RelTypeTasks.Count > 0)
                {
                    sb.Append("Relationship Type: <a href=\"#reltypetasks\">" + dcmaTool.RelTypeTasks.Count);
                    sb.AppendLine(" Task" + ((dcmaTool.RelTypeTasks.Count == 1) ? "" : "s") + "</a>");
                    sb.AppendLine("&nbsp;&nbsp;&nbsp;<a href=\"data:text/html;charset=utf-8,4\">Filter in Project</a>");
                }
                else
                {
                    sb.AppendLine("Relationship Type: 0 Tasks");
                }

                sb.AppendLine("<a name=\"hc\" />");
                sb.AppendLine("<h2>5. Hard Constraints</h2>");
                sb.AppendLine("The use of Hard Constraints prevent the schedule from being driven by links and should only be used with good justification.  The number of tasks with hard constraints should not exceed 5%.<p>");

                sb.AppendLine("Score: ");
                score = dcmaTool.HardConstraintScore;
                resultcode = (score > 5.0) ? "noncompliant" : "compliant";
                sb.Append("<span class=\"" + resultcode + "\">");
                sb.Append(score.ToString("f2"));
                sb.AppendLine("%</span>");
                sb.AppendLine("<p>");

                if (dcmaTool.HardConstraintTasks.Count > 0)
                {
                    sb.Append("Hard Constraints: <a href=\"#hctasks\">" + dcmaTool.HardConstraintTasks.Count);
                    sb.AppendLine(" Task" + ((dcmaTool.HardConstraintTasks.Count == 1) ? "" : "s") + "</a>");
                    sb.AppendLine("&nbsp;&nbsp;&nbsp;<a href=\"data:text/html;charset=utf-8,5\">Filter in Project</a>");
                }
                else
                {
                    sb.AppendLine("Hard Constraints: 0 Tasks");
                }

                // The breakdown gives tasks per constraint type, using the codes for
                // must-start-on, must-finish-on, start-no-later-than and finish-no-later-than that
                // getCountByConstraint takes.
                sb.AppendLine("<p>Must Start On: " + dcmaTool.getCountByConstraint("MSO") + " task(s).<br />");
                sb.AppendLine("Must Finish On: " + dcmaTool.getCountByConstraint("MFO") + " task(s).<br />");
                sb.AppendLine("Start No Later Than: " + dcmaTool.getCountByConstraint("SNLT") + " task(s).<br />");
                sb.AppendLine("Finish No Later Than: " + dcmaTool.getCountByConstraint("FNLT") + " task(s).<br />");
                
                sb.AppendLine("<a name=\"hf\" />");
                sb.AppendLine("<h2>6. High Float</h2>");
                sb.AppendLine("If more than 5% of tasks have float higher than 44 working days, the network might not have the proper logic.<p>");

                sb.AppendLine("Score: ");
                score = dcmaTool.HighFloatScore;
                resultcode = (score > 5.0) ? "noncompliant" : "compliant";
                sb.Append("<span class=\"" + resultcode + "\">");
                sb.Append(score.ToString("f2"));
                sb.AppendLine("%</span>");
                sb.AppendLine("<p>");

                if (dcmaTool.HighFloatTasks.Count > 0)
                {
                    sb.Append("High Float: <a href=\"#hftasks\">" + dcmaTool.HighFloatTasks.Count);
                    sb.AppendLine(" Task" + ((dcmaTool.HighFloatTasks.Count == 1) ? "" : "s") + "</a>");
                    sb.AppendLine("&nbsp;&nbsp;&nbsp;<a href=\"data:text/html;charset=utf-8,6\">Filter in Project</a>");
                }
                else
                {
                    sb.AppendLine("High Float: 0 Tasks");
                }

                sb.AppendLine("<a name=\"nf\" />");
                sb.AppendLine("<h2>7. Negative Float</h2>");
                sb.AppendLine("If more than 5% of tasks have negative float (less than 0 working days), there should be a corrective action plan to mitigate the negative float.<p>");

                sb.AppendLine("Score: ");
                score = dcmaTool.NegativeFloatScore;
                resultcode = (score > 5.0) ? "noncompliant" : "compliant";
                sb.Append("<span class=\"" + resultcode + "\">");
                sb.Append(score.ToString("f2"));
                sb.AppendLine("%</span>");
                sb.AppendLine("<p>");

                if (dcmaTool.NegativeFloatTasks.Count > 0)
                {
                    sb.Append("Negative Float: <a href=\"#nftasks\">" + dcmaTool.NegativeFloatTasks.Count);
                    sb.AppendLine(" Task" + ((dcmaTool.NegativeFloatTasks.Count == 1) ? "" : "s") + "</a>");
                    sb.AppendLine("&nbsp;&nbsp;&nbsp;<a href=\"data:text/html;charset=utf-8,7\">Filter in Project</a>");
                }
                else
                {
                    sb.AppendLine("Negative Float: 0 Tasks");
                }

                sb.AppendLine("<a name=\"hd\" />");
                sb.AppendLine("<h2>8. High Duration</h2>");
                sb.AppendLine("If more than 5% of tasks have a duration of greater than 44 days, the project may be difficult to manage.  The tasks should be broken up into two or more discrete tasks.<p>");

                sb.AppendLine("Score: ");
                score = dcmaTool.HighDurationScore;
                resultcode = (score > 5.0) ? "noncompliant" : "compliant";
                sb.Append("<span class=\"" + resultcode + "\">");
                sb.Append(score.ToString("f2"));
                sb.AppendLine("%</span>");
                sb.AppendLine("<p>");

                if (dcmaTool.HighDurationTasks.Count > 0)
                {
                    sb.Append("High Duration: <a href=\"#hdtasks\">" + dcmaTool.HighDurationTasks.Count);
                    sb.AppendLine(" Task" + ((dcmaTool.HighDurationTasks.Count == 1) ? "" : "s") + "</a>");
                    sb.AppendLine("&nbsp;&nbsp;&nbsp;<a href=\"data:text/html;charset=utf-8,8\">Filter in Project</a>");
                }
                else
                {
                    sb.AppendLine("High Duration: 0 Tasks");
                }

                sb.AppendLine("<a name=\"id\" />");
                sb.AppendLine("<h2>9. Invalid Dates</h2>");
                sb.AppendLine("Tasks that haven't yet started should not have projected start or finish dates before the status date.  If they do, we know already that they're wrong.  For the same reason, there should not be any actual start dates after the status date. The goal for both metrics is 0%<p>");

                sb.AppendLine("Scores:<p>");
                // Invalid dates has two sub-metrics with codes 9f and 9a for filtering. Compliance
                // comes from the task count, not the percentage, and when no task is flagged a
                // fixed 0 Tasks (0.0%) text follows the score.
                taskCount = dcmaTool.InvalidForecastDatesTasks.Count;
                resultcode = (taskCount > 0) ? "noncompliant" : "compliant";
                sb.AppendLine("Invalid Forecast Dates: ");
                sb.Append("<span class=\"" + resultcode + "\">");
                sb.Append(" (" + dcmaTool.InvalidForecastDatesScore.ToString("f2") + "%)");
                sb.AppendLine("</span>&nbsp;&nbsp;&nbsp;");
                if (taskCount == 0)
                    sb.AppendLine("0 Tasks <span class=\"compliant\">(0.0%)</span>");
                else 
                {
                    sb.Append("<a href=\"#ifdtasks\">" + taskCount + " Task" + ((taskCount == 1) ? "" : "s") + "</a>");
                    sb.AppendLine("&nbsp;&nbsp;&nbsp;<a href=\"data:text/html;charset=utf-8,9f\">Filter in Project</a>");
                }

                taskCount = dcmaTool.InvalidActualDatesTasks.Count;
                resultcode = (taskCount > 0) ? "noncompliant" : "compliant";
                sb.AppendLine("<br />Invalid Actual Dates: ");
                sb.Append("<span class=\"" + resultcode + "\">");
                sb.Append(" (" + dcmaTool.InvalidActualDatesScore.ToString("f2") + "%)");
                sb.AppendLine("</span>&nbsp;&nbsp;&nbsp;");
                if (taskCount == 0)
                    sb.AppendLine("0 Tasks <span class=\"compliant\">(0.0%)</span>");
                else
                {
                    sb.Append("<a href=\"#iadtasks\">" + taskCount + " Task" + ((taskCount == 1) ? "" : "s") + "</a>");
                    sb.AppendLine("&nbsp;&nbsp;&nbsp;<a href=\"data:text/html;charset=utf-8,9a\">Filter in Project</a><p>");
                }

                sb.AppendLine("<a name=\"nar\" />");
                sb.AppendLine("<h2>10. No Assigned Resources</h2>");
                sb.AppendLine("Tasks that have at least one day of duration should have baseline work and/or cost assigned.  Otherwise, cost projections for the project will not be valid.  The goal is 0%.<p>");

                sb.AppendLine("Score: ");
                // As with leads, compliance follows the task count: one task without resources
                // makes this noncompliant even if the rounded percentage reads 0.00.
                taskCount = dcmaTool.NoAssignedResourcesTasks.Count;
                score = dcmaTool.NoAssignedResourcesScore;
                resultcode = (taskCount > 0) ? "noncompliant" : "compliant";
                sb.Append("<span class=\"" + resultcode + "\">");
                sb.Append(score.ToString("f2"));
                sb.AppendLine("%</span>");
                sb.AppendLine("<p>");

                if (taskCount > 0)
                {
                    sb.Append("No Assigned Resources: <a href=\"#nartasks\">" + taskCount);
                    sb.AppendLine(" Task" + ((taskCount == 1) ? "" : "s") + "</a>");
                    sb.AppendLine("&nbsp;&nbsp;&nbsp;<a href=\"data:text/html;charset=utf-8,10\">Filter in Project</a>");
                }
                else
                {
                    sb.AppendLine("No Assigned Resources: 0 Tasks");
                }

                sb.AppendLine("<a name=\"mt\" />");
                sb.AppendLine("<h2>11. Missed Tasks</h2>");
                sb.AppendLine("If more than 5% of tasks were missed, the schedule is not adequately meeting the baseline plan. Missed tasks are indicated with a Finish Variance greater than 0.<p>");

                sb.AppendLine("Score: ");
                score = dcmaTool.MissedTasksScore;
                resultcode = (score > 5.0) ? "noncompliant" : "compliant";
                sb.Append("<span class=\"" + resultcode + "\">");
                sb.Append(score.ToString("f2"));
                sb.AppendLine("%</span>");
                sb.AppendLine("<p>");

                if (dcmaTool.MissedTasks.Count > 0)
                {
                    sb.Append("Missed Tasks: <a href=\"#mtasks\">" + dcmaTool.MissedTasks.Count);
                    sb.AppendLine(" Task" + ((dcmaTool.MissedTasks.Count == 1) ? "" : "s") + "</a>");
                    sb.AppendLine("&nbsp;&nbsp;&nbsp;<a href=\"data:text/html;charset=utf-8,11\">Filter in Project</a>");
                }
                else
                {
                    sb.AppendLine("Missed Tasks: 0 Tasks");
                }

                sb.AppendLine("<a name=\"cpt\" />");
                // This metric has no computed values; the section only carries fixed instructions
                // for a test the user runs by hand.
                sb.AppendLine("<h2>12. Critical Path Test</h2>");
                sb.AppendLine("This test must be run manually, using instructions shown below.<p>");
                sb.AppendLine("The purpose of the test is to check the integrity of the critical path by ");
                sb.AppendLine("making sure a delay introduced into the path has the appropriate impact on ");
                sb.AppendLine("the end date.<p>");
                sb.AppendLine("<strong>Instructions:<br></strong>");
                sb.AppendLine("<ol>");
                sb.AppendLine("<li>Use the Trace Tool to calculate the longest chain of tasks from the ");
                sb.AppendLine("status date to the project completion date (or a major project milestone.</li>");
                sb.AppendLine("<li>Make a note of the Early Finish date of the task at the end of the longest path.</li>");
                sb.AppendLine("<li><i>On a copy of the project schedule</i>, select a task at the beginning ");
                sb.AppendLine("of the longest path and add 600 days to the Remaining Duration.</li>");
                sb.AppendLine("<li>Compare the new value of the Early Finish date on the last task in the longest path and ");
                sb.AppendLine("verify that it slipped by 600 days.</li>");
                sb.AppendLine("</ol>");
                sb.AppendLine("If the task slipped by 600 days, the critical path is sound and this test passes.  If it did not slip by 600 days,");
                sb.AppendLine("it is likely that there are one or more problems affecting the integrity of the critical path. ");

                sb.AppendLine("<a name=\"cpli\" />");
                sb.AppendLine("<h2>13. Critical Path Length Index (CPLI)</h2>");
                sb.AppendLine("The CPLI gives you an indicator on the likelihood of completing the schedule on time.  ");
                sb.AppendLine("It is the critical path length plus the float divided by the critical path length.");
                sb.AppendLine("The method of calculating the critical path length as recommended by DCMA is to insert a new \"dummy\" task ");
                sb.AppendLine("that extends until the latest critical finish date and using the duration of that task.");
                sb.AppendLine("The goal is to have a CPLI of 0.95 or greater.");

                sb.AppendLine("<p>");
                // In a custom format string the slash is replaced by the current culture's date
                // separator, so the date is month-day-year but its separator can vary by locale.
                sb.AppendLine("Latest Finish Date: " + dcmaTool.LatestFinish.ToString("MM/dd/yyyy") + "<br>");
                sb.AppendLine("Task With Latest Finish Date: " + System.Net.WebUtility.HtmlEncode(dcmaTool.LatestFinishTask.Name) + "<br>");
                sb.AppendLine("Critical Path Length: " + dcmaTool.CpliLengthInDays.ToString("f2") + " days<br>");
                sb.AppendLine("Total Float: " + dcmaTool.CpliFloatInDays.ToString("f3") + " days<p>");

                sb.AppendLine("CPLI: ");
                // A positive critical path length gives a score with six decimals that fails below
                // 0.95, for example 0.949999. A score of -1 shows the tool's error text; any other
                // state shows only the fixed message.
                if (dcmaTool.CpliLength > 0)
                {
                    score = dcmaTool.CpliScore;
                    resultcode = (score < 0.95) ? "noncompliant" : "compliant";
                    sb.Append("<span class=\"" + resultcode + "\">");
                    sb.Append(score.ToString("f6"));
                    sb.AppendLine("</span>");
                    sb.AppendLine("<p>");
                }
                else if (dcmaTool.CpliScore == -1)
                {
                    sb.AppendLine("could not be calculated.<p>" + dcmaTool.CPLIErrorText + "</p>");
                }
                else
                {
                    sb.AppendLine("could not be calculated.");
                }                

                sb.AppendLine("<a name=\"bei\" />");
                sb.AppendLine("<h2>14. Baseline Execution Index (BEI)</h2>");
                sb.AppendLine("The Baseline Execution Index measures the tasks that were completed as a percentage of the tasks that <i>should have</i> been completed per the original (baseline) plan. The goal is to have a BEI of 0.95 or greater.<p>");

                sb.AppendLine("Scores: <p>");
                sb.AppendLine("Tasks that Finished / Tasks That Should Have Finished: ");
                // Both BEI figures share the 0.95 goal and three decimals; the revised figure
                // comes from the tool's RevisedBEIScore instead of the traditional one.
                score = dcmaTool.TraditionalBEIScore;
                resultcode = (score < 0.95) ? "noncompliant" : "compliant";
                sb.Append("<span class=\"" + resultcode + "\">");
                sb.Append(score.ToString("f3"));
                sb.AppendLine("</span>");
                sb.AppendLine("<br />");
                sb.AppendLine("Revised formula, penalizing for no Baseline Finish: ");
                score = dcmaTool.RevisedBEIScore;
                resultcode = (score < 0.95) ? "noncompliant" : "compliant";
                sb.Append("<span class=\"" + resultcode + "\">");
                sb.Append(score.ToString("f3"));
                sb.AppendLine("</span>");
                sb.AppendLine("<p>");

                if (dcmaTool.TraditionalBEITasks.Count > 0)
                {
                    sb.Append("Baseline Execution Index (BEI): <a href=\"#traditionalbeitasks\">" + dcmaTool.TraditionalBEITasks.Count);
                    sb.AppendLine(" Task" + ((dcmaTool.TraditionalBEITasks.Count == 1) ? "" : "s") + "</a>");
                    sb.AppendLine("&nbsp;&nbsp;&nbsp;<a href=\"data:text/html;charset=utf-8,14t\">Filter in Project</a><br />");
                }
                else
                {
                    sb.AppendLine("Baseline Execution Index (BEI): 0 Tasks<br />");
                }

                if (dcmaTool.RevisedBEITasks.Count > 0)
                {
                    sb.Append("Revised Baseline Execution Index (BEI): <a href=\"#revisedbeitasks\">" + dcmaTool.RevisedBEITasks.Count);
                    sb.AppendLine(" Task" + ((dcmaTool.RevisedBEITasks.Count == 1) ? "" : "s") + "</a>");
                    sb.AppendLine("&nbsp;&nbsp;&nbsp;<a href=\"data:text/html;charset=utf-8,14r\">Filter in Project</a>");
                }
                else
                {
                    sb.AppendLine("Revised Baseline Execution Index (BEI): 0 Tasks");
                }

                // section to show all tasks in the flagged sections

                sb.AppendLine("<h2 class=\"style2\">Flagged Tasks</h2>");

                if (dcmaTool.MissingLogicTasks.Count > 0)
                {
                    sb.AppendLine("<p><a name=\"mltasks\"><strong>Missing Logic:</strong></p>");
                    drawTable(sb, dcmaTool.MissingLogicTasks);
                }

                if (dcmaTool.HaveLeadTasks.Count > 0)
                {
                    sb.AppendLine("<p><a name=\"haveleadtasks\"><strong>Have Leads (Negative Lag):</strong></p>");
                    drawTable(sb, dcmaTool.HaveLeadTasks);
                }

                if (dcmaTool.HaveLagTasks.Count > 0)
                {
                    sb.AppendLine("<p><a name=\"havelagtasks\"><strong>Have Lags:</strong></p>");
                    drawTable(sb, dcmaTool.HaveLagTasks);
                }

                if (dcmaTool.RelTypeTasks.Count > 0)
                {
                    sb.AppendLine("<p><a name=\"reltypetasks\"><strong>Relationship Type:</strong></p>");
                    drawTable(sb, dcmaTool.RelTypeTasks);
                }

                if (dcmaTool.HardConstraintTasks.Count > 0)
                {
                    sb.AppendLine("<p><a name=\"hctasks\"><strong>Hard Constraint:</strong></p>");
                    drawTable(sb, dcmaTool.HardConstraintTasks);
                }

                if (dcmaTool.HighFloatTasks.Count > 0)
                {
                    sb.AppendLine("<p><a name=\"hftasks\"><strong>High Float:</strong></p>");
                    drawTable(sb, dcmaTool.HighFloatTasks);
                }

                if (dcmaTool.NegativeFloatTasks.Count > 0)
                {
                    sb.AppendLine("<p><a name=\"nftasks\"><strong>Negative Float:</strong></p>");
                    drawTable(sb, dcmaTool.NegativeFloatTasks);
                }

                if (dcmaTool.HighDurationTasks.Count > 0)
                {
                    sb.AppendLine("<p><a name=\"hdtasks\"><strong>High Duration:</strong></p>");
                    drawTable(sb, dcmaTool.HighDurationTasks);
                }

                if (dcmaTool.InvalidForecastDatesTasks.Count > 0)
                {
                    sb.AppendLine("<p><a name=\"ifdtasks\"><strong>Invalid Forecast Dates:</strong></p>");
                    drawTable(sb, dcmaTool.InvalidForecastDatesTasks);
                }

                if (dcmaTool.InvalidActualDatesTasks.Count > 0)
                {
                    sb.AppendLine("<p><a name=\"iadtasks\"><strong>Invalid Actual Dates:</strong></p>");
                    drawTable(sb, dcmaTool.InvalidActualDatesTasks);
                }

                if (dcmaTool.NoAssignedResourcesTasks.Count > 0)
                {
                    sb.AppendLine("<p><a name=\"nartasks\"><strong>No Assigned Resources:</strong></p>");
                    drawTable(sb, dcmaTool.NoAssignedResourcesTasks);
                }

                if (dcmaTool.MissedTasks.Count > 0)
                {
                    sb.AppendLine("<p><a name=\"mtasks\"><strong>Missed Tasks:</strong></p>");
                    drawTable(sb, dcmaTool.MissedTasks);
                }

                if (dcmaTool.TraditionalBEITasks.Count > 0)
                {
                    sb.AppendLine("<p><a name=\"traditionalbeitasks\"><strong>Baseline Execution Index (BEI) Tasks:</strong></p>");
                    drawTable(sb, dcmaTool.TraditionalBEITasks);
                }

                if (dcmaTool.RevisedBEITasks.Count > 0)
                {
                    sb.AppendLine("<p><a name=\"revisedbeitasks\"><strong>Revised Baseline Execution Index (BEI) Tasks:</strong></p>");
                    drawTable(sb, dcmaTool.RevisedBEITasks);
                }
                
            }

            // The clearing break ends the floated sidebar before the containers close.
            sb.AppendLine("<p><br class=\"clearfloat\" />");
            sb.AppendLine("</div>");

            sb.AppendLine("</div>");
            sb.AppendLine("</BODY>");
            sb.AppendLine("</HTML>");

            // The file name is fixed, so every analysis overwrites the previous report.
            string filename = appDataFolder + "\\14ptAssessment.html";
            StreamWriter file = null;
            try
            {
                file = new StreamWriter(filename);
                file.WriteLine(sb);
            }
            catch (Exception)
            {
                // On a write failure the method returns before navigating, so the browser keeps
                // its previous page and print and copy stay as they were.
                MessageBox.Show("Could not write to the 14 Point Assessment results file.");
                return;
            }
            finally
            {
                if (file != null)
                   file.Dispose();
            }

            // Loading a file URI ending in .html passes the check in WebBrowserResults_Navigating,
            // which lets such addresses through.
            WebBrowserResults.Source = new Uri(filename);

            buttonPrint.IsEnabled = true;
            buttonCopyToClipboard.IsEnabled = true;
        }

        /// <summary>
        /// Writes one table row per task with its HTML-encoded name, ID, unique ID and finish date,
        /// in the dictionary's enumeration order. Finish comes from the COM object as an object and
        /// is unboxed to DateTime; as above, the slashes follow the culture's date separator.
        /// </summary>
        private void drawTable(StringBuilder sb, Dictionary<int, MSProject.Task> tasks)
        {
            sb.AppendLine("<table width=\"90%\" border=\"1\" cellspacing=\"0\" cellpadding=\"4\">");
            sb.AppendLine("<tr><td><strong>Task</strong></td><td align=\"center\"><strong>ID</strong></td><td align=\"center\"><strong>UID</strong></td><td><strong>Finish</strong></td></tr>");

            foreach (MSProject.Task task in tasks.Values)
            {
                sb.AppendLine("<tr>");
                sb.AppendLine("<td>" + System.Net.WebUtility.HtmlEncode(task.Name) + "</td>"); 
                sb.AppendLine("<td align=\"center\">" + task.ID + "</td>");
				sb.AppendLine("<td align=\"center\">" + task.UniqueID + "</td>");
				DateTime finish = (DateTime)task.Finish;
                sb.AppendLine("<td>" + finish.ToString("MM/dd/yyyy") + "</td>");
                sb.AppendLine("</tr>");
            }

            sb.AppendLine("</table>");
        }

        /// <summary>
        /// Runs the page's printPage script, which opens the browser's print dialog for the report.
        /// </summary>
        private void buttonPrint_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserResults.InvokeScript("printPage");
        }

        private void buttonCopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            // The page script selects the whole document, copies it and clears the selection, so
            // the clipboard gets the full report instead of just what the user had selected.
            WebBrowserResults.InvokeScript("copy_to_clipboard");   
            //seems oldschool but simple                         
        }

        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The help page path is resolved by Win32Helper from a relative path; any failure
                // to find or show it is written to the log and not shown to the user.
                string helpFilename = SPAInternal.Win32Helper.GetLocalPath("help\\tools\\14ptassessment\\default.htm");
                System.Windows.Forms.Help.ShowHelp(null, helpFilename);
            }
            catch (Exception ex)
            {
                log.WriteLogLine(LogType.Error, "Exception in ButtonHelp_Click");
                log.WriteLogLine(LogType.Error, ex.Message);
                log.WriteLogLine(LogType.Error, ex.StackTrace);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The stored history is cleared and rebuilt from the control, so entries the user
            // removed are not kept, and Save writes the user settings to disk.
            Tools.Properties.Settings.Default.DCMAMRU.Clear();
            foreach (string fileName in fileHistoryControl.FileNameHistory)
            {
                Tools.Properties.Settings.Default.DCMAMRU.Add(fileName);
            }
            Tools.Properties.Settings.Default.Save();
        }

        private void fileHistoryControl_FileSelectionChanged(object sender, RoutedEventArgs e)
        {
            // Analyze starts disabled and is re-enabled only for a non-empty path that exists on
            // disk; picking a history entry whose file was deleted leaves it off.
            buttonAnalyze.IsEnabled = false;
            if (!String.IsNullOrEmpty(fileHistoryControl.SelectedFile))
            {
                buttonAnalyze.IsEnabled = File.Exists(fileHistoryControl.SelectedFile);
            }
        }

        private void radioButtonLOENotIdentified_Click(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        private void radioButtonLOECustomFlag_Click(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        private void radioButtonLOECustomTextField_Click(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        private void radioButtonLOEFilter_Click(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        /// <summary>
        /// Guards navigation in the report browser, letting through clearing, report files and
        /// filter commands, and acting on the filter commands itself.
        /// </summary>
        private void WebBrowserResults_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // A null Uri is the clearing navigation used after errors and cancellation, so it must
            // be allowed.
            if (e.Uri == null)
            {
                e.Cancel = false;
                return;
            }

            string address = e.Uri.OriginalString;

            // Ignore anything that isn't a data string or a persisted file.
            if (address.StartsWith("data") == false && address.Contains(".html") == false)
            {
                e.Cancel = true;
                return;
            }

            // they are selecting an html file, which is fine
            if (address.StartsWith("data") == false)
            {
                e.Cancel = false;
                return;
            }
            
            // lets handle the click on the browser
            string command = address.Substring(29); // hack, the filter link is always 29 chars 
            List<string> selectedTaskUIDs = null;
            // Each code matches the one written into the corresponding Filter in Project link in
            // DisplayResults; an unknown code yields an empty list, which is still passed to the
            // provider.
            switch (command)
            {
                case "1":
                    selectedTaskUIDs = buildListFrom(dcmaTool.MissingLogicTasks);
                    break;
                case "2":
                    selectedTaskUIDs = buildListFrom(dcmaTool.HaveLeadTasks);
                    break;
                case "3":
                    selectedTaskUIDs = buildListFrom(dcmaTool.HaveLagTasks);
                    break;
                case "4":
                    selectedTaskUIDs = buildListFrom(dcmaTool.RelTypeTasks);
                    break;
                case "5":
                    selectedTaskUIDs = buildListFrom(dcmaTool.HardConstraintTasks);
                    break;
                case "6":
                    selectedTaskUIDs = buildListFrom(dcmaTool.HighFloatTasks);
                    break;
                case "7":
                    selectedTaskUIDs = buildListFrom(dcmaTool.NegativeFloatTasks);
                    break;
                case "8":
                    selectedTaskUIDs = buildListFrom(dcmaTool.HighDurationTasks);
                    break;
                case "9f":
                    selectedTaskUIDs = buildListFrom(dcmaTool.InvalidForecastDatesTasks);
                    break;
                case "9a":
                    selectedTaskUIDs = buildListFrom(dcmaTool.InvalidActualDatesTasks);
                    break;
                case "10":
                    selectedTaskUIDs = buildListFrom(dcmaTool.NoAssignedResourcesTasks);
                    break;
                case "11":
                    selectedTaskUIDs = buildListFrom(dcmaTool.MissedTasks);
                    break;
                case "14t":
                    selectedTaskUIDs = buildListFrom(dcmaTool.TraditionalBEITasks);
                    break;
                case "14r":
                    selectedTaskUIDs = buildListFrom(dcmaTool.RevisedBEITasks);
                    break;
                default:
                    selectedTaskUIDs = new List<string>();
                    break;
            }

            // The selected tasks go to the first task provider returned by the plugin manager, so
            // at least one provider must be registered.
            List<SPACommon.ITaskProvider> list = SPAInternal.Objects.TaskProviderPluginManager.Instance.GetTaskProviderList();

            try
            {
                this.Cursor = Cursors.Wait;
                list[0].PerformFilterOnTasks(selectedTaskUIDs);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
		}

		/// <summary>
		/// Turns a task dictionary into strings of the active project's full path, a vertical bar
		/// and the task's unique ID, such as plan.mpp|42 for task 42, which is the form
		/// PerformFilterOnTasks is given. The path is read at click time, not when the analysis
		/// ran.
		/// </summary>
		List<string> buildListFrom(Dictionary<Int32, MSProject.Task> taskDict)
		{
		    List<string> result = new List<string>();

		    foreach(MSProject.Task task in taskDict.Values)
		    {
		        result.Add(app.ActiveProject.FullName + "|" + task.UniqueID);
		    }

		    return result;
		}

        private void radioButtonDateRange_Checked(object sender, RoutedEventArgs e)
        {
            // Choosing a custom range with an empty picker fills in today's date; if it is emptied
            // again, buttonAnalyze_Click falls back to DateTime.MaxValue.
            if (!dateTimePickerDPPTo.Value.HasValue)
                dateTimePickerDPPTo.Value = System.DateTime.Today;
        }

        private void radioButtonLOECustomFlag_Checked(object sender, RoutedEventArgs e)
        {
            // Selecting the first flag field when none is selected gives buttonAnalyze_Click a
            // SelectedItem to read in this mode.
            if (comboBoxLOEFlagField.SelectedIndex < 0)
                comboBoxLOEFlagField.SelectedIndex = 0;
        }

        private void radioButtonLOECustomTextField_Checked(object sender, RoutedEventArgs e)
        {
            // Same rule for the text-field list, whose SelectedItem buttonAnalyze_Click reads as
            // the LOE field name.
            if (comboBoxLOETextFieldName.SelectedIndex < 0)
                    comboBoxLOETextFieldName.SelectedIndex = 0;
        }

        private void radioButtonLOEFilter_Checked(object sender, RoutedEventArgs e)
        {
            // Same rule for the filter list, whose selected name buttonAnalyze_Click passes as the
            // LOE filter.
            if (comboBoxLOEFilterName.SelectedIndex < 0)
                comboBoxLOEFilterName.SelectedIndex = 0;
        }
	}
}
