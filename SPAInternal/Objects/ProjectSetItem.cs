using System;
using System.Collections.Generic;

namespace SPAInternal.Objects
{
    /// <summary>
    /// A named set of project files analysed together.
    /// </summary>
    [Serializable]
    public class ProjectSetItem
    {
        /// <summary>
        /// Created empty on first read, so callers and the XML serializer can add to it without a
        /// null check. Setting it to null gives a new empty list on the next read.
        /// </summary>
        private List<ProjectFileSet> projectFiles;

        public string Name { get; set; }
        public ProjectSetType ProjectSetType { get; set; }

        /// <summary>
        /// The set stands for the project open in Microsoft Project rather than for files.
        /// </summary>
        public bool CurrentProjectPlaceholder { get; set; }

        public List<ProjectFileSet> ProjectFiles
        {
            get
            {
                if (projectFiles == null)
                {
                    projectFiles = new List<ProjectFileSet>();
                }
                return projectFiles;
            }
            set { projectFiles = value; }
        }
    }

    /// <summary>
    /// One file of a project set and the prefilter its tasks pass through: a named filter of Microsoft Project,
    /// or a quick filter of a field, an operator (=, &lt;&gt;, &lt;, &lt;=, &gt;, &gt;=) and a value.
    /// </summary>
    [Serializable]
    public class ProjectFileSet
    {
        /// <summary>
        /// Each file of a set carries its own prefilter settings, so files in one set can be
        /// filtered differently.
        /// </summary>
        public string FileName { get; set; }
        public bool UsingPrefilter { get; set; }
        public bool UseQuickFilter { get; set; }
        public string CustomFilterName { get; set; }
        public string QuickFilterName { get; set; }
        /// <summary>
        /// Holds one of the operator strings listed above as plain text.
        /// </summary>
        public string OperatorType { get; set; }
        public string QuickFilterValue { get; set; }
    }
}
