/*
 * Names a disk target either by drive letter or by a DiskNameType kind. A space in DriveLetter
 * means "no letter". The char constructor always sets LETTER, and the parameterless one selects
 * ALL_DISKS.
 */
namespace ChuckCore.Model.Datatypes
{
    public class DiskName
    {
        private DiskNameType _diskNameType;
        private char _driveLetter;

        public DiskName(DiskNameType type)
        {
            // The space is the sentinel that ToString tests to decide whether to append a letter.
            DriveLetter = ' ';
            DiskNameType = type;
        }

        public DiskName(char driveLetter)
        {
            DriveLetter = driveLetter;
            DiskNameType = DiskNameType.LETTER;
        }

        public DiskName()
        {
            DriveLetter = ' ';
            DiskNameType = DiskNameType.ALL_DISKS;
        }

        /// <summary>
        /// Lists the three kinds this class uses. The field is not readonly, so callers can replace
        /// the array.
        /// </summary>
        public static DiskNameType[] AllDiskNameTypes = new[]
                                                            {
                                                                DiskNameType.LETTER, DiskNameType.SYSTEM_DRIVE,
                                                                DiskNameType.ALL_DISKS
                                                            };

        public DiskNameType DiskNameType
        {
            get { return _diskNameType; }
            set { _diskNameType = value; }
        }

        public char DriveLetter
        {
            get { return _driveLetter; }
            set { _driveLetter = value; }
        }

        public override string ToString()
        {
            var str = DiskNameType.ToString();
            // For example, new DiskName('C') prints "LETTER [C]", and new DiskName() prints
            // "ALL_DISKS".
            if (DriveLetter != ' ')
            {
                str = str + " [" + DriveLetter + "]";
            }
            return str;
        }
    }
}
