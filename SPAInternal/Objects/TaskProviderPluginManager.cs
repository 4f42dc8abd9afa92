/*
 * A process-wide singleton that loads ITaskProvider plug-ins on the first request and returns that
 * same list on every later call. Creating the instance and loading the list both run under one
 * lock, so concurrent first calls load the plug-ins only once.
 */
using System.Collections.Generic;
using PluginManager;
using SPACommon;

namespace SPAInternal.Objects
{
    public sealed class TaskProviderPluginManager
    {
        private static TaskProviderPluginManager instance = null;
        private static readonly object lockObject = new object();
        /// <summary>
        /// Stays null until the first request. After that, every caller gets this same list, so
        /// changes one caller makes are seen by all.
        /// </summary>
        private List<ITaskProvider> taskProviderList;

        private TaskProviderPluginManager()
        {
        }

        public static TaskProviderPluginManager Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new TaskProviderPluginManager();
                    }
                    return instance;
                }
            }
        }

        public List<ITaskProvider> GetTaskProviderList()
        {
            lock (lockObject)
            {
                if (taskProviderList == null)
                {
                    PluginLoader loader = new PluginLoader();
                    // Whatever is found is cached, including an empty list. Plug-in files added
                    // later are not picked up by this instance.
                    taskProviderList = loader.GetPluginList<ITaskProvider>(typeof(ITaskProvider));
                }
                return taskProviderList;
            }
        }
    }
}
