using System.Collections.Generic;

namespace SPACommon
{
    /// <summary>
    /// A task provider plug-in: filters the tasks of the scheduling tool.
    /// </summary>
    public interface ITaskProvider
    {
        string Id { get; }
        string LastError { get; }
        bool RunFilter(string filterName);
        bool RunCustomFilter(List<string> arguments);
        bool PerformFilterOnTasks(List<string> uniqueIds);
    }
}
