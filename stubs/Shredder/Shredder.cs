// Stand-in for the Shredder library: overwrites the listed files as the chosen method says, deletes
// them, and reports each deleted file and the end of the run through the caller's callbacks.
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Shredder
{
    public class Shredder
    {
        public enum DeleteMethods
        {
            Deletion,
            Zeros
        }

        public delegate bool DeleteFileCallback(string fileName);

        public delegate bool UpdateProgressCallback(int value);

        private static readonly object ListLock = new object();
        private static List<string> _files = new List<string>();
        private static DeleteMethods _method = DeleteMethods.Deletion;
        private static int _passes = 1;

        public static List<string> Files
        {
            set
            {
                lock (ListLock)
                {
                    _files = new List<string>(value);
                }
            }
        }

        public static void ClearList()
        {
            lock (ListLock)
            {
                _files.Clear();
            }
        }

        /// <summary>
        /// Chooses how files are overwritten; passes is how often (at least once).
        /// </summary>
        public static void SetMethod(DeleteMethods method, int firstPass, int passes, int verify)
        {
            _method = method;
            _passes = passes < 1 ? 1 : passes;
        }

        /// <summary>
        /// Shreds every listed file, on a worker thread when runInThread is set. deleteFileCallback
        /// is called after each file is gone; a false answer stops the run. updateProgressCallback
        /// gets the index of each finished file and -1 at the end.
        /// </summary>
        public static void StartShredder(DeleteFileCallback deleteFileCallback, UpdateProgressCallback updateProgressCallback, bool runInThread)
        {
            List<string> files;
            lock (ListLock)
            {
                files = new List<string>(_files);
            }
            DeleteMethods method = _method;
            int passes = _passes;
            if (runInThread)
            {
                new Thread(() => Run(files, method, passes, deleteFileCallback, updateProgressCallback)).Start();
            }
            else
            {
                Run(files, method, passes, deleteFileCallback, updateProgressCallback);
            }
        }

        private static void Run(List<string> files, DeleteMethods method, int passes, DeleteFileCallback deleteFileCallback, UpdateProgressCallback updateProgressCallback)
        {
            for (int i = 0; i < files.Count; i++)
            {
                string file = files[i];
                try
                {
                    if (!File.Exists(file))
                    {
                        continue;
                    }
                    File.SetAttributes(file, FileAttributes.Normal);
                    if (method == DeleteMethods.Zeros)
                    {
                        Overwrite(file, passes);
                    }
                    File.Delete(file);
                }
                catch (IOException)
                {
                    continue;
                }
                catch (System.UnauthorizedAccessException)
                {
                    continue;
                }
                if (!deleteFileCallback(file))
                {
                    break;
                }
                if (!updateProgressCallback(i))
                {
                    break;
                }
            }
            updateProgressCallback(-1);
        }

        private static void Overwrite(string file, int passes)
        {
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Write, FileShare.None))
            {
                long length = stream.Length;
                byte[] buffer = new byte[64 * 1024];
                for (int pass = 0; pass < passes; pass++)
                {
                    stream.Position = 0;
                    long left = length;
                    while (left > 0)
                    {
                        int count = (int)System.Math.Min(buffer.Length, left);
                        stream.Write(buffer, 0, count);
                        left -= count;
                    }
                    stream.Flush(true);
                }
            }
        }
    }
}
