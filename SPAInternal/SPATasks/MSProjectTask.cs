/*
 * Copies a Project interop Task's fields into this task. For a summary task, it then recursively
 * converts the outline children that pass the prefilter into OutlineChildren. Each converted task
 * raises ExtractionUpdate when a handler is set. Any failure sets HadError and LastMessage and
 * returns false instead of throwing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.MSProject;
using SPACommon;
using SPACommon.Objects;

namespace SPATasks
{
    /// <summary>
    /// Task driver plug-in: converts a Microsoft Project task, with the outline children that pass the prefilter.
    /// </summary>
    [Serializable]
    public class MSProjectTask : BelrovelTaskBase
    {
        /// <summary>
        /// This is only a type test; Convert checks the type again itself.
        /// </summary>
        public override bool CanConvert(object task)
        {
            return task is Task;
        }

        /// <param name="filteredTasks">UniqueIDs of the tasks that passed the prefilter; empty when none was applied</param>
        public override bool Convert(object task, string fileName, Dictionary<string, string> filteredTasks)
        {
            Task projectTask = task as Task;
            // Input of the wrong type is reported through the error properties, not an exception.
            if (projectTask == null)
            {
                HadError = true;
                LastMessage = "Not a Microsoft Project task";
                return false;
            }

            try
            {
                ID = projectTask.ID.ToString();
                UniqueID = projectTask.UniqueID.ToString();
                Name = projectTask.Name;
                // A value that is not a DateTime becomes DateTime.MinValue (see ToDate).
                Start = ToDate(projectTask.Start);
                Finish = ToDate(projectTask.Finish);
                // Written as System.Convert because this class's own Convert method hides the bare
                // name.
                Duration = System.Convert.ToDouble(projectTask.Duration);
                Predecessors = projectTask.Predecessors;
                ResourceNames = projectTask.ResourceNames;
                PercentComplete = System.Convert.ToInt32(projectTask.PercentComplete);
                Summary = projectTask.Summary;
                ExternalTask = projectTask.ExternalTask;
                // Mapped by numeric value onto ConstraintType.
                ConstraintType = (ConstraintType)System.Convert.ToInt32(projectTask.ConstraintType);

                if (ExtractionUpdate != null)
                {
                    // Raised once for each converted task, children included, because each child
                    // is given the same handler.
                    ExtractionUpdate(this, new TaskExtractionArgs() { ProjectFile = fileName, TaskExtracted = true, StatusText = "Extracting task " + Name });
                }

                if (Summary)
                {
                    foreach (Task child in projectTask.OutlineChildren)
                    {
                        // An empty filter means no prefilter, so every child passes. Otherwise a
                        // child missing from the filter is skipped together with its whole
                        // subtree.
                        if (filteredTasks.Count > 0 && !filteredTasks.ContainsKey(child.UniqueID.ToString()))
                        {
                            continue;
                        }
                        MSProjectTask converted = new MSProjectTask() { ExtractionUpdate = ExtractionUpdate };
                        // A failing child stops the parent and passes its message up. Children
                        // already added stay in OutlineChildren.
                        if (!converted.Convert(child, fileName, filteredTasks))
                        {
                            HadError = true;
                            LastMessage = converted.LastMessage;
                            return false;
                        }
                        OutlineChildren.Add(converted);
                    }
                }
            }
            catch (Exception ex)
            {
                HadError = true;
                // The message names the task's UniqueID and the file.
                LastMessage = "Unable to convert task " + projectTask.UniqueID + " of " + fileName + ": " + ex.Message;
                return false;
            }
            return true;
        }

        public override IBelrovelTask Copy()
        {
            // MemberwiseClone is shallow, so reference fields such as collections point to the
            // same objects as in the original.
            return (IBelrovelTask)MemberwiseClone();
        }

        private static DateTime ToDate(object value)
        {
            // Any value that is not a DateTime maps to DateTime.MinValue.
            return value is DateTime ? (DateTime)value : DateTime.MinValue;
        }
    }
}
