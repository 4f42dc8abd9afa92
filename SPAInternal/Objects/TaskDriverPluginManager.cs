/*
 * Keeps one process-wide list of task driver plugins, loaded through PluginLoader on the first
 * request. The private constructor means the manager is reached only through Instance, and
 * Instance and the list loading share one lock.
 */
using System.Collections.Generic;
using PluginManager;
using SPACommon;

namespace SPAInternal.Objects
{
    public sealed class TaskDriverPluginManager
    {
        private static TaskDriverPluginManager instance = null;
        private static readonly object lockObject = new object();
        private List<IBelrovelTask> taskDriverList;

        private TaskDriverPluginManager()
        {
        }

        public static TaskDriverPluginManager Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new TaskDriverPluginManager();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Every caller gets the same list and the same driver objects, so those drivers are shared
        /// by every task conversion.
        /// </summary>
        public List<IBelrovelTask> GetTaskDriverList()
        {
            lock (lockObject)
            {
                if (taskDriverList == null)
                {
                    taskDriverList = new List<IBelrovelTask>();
                    PluginLoader loader = new PluginLoader();
                    taskDriverList = loader.GetPluginList<IBelrovelTask>(typeof(IBelrovelTask));
                }
                return taskDriverList;
            }
        }
    }
}
