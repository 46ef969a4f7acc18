// Stand-in for the AbDriveScan library's event arguments: the progress of building the drive index.
namespace AbDriveScan.EventArgs
{
    public class CreatingDatabaseEventArgs : System.EventArgs
    {
        public CreatingDatabaseEventArgs(string drive, long numberOfScannedFiles)
        {
            Drive = drive;
            NumberOfScannedFiles = numberOfScannedFiles;
        }

        public string Drive { get; private set; }

        public long NumberOfScannedFiles { get; private set; }
    }
}
