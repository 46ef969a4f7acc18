/*
 * Represents matched content inside a file. It pairs a pattern with its FileState, copies the
 * file's simple name at construction, and pushes its entry count into that FileState. Blacklisting
 * is delegated to the file.
 */
namespace ChuckCore.Model
{
    using ChuckCore.Model.Interfaces;
    using ChuckCore.Model.Patterns;

    public class FileContentState : AbstractState, ICountableEntriesState
    {
        private readonly int _numberOfCountableEntries;
        private string _simpleName;
        private FileState _fileState;
        private CPattern _fileContentPattern;

        /// <summary>
        /// Uses the parameterless base constructor, so this state is not registered with any
        /// ComputerState and Computer is null. A null fileState throws a NullReferenceException at
        /// the GetSimpleName call.
        /// </summary>
        public FileContentState(CPattern fileContentPattern, FileState fileState, int numberOfCountableEntries)
        {
            SetFileContentPattern(fileContentPattern);
            SetFileState(fileState);
            // The name is copied once here, and GetSimpleName returns this copy from then on.
            _simpleName = fileState.GetSimpleName();
            _numberOfCountableEntries = numberOfCountableEntries;
            // This call depends on SetFileState having run first, because the FileState property
            // reads the field it sets.
            FileState.SetCountableEntries(_numberOfCountableEntries);
        }

        public long NumberOfCountableEntries
        {
            get { return _numberOfCountableEntries; }
        }

        public FileState FileState
        {
            get { return _fileState; }
        }

        private void SetFileState(FileState value)
        {
            _fileState = value;
        }

        public CPattern FileContentPattern
        {
            get { return _fileContentPattern; }
        }

        private void SetFileContentPattern(CPattern value)
        {
            _fileContentPattern = value;
        }

        public override CPattern Pattern
        {
            get { return FileContentPattern; }
        }

        public override string GetSimpleName()
        {
            return _simpleName;
        }

        public override bool IsBlacklisted(System.Collections.Generic.IDictionary<long, bool> ignoredPatternIds)
        {
            // Blacklisting follows the file this content belongs to, not this state's own pattern.
            return FileState.IsBlacklisted(ignoredPatternIds);
        }
    }
}
