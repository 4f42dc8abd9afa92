using System;

namespace SPA.Tools
{
    /// <summary>
    /// The Longest Path window's choices, kept between runs by the host
    /// </summary>
    public class LongestPathSettings
    {
        /// <summary>
        /// ApplicationFolder holds cp.log and longestpath.html; ApplicationTitle captions the file
        /// error messages.
        /// </summary>
        public string ApplicationFolder { get; set; }
        public string ApplicationTitle { get; set; }
        public bool LongestPathUseBaseline { get; set; }
        public bool LongestPathShowOnePath { get; set; }
        public bool LongestPathUseProjectStart { get; set; }
        public DateTime LongestPathStartDate { get; set; }
        public bool LongestPathUseProjectEnd { get; set; }
        public DateTime LongestPathEndDate { get; set; }
        /// <summary>
        /// True only for the selected-task end; the worker then traces back to that task.
        /// </summary>
        public bool LongestPathUseSelectedTask { get; set; }
    }
}
