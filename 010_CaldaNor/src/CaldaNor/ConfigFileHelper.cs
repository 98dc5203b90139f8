using System;
using System.IO;

namespace CaldaNor
{
    /// <summary>
    /// Locates the configuration files of a program in the user's folders.
    /// </summary>
    public class ConfigFileHelper
    {
        private readonly string fileName;
        private readonly string programName;

        public ConfigFileHelper(string fileName, string programName)
        {
            this.fileName = fileName;
            this.programName = programName;
        }

        /// <summary>
        /// Returns the path of the program's ini file in the user's application data folder;
        /// the folder is created if it does not exist.
        /// </summary>
        public string GetUserAppSettingsIniFileName()
        {
            string directory = GetSpecialFolderFileBasePath(Environment.SpecialFolder.ApplicationData, programName);
            Directory.CreateDirectory(directory);
            return Path.Combine(directory, fileName);
        }

        /// <summary>
        /// Returns the program's folder below the special folder.
        /// </summary>
        public static string GetSpecialFolderFileBasePath(Environment.SpecialFolder specialFolder, string programName)
        {
            return Path.Combine(Environment.GetFolderPath(specialFolder), programName);
        }
    }
}
