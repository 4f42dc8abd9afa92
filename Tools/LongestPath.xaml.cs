/*
 * Collects start and end choices for a longest-path trace over a Microsoft Project plan, runs the
 * trace on a background worker, and shows the paths it finds as an HTML report. Window_Loaded
 * copies saved settings and any single selected task into the controls. calculate opens the chosen
 * file, writes the controls back into the shared settings, turns the Calculate button into Cancel
 * and starts the worker. DoWork works out the start date and the end date or end task and calls
 * CriticalPath.calculatePath; the progress and completion handlers then update the bar and log,
 * and on success buildReport writes a report file for the browser control. A path link clicked in
 * that report is caught in WebBrowserResults_Navigating, which marks that path's tasks in Project
 * and applies a marked-task filter, using the cp and paths fields left by the last run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;

using SPA.Tools;
using SPA.Tools.criticalpath;

using SPA.Tools.Controls;

using MSP = Microsoft.Office.Interop.MSProject;

using Microsoft.Win32;

using pculib;
using SPAInternal;
using SPAInternal.Objects;

using SPACommon;

/* GET CRITICAL PATH MAIN FORM */
namespace SPA.Tools
{
	/// <summary>
	/// Interaction logic for LongestPath.xaml
	/// </summary>
	public partial class LongestPath : Window
	{

        /// <summary>
        /// Project application used on the UI thread to open files, read the selection, build the
        /// report and mark tasks. It is null from the settings-only constructor until Window_Loaded
        /// fills it.
        /// </summary>
        private MSP.Application app;
        /// <summary>
        /// Passed for each optional argument of OptionsCalculation, so Project leaves those options
        /// as they are.
        /// </summary>
        private object missing = System.Type.Missing;
        /// <summary>
        /// Shared settings object. It is read to set up the controls, written back from them in
        /// calculate, and handed to the worker inside LPSettings, so the worker and this window
        /// work on the same instance.
        /// </summary>
        private LongestPathSettings settings;
        private SPAInternal.SPLog log;
        /// <summary>
        /// Task taken from a single-task selection at load time. DoWork uses it as the end task
        /// instead of reading the selection again.
        /// </summary>
        private MSP.Task activeTask;
        private bool haveActiveTask;
        /// <summary>
        /// A new instance is created by each DoWork run. The progress, completion, report and
        /// filter code all read its counts, paths and task lookups afterwards.
        /// </summary>
        private SPA.Tools.criticalpath.CriticalPath cp;
        /// <summary>
        /// Paths from the last run that found fewer than 1000. Each inner list becomes tasks
        /// through cp.taskListFromPath, and the report's link numbers are 1-based indexes into this
        /// list.
        /// </summary>
        private List<List<string>> paths;
        /// <summary>
        /// A new worker replaces this one on every calculate call, with its handlers wired each
        /// time.
        /// </summary>
        private BackgroundWorkerEx backgroundWorkerCriticalPathCalculation;

        /// <summary>
        /// Used when a Project application is already available. Owner is set to the main window
        /// before the controls are built.
        /// </summary>
        public LongestPath(MSP.Application app, LongestPathSettings settings)
        {
            this.app = app;
            this.settings = settings;

            Owner = System.Windows.Application.Current.MainWindow;
            InitializeComponent();

        }

        // no app version - Project is launched when the window loads
        public LongestPath(LongestPathSettings settings)
        {
            // A null app tells Window_Loaded to obtain a Project instance itself.
            this.app = null;
            this.settings = settings;

            Owner = System.Windows.Application.Current.MainWindow;
            InitializeComponent();
        }

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
            // Verbose log in the application folder. Within this window only the help button's
            // error handler writes to it.
            log = new SPAInternal.SPLog(Path.Combine(settings.ApplicationFolder, "cp.log"), LogType.Verbose);
            if (app == null)
            {
                // PCUtil.LaunchProject supplies the application object when none was passed in.
                // Everything below reads app, so this has to come first.
                var util = new PCUtil();
                app = util.LaunchProject();
            }
            // Print and copy need a shown report; RunWorkerCompleted enables them once one is
            // loaded.
            buttonPrint.IsEnabled = false;
            buttonCopyToClipboard.IsEnabled = false;
			checkBoxStep3_1.IsChecked = settings.LongestPathUseBaseline;
			checkBoxStep3_2.IsChecked = settings.LongestPathShowOnePath;
			
