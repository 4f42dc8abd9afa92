using Microsoft.Office.Interop.MSProject;

namespace pculib
{
    /// <summary>
    /// Starts Microsoft Project, or returns the instance already running.
    /// </summary>
    public class PCUtil
    {
        private static Application running;
        private static readonly object lockObject = new object();

        public Application LaunchProject()
        {
            // Locked so two callers can't both see null and start two Applications; every PCUtil
            // shares the one static instance.
            lock (lockObject)
            {
                if (running == null)
                {
                    running = new Application();
                }
                return running;
            }
        }
    }
}
