/*
 * Extracts tasks from Microsoft Project files through Office interop and converts each one into an
 * IBelrovelTask using task driver plugins. ExtractTasks clears the shared error and warning lists,
 * then hands each Microsoft Project set to ConvertProjectFiles. That method launches Project once
 * through CreateInstance, opens each file, resets its filters, optionally applies a prefilter,
 * selects all tasks and passes each task to ConvertTask. Converted tasks are collected per file
 * into the caller's dictionary, and progress goes out through TaskExtractionEvent. Failures are
 * reported as text added to ErrorList rather than thrown, and any error stops further extraction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Office.Interop.MSProject;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.PowerPoint;
using SPACommon;
using pculib;
using PluginManager;
using SPACommon.Objects;
using SPAInternal.Objects;

namespace SPAInternal
{
    public class TaskAbstracter
    {
        /// <summary>
        /// Passed for the optional COM arguments of WindowActivate, which are left at their
        /// defaults.
        /// </summary>
        private object missing = System.Type.Missing;
        /// <summary>
        /// The running Project application. CreateInstance sets it once, and it stays null when the
        /// launch fails, which makes ConvertProjectFiles skip every file.
        /// </summary>
        private
        Microsoft.Office.Interop.MSProject._MSProject app;
        private PCUtil pcUtil;
        private List<string> errorList;
        private List<string> warningList = null;
        private Dictionary<string, string> projectFilesExtracted = new Dictionary<string, string>();
        /// <summary>
        /// Raised when each file starts, once its task count is known, at its end, and for every
        /// update a task driver sends through TaskExtractionUpdate.
        /// </summary>
        public EventHandler<TaskExtractionArgs> TaskExtractionEvent;

        /// <summary>
        /// Created on first access, so reading it never yields null; ExtractTasks clears it at the
        /// start of each run.
        /// </summary>
        public List<string> ErrorList
        {
            get
            {
                if (errorList == null)
                {
                    errorList = new List<string>();
                }
                return errorList;
            }
        }

        public List<string> WarningList
        {
            get
            {
                if (warningList == null)
                {
                    warningList = new List<string>();
                }
                return warningList;
            }
        }

        public TaskAbstracter()
        {
            pcUtil = new PCUtil();
        }

        /// <summary>
        /// Only Microsoft Project sets reach a prefilter. Primavera records an error and returns
        /// false, and any other set type returns false with no error.
        /// </summary>
        public bool RunPrefilter(bool quickFilter, List<string> arguments, ProjectSetType setType)
        {
            switch (setType)
            {
                case ProjectSetType.MicrosoftProject:
                    return RunProjectPrefilter(quickFilter, arguments);
                case ProjectSetType.Primavera:
                    ErrorList.Add("Primavera not supported");
                    break;
            }

            return false;
        }

        /// <summary>
        /// Uses the first task provider whose Id equals the fixed identifier and stops searching;
        /// if none matches, it returns false and records nothing. A quick filter passes the whole
        /// argument list to RunCustomFilter; otherwise only arguments[0] goes to RunFilter, so the
        /// list must hold at least one item. The provider's LastError is appended after either
        /// call, whether or not the call succeeded.
        /// </summary>
        private bool RunProjectPrefilter(bool quickFilter, List<string> arguments)
        {
            List<ITaskProvider> taskProviderList = TaskProviderPluginManager.Instance.GetTaskProviderList();

            bool result = false;
            foreach (ITaskProvider taskProvider in taskProviderList)
            {
                if (taskProvider.Id == "E42E8CE9-86BB-4e9a-9241-A5DA8D04CCD7")
                {
                    if (quickFilter)
                    {
                        result = taskProvider.RunCustomFilter(arguments);
                        ErrorList.Add(taskProvider.LastError);
                    }
                    else
                    {
                        result = taskProvider.RunFilter(arguments[0]);
                        ErrorList.Add(taskProvider.LastError);
                    }
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Launches Project only when no instance exists yet. A launch failure is recorded with its
        /// message and stack trace instead of being thrown, and app stays null.
        /// </summary>
        public void CreateInstance()
        {
            if (app == null)
            {
                try
                {
                    app = pcUtil.LaunchProject();
                }
                catch (Exception ex)
                {
                    ErrorList.Add(string.Format("{0}{1}{2}", new object[] { ex.Message, System.Environment.NewLine, ex.StackTrace }));
                }
            }
        }

        /// <summary>
        /// Goes through the sets until one fails. A Microsoft Project set fails when ErrorList
        /// holds anything after conversion, including a launch failure or a converted task's error.
        /// A Primavera set fails at once, and other set types are skipped. The caller's
        /// dictionaries are only added to here, never cleared.
        /// </summary>
        public bool ExtractTasks(Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> tasksByFile, Dictionary<String, ProjectInformation> projectInfo, List<ProjectSetItem> projectSets)
        {
            projectFilesExtracted.Clear();
            ErrorList.Clear();
            WarningList.Clear();

            foreach (ProjectSetItem projectSet in projectSets)
            {
                switch (projectSet.ProjectSetType)
                {
                    case ProjectSetType.MicrosoftProject:
                        ConvertProjectFiles(tasksByFile, projectInfo, projectSet);
                        // The return value of ConvertProjectFiles is not used here. Checking
                        // ErrorList also catches errors that a task driver reported while
                        // conversion still finished.
                        if (ErrorList.Count > 0)
                        {
                            return false;
                        }
                        break;
                    case ProjectSetType.Primavera:
                        ErrorList.Add("Primavera not supported in this release.");
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true at once when the file uses no prefilter. A named custom filter is applied
        /// directly. A quick filter is first written as the Project filter "SPA: Global Filter"
        /// from the field name, operator and value, and then applied. Each ProjectUtils call
        /// signals failure with a non-empty string, which is recorded and makes the method return
        /// false.
        /// </summary>
        private bool RunProjectGlobalPrefilter(ProjectFileSet projectFile)
        {
            string error = "";

            if (projectFile.UsingPrefilter)
            {
                if (!projectFile.UseQuickFilter)
                {
                    error = ProjectUtils.TryFilterApply(app, projectFile.CustomFilterName, false, "", "");
                    if (!string.IsNullOrEmpty(error))
                    {
                        ErrorList.Add(error);
                        return false;
                    }
                }
                else
                {
                    // Symbols are translated into Project's filter wording, so ">=" becomes "is
                    // greater than or equal to". Any other operator text leaves the literal "=" in
                    // place.
                    string useOperator = "=";
                    switch (projectFile.OperatorType)
                    {
                        case "=":
                            {
                                useOperator = "equals";
                                break;
                            }
                        case "<>":
                            {
                                useOperator = "does not equal";
                                break;
                            }
                        case "<":
                            {
                                useOperator = "is less than";
                                break;
                            }
                        case "<=":
                            {
                                useOperator = "is less than or equal to";
                                break;
                            }
                        case ">":
                            {
                                useOperator = "is greater than";
                                break;
                            }
                        case ">=":
                            {
                                useOperator = "is greater than or equal to";
                                break;
                            }
                        default:
                            break;
                    }

                    error = ProjectUtils.TryFilterEdit(app, "SPA: Global Filter",
                        true, true, true, false, "", projectFile.QuickFilterName, "", useOperator, projectFile.QuickFilterValue, "And", false, false);
                    if (!string.IsNullOrEmpty(error))
                    {
                        ErrorList.Add(error);
                        return false;
                    }

                    error = ProjectUtils.TryFilterApply(app, "SPA: Global Filter", false, "", "");
                    if (!string.IsNullOrEmpty(error))
                    {
                        ErrorList.Add(error);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Processes one set's files in order and stops at the first failing file, because each
        /// break inside the try leaves the file loop. Each file is opened (unless the set stands
        /// for the project already open), filtered, selected and converted task by task. Its task
        /// list is added to tasksByProject only when the whole file succeeds. Returns false if any
        /// step failed.
        /// </summary>
        private bool ConvertProjectFiles(Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> tasksByProject, Dictionary<string, ProjectInformation> projectInfo, ProjectSetItem projectSet)
        {
            CreateInstance();
            bool errorOccurred = false;
            if (!errorOccurred && app != null)
            {
                foreach (ProjectFileSet projectFile in projectSet.ProjectFiles)
                {
                    // The UniqueIDs that pass the prefilter, stored as both key and value; it
                    // stays empty when no prefilter is used.
                    Dictionary<string, string> filteredTasks = new Dictionary<string, string>();

                    string project = projectFile.FileName;

                    if (TaskExtractionEvent != null)
                        TaskExtractionEvent(this, new TaskExtractionArgs() { ProjectFile = projectFile.FileName, StatusText = "Beginning extraction", TaskExtracted = false, NewFile = true });

                    List<IBelrovelTask> tasks = new List<IBelrovelTask>();
                    ExtractedTaskInformation extractedTaskInfo = new ExtractedTaskInformation() { ProjectSet = projectSet.Name, FileName = projectFile.FileName, PrefilterApplied = projectFile.UsingPrefilter };
                    try
                    {
                        // A placeholder set works on the project already active in Project, so no
                        // file is opened here and its window is not activated later.
                        if (!projectSet.CurrentProjectPlaceholder)
                        {
                            string result = ProjectUtils.TryOpenFile(app, project, false);
                            if (!string.IsNullOrEmpty(result))
                            {
                                errorOccurred = true;
                                ErrorList.Add(result);
                                break;
                            }
                        }

                        // Hours per day are recorded only for the first occurrence of each file
                        // name; later sets that name the same file keep the first value.
                        if (!projectInfo.ContainsKey(project))
                        {
                            ProjectInformation pinfo = new ProjectInformation();
                            pinfo.DayDuration = app.ActiveProject.HoursPerDay;

                            projectInfo.Add(project, pinfo);
                        }

                        // These resets run before any prefilter, so each file starts from the
                        // all-tasks filter. A failure in either reset ends the whole set.
                        string error = ProjectUtils.TryApplyAllTasksFilter(app);
                        if (!string.IsNullOrEmpty(error))
                        {
                            errorOccurred = true;
                            ErrorList.Add(error);
                            break;
                        }

                        error = ProjectUtils.TryShowAllTasks(app);
                        if (!string.IsNullOrEmpty(error))
                        {
                            errorOccurred = true;
                            ErrorList.Add(error);
                            break;
                        }

                        // Selecting all while the prefilter is applied captures which tasks pass
                        // it, and the drivers receive that set in ConvertTask. A UniqueID seen
                        // twice makes Add throw, and the catch below records that as an error.
                        if (projectFile.UsingPrefilter)
                        {
                            if (!RunProjectGlobalPrefilter(projectFile))
                            {
                                errorOccurred = true;
                                break;
                            }

                            app.SelectAll();
                            if (app.ActiveSelection != null && app.ActiveSelection.Tasks != null)
                            {
                                foreach (Task t in app.ActiveSelection.Tasks)
                                {
                                    if (t != null)
                                    {
                                        filteredTasks.Add(t.UniqueID.ToString(), t.UniqueID.ToString());
                                    }
                                }
                            }
                        }

                        Dictionary<string, IBelrovelTask> convertedTasks = new Dictionary<string, IBelrovelTask>();
                        DateTime statusDate = DateTime.MinValue;
                        if (!projectSet.CurrentProjectPlaceholder)
                        {
                            // Activating the file's window makes ActiveProject refer to this file
                            // for the status date and the selection below.
                            app.WindowActivate(project, missing, missing);
                        }
                        // When the status date is null or reads as the text "NA", the tasks keep
                        // DateTime.MinValue.
                        if (app.ActiveProject.StatusDate != null && app.ActiveProject.StatusDate.ToString() != "NA")
                        {
                            statusDate = Convert.ToDateTime(app.ActiveProject.StatusDate);
                        }
                        app.SelectAll();

                        // A missing selection or an empty task list fails the file, and with it
                        // the whole extraction.
                        if (app.ActiveSelection == null)
                        {
                            errorOccurred = true;
                            ErrorList.Add("Error obtaining the active selection");
                            break;
                        }
                        else if (app.ActiveSelection.Tasks == null || app.ActiveSelection.Tasks.Count == 0)
                        {
                            errorOccurred = true;
                            ErrorList.Add("No tasks found to analyze");
                            break;
                        }

                        // Need to do this after prefilter..
                        if (projectSet.CurrentProjectPlaceholder)
                        {
                            projectSet.Name = app.ActiveProject.Name;
                        }

                        if (TaskExtractionEvent != null)
                            TaskExtractionEvent(this, new TaskExtractionArgs() { ProjectFile = projectFile.FileName, TaskExtracted = false, TaskCount = app.ActiveSelection.Tasks.Count });

                        // convertedTasks caches tasks by their UniqueID text, including outline
                        // children registered by AddToTaskDictionary. A task met again therefore
                        // gets the cached object instead of a second conversion. Tasks that no
                        // driver converts are skipped.
                        Task lastTask = null;
                        foreach (Task t in app.ActiveSelection.Tasks)
                        {
                            if (t != null)
                            {
                                lastTask = t;
                                IBelrovelTask convertedTask = null;
                                if (convertedTasks.ContainsKey(t.UniqueID.ToString()))
                                {
                                    convertedTask = convertedTasks[t.UniqueID.ToString()];
                                }
                                else
                                {
                                    convertedTask = ConvertTask(t, project, filteredTasks);
                                    if (convertedTask == null)
                                    {
                                        continue;
                                    }
                                    // Driver warnings and errors are recorded but do not stop this
                                    // loop; ExtractTasks fails the run afterward if any error was
                                    // added.
                                    if (convertedTask.HadWarning)
                                    {
                                        WarningList.Add(convertedTask.LastMessage);
                                    }
                                    if (convertedTask.HadError)
                                    {
                                        ErrorList.Add(convertedTask.LastMessage);
                                    }
                                    AddToTaskDictionary(t.UniqueID.ToString(), convertedTasks, convertedTask);
                                }

                                // The id is rewritten as the file name, a bar and the Project id,
                                // so task 42 in a.mpp becomes "a.mpp|42", which keeps ids from
                                // different files apart.
                                convertedTask.UniqueID = project + "|" + t.UniqueID;

                                if (convertedTask != null)
                                {
                                    convertedTask.StatusDate = statusDate;
                                    tasks.Add(convertedTask);
                                }
                            }
                        }

                        // The final progress event for the file, naming the last non-null task
                        // seen.
                        if (TaskExtractionEvent != null)
                            TaskExtractionEvent(this, new TaskExtractionArgs() { ProjectFile = projectFile.FileName, TaskExtracted = false, LastTask = true, StatusText = "Extracting task" + lastTask.Name });

                        tasksByProject.Add(extractedTaskInfo, tasks);
                    }
                    catch (Exception ex)
                    {
                        errorOccurred = true;
                        string message = ex.Message + System.Environment.NewLine + ex.StackTrace;
                        if (ex.InnerException != null)
                        {
                            message = message + ex.InnerException.Message + System.Environment.NewLine + ex.InnerException.StackTrace;
                        }

                        ErrorList.Add(message);
                    }
                    if (errorOccurred)
                    {
                        break;
                    }
                }
            }

            return (!errorOccurred);
        }

        /// <summary>
        /// Walks the outline tree depth first, registering each task under its own UniqueID. An id
        /// already present keeps its first task, but that task's children are still visited.
        /// </summary>
        private void AddToTaskDictionary(string projectUniqueId, Dictionary<string, IBelrovelTask> taskDictionary, IBelrovelTask convertedTask)
        {
            if (!taskDictionary.ContainsKey(projectUniqueId))
            {
                taskDictionary.Add(projectUniqueId, convertedTask);
            }

            if (convertedTask.OutlineChildren != null && convertedTask.OutlineChildren.Count > 0)
            {
                foreach (IBelrovelTask child in convertedTask.OutlineChildren)
                {
                    AddToTaskDictionary(child.UniqueID, taskDictionary, child);
                }
            }
        }

        /// <summary>
        /// Forwards driver progress with this abstracter as the sender, so listeners see a single
        /// source.
        /// </summary>
        private void TaskExtractionUpdate(Object sender, TaskExtractionArgs args)
        {
            if (TaskExtractionEvent != null)
                TaskExtractionEvent(this, args);
        }

        /// <summary>
        /// Offers the task to every driver plugin whose CanConvert accepts it. The drivers are the
        /// shared instances from TaskDriverPluginManager, so each one is reset with Initialize and
        /// given the progress callback before converting, and the result is taken from Copy. If
        /// several drivers succeed, the last one's copy is returned; a failing driver adds its
        /// error, or else its warning, to the lists. Returns null when no driver succeeds.
        /// </summary>
        private IBelrovelTask ConvertTask(Object task, string fileName, Dictionary<string, string> filteredTasks)
        {
            IBelrovelTask result = null;

            // get the list of "Task Converter" plugins
            List<IBelrovelTask> taskDrivers = TaskDriverPluginManager.Instance.GetTaskDriverList();
            foreach (IBelrovelTask t in taskDrivers)
            {
                if (t.CanConvert(task))
                {
                    t.Initialize();
                    t.ExtractionUpdate = TaskExtractionUpdate;
                    if (t.Convert(task, fileName, filteredTasks))
                    {
                        result = t.Copy();
                    }
                    else if (t.HadError)
                    {
                        ErrorList.Add(t.LastMessage);
                    }
                    else if (t.HadWarning)
                    {
                        WarningList.Add(t.LastMessage);
                    }
                }
            }
            return result;
        }
    }
}
