using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace WashAndGo.Api
{
    /// <summary>
    /// Finds the processes of one program in a snapshot of the running processes, and ends them.
    /// </summary>
    public class CheckProcesses
    {
        public const string CHROME = "chrome";
        public const string INTERNETEXPLORER = "iexplore";
        public const string FIREFOX = "firefox";
        public const string OPERA = "opera";
        public const string SAFARI = "Safari";

        private readonly List<Process> _processes;

        public CheckProcesses(string processName, Process[] processes)
        {
            _processes = processes.Where(e => string.Equals(e.ProcessName, processName, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public bool IsRunning
        {
            get { return _processes.Count > 0; }
        }

        public void Kill()
        {
            foreach (Process process in _processes)
            {
                try
                {
                    process.Kill();
                }
                catch (InvalidOperationException)
                {
                    // The process has ended since the snapshot.
                }
            }
        }
    }
}
