namespace ChuckCore.Model.Interfaces
{
    /// <summary>
    /// A state that stands for a number of entries, such as the files of a directory or the
    /// matches in a file.
    /// </summary>
    public interface ICountableEntriesState
    {
        long NumberOfCountableEntries { get; }
    }
}
