/*
 * Keeps one process-wide list of output renderer plugins, loaded through PluginLoader on the first
 * request and looked up by Id afterwards. Instance and the list loading share one lock, so
 * concurrent first calls create one manager and load the plugins once.
 */
using System.Collections.Generic;
using System.Linq;
using PluginManager;
using SPACommon;

namespace SPAInternal.Objects
{
    public sealed class OutputRendererPluginManager
    {
        private static OutputRendererPluginManager instance = null;
        private static readonly object lockObject = new object();

        private List<IOutputRenderer> outputRendererList;

        public static OutputRendererPluginManager Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new OutputRendererPluginManager();
                    }
                    return instance;   
                }
            }
        }

        /// <summary>
        /// The first call loads the plugins and later calls return that same list object, so a
        /// change one caller makes to it is seen by every caller.
        /// </summary>
        public List<IOutputRenderer> GetOutputRendererList()
        {
            lock (lockObject)
            {
                if (outputRendererList == null)
                {
                    outputRendererList = new List<IOutputRenderer>();
                    PluginLoader loader = new PluginLoader();
                    outputRendererList = loader.GetPluginList<IOutputRenderer>(typeof(IOutputRenderer));
                }
                return outputRendererList;
            }
        }

        public IOutputRenderer GetOutputRenderer(string id)
        {
            if (outputRendererList == null) { GetOutputRendererList(); }

            // The lookup dictionary is rebuilt from the list on every call. An id with no match
            // returns null, and two plugins with the same Id make ToDictionary throw.
            var renderersById = GetOutputRendererList().ToDictionary(p => p.Id, p => p);
            if (renderersById.ContainsKey(id))
            {
                return renderersById[id];
            }
            return null;
        }
    }
}
