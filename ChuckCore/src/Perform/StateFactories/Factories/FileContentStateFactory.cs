using System;
using System.Collections.Generic;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Perform.StateFactories.Factories
{
    /// <summary>
    /// Counts the findings of a content pattern in the files its file pattern found, one
    /// FileContentState per file with a finding.
    /// </summary>
    internal sealed class FileContentStateFactory : StateFactory<CFileContentPattern, FileContentState>
    {
        private readonly List<FileState> _fileStates;

        public FileContentStateFactory(CFileContentPattern fileContentPattern, List<FileState> fileStates)
            : base(fileContentPattern)
        {
            _fileStates = fileStates;
        }

        internal override void BuildAllStates()
        {
            InvokeScanStarted();
            foreach (FileState fileState in _fileStates)
            {
                if (fileState.FilePattern != GetPattern.ParentFilePattern)
                {
                    continue;
                }
                try
                {
                    int count = FileContentInterpreter.CountFindings(GetPattern, fileState.FileInfoObject.FullName);
                    if (count >= 1)
                    {
                        AddState(new FileContentState(GetPattern, fileState, count), true);
                    }
                }
                catch (Exception e)
                {
                    // One file that can't be read doesn't stop the others.
                    InvokeStateCouldNotBeCreated(e);
                }
            }
            InvokeScanFinished();
        }
    }
}
