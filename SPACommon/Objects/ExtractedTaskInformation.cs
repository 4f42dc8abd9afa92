/*
 * A key naming one file of a project set and whether a prefilter was applied. Equals and
 * GetHashCode are overridden, so two separately built keys for the same file find the same entry
 * in a dictionary or set.
 */
using System;

namespace SPACommon.Objects
{
    /// <summary>
    /// Identifies the tasks extracted from one file of a project set
    /// </summary>
    [Serializable]
    public class ExtractedTaskInformation
    {
        public string ProjectSet { get; set; }
        public string FileName { get; set; }
        public bool PrefilterApplied { get; set; }

        /// <summary>
        /// Equal only when all three values match; the strings are compared ordinally, and null
        /// equals null.
        /// </summary>
        public override bool Equals(object obj)
        {
            ExtractedTaskInformation other = obj as ExtractedTaskInformation;
            return other != null && other.ProjectSet == ProjectSet && other.FileName == FileName && other.PrefilterApplied == PrefilterApplied;
        }

        public override int GetHashCode()
        {
            // Joining the same three values that Equals compares means equal keys always give the
            // same hash.
            return (ProjectSet + "|" + FileName + "|" + PrefilterApplied).GetHashCode();
        }
    }
}
