namespace SPA.Tools.criticalpath
{
    /// <summary>
    /// What the Longest Path window hands its background worker
    /// </summary>
    public class LPSettings
    {
        public string ApplicationFolder { get; set; }
        public LongestPathSettings Settings { get; set; }
        public bool UseSettingsEndDate { get; set; }
    }
}
