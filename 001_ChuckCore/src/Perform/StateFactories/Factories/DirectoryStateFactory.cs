using System;
using System.Collections.Generic;
using ChuckCore.Actions;
using ChuckCore.Model;
using ChuckCore.Model.Patterns;

namespace ChuckCore.Perform.StateFactories.Factories
{
    internal sealed class DirectoryStateFactory : StateFactory<CDirectoryPattern, DirectoryState>
    {
        public DirectoryStateFactory(CDirectoryPattern directoryPattern, List<DiskState> diskStates, bool shouldScan, FileScanner fileScanner)
            : base(directoryPattern)
        {
        }

        internal override void BuildAllStates()
        {
            throw new NotImplementedException();
        }
    }
}
