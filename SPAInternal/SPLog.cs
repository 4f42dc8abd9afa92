using System;
using System.IO;

namespace SPAInternal
{
    /// <summary>
    /// Appends dated lines to a log file; lines below the log's level are left out.
    /// </summary>
    public class SPLog
    {
        /// <summary>
        /// The lock is static, so lines from every SPLog instance are written one at a time, even
        /// when they share a file.
        /// </summary>
        private static readonly object lockObject = new object();
        private string fileName;
        private LogType level;

        public SPLog(string fileName, LogType level)
        {
            this.fileName = fileName;
            this.level = level;
        }

        /// <summary>
        /// Without a level, Info and above are logged.
        /// </summary>
        public SPLog(string folder, string fileName)
            : this(Path.Combine(folder, fileName), LogType.Info)
        {
        }

        public SPLog(string folder, string fileName, LogType level)
            : this(Path.Combine(folder, fileName), level)
        {
        }

        public void WriteLogLine(LogType type, string message)
        {
            // Off turns off every line. Otherwise the check relies on LogType values being ordered
            // by importance.
            if (level == LogType.Off || type < level)
            {
                return;
            }
            try
            {
                lock (lockObject)
                {
                    // The file is opened and closed for each line, so nothing stays open between
                    // writes.
                    File.AppendAllText(fileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + type + ": " + message + Environment.NewLine);
                }
            }
            catch (IOException)
            {
                // a log that cannot be written does not stop the program
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    public class Globals
    {
        private static SPLog log;

        /// <summary>
        /// The program's log in the application data folder.
        /// </summary>
        public static SPLog Log
        {
            get
            {
                if (log == null)
                {
                    log = new SPLog(SPACommon.Globals.AppDataFolder, "SPA.log");
                }
                return log;
            }
        }
    }
}
