/*
 * Builds one Microsoft Word document per input file that summarises tasks with hard date
 * constraints. RunReport checks that Word is installed, then calls Generate for each file and
 * records an OutputDefinition for every file that succeeds. Generate opens a template in the Word
 * instance held in app and sorts the tasks into four constraint groups. It then writes a summary
 * table whose rows AddTableItem fills, giving each non-empty group a detail table on its own page,
 * reached by a hyperlink to a bookmark. HadError and LastError report failures, and ResetError
 * clears them when each run starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SPACommon;
using SPACommon.Objects;
using SPAInternal;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Word;
using System.IO;
using System.Windows;

namespace Reports
{
    public class HardContraintsReport : ISPAReport
    {
        /// <summary>
        /// Word interop takes optional arguments by ref, and Missing.Value tells it to use the
        /// default; otrue and ofalse are boxed so they can also be passed by ref.
        /// </summary>
        private Object missing = System.Reflection.Missing.Value;
        private object otrue = true;
        private object ofalse = false;

        ReportUtils reportUtils = new ReportUtils();
        /// <summary>
        /// Numbers the bookmarks of the detail tables; Generate sets it back to 1 for each
        /// document, so every document starts again at table1.
        /// </summary>
        private int tableId = 1;

        /// <summary>
        /// Kept across calls so that all files in one run open in the same Word instance and
        /// DisplayReport can bring that instance forward later.
        /// </summary>
        private Microsoft.Office.Interop.Word._Application app;

        public string Id
        {
            get { return "{08BFEAF5-42F8-417f-89F9-E2ADED28D437}"; }
        }

        public string ReportName
        {
            get { return "Hard Constraints Report"; }
        }

        public string ReportDescription
        {
            get
            {
                return "A custom report that outlines hard constraints such as MFO, MSO, SNLT, FNLT.";
            }
        }

        public bool DisplayReport()
        {
            bool result = true;
            try
            {
                // Any exception while reaching Word becomes a false result with a message in
                // LastError; HadError is left unchanged.
                if (app != null && app.ActiveWindow != null)
                {
                    SPAInternal.OfficeUtils.ForceWordToForeground(app);
                }
            }
            catch(Exception ex)
            {
                result = false;
                lastError = ex.Message + ".  You may have already closed Microsoft Word.  To view the report, please select Analyze and save the report.";
            }
            return result;
        }

        public bool RunReport(Dictionary<ExtractedTaskInformation, List<IBelrovelTask>> tasks, Dictionary<ExtractedTaskInformation, List<Score>> scores, object data)
        {

            // Clearing the errors and FinalOutputs first keeps results from an earlier run out of
            // this one.
            ResetError();
            FinalOutputs.Clear();
            string fileName = "";

            try
            {
                if (!SPAInternal.OfficeUtils.IsWordInstalled())
                {
                    lastError = "Microsoft Word is not installed on this computer.  The Hard Constraints report requires Microsoft Word.";
                    return false;
                }

                if (tasks.Count > 0)
                {
                    if (tasks.Count == 1)
                    {
                        fileName = tasks.Keys.First().FileName;
                    }
                    else if (tasks.Count > 1)
                        fileName = "Multiple files";
                    else
                        fileName = "No files";

                    foreach (ExtractedTaskInformation file in tasks.Keys)
                    {
                        List<IBelrovelTask> taskslist = tasks[file];
                        // The status date comes from the first task of each file, so an empty task
                        // list throws ArgumentOutOfRangeException, which the catch below records
                        // as the error.
                        if (!Generate(taskslist, taskslist[0].StatusDate, file.FileName))
                        {
                            // Generate has already filled lastError; returning here skips the
                            // remaining files, while the outputs added for earlier files stay in
                            // FinalOutputs.
                            hadError = true;
                            return false;
                        }
                        // The display name is the input path without folder or extension, so
                        // Plan.mpp gives Plan.
                        FinalOutputs.Add(new OutputDefinition() { HasOutputFile = true, DisplayName = Path.GetFileNameWithoutExtension(file.FileName),
                            InputName = file.FileName,
                            HasOutputDisplay = false, OutputFileName= "internal", SmallImageFile = "Word.png" });
                    }
                }
                else
                {
                    // An empty dictionary returns false with a message but leaves HadError false.
                    lastError = "No tasks to analyze";
                    return false;
                }
            }
            catch (Exception excep)
            {
                this.hadError = true;
                this.lastError = excep.Message;
            }
            
            // An exception caught above has set hadError, so the result is false in that case.
            return !this.hadError;
        }

        /// <summary>
        /// Fills one document for one file and returns false with lastError set on any exception
        /// instead of throwing.
        /// </summary>
        public bool Generate(List<IBelrovelTask> tasks, DateTime statusDate, string fileName)
        {
                //Generate a Word report

            Dictionary<string, IBelrovelTask> mfoTasks = new Dictionary<string, IBelrovelTask>();
            // Each group is keyed by UniqueID, so a duplicate UniqueID in one group makes Add
            // throw and Generate return false; tasks with any other constraint type are left out.
            Dictionary<string, IBelrovelTask> mstTasks = new Dictionary<string, IBelrovelTask>();
            Dictionary<string, IBelrovelTask> snltTasks = new Dictionary<string, IBelrovelTask>();
            Dictionary<string, IBelrovelTask> fnltTasks = new Dictionary<string, IBelrovelTask>();

            tableId = 1;

            bool okay = true;
            try
            {
                // Word is started only when no instance is held yet, and the second check catches
                // a failed start.
                if (app == null)
                {
                    app = reportUtils.StartWord();
                }
                if (app == null)
                {
                    lastError = "Error launching Microsoft Word";
                    return false;
                }
                app.Visible = true;

                string templateFile = Path.Combine(SPAInternal.Win32Helper.GetSPATemplateLocation(), "Hard Constraints Report.dot");
                // Documents.Open needs its arguments as objects by ref; the third argument opens
                // the template read-only and the fourth keeps it off the recent files list.
                object template = templateFile;
                //Create doc
                Document doc = app.Documents.Open(ref template, ref missing, ref otrue,
                        ref ofalse, ref missing, ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing, ref missing);

                foreach (IBelrovelTask task in tasks)
                {
                    switch(task.ConstraintType)
                    {
                        case ConstraintType.MandatoryFinish:
                            mfoTasks.Add(task.UniqueID, task);
                            break;
                        case ConstraintType.MandatoryStart:
                            mstTasks.Add(task.UniqueID, task);
                            break;
                        case ConstraintType.StartNoLaterThan:
                            snltTasks.Add(task.UniqueID, task);
                            break;
                        case ConstraintType.FinishNoLaterThan:
                            fnltTasks.Add(task.UniqueID, task);
                            break;
                    }
                }

                // Going to the last page and then to the end of the story puts the cursor after
                // all the template content, so the header lines are appended.
                object objDirection = Microsoft.Office.Interop.Word.WdGoToDirection.wdGoToLast;
                object objWhat = Microsoft.Office.Interop.Word.WdGoToItem.wdGoToPage;

                doc.GoTo(ref objWhat, ref objDirection, ref missing, ref missing);
                object unit = Microsoft.Office.Interop.Word.WdUnits.wdStory;
                doc.ActiveWindow.Selection.EndKey(ref unit, ref missing);
                doc.ActiveWindow.Selection.TypeText("Project Filename: " + fileName);
                doc.ActiveWindow.Selection.TypeParagraph();

                // DateTime.MinValue counts as no status date, which prints the line as "Project
                // Status Date:" with nothing after it.
                string statusDateString = statusDate == DateTime.MinValue ? "" : statusDate.ToShortDateString();

                doc.ActiveWindow.Selection.TypeText(String.Format("Project Status Date:{0}", statusDateString));
                doc.ActiveWindow.Selection.TypeParagraph();
                doc.ActiveWindow.Selection.TypeParagraph();

                // Two columns and five rows: a header row plus one row for each constraint group,
                // matching rows 2 to 5 below.
                Table newTable = this.reportUtils.CreateWordTable(doc, 2, 5, Microsoft.Office.Interop.Word.WdTableFormat.wdTableFormatElegant);

                newTable.Rows[1].Cells[1].Range.Text = "Hard Constraint";
                newTable.Rows[1].Cells[2].Range.Text = "Tasks";

                // Finish constraints show each task's Finish date and start constraints its Start
                // date. The call order fixes the bookmark numbers: if only the first and last
                // groups have tasks, they get table1 and table2.
                AddTableItem(2, newTable, "Must Finish On (Date)", mfoTasks, doc, true);
                AddTableItem(3, newTable, "Must Start On (Date)", mstTasks, doc, false);
                AddTableItem(4, newTable, "Start No Later Than (Date)", snltTasks, doc, false);
                AddTableItem(5, newTable, "Finish No Later Than (Date)", fnltTasks, doc, true);

                app.Visible = true;
                SPAInternal.OfficeUtils.ForceWordToForeground(app);
            }
            catch (Exception excep)
            {
                // The stack trace is added to the message so the failing step can be found.
                this.lastError = excep.Message + Environment.NewLine + excep.StackTrace;
                okay = false;
            }
            return okay;
        }

        /// <summary>
        /// Writes one summary row. A non-empty group also gets a page-broken detail table, and the
        /// row's count links to that table's bookmark.
        /// </summary>
        private void AddTableItem(int row, Table table, string itemName, Dictionary<string, IBelrovelTask> items, Document doc, bool useFinish)
        {
            //Get ID tasks
            table.Rows[row].Cells[1].Range.Text = itemName;
            if(items.Count > 0)
            {
                object unit = Microsoft.Office.Interop.Word.WdUnits.wdStory;
                // The page break goes at the end of the document so that each detail table starts
                // on a new page after everything written before it.
                doc.ActiveWindow.Selection.EndKey(ref unit, ref missing);
                object breakType = Microsoft.Office.Interop.Word.WdBreakType.wdPageBreak;
                doc.ActiveWindow.Selection.Range.InsertBreak(ref breakType);

                doc.ActiveWindow.Selection.EndKey(ref unit, ref missing);

                doc.ActiveWindow.Selection.TypeText(itemName);

                // Four columns and one row per task plus a header, so three tasks give four rows.
                Table detailTable = this.reportUtils.CreateWordTable(doc, 4, items.Count + 1, WdTableFormat.wdTableFormatWeb1);

                object bookmark = "table" + this.tableId.ToString();
                object range = detailTable.Range;
        
                // Bookmarking the whole table range gives the summary hyperlink a target inside
                // the document.
                doc.Bookmarks.Add(bookmark.ToString(), ref range);

                detailTable.Rows[1].Cells[1].Range.Text = "Task";
                detailTable.Rows[1].Cells[2].Range.Text = "ID";
                detailTable.Rows[1].Cells[3].Range.Text = "Unique ID";
                detailTable.Rows[1].Cells[4].Range.Text = itemName;

                int index = 2;
                foreach (string key in items.Keys)
                {
                    IBelrovelTask task = items[key];
                    // The shown unique id is the part after the first '|', so "a|42" gives 42; an
                    // id without '|' throws, and Generate turns that into false.
                    string[] substrings = task.UniqueID.Split('|');
                    string uniqueId = substrings[1];
                    detailTable.Rows[index].Cells[1].Range.Text = task.Name;
                    detailTable.Rows[index].Cells[2].Range.Text = task.ID;
                    detailTable.Rows[index].Cells[3].Range.Text = uniqueId;
                    detailTable.Rows[index].Cells[4].Range.Text = useFinish ? task.Finish.ToShortDateString() : task.Start.ToShortDateString();
                    index++;
                }

                //Create hyperlink
                object textToDisplay = items.Count.ToString();

                // The third argument is the sub-address, so the count in the summary cell links to
                // the bookmark instead of an external address.
                doc.Hyperlinks.Add(table.Rows[row].Cells[2].Range, ref missing, ref bookmark, ref missing, ref textToDisplay, ref missing);

                // The counter advances only when a detail table was made, which keeps bookmark
                // names consecutive.
                this.tableId++;
            }
            else
            {
                // An empty group shows 0 as plain text, with no page and no link.
                table.Rows[row].Cells[2].Range.Text = items.Count.ToString();
            }
        }


        bool hadError = false;
        public bool HadError
        {
            get { return this.hadError; }
        }

        string lastError = "";
        public string LastError
        {
            get { return lastError; }
        }

        public bool NeedsReportSettings
        {
            get { return false; }
        }

        /// <summary>
        /// True because this report draws its own output in Word instead of handing it to an
        /// external renderer.
        /// </summary>
        public bool BuiltInRenderer
        {
            get { return true; }
        }

        public List<string> SupportedRenderers
        {
            get
            {
                return new List<string>() 
                {
                    "{6C818566-AED2-43eb-B7ED-43518425623C}"
                };
            }
        }

        private void ResetError()
        {
            lastError = "";
            hadError = false;
        }

        List<OutputDefinition> finalOutputs = null;

        public List<OutputDefinition> FinalOutputs 
        {
            get 
            {
                // Created on first read so that RunReport can always call Clear and Add on it.
                if(finalOutputs == null)
                    finalOutputs = new List<OutputDefinition>();
                return finalOutputs;
            }
        }
    }
}