			// Step 1 list: index 0 uses the project start and index 1 the date picker. Any failure
			// while restoring falls back to the project start.
			try
			{
                if (settings.LongestPathUseProjectStart)
                {
                    radioButtonListStep1.SelectedIndex = 0;
                }
                else
                {
                    radioButtonListStep1.SelectedIndex = 1;
                    try
                    {
                        // If the picker rejects the stored date, it falls back to now and the
                        // radio stays on the date option.
                        dateTimePickerStep1.Value = settings.LongestPathStartDate;
                    }
                    catch (Exception)
                    {
                        dateTimePickerStep1.Value = DateTime.Now;
                    }
                }
            }
			catch (Exception)
			{
                radioButtonListStep1.SelectedIndex = 0;
			}

			// Step 2 list: index 0 is the project finish, index 1 the date picker and index 2 the
			// selected task. This block only chooses between 0 and 1.
			try
			{
				if (settings.LongestPathUseProjectEnd)
				{
					radioButtonListStep2.SelectedIndex = 0;
				}
				else
				{
					radioButtonListStep2.SelectedIndex = 1;
					try
					{
						dateTimePickerStep2.Value = settings.LongestPathEndDate;
					}
					catch (Exception)
					{
						dateTimePickerStep2.Value = DateTime.Now;
					}
				}
			}
			catch (Exception)
			{
				radioButtonListStep2.SelectedIndex = 0;
			}

			haveActiveTask = false;
            // Only a selection of exactly one task counts. No task or several tasks leave the
            // third option disabled.
            MSP.Selection selection = app.TryGetActiveSelection();
			if ((selection != null) && (selection.Tasks != null) && (selection.Tasks.Count == 1))
			{
				haveActiveTask = true;
				// The Tasks collection can only be read through foreach here, so the loop stops
				// after its first item, which the count check makes the only one.
				foreach (MSP.Task task in selection.Tasks)
				{
					activeTask = task;
					break;
				}

				// The item at index 2 is the selected-task choice. Its container is enabled here
				// and the task name is shown beside it.
				ListBoxItem itemSelectedTask = radioButtonListStep2.ItemContainerGenerator.ContainerFromIndex(2) as ListBoxItem;
				itemSelectedTask.IsEnabled = true;
				labelStep2_3.IsEnabled = true;

				labelStep2_Task.IsEnabled = true;
				labelStep2_Task.Content = activeTask.Name;
			}
			else
			{
				// With no single task selected, the selected-task item is disabled so it cannot be
				// picked.
				ListBoxItem itemSelectedTask = radioButtonListStep2.ItemContainerGenerator.ContainerFromIndex(2) as ListBoxItem;
				itemSelectedTask.IsEnabled = false;

				labelStep2_Task.Content = "(no task selected)";
				labelStep2_3.IsEnabled = false;
				labelStep2_Task.IsEnabled = false;
			}
			
			buttonSelectedTaskHelp.IsEnabled = true;

			// This is the last assignment to the step 2 list in this method, so it decides the
			// loaded choice. It is index 2 when a task was captured and the saved setting asks for
			// it, and index 0 in every other case.
			try
			{
				if (haveActiveTask && settings.LongestPathUseSelectedTask)
                {
                    radioButtonListStep2.SelectedIndex = 2;
				}
				else
				{
					radioButtonListStep2.SelectedIndex = 0;
				}
			}
			catch(Exception)
			{
				radioButtonListStep2.SelectedIndex = 0;
			}

            // The MRU setting is null until it has been saved once. An empty collection is created
            // so the copy below has something to read.
            if (Properties.Settings.Default.LongestPathMRU == null)
            {
                Properties.Settings.Default.LongestPathMRU = new StringCollection();
            }
            // The history control gets its own copy of the list, and Window_Closing writes it back
            // to the setting.
            this.fileHistoryControl.FileNameHistory = new ObservableCollection<string>(Properties.Settings.Default.LongestPathMRU.ToList<string>().ToObservableCollection());

