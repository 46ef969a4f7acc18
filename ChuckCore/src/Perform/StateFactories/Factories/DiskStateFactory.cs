using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ChuckCore.Model;
using AbLogger;
using ChuckCore.Perform.StateFactories;
using ChuckCore.Patterns;
using ChuckCore.Model.Patterns;
using ChuckCore.Model.Datatypes;
using ChuckCore.CModel.Enums;

namespace ChuckCore.Perform.StateFactories.Factories
{
    [Serializable]
    internal sealed class DiskStateFactory : StateFactory<CDiskPattern,DiskState>
    {
          /// <summary>
          /// Builds one DiskState per drive matching the pattern's disk names, device types and
          /// writable setting.
          /// </summary>
          public DiskStateFactory(CDiskPattern DiskPattern) : base(DiskPattern)
        {          
        }

        #region Interface IDiskStateFactory Implementation
        /// <summary> This function is specific to disks... there is no directory specified...
        /// writable or not... delete suspectible or not... everything....
        /// </summary>
        internal override void BuildAllStates()
        {
            this.InvokeScanStarted();
            List<char> diskNames = this.ResolveDiskNames();
           
            // With no resolved names the scan finishes at once; otherwise it finishes once the
            // states are built.
            if (diskNames.Count == 0)
            {
                this.InvokeScanFinished();
                return;
            }
            // ResolveDeviceTypes only fills entries for UNDEFINED device types, so a pattern
            // without one resolves no drives at all.
            Dictionary<char,List<DeviceTypes>> deviceTypesDictionary = new Dictionary<char,List<DeviceTypes>>();
            
            //Get a hook with all the device types for the names we have resolved..
            List<char> resolvedDiskNames = this.ResolveDeviceTypes(diskNames, deviceTypesDictionary);


            //now that we have resolved the disk names for all the device types.....
            //we will first QUERY THE WRITABLE COMMANDS..

            Dictionary<char, ThreeStateBoolean> writableStatusDictionary = new Dictionary<char, ThreeStateBoolean>();
            // Each drive gets a real file create and delete on its root here, before the
            // drive-type filter below.
            List<char> finallyResolvedDiskNames =this.ResolveWritables(resolvedDiskNames,writableStatusDictionary);
    
            DriveInfo [] driveInfo=DriveInfo.GetDrives();
            List<char> validDiskNamesToInspect=new List<char>();
        
            foreach (DriveInfo drive in driveInfo)
            {
                string name = drive.Name;
                if (string.IsNullOrEmpty(name)) continue;

                char driveLetter =name.ToLower()[0];
                // The c drive is always kept, whatever its drive type.
                if (driveLetter == 'c') //always add the C drive... just in case windows is not installed...
                {
                    validDiskNamesToInspect.Add(driveLetter);
                    continue;
                }

                // CD-ROM, network and removable drives are never inspected.
                if (drive.DriveType == DriveType.CDRom) continue;
                if (drive.DriveType == DriveType.Network) continue;
                if (drive.DriveType == DriveType.Removable) continue;
                validDiskNamesToInspect.Add(driveLetter);
            }

            //we will add all the valid drive letters found above in this loop...
            foreach (char drive in finallyResolvedDiskNames)
            {
                if (!validDiskNamesToInspect.Contains(drive)) continue;//not found any such drive...
                // Both lookups have keys here, because finallyResolvedDiskNames is drawn from
                // resolvedDiskNames, which has an entry in each dictionary.
                DiskState oDiskState = new DiskState(drive, deviceTypesDictionary[drive], writableStatusDictionary[drive],GetPattern);
                AddState(oDiskState, true);
            }
            this.InvokeScanFinished();
        }

        /// <summary>
        /// With this function, we will find out if the pattern for which
        /// this factory is made is writable or not
        /// </summary>
        /// <param name="resolvedDiskNames">the disk names over which to test...
        /// </param>
        /// <param name="writableStatusDictionary">the result we find at the end... writable(Y) or Not(N)
        /// </param>
        /// <returns>A list of legible disks to test automatically.
        /// </returns>
        private List<char> ResolveWritables(IEnumerable<char> resolvedDiskNames,Dictionary<char,ThreeStateBoolean> writableStatusDictionary)
        {
            List<char> finalResolvedList = new List<char>();
            foreach (char diskName in resolvedDiskNames)
            {
                ThreeStateBoolean isWritable = this.IsWritableDrive(diskName);
                // The first result per drive is kept; a repeated letter is still tested again.
                if (!writableStatusDictionary.ContainsKey(diskName))
                {
                    writableStatusDictionary.Add(diskName, isWritable);
                }

                // A drive is kept when its result equals the pattern's setting, or when the
                // pattern leaves writability UNDEFINED.
                if (isWritable == GetPattern.Writable)
                {
                    if (!finalResolvedList.Contains(diskName))
                    {
                        finalResolvedList.Add(diskName);
                    }
                } 
                else if(GetPattern.Writable == ThreeStateBoolean.UNDEFINED)
                {
                    if(!finalResolvedList.Contains(diskName))
                        finalResolvedList.Add(diskName);
                }
            }
            return finalResolvedList;
        }

