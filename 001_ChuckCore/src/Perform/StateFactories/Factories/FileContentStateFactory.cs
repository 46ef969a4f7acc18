using System;
using System.Collections.Generic;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Perform.StateFactories.Factories
{
    internal sealed class FileContentStateFactory : StateFactory<CFileContentPattern, FileContentState>
    {
        public FileContentStateFactory(CFileContentPattern fileContentPattern, List<FileState> fileStates)
            : base(fileContentPattern)
        {
        }

        internal override void BuildAllStates()
        {
            throw new NotImplementedException();
        }
    }
}
