/*
 * Holds one report cell: its row and column, the criteria it reports, and its scores keyed by task
 * information. Each task has a single score and a full list of scores.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SPACommon.Objects
{
    [Serializable]
    public class ReportOutputItem
    {
        private SerializableDictionary<ExtractedTaskInformation, List<Score>> fullScoresByProject;
        public int RowNumber { get; set; }
        public int ColumnNumber { get; set; }
        /// <summary>
        /// Unlike FullScoresByProject, this has no lazy default and stays null until something
        /// assigns it.
        /// </summary>
        public SerializableDictionary<ExtractedTaskInformation, Score> Score { get; set; }
        public SerializableDictionary<ExtractedTaskInformation, List<Score>> FullScoresByProject
        {
            // Creates an empty dictionary on the first read, so callers can add entries without
            // checking for null; assigning null makes the next read create a fresh one.
            get
            {
                if (fullScoresByProject == null)
                {
                    fullScoresByProject = new SerializableDictionary<ExtractedTaskInformation, List<Score>>();
                }
                return fullScoresByProject;
            }
            set { fullScoresByProject = value; }
        }
        public Criteria Criteria { get; set; }
    }
}