        /// <summary>
        /// Tests whether a drive can be written to by creating and removing a temporary file on it.
        /// </summary>
        /// <param name="driveLetter">the drive letter to test.
        /// </param>
        /// <returns>TRUE if the test file could be written, FALSE otherwise.
        /// </returns>
        private ThreeStateBoolean IsWritableDrive(char driveLetter)
        {
            // The seed is the current second (0-59); while a file with the drawn name exists, the
            // next name is drawn, so no existing file is touched.
            Random random = new Random(DateTime.Now.Second);
            string testFilePath = string.Concat(driveLetter, ":\\", random.Next(), ".tmp");
            try
            {
                while (File.Exists(testFilePath))
                {
                    testFilePath = string.Concat(driveLetter, ":\\", random.Next(), ".tmp");
                }
                using (FileStream fileStream = File.Create(testFilePath))
                {
                    using (StreamWriter writer = new StreamWriter(fileStream))
                    {
                        writer.WriteLine("write test");
                    }
                }
                if (File.Exists(testFilePath))
                {
                    File.Delete(testFilePath);
                }
                return ThreeStateBoolean.TRUE;
            }
            catch
            {
                return ThreeStateBoolean.FALSE;
            }
        }


        /// <summary> With this function we will combine specific device types for named devices...
        /// for example IF the disk name says c: and all USBv1 type devices, then we will have c:
        /// with a device type USB VERSION ONE
        /// </summary>
        /// <param name="listInputOutput">the list of device names either from the pattern or from the resolution
        /// of the all disks exception...
        /// </param>
        /// <param name="dictionaryInputOutput">the destination dictionary to load with device types for the
        /// given drives... 
        /// </param>
        /// <returns>A list of disks for which device search will be conducted.
        /// </returns>
        private List<char> ResolveDeviceTypes(IEnumerable<char> listInputOutput, Dictionary<char,List<DeviceTypes>> dictionaryInputOutput)
        {
            List<char> finalResolvedList = new List<char>();
            foreach (DeviceType deviceTypes in GetPattern.DeviceTypes)
            {
                DeviceTypes currentDeviceType = deviceTypes.Device;  
                //when a device is undefined.... all
                //suspicious drives have that as their device type. its that simple... 
                if (currentDeviceType == DeviceTypes.UNDEFINED)
                {
                    foreach (char diskName in listInputOutput)
                    {
                        bool containsKey = dictionaryInputOutput.ContainsKey(diskName);
                        // Drives are looked up or added so that one list holds at most one
                        // UNDEFINED entry per drive.
                        List<DeviceTypes> deviceTypesList=containsKey ? dictionaryInputOutput[diskName] : new List<DeviceTypes>();
                        if (!deviceTypesList.Contains(DeviceTypes.UNDEFINED))
                        {
                            deviceTypesList.Add(DeviceTypes.UNDEFINED);
                        }
                        if (!containsKey)
                        {
                            dictionaryInputOutput.Add(diskName, deviceTypesList);
                        }
                        if (!finalResolvedList.Contains(diskName))//just in case if AWESOME ENOUGH... Everything is there....
                            finalResolvedList.Add(diskName);
                    }
                }
            }
            return finalResolvedList;
        }


        /// <summary>
        /// this function will resolve the disk names which caused a match.
        /// if the disk name is all disks with or without exceptions, then we will 
        /// add all drive letters... 
        /// otherwise we will add the drive letter which required to be added..
        /// </summary>
        /// <returns>A true and full list of drive letters on the system.
        /// </returns>
        private List<char> ResolveDiskNames()
        {
            List<char> resolvedDriveNames = new List<char>();
            //get all the disks as strings from the system..
            //i.e. "C:" etc...
            string[] drives = Environment.GetLogicalDrives();
            string systemFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
            // The system drive is the first character of the system folder path, lowercased, for
            // example 'c' from "C:\Windows\system32".
            char systemDrive=systemFolderPath.ToLowerInvariant()[0];
            var diskNames = GetPattern.DiskNames;
            foreach (DiskName diskName in diskNames)
            {
                DiskNameType diskNameType =diskName.DiskNameType;
                switch (diskNameType)
                {
                    case DiskNameType.ALL_DISKS:
                    {
                        // ALL_DISKS returns at once with every logical drive, ignoring any disk
                        // names after it.
                        resolvedDriveNames.AddRange(drives.Where(x=>!string.IsNullOrEmpty(x)).Select(x=>x.ToLowerInvariant()[0]));
                        return resolvedDriveNames;
                    }
                    case DiskNameType.LETTER:
                    {
                        foreach (string drive in drives)
                        {
                            if (string.IsNullOrEmpty(drive)) continue;
                            char driveLetter = drive.ToLowerInvariant()[0];
                            // Drive letters are compared lowercased, so this matches only if
                            // DriveLetter is stored in lowercase.
                            if (!driveLetter.Equals(diskName.DriveLetter)) continue;
                            if (resolvedDriveNames.Contains(driveLetter)) continue;
                            resolvedDriveNames.Add(driveLetter);
                            break;
                        } 
                        break;
                    }
                    case DiskNameType.SYSTEM_DRIVE:
                    {
                        if(!resolvedDriveNames.Contains(systemDrive))
                           resolvedDriveNames.Add(systemDrive);
                        break;
                    }
                }
            }
            return resolvedDriveNames;
        }

        #endregion
    }
}
