using System;

namespace SPACommon.Objects
{
    /// <summary>
    /// This is the payload of OutputRequestDelegate.
    /// </summary>
    public class RendererEventArgs : EventArgs
    {
        /// <summary>
        /// The file whose tasks the request is about
        /// </summary>
        public ExtractedTaskInformation Key { get; set; }
        /// <summary>
        /// The score whose matched tasks are asked for
        /// </summary>
        public Score Score { get; set; }
    }
}
