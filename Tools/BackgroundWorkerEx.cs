using System.ComponentModel;
using System.Threading;

namespace SPA.Tools
{
    /// <summary>
    /// A background worker that can also be stopped at once, without waiting for the work to look at CancellationPending
    /// </summary>
    public class BackgroundWorkerEx : BackgroundWorker
    {
        private Thread workerThread;

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            // Kept so StopImmediately, called from another thread, can abort the thread running
            // the work.
            workerThread = Thread.CurrentThread;
            try
            {
                base.OnDoWork(e);
            }
            catch (ThreadAbortException)
            {
                // Setting Cancel makes the completed event report Cancelled; ResetAbort keeps the
                // abort from being rethrown after this catch.
                e.Cancel = true;
                Thread.ResetAbort();
            }
            finally
            {
                workerThread = null;
            }
        }

        public void StopImmediately()
        {
            CancelAsync();
            // Read once into a local, because the worker thread clears the field in its finally
            // block.
            Thread thread = workerThread;
            if (thread != null)
            {
                thread.Abort();
            }
        }
    }
}
