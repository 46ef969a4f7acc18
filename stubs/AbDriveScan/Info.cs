// Stand-in for the AbDriveScan library: one entry of the drive index.
namespace AbDriveScan
{
    public enum EntryType
    {
        Directory,
        File
    }

    public class Info
    {
        public EntryType EntryType { get; set; }

        public string Path { get; set; }
    }
}
