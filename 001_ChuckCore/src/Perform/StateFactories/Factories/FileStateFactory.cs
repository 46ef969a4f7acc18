using System;
using System.Collections.Generic;
using ChuckCore.Actions;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Perform.StateFactories.Factories
{
    internal sealed class FileStateFactory : StateFactory<CFilePattern, FileState>
    {
        public FileStateFactory(CFilePattern filePattern, List<DiskState> diskStates, List<string> searchExceptions, FileScanner fileScanner, List<CFileContentPattern> fileContentPatterns)
            : base(filePattern)
        {
        }

        public List<DirectoryState> DirectoryStates
        {
            get { throw new NotImplementedException(); }
        }

        internal override void BuildAllStates()
        {
            throw new NotImplementedException();
        }
    }
}
