namespace SPA.Tools
{
    /// <summary>
    /// A task that could not be marked in Microsoft Project
    /// </summary>
    public class ErrorTasks
    {
        /// <summary>
        /// Keeps what identifies a task whose Marked flag Project refused, so the error dialog can
        /// list it.
        /// </summary>
        public ErrorTasks(int uniqueID, string project, string name)
        {
            UniqueID = uniqueID;
            Project = project;
            Name = name;
        }

        public int UniqueID { get; private set; }
        public string Project { get; private set; }
        public string Name { get; private set; }
    }
}