            // Preselects the open project's path unless it is still named Project1, the name
            // Project gives a new unsaved plan.
            if (app.ActiveProject != null && app.ActiveProject.Name != "Project1")
            {
                this.fileHistoryControl.SelectedFile = app.ActiveProject.FullName;
            }

            Activate();
		}

        /// <summary>
        /// Resets the bar and the cancel flag before each run. calculate then rebinds this same
        /// button to cancel.
        /// </summary>
        private void buttonCalculate_Click(object sender, RoutedEventArgs e)
        {
            this.animatedProgressBar1.Value = 0;
            this.animatedProgressBar1.State = ActiproSoftware.Windows.Controls.OperationState.Normal;
			cancelling = false;
            calculate(false);
        }

        /// <summary>
        /// Set by the first cancel click so that later clicks and progress updates are ignored.
        /// buttonCalculate_Click resets it at the start of each run.
        /// </summary>
        private bool cancelling = false;

        private void buttonCalculate_ClickCancel(object sender, RoutedEventArgs e)
        {
            // Acts once per run, and only while the worker is busy and no stop has yet been
            // requested.
            if (this.backgroundWorkerCriticalPathCalculation.IsBusy && !this.backgroundWorkerCriticalPathCalculation.CancellationPending && !cancelling)
            {
                cancelling = true;
                Globals.Log.WriteLogLine(LogType.Verbose, "Cancel clicked during LongestPath calculation");
                this.backgroundWorkerCriticalPathCalculation.StopImmediately();
                
            }
        }

        /// <summary>
        /// calculateToTask calls this with fromProjectToolbar true, which forces the selected-task
        /// end option when a task was captured at load.
        /// </summary>
        public void calculate(bool fromProjectToolbar)
        {
            // open the requested project
            string message = app.TryOpenFile(fileHistoryControl.SelectedFile);
            // A non-empty message from TryOpenFile stops the run before any worker is created or
            // any setting is changed.
            if (!string.IsNullOrEmpty(message))
            {
                MessageBox.Show("Unable to open file: " + fileHistoryControl.SelectedFile + ". " + message);
                return;
            }

			// initialize the background worker that actually calculates
            this.backgroundWorkerCriticalPathCalculation = new BackgroundWorkerEx
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            this.backgroundWorkerCriticalPathCalculation.DoWork += new DoWorkEventHandler(this.backgroundWorkerCriticalPathCalculation_DoWork);
            this.backgroundWorkerCriticalPathCalculation.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorkerCriticalPathCalculation_RunWorkerCompleted);
            this.backgroundWorkerCriticalPathCalculation.ProgressChanged += new ProgressChangedEventHandler(this.backgroundWorkerCriticalPathCalculation_ProgressChanged);
            Globals.Log.WriteLogLine(LogType.Verbose, "Initializing Worker threads");

			// This has to run before the settings copy below, so that LongestPathUseSelectedTask
			// and the worker argument both reflect the forced choice.
			if ((fromProjectToolbar == true) && (haveActiveTask == true))
			{
				this.radioButtonListStep2.SelectedIndex = 2;
			}

            // Copies every control into the shared settings. DoWork reads these values, so the
            // copy must finish before RunWorkerAsync. Empty date pickers become the current time.
            settings.LongestPathUseBaseline = checkBoxStep3_1.IsChecked.HasValue && checkBoxStep3_1.IsChecked.Value == true;
			settings.LongestPathShowOnePath = checkBoxStep3_2.IsChecked.HasValue && checkBoxStep3_2.IsChecked.Value == true;
			settings.LongestPathStartDate = (this.dateTimePickerStep1.Value == null) ? DateTime.Now : this.dateTimePickerStep1.Value.Value;
			settings.LongestPathEndDate = (this.dateTimePickerStep2.Value == null) ? DateTime.Now : this.dateTimePickerStep2.Value.Value;
            // The end flags all come from one index: 0 sets UseProjectEnd, 2 sets UseSelectedTask,
            // and 1 clears both and is passed to the worker separately as UseSettingsEndDate.
            settings.LongestPathUseProjectStart = (this.radioButtonListStep1.SelectedIndex == 0) ? true : false;
            settings.LongestPathUseProjectEnd = (this.radioButtonListStep2.SelectedIndex == 0) ? true : false;
			settings.LongestPathUseSelectedTask = (this.radioButtonListStep2.SelectedIndex == 2) ? true : false;

