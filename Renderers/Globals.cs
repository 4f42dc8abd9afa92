using System;
using System.IO;

namespace Renderers
{
    public class Globals
    {
        public static string Author = "Belrovel Software";
        public static string Version = "1.0";
        public static string ApplicationTitle = "Belrovel Project Analyzer";
        public static string Organization = "Belrovel Software";

        private static SPAInternal.SPLog log = null;

        public static SPAInternal.SPLog Log
        {
            get
            {
                if (log == null)
                {
                    string mcProgramDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    string mcCompanyFolder = mcProgramDataPath + "\\" + Organization;
                    // create the new folder in program data path
                    if (!Directory.Exists(mcCompanyFolder))
                        Directory.CreateDirectory(mcCompanyFolder);

                    string mcFolder = mcCompanyFolder + "\\" + ApplicationTitle;
                    // create the new folder in program data path
                    if (!Directory.Exists(mcFolder))
                        Directory.CreateDirectory(mcFolder);

                    log = new SPAInternal.SPLog(mcFolder, "Renderers.log");
                }
                return log;
            }
        }

        public Globals()
        {
        }
    }
}
