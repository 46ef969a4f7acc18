// Stand-in for the SevenZip library's event arguments, raised by ChuckCore's backup while it compresses.
using System;

namespace SevenZip
{
    public class FileNameEventArgs : EventArgs
    {
        public FileNameEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(byte percentDone, byte percentDelta)
        {
            PercentDone = percentDone;
            PercentDelta = percentDelta;
        }

        public byte PercentDone { get; private set; }

        public byte PercentDelta { get; private set; }
    }
}
