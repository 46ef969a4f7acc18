// Stand-in for the AbLogger library: the error handler that ChuckCore logs to.
// It writes each line with a time stamp to the file the caller names, or to Trace when no file is given.
using System;
using System.Diagnostics;
using System.IO;

namespace AbLogger
{
    public class ErrorHandler
    {
        private readonly object _lock = new object();
        private readonly string _logFile;

        public ErrorHandler(string logFile = null)
        {
            _logFile = logFile;
        }

        public void LogInfo(string message)
        {
            Write("INFO", message);
        }

        public void LogInfo(string message, Exception exception)
        {
            Write("INFO", message + " " + exception);
        }

        public void LogException(Exception exception)
        {
            Write("EXCEPTION", exception.ToString());
        }

        public void LogException(string message, Exception exception)
        {
            Write("EXCEPTION", message + " " + exception);
        }

        public void LogErrorMessage(string message)
        {
            Write("ERROR", message);
        }

        public void HandleFatalException(FatalExecutionEngineException exception)
        {
            Write("FATAL", exception.ToString());
        }

        private void Write(string level, string message)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message;
            if (_logFile == null)
            {
                Trace.WriteLine(line);
                return;
            }
            lock (_lock)
            {
                File.AppendAllText(_logFile, line + Environment.NewLine);
            }
        }
    }
}
