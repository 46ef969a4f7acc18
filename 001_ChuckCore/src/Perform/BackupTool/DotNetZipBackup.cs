using System;
using System.Collections.Generic;
using System.IO;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;
using SevenZip;

namespace ChuckCore.Perform.BackupTool
{
    public class DotNetZipBackup : IBackup
    {
        public DotNetZipBackup(DirectoryInfo destinationDirectory)
        {
        }

        public DotNetZipBackup(Uri destinationFile)
        {
        }

        public string UserDefinedPassword { get; set; }

        public event EventHandler<ProgressEventArgs> Compressing;

        public event EventHandler<FileNameEventArgs> FileCompressionStarted;

        public event EventHandler CompressionFinished;

        public CGroup BackupGroup { get; set; }

        public List<FileState> FilesToBeSaved { get; set; }

        public void RunBackup(long maxSize)
        {
            throw new NotImplementedException();
        }

        public void Abort()
        {
            throw new NotImplementedException();
        }

        public List<string> GetListOfFailedFiles()
        {
            throw new NotImplementedException();
        }

        public List<string> GetListOfFilesToBeSaved()
        {
            throw new NotImplementedException();
        }
    }
}