			// The bar starts at 5 here. Progress updates move it within 15 to 95, and completion
			// sets it to 100.
			this.animatedProgressBar1.Value = 5;
            this.textBoxProgress.AppendText(String.Format("{0}\r\n", DateTime.Now));
            this.textBoxProgress.AppendText("Calculating . . .\r\n");
            this.textBoxProgress.ScrollToEnd();

            // The same button acts as Cancel during the run. RunWorkerCompleted swaps the handlers
            // back on each way out.
            this.buttonCalculate.Click -= new RoutedEventHandler(this.buttonCalculate_Click);
            this.buttonCalculate.Click += new RoutedEventHandler(this.buttonCalculate_ClickCancel);
            this.buttonCalculate.Content = "Cancel";
            // UseSettingsEndDate tells DoWork that index 1 was chosen, which the settings flags
            // alone do not record.
            backgroundWorkerCriticalPathCalculation.RunWorkerAsync(new LPSettings { ApplicationFolder = settings.ApplicationFolder, Settings = settings, UseSettingsEndDate = this.radioButtonListStep2.SelectedIndex == 1 });
        }

        /// <summary>
        /// Treats ProgressPercentage as the number of steps still left, not as a percentage, and
        /// spreads the finished steps over 80 points above a base of 15. For example, a
        /// TotalProcessCount of 40 gives an interval of 2.0; 30 steps left means 10 done, which is
        /// 20 points, so the bar shows 35.
        /// </summary>
        private void backgroundWorkerCriticalPathCalculation_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Updates are dropped once a cancel has been requested, so the bar and log stop
            // moving.
            if (!this.backgroundWorkerCriticalPathCalculation.CancellationPending && !cancelling)
            {
                double totalPercent = 80.0;
                int total = this.cp.TotalProcessCount;
                double interval = Math.Round(totalPercent / total, 2);
                int stepsLeft = e.ProgressPercentage;
                int stepsDone = total - stepsLeft;
                double addToPercent = stepsDone * interval;
                this.animatedProgressBar1.Value = 15 + addToPercent;
                this.textBoxProgress.AppendText(e.UserState.ToString() + "\r\n");
                this.textBoxProgress.ScrollToEnd();
            }
        }

        /// <summary>
        /// Handles every end of the worker: an error, a failed calculation, success or
        /// cancellation. Each branch leaves the button as Calculate again.
        /// </summary>
        private void backgroundWorkerCriticalPathCalculation_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                this.textBoxProgress.AppendText(e.Error.Message + "\r\n");
                this.textBoxProgress.ScrollToEnd();
            }
            else if (!e.Cancelled && !this.backgroundWorkerCriticalPathCalculation.CancellationPending)
            {
                // Result holds calculatePath's return value. A value of -1 marks a failed
                // calculation, and the reason is read from cp.CalcError.
                int status = Convert.ToInt32(e.Result);
                this.animatedProgressBar1.Value = 100;
                long pathCount = this.cp.TotalPaths;
                if (status == -1)
                {
                    this.textBoxProgress.AppendText("0 paths calculated.\r\n");
                    this.textBoxProgress.AppendText(this.cp.CalcError);
                    this.textBoxProgress.ScrollToEnd();
                    this.buttonCalculate.Content = "Calculate";
                    this.buttonCalculate.Click += new RoutedEventHandler(this.buttonCalculate_Click);
                    this.buttonCalculate.Click -= new RoutedEventHandler(this.buttonCalculate_ClickCancel);
                    return;
                }

				string pathsSingularOrPlural = "";
				if (pathCount != 1)
				{
					pathsSingularOrPlural = "s";
				}

				// The {0:#,#} format adds group separators, so 12345 paths is reported as 12,345.
				this.textBoxProgress.AppendText(String.Format("Found {0}", string.Format("{0:#,#}", pathCount)) + " path" + pathsSingularOrPlural + ".\r\n");
                this.textBoxProgress.ScrollToEnd();
                
                // Fewer than 1000 paths go into the report. A larger count only produces a message
                // asking for a recalculation with the one-path option.
                if (pathCount < 1000L)
                {
                    this.paths = cp.CriticalPaths;
                    // buildReport returns the written file path, or an empty string when writing
                    // failed. In that case the browser and the buttons stay as they were.
                    string path = buildReport(settings.LongestPathShowOnePath);
                    if (path != "")
                    {
                        WebBrowserResults.Source = new System.Uri(path);
                        this.buttonPrint.IsEnabled = true;
                        this.buttonCopyToClipboard.IsEnabled = true;
                    }
					this.textBoxProgress.AppendText(String.Format("{0}\r\n", DateTime.Now));
                    this.textBoxProgress.ScrollToEnd();
                }
                else
                {
				    this.textBoxProgress.AppendText(String.Format("{0}\r\n", DateTime.Now));
				    this.textBoxProgress.ScrollToEnd();

				    string isOrWere = "were";
				    if (pathCount == 1)
				    {
					    isOrWere = "was";
				    }
                    string message = "There " + isOrWere + String.Format(" {0}", string.Format("{0:#,#}", pathCount) + " path" + pathsSingularOrPlural + " that were tied for the longest path.\r\n");
                    message += "Please recalculate with the \"Show One Path Only\" option checked.";
                    MessageBox.Show(message);
                }
            }
            else
            {
                // On cancellation the bar and browser are cleared. The Navigating handler lets a
                // null Uri through, so this clearing navigation goes ahead.
                this.textBoxProgress.AppendText("Cancelled\r\n");
			    this.textBoxProgress.ScrollToEnd();
                this.animatedProgressBar1.Value = 0;
                this.WebBrowserResults.Navigate((Uri)null);
            }
            this.buttonCalculate.Content = "Calculate";
            this.buttonCalculate.Click += new RoutedEventHandler(this.buttonCalculate_Click);
            this.buttonCalculate.Click -= new RoutedEventHandler(this.buttonCalculate_ClickCancel);
        }


        /// <summary>
        /// Runs off the UI thread with its own Project object from PCUtil.LaunchProject. It builds
        /// a new CriticalPath on that object's active project and passes it this worker.
        /// </summary>
        private void backgroundWorkerCriticalPathCalculation_DoWork(object sender, DoWorkEventArgs e)
        {
        	var workerSettings = e.Argument as LPSettings;
            PCUtil util = new PCUtil();
            var workerApp = util.LaunchProject();

            this.cp = new SPA.Tools.criticalpath.CriticalPath(workerApp.ActiveProject, workerSettings.ApplicationFolder, this.backgroundWorkerCriticalPathCalculation);
            DateTime startd;

            // The start date is the active project's start when step 1 uses the project start;
            // otherwise it is the saved date.
            if (workerSettings.Settings.LongestPathUseProjectStart == true)
            {
				startd = Convert.ToDateTime(workerApp.ActiveProject.Start);
            }
            else
            {
                startd = workerSettings.Settings.LongestPathStartDate;
            }

            MSP.Task endTask = null;
			DateTime endd;

			// The end is the project finish for index 0, the saved date for index 1, and otherwise
			// the captured task's finish. With no captured task, endd stays at DateTime.MaxValue
			// and endTask stays null.
			if (workerSettings.Settings.LongestPathUseProjectEnd == true)
			{
				endd = (DateTime)workerApp.ActiveProject.Finish;
			}
			else if (workerSettings.UseSettingsEndDate == true)
			{
				endd = workerSettings.Settings.LongestPathEndDate;
			}
			else
            {
				endd = DateTime.MaxValue;

				// the task shown to the user, not the selection: a previous run has selected all tasks
				if (haveActiveTask)
				{
					endTask = activeTask;
					endd = (DateTime)endTask.Finish;
				}
			}

			// Selects and shows all tasks through the window's application object before the
			// calculation runs.
			app.SelectAll();
            app.TryShowAllTasks();

			// The selected-task option uses the task overload with endTask; every other choice
			// uses the date overload with endd.
			if (this.settings.LongestPathUseSelectedTask == true)
			{
                e.Result = this.cp.calculatePath(startd, endTask);
			}
            else
            {
                e.Result = this.cp.calculatePath(startd, endd);
            }
        }
		
        /// <summary>
        /// Starts a run with fromProjectToolbar set, which chooses the selected-task end whenever a
        /// task was captured at load.
        /// </summary>
        public void calculateToTask()
        {
            this.calculate(true);
        }

        /// <summary>
        /// Builds a self-contained HTML page from this.paths and cp, writes it with writeFile, and
        /// returns the file path or an empty string. buttonPrint and buttonCopyToClipboard call the
        /// page's printPage and copy_to_clipboard functions through InvokeScript.
        /// </summary>
        private string buildReport(bool showOnePath)
        {
            var result = new StringBuilder();
            string runTime = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();

			result.AppendLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
			result.AppendLine("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
			result.AppendLine("<head>");
			result.AppendLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");
			result.AppendLine("<title>Belrovel Project Analyzer - Trace Tool</title>");
			result.AppendLine("<script type=\"text/javascript\"> ");
			result.AppendLine("function printPage() { window.print(); } ");
			result.AppendLine("function copy_to_clipboard() ");
			result.AppendLine("{ ");
			result.AppendLine("document.execCommand(\"SelectAll\") ");
			result.AppendLine("document.execCommand(\"Copy\") ");
			result.AppendLine("document.execCommand(\"Unselect\") ");
			result.AppendLine("} ");
			result.AppendLine("</script> ");
			result.AppendLine("<style type=\"text/css\"> ");
			result.AppendLine("<!-- ");
			result.AppendLine("body  {font: 80% Verdana, Arial, Helvetica, sans-serif; background: white; margin: 0; padding: 0; text-align: center; color: #000000;}");
			result.AppendLine(".twoColElsLtHdr #container { width: 51em; background: #FFFFFF; margin: 0 auto; border: 1px solid #000000; text-align: left;} ");
			result.AppendLine(".twoColElsLtHdr #header { background: #DDDDDD; padding: 0 10px; } ");
			result.AppendLine(".twoColElsLtHdr #header h1 { margin: 0; padding: 10px 0; }");
			result.AppendLine(".twoColElsLtHdr #mainContent {margin: 0 1em 0 1em; } ");
			result.AppendLine("--> ");
			result.AppendLine("</style>");
            // Mark of the web: the browser control loads this local file under the internet zone,
            // so the embedded script runs without the local-machine block.
            result.AppendLine("<!-- saved from url=(0014)about:internet -->");
            result.AppendLine("</head>");
            result.AppendLine("<body class=\"twoColElsLtHdr\">");
            result.AppendLine("<div id=\"container\">");
            result.AppendLine(" <div id=\"header\"><h1>Trace Tool</h1></div>");
            result.AppendLine("<div id=\"mainContent\">");
            result.AppendLine("<h2>Results</h2>");
            // Project and task names are HTML-encoded because they are user text placed inside
            // markup.
            result.AppendLine("<p>Date: <strong>" + runTime + "</strong><br />Project File: <strong>" + System.Net.WebUtility.HtmlEncode(this.app.ActiveProject.Name) + "</strong></p>");
            // Paths Found counts every path in the list, even when only the first is listed below.
            result.AppendLine("<p>Paths Found: <strong>" + this.paths.Count + "</strong>");
            result.AppendLine("<br />Duration of Longest Path: <strong>" + cp.LongestPathLengthInDays.ToString("f2") + "</strong>");
            if (showOnePath)
            {
                result.AppendLine("<p>(Only showing first path)");
            }
            result.AppendLine("</p>");
            var pathNumber = 1;
            foreach (var path in this.paths)
            {
                var list = cp.taskListFromPath(path);
                var tasksSingularOrPlural = "";
                if (list.Count != 1)
                {
                    tasksSingularOrPlural = "s";
                }

                if (list.Count > 0)
                {
                    // A path that has tasks gets a link whose data URI ends in its 1-based number.
                    // WebBrowserResults_Navigating cancels that navigation and marks the path in
                    // Project instead.
                    result.AppendLine("<p><strong>Path #" + pathNumber + ":</strong>  <a href=\"data:text/html;charset=utf-8," + pathNumber + "\">" + list.Count + " task" + tasksSingularOrPlural + "</a></p>");
                }
                else
                {
                    result.AppendLine("<p><strong>Path #" + pathNumber + ":</strong>  " + list.Count + " task" + tasksSingularOrPlural + "</p>");
                }
                result.AppendLine("<table width=\"95%\" border=\"1\" cellspacing=\"0\" cellpadding=\"4\">");
                result.AppendLine("<tr>");
                result.AppendLine("<td><strong>Project</strong></td>");
                result.AppendLine("<td><strong>ID</strong></td>");
                result.AppendLine("<td><strong>UID</strong></td>");
				result.AppendLine("<td><strong>Name</strong></td>");
				result.AppendLine("</tr>");
				foreach (MSP.Task task in list)
                {
                    result.AppendLine("<tr>");
                    result.AppendLine("<td>" + System.Net.WebUtility.HtmlEncode(task.Project) + "</td>");
                    result.AppendLine("<td>" + task.ID + "</td>");
                    result.AppendLine("<td>" + task.UniqueID + "</td>");
                    result.AppendLine("<td>" + System.Net.WebUtility.HtmlEncode(task.Name) + "</td>");
                    result.AppendLine("</tr>");
                }
                result.AppendLine("</table>");

                // With showOnePath set, only the first path's table is written.
                if (showOnePath)
                {
                    break;
                }
                pathNumber++;
            }
            result.AppendLine("<br/>");
            result.AppendLine("</div>");
            result.AppendLine("</div>");
            result.AppendLine("</BODY>");
            result.AppendLine("</HTML>");

            return writeFile(result.ToString(), settings.ApplicationFolder, settings.ApplicationTitle);
		}
		
        /// <summary>
        /// Writes html to longestpath.html in dataFolder, replacing any earlier report, and returns
        /// its full path. If the file cannot be opened or written, it shows a message titled
        /// appTitle and returns an empty string.
        /// </summary>
        private static string writeFile(string html, string dataFolder, string appTitle)
        {

            string targetFilename = dataFolder + "\\longestpath.html";

            StreamWriter writer;

            try
            {
                writer = new StreamWriter(targetFilename);
            }
            catch (Exception)
            {
                MessageBox.Show("Could not create or open the trace results file.", appTitle);
                return "";
            }
            try
            {

                writer.WriteLine(html);
            }
            catch (Exception)
            {
                MessageBox.Show("Could not write to the trace results file.", appTitle);

                return "";
            }
            finally
            {
                // Closing in finally releases the file after both a successful write and a failed
                // one. A failed open returns before any writer exists.
                writer.Close();
            }
            return targetFilename;
        }

        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
				// Help is a local page resolved from a relative path. Failures here are only
				// logged, never shown.
				string helpFile = Win32Helper.GetLocalPath(@"help\tools\longestpath\default.htm");
                System.Windows.Forms.Help.ShowHelp(null, helpFile);
            }
            catch (Exception exception)
            {
                log.WriteLogLine(LogType.Error, "Exception in ButtonHelp_Click");
                log.WriteLogLine(LogType.Error, exception.Message);
                log.WriteLogLine(LogType.Error, exception.StackTrace);
                return;
            }
        }

        /// <summary>
        /// A null Uri passes through. Targets that neither start with "data" nor end in ".html" are
        /// cancelled. Data links are cancelled as well and turned into a filter call.
        /// </summary>
        private void WebBrowserResults_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.Uri == null)
            {
                e.Cancel = false;
                return;
            }
            string filename = e.Uri.OriginalString;
            if (!filename.StartsWith("data") && !filename.EndsWith(".html"))
            {
                e.Cancel = true;
                // sometimes you get an e.Url of about:blank and with a body with simple html segments of the results file
                // just ignore and cancel events
            }

            if (filename.StartsWith("data"))
            {
                // "data:text/html;charset=utf-8,1"
                string option = filename.Substring(29);
                int pathNum = int.Parse(option);
                
                filter(pathNum);

                // Cancelling keeps the report on screen instead of loading the data URI.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Marks in Project the tasks of the 1-based path pathNum, then shows only marked tasks.
        /// The wait cursor is set back to the arrow at the end.
        /// </summary>
        private void filter(int pathNum)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            List<ErrorTasks> markingErrors = new List<ErrorTasks>();
            MSP.PjCalculation previousCalculation = app.Calculation;
            try
            {
                // Automatic calculation is switched off while many Marked fields change. The
                // finally block turns it back on only if it was automatic before, so a manual
                // setting is kept.
                this.app.OptionsCalculation(false, this.missing, this.missing, this.missing, this.missing, this.missing, this.missing, this.missing, this.missing, this.missing, this.missing, this.missing, this.missing, this.missing, this.missing, this.missing);
                // Clears Marked on every task that is not a subproject so that only the chosen
                // path stays marked. Blank rows come back as null and are skipped, and tasks that
                // refuse the change are passed over silently.
                foreach (MSP.Task task in app.ActiveProject.Tasks)
                {
                    if (task != null && task.Subproject.Length <= 0)
                    {
                        try
                        {
                            task.Marked = false;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // pathNum is 1-based, so link 1 reads this.paths[0].
                List<string> path = this.paths[pathNum - 1];
                List<MSP.Task> tasks = this.cp.taskListFromPath(path);
                foreach (MSP.Task task in tasks)
                {
                    if (task != null && task.Subproject.Length <= 0)
                    {
                        try
                        {
                            task.Marked = true;
                        }
                        catch (System.Runtime.InteropServices.COMException)
                        {
                            // Tasks whose Marked field cannot be set are collected here and listed
                            // in an ErrorMarkingForm once calculation has been restored.
                            markingErrors.Add(new ErrorTasks(task.UniqueID, task.Project, task.Name));
                        }
                    }
                }
                OfficeUtils.ForceProjectToForeground(app);

            }
            finally
            {
                if (previousCalculation == MSP.PjCalculation.pjAutomatic)
                {
                    app.OptionsCalculation(true, this.missing, this.missing, this.missing, this.missing, this.missing, this.missing, this.missing, this.missing, this.missing, this.missing, this.missing, this.missing, this.missing, this.missing, this.missing);
                }
            }
            if (markingErrors.Count > 0)
            {
                ErrorMarkingForm form = new ErrorMarkingForm(markingErrors);
                form.ShowDialog();
            }
            // The filter is applied after the error dialog closes, so Project then shows only the
            // marked path.
            this.RunMarkedTaskFilter();
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Tries to apply the named filter and ignores any failure. If Project reports the filter
        /// missing, it creates it with a Marked equals 1 test and then applies it.
        /// </summary>
        private void RunMarkedTaskFilter()
        {
            string filterName = "SPA: Marked Tasks";
            try {
                this.app.FilterApply(filterName, false, "", "");
            }
            catch (Exception) {
            }
            if (!app.FilterExists(filterName))
            {
                this.app.FilterEdit(filterName, true, true, true, false, "", "Marked", "", "equals", 1, "And", false, false);
            }
            this.app.FilterApply(filterName, false, "", "");

        }

        private void buttonPrint_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserResults.InvokeScript("printPage");
        }

        private void buttonCopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserResults.InvokeScript("copy_to_clipboard");
        }

        /// <summary>
        /// Replaces the stored MRU with the control's history and saves the settings, so
        /// Window_Loaded finds it on the next open.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Properties.Settings.Default.LongestPathMRU.Clear();
            foreach (var item in this.fileHistoryControl.FileNameHistory)
            {
                Properties.Settings.Default.LongestPathMRU.Add(item);
            }
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Calculate is enabled only when the name is non-empty and the file exists on disk.
        /// </summary>
        private void fileHistoryControl_FileSelectionChanged(object sender, RoutedEventArgs e)
        {
            this.buttonCalculate.IsEnabled = false;
            if (!String.IsNullOrEmpty(this.fileHistoryControl.SelectedFile))
            {
                this.buttonCalculate.IsEnabled = File.Exists(this.fileHistoryControl.SelectedFile);

            }
        }

		/// <summary>
		/// Opens the selected-task help popup next to its button. StaysOpen set to false lets a
		/// click elsewhere close it, and buttonWhatHelpClose_Click closes it directly.
		/// </summary>
		private void buttonSelectedTaskHelp_Click(object sender, RoutedEventArgs e)
		{
			popupSelectedTaskHelp.Placement = PlacementMode.Relative;
			popupSelectedTaskHelp.PlacementTarget = buttonSelectedTaskHelp;
			popupSelectedTaskHelp.IsOpen = true;
			popupSelectedTaskHelp.StaysOpen = false;
		}

		private void buttonWhatHelpClose_Click(object sender, RoutedEventArgs e)
		{
			popupSelectedTaskHelp.IsOpen = false;
		}
	}
}
