using System;
using System.IO;

namespace SPACommon
{
    public class Globals
    {
        /// <summary>
        /// The program's folder under the user's application data, created on first use
        /// </summary>
        public static string AppDataFolder
        {
            get
            {
                // SpecialFolderOption.Create makes the base folder exist. CreateDirectory below
                // also makes the intermediate folder. This runs on every read of the property.
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Belrovel Software", "Belrovel Project Analyzer");
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                return folder;
            }
        }
    }
}
