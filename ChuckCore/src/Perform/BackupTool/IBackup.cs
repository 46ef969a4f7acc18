using System;
using System.Collections.Generic;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;
using SevenZip;

namespace ChuckCore.Perform.BackupTool
{
    /// <summary>
    /// Saves the files of a backup group before they are deleted or rewritten.
    /// </summary>
    public interface IBackup
    {
        string UserDefinedPassword { get; set; }

        event EventHandler<ProgressEventArgs> Compressing;

        event EventHandler<FileNameEventArgs> FileCompressionStarted;

        /// <summary>Raised once when the backup ends, whether it succeeded, failed or was aborted.</summary>
        event EventHandler CompressionFinished;

        CGroup BackupGroup { get; set; }

        List<FileState> FilesToBeSaved { get; set; }

        /// <summary>Writes the backup; maxSize limits the size of one archive file, 0 for none.</summary>
        void RunBackup(long maxSize);

        void Abort();

        /// <summary>The names of the files that could not be saved.</summary>
        List<string> GetListOfFailedFiles();

        /// <summary>The names of the files the backup was given.</summary>
        List<string> GetListOfFilesToBeSaved();
    }
}
