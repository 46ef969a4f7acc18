using System;
using System.IO;

namespace ChuckCore.Helpers
{
    /// <summary>
    /// The application whose traces the engine washes, and the engine's folder for its own files.
    /// </summary>
    public static class GlobalVariables
    {
        private static string _applicationName;

        public static void Set(string applicationName)
        {
            _applicationName = applicationName;
        }

        /// <summary>
        /// The folder named after the application under the user's local application data,
        /// created when missing.
        /// </summary>
        public static string GetChuckDocumentsDirectory()
        {
            string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _applicationName);
            Directory.CreateDirectory(directory);
            return directory;
        }
    }
}
