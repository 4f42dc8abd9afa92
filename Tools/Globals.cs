using SPAInternal;

namespace SPA.Tools
{
    /// <summary>
    /// The tools' view of the program log (SPACommon and SPAInternal both hold a Globals)
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// Returns SPAInternal's log, not the cp.log that each LongestPath window opens.
        /// </summary>
        public static SPLog Log
        {
            get { return SPAInternal.Globals.Log; }
        }
    }
}
