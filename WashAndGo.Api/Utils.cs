using System.Diagnostics;

namespace WashAndGo.Api
{
    public static class Utils
    {
        /// <summary>
        /// Restarts Windows at once.
        /// </summary>
        public static void SystemRestart()
        {
            Process.Start("shutdown", "/r /t 0");
        }
    }
}
