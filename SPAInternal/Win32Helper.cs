using System;
using System.IO;

namespace SPAInternal
{
    /// <summary>
    /// Folders the program reads from and writes to.
    /// </summary>
    public class Win32Helper
    {
        /// <summary>
        /// The application folder.
        /// </summary>
        public static string GetSPALocation()
        {
            // The base folder of the app domain, independent of the current working directory.
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// The Templates folder in the application folder.
        /// </summary>
        public static string GetSPATemplateLocation()
        {
            return Path.Combine(GetSPALocation(), "Templates");
        }

        /// <summary>
        /// Where documents are written unless the user chooses another folder; created on first use.
        /// </summary>
        public static string GetSPADocumentOutputLocation()
        {
            // SpecialFolderOption.Create creates Documents itself if it is missing; the subfolder
            // is created below.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create), "Belrovel Project Analyzer");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        /// <summary>
        /// A path relative to the application folder.
        /// </summary>
        public static string GetLocalPath(string relativePath)
        {
            // An absolute relativePath is returned unchanged, because Path.Combine drops the first
            // part in that case.
            return Path.Combine(GetSPALocation(), relativePath);
        }
    }
}
