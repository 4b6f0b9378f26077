using System.Windows.Forms;
using System.Management;
using SMARTDOT.MDbase;
using System.Resources;

namespace Welteria.FileOpenWizard
{
    // Task Scheduler isn't properly enumerating the drives of this machine.  As a result the task won't run through the scheduler
    // as it's unable to find the drive that we're backing up to. These 3 modifications will allow this class to act as a pass through for the 
    // Task Scheduler to find those drives and make the scheduled backups work. 
    public enum VideoExportDeviceType : uint
    {
        /// <summary>
        /// These values differ from WmiDriveType for the same kinds of drive, so converting between
        /// them needs an explicit mapping rather than a cast.
        /// </summary>
        RawDisk = 0,
        LocalDisk = 1,
        RemovableDisk = 2,
        CompactDisc = 3,
        NetworkDive = 4
    }
    /// <summary>
    /// Values follow the Win32_LogicalDisk DriveType numbering used by WMI.
    /// </summary>
    internal enum WmiDriveType : uint
    {
        Unknown = 0,
        NoRootDirectory = 1,
        RemovableDisk = 2,
        LocalDisk = 3,
        NetworkDrive = 4,
        CompactDisc = 5,
        RAMDisk = 6
    }
}
