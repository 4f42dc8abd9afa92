/*
 * Holds application-wide identity strings and lazily creates one shared log under the user's
 * application data folder, inside an Organization folder that contains an ApplicationTitle folder.
 */
using System;
using System.IO;

namespace Renderers
{
    public class Globals
    {
        public static string Author = "Belrovel Software";
        public static string Version = "1.0";
        public static string ApplicationTitle = "Belrovel Project Analyzer";
        /// <summary>
        /// Organization and ApplicationTitle also serve as folder names, so changing either before
        /// the first Log access changes where the log lives.
        /// </summary>
        public static string Organization = "Belrovel Software";

        private static SPAInternal.SPLog log = null;

        public static SPAInternal.SPLog Log
        {
            get
            {
                // Only the first access builds the folders and the log; later accesses return the
                // cached instance.
                if (log == null)
                {
                    string applicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    // Paths are joined with a literal backslash separator.
                    string companyFolder = applicationDataPath + "\\" + Organization;
                    // create the new folder in program data path
                    if (!Directory.Exists(companyFolder))
                        Directory.CreateDirectory(companyFolder);

                    string applicationFolder = companyFolder + "\\" + ApplicationTitle;
                    // create the new folder in program data path
                    if (!Directory.Exists(applicationFolder))
                        Directory.CreateDirectory(applicationFolder);

                    log = new SPAInternal.SPLog(applicationFolder, "Renderers.log");
                }
                return log;
            }
        }

        public Globals()
        {
        }
    }
}
