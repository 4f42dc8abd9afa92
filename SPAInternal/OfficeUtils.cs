using System;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using MSProject = Microsoft.Office.Interop.MSProject;

namespace SPAInternal
{
    /// <summary>
    /// Finds and starts the Office programs. Here they are the stand-ins of the Office assembly: a program counts as
    /// installed when its stand-in can be loaded from the application folder. Each has one running instance, started
    /// on first use and shared by every caller; the stand-ins show no windows, so none is brought to the foreground.
    /// </summary>
    public class OfficeUtils
    {
        /// <summary>
        /// One lock guards all three programs, so a caller starting one waits while another is
        /// being started.
        /// </summary>
        private static readonly object lockObject = new object();
        private static Word._Application word;
        private static Excel._Application excel;
        private static PowerPoint._Application powerPoint;

        public static bool IsWordInstalled()
        {
            return IsInstalled("Microsoft.Office.Interop.Word.ApplicationClass");
        }

        public static bool IsExcelInstalled()
        {
            return IsInstalled("Microsoft.Office.Interop.Excel.ApplicationClass");
        }

        public static bool IsPowerPointInstalled()
        {
            return IsInstalled("Microsoft.Office.Interop.PowerPoint.ApplicationClass");
        }

        private static bool IsInstalled(string typeName)
        {
            // The assembly-qualified name restricts the search to the "Office" assembly. With
            // throwOnError false, a missing assembly or type gives null rather than an exception.
            return Type.GetType(typeName + ", Office", false) != null;
        }

        public static string GetPowerPointVersion()
        {
            // Starts PowerPoint if it isn't running yet, only to read its version.
            return GetPowerPointInstance().Version;
        }

        public static Word._Application GetWordInstance()
        {
            lock (lockObject)
            {
                // Created once and never cleared, so every caller gets the same object. A caller
                // that quits it affects all others.
                return word ?? (word = new Word.ApplicationClass());
            }
        }

        public static Excel._Application GetExcelInstance()
        {
            lock (lockObject)
            {
                return excel ?? (excel = new Excel.ApplicationClass());
            }
        }

        public static PowerPoint._Application GetPowerPointInstance()
        {
            lock (lockObject)
            {
                return powerPoint ?? (powerPoint = new PowerPoint.ApplicationClass());
            }
        }

        public static void ForceWordToForeground(Word._Application app)
        {
        }

        public static void ForceExcelToForeground(Excel._Application app)
        {
        }

        public static void ForceProjectToForeground(MSProject.Application app)
        {
        }
    }
}
