using System;

namespace SPACommon.Objects
{
    public class TaskExtractionArgs : EventArgs
    {
        public string ProjectFile { get; set; }
        public string StatusText { get; set; }
        public bool TaskExtracted { get; set; }
        public bool LastTask { get; set; }
        /// <summary>
        /// Number of tasks to extract, -1 if unknown or not currently extracting
        /// </summary>
        public int TaskCount { get; set; }
        public bool NewFile { get; set; }

        public TaskExtractionArgs() {
            // -1 marks an unknown count, because 0 would read as an extraction with no tasks.
            TaskCount = -1;
        }

    }
}
