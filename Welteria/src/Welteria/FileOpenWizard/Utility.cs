using System;
using System.Management;
using System.Collections.Generic;
using System.Text;

namespace Welteria.FileOpenWizard
{
	internal abstract class WmiItem
	{
		/// <summary>
		/// Remove the class names from a WMI identifier.
		/// The absolute mess called WMI constructs identifiers by obtaining a string which contains lots of useless text, and parsing it later.
		/// </summary>
		/// <param name="name">String identifer, possibly formatted with class names.</param>
		/// <returns>The cleaned up string.</returns>
		protected static string CleanName(string name)
		{
			//NOTE: THIS WILL NOT FIX NESTED QUOTES. Sorry for anybody that has a file name with quotes...

			int index = name.IndexOf('=');

			if ( index < 0 )
			{
				return null;
			}

			// IndexOf returns -1 when no quote follows, so index becomes 0 and this check never
			// fires; the stop check below then decides.
			index = name.IndexOf('\"', index) + 1;

			if ( index < 0 )
			{
				return null;
			}

			// The value is taken between the first quote after '=' and the last quote, e.g.
			// Name="C:" gives C:.
			int stop = name.LastIndexOf('\"');

			if ( (stop < 0) || (stop <= index) )
			{
				return null;
			}

			string src = name.Substring(index, stop - index);
			StringBuilder ret = new StringBuilder(src.Length);
			int idx = 0;
			bool escape = false;

			while (idx < src.Length)
			{
				char c = src[idx++];

                // A NUL or an unescaped quote ends the value early.
                if (c == '\0')
                {
                    break;
                }
                else if (escape)
				{
					ret.Append(c);
					escape = false;
                }
                else
                {
                    if (c == '\"')
                    {
                        break;
                    }

                    // A backslash is dropped and the next character is kept as is, so a doubled
                    // backslash in WMI text becomes a single one.
                    escape = (c == '\\');
				
                    if (!escape)
					{
						ret.Append(c);
   					}
                }
			}

			return ret.ToString();
		}
	}

	/// <summary>
	/// Simple class that represents a operating system returned by WMI.
	/// </summary>
	internal class WmiOperatingSystem : WmiItem
	{
		private string name;
		private string version;

		public WmiOperatingSystem(string name, string version)
		{
			this.name = name;
			this.version = version;
		}

		public string Name
		{
			get { return this.name; }
		}

		public string Version
		{
			get { return this.version; }
		}

		/// <summary>
		/// Get operating system information from the system.
		/// Should not generally be used.
		/// </summary>
		/// <returns>A new empty list if no devices found.</returns>
		public static List<WmiOperatingSystem> GetOperatingSystemInfo()
		{
			List<WmiOperatingSystem> ret = new List<WmiOperatingSystem>();
			ManagementClass wmiClass;
			ManagementObjectCollection instances = null;

			try
			{
				wmiClass = new ManagementClass("Win32_OperatingSystem");
				instances = wmiClass.GetInstances();
			}
			catch (System.Exception)
			{
				return ret;
			}

			if (instances == null)
			{
				return ret;
			}

			foreach (ManagementObject mo in instances)
			{
				string name = (string )mo["Name"];
				string version = (string )mo["Version"];

				ret.Add(new WmiOperatingSystem(name, version));
			}

			return ret;
		}

		internal void Dump()
		{
			Logger.WriteLine("WmiOperatingSystem");
			Logger.WriteLine("  Name: {0}", this.Name);
			Logger.WriteLine("  Version: {0}", this.Version);
		}
	}

	/// <summary>
	/// Simple class that represents a disk drive returned by WMI.
	/// </summary>
	internal class WmiDiskDrive : WmiItem
	{
		private string name;
		private bool mediaLoaded;
		private string caption;
		List<WmiLogicalDisk> logicalDisks;

		public WmiDiskDrive(string name, bool mediaLoaded, string caption)
		{
			this.name = name;
			this.mediaLoaded = mediaLoaded;
			this.caption = caption;
			this.logicalDisks = new List<WmiLogicalDisk>();
		}

		public string Name
		{
			get { return this.name; }
		}

		public bool MediaLoaded
		{
			get { return this.mediaLoaded; }
		}

		public string Caption
		{
			get { return this.caption; }
		}

		public void AddLogicalDisk(WmiLogicalDisk logicalDisk)
		{
			this.logicalDisks.Add(logicalDisk);
		}

		public int LogicalDiskCount
		{
			get { return this.logicalDisks.Count; }
		}

		public WmiLogicalDisk this[int index]
		{
			get { return this.logicalDisks[index]; }
		}

		/// <summary>
		/// Get disk drive information from the system.
		/// Should not generally be used.
		/// </summary>
		/// <returns>A new empty list if no devices found.</returns>
		public static List<WmiDiskDrive> GetDiskInfo()
		{
			List<WmiDiskDrive> ret = new List<WmiDiskDrive>();
			ManagementClass wmiClass;
			ManagementObjectCollection instances = null;

			try
			{
				wmiClass = new ManagementClass("Win32_DiskDrive");
				instances = wmiClass.GetInstances();
			}
			catch (System.Exception)
			{
				return ret;
			}

			if (instances == null)
			{
				return ret;
			}

			foreach (ManagementObject mo in instances)
			{
				string name = (string)mo["Name"];
				string caption = (string)mo["Caption"];

				// MediaLoaded defaults to true when the property is missing or not a bool, so such
				// drives are treated as ready.
				bool mediaLoaded = true;

				try
				{
					mediaLoaded = (bool)mo["MediaLoaded"];
				}
				catch (System.Exception)
				{
				}

				ret.Add(new WmiDiskDrive(name, mediaLoaded, caption));
			}

			return ret;
		}

		public void Dump()
		{
			Logger.WriteLine("WmiDiskDrive");
			Logger.WriteLine("  Name: {0}", this.Name);
			Logger.WriteLine("  MediaLoaded: {0}", this.mediaLoaded);
			Logger.WriteLine("  Caption: {0}", this.Caption);
			Logger.WriteLine("  Logical disks:");
			for (int i = 0; i < this.LogicalDiskCount; i++)
			{
				Logger.WriteLine(" {0}", this[i].Name);
			}
			Logger.WriteLine("");
		}
	}

	/// <summary>
	/// Simple class that represents a logical drive returned by WMI.
	/// </summary>
	internal class WmiLogicalDisk : WmiItem
	{
		private string name;
		private WmiDriveType type;
		private string volumeName;

		public WmiLogicalDisk(string name, WmiDriveType type, string volumeName)
		{
			this.name = name;
			this.type = type;
			this.volumeName = volumeName;
		}

		public string Name
		{
			get { return this.name; }
		}

		public WmiDriveType Type
		{
			get { return this.type; }
		}

		public string VolumeName
		{
			get { return this.volumeName; }
		}

		/// <summary>
		/// Obtain the logical disks for Win32 drives we consider viable targets for video export.
		/// </summary>
		/// <returns>Collection of logical disks.</returns>
		public static List<WmiLogicalDisk> GetDiskInfo()
		{
			return WmiLogicalDisk.GetDiskInfo(false);
		}

		public static List<WmiLogicalDisk> GetDiskInfo(bool includeNetworkDisk)
		{
			List<WmiLogicalDisk> ret = new List<WmiLogicalDisk>();
            System.Management.ManagementClass wmiClass;
            ManagementObjectCollection instances = null;

			try
			{
				wmiClass = new ManagementClass("Win32_LogicalDisk");
				instances = wmiClass.GetInstances();
			}
			catch (System.Exception)
			{
				return ret;
			}

			if (instances == null)
			{
				return ret;
			}

			foreach (ManagementObject mo in instances)
			{
				string deviceId = (string)mo["DeviceId"];
				// Drive types not in the switch, or unknown values, are left out; network drives
				// appear only when requested.
				uint driveTypeInt = (uint)mo["DriveType"];
				string volumeName = (string)mo["VolumeName"];

				try
				{
					WmiDriveType driveType = (WmiDriveType) driveTypeInt;

                    switch (driveType)
                    {
							case WmiDriveType.RemovableDisk:
							case WmiDriveType.LocalDisk:
							case WmiDriveType.CompactDisc:
                            ret.Add(new WmiLogicalDisk(deviceId, driveType, volumeName));
								break;

                            case WmiDriveType.NetworkDrive:
								if (includeNetworkDisk == true)
								{
									ret.Add(new WmiLogicalDisk(deviceId, driveType, volumeName));
								}
								break;
						}
					}
					catch (System.Exception)
					{
						// type not found, so don't add it
					}
				}

			return ret;
		}

		public void Dump()
		{
			Logger.WriteLine("WmiLogicalDisk");
			Logger.WriteLine("  Name: {0}", this.Name);
			Logger.WriteLine("  Type: {0}", this.Type);
			Logger.WriteLine("  Volume: {0}", this.VolumeName);
		}
	}

	internal class WmiCDDrive : WmiItem
	{
		private string id;
		private bool mediaLoaded;
		private string caption;
		private string volumeName;

		public WmiCDDrive(string id, bool mediaLoaded, string caption, string volumeName)
		{
			this.id = id;
			this.mediaLoaded = mediaLoaded;
			this.caption = caption;
			this.volumeName = volumeName;
		}

		public string Id
		{
			get { return this.id; }
		}

		public bool MediaLoaded
		{
			get { return this.mediaLoaded; }
		}

		public string Caption
		{
			get { return this.caption; }
		}

		public string VolumeName
		{
			get { return this.volumeName; }
		}

		public static List<WmiCDDrive> GetDriveInfo()
		{
			List<WmiCDDrive> ret = new List<WmiCDDrive>();
			ManagementClass wmiClass;
			ManagementObjectCollection instances = null;

			try
			{
				wmiClass = new ManagementClass("Win32_CDROMDrive");
				instances = wmiClass.GetInstances();
			}
			catch (System.Exception)
			{
				return ret;
			}

			if (instances == null)
			{
				return ret;
			}

			foreach (ManagementObject mo in instances)
			{
				string id = (string)mo["Id"];
				// As for disk drives, a missing MediaLoaded value counts as loaded.
				bool mediaLoaded = (mo["MediaLoaded"] as bool?) ?? true;
				string caption = (string)mo["Name"];
				string volumeName = (string)mo["VolumeName"];

				ret.Add(new WmiCDDrive(id, mediaLoaded, caption, volumeName));
			}

			return ret;
		}

		public void Dump()
		{
			Logger.WriteLine("WmiCDDrive");
			Logger.WriteLine("  Id: {0}", this.id);
			Logger.WriteLine("  MediaLoaded: {0}", this.mediaLoaded);
			Logger.WriteLine("  Caption: {0}", this.Caption);
			Logger.WriteLine("  Volume: {0}", this.VolumeName);
		}
	}

	/// <summary>
	/// Simple class that represents a WmiDiskDrive - WmiLogicalDisk association returned by WMI.
	/// </summary>
	internal class WmiDiskDriveToPartition : WmiItem
	{
		private string diskDrive;
		private string partition;

		public WmiDiskDriveToPartition(string diskDrive, string partition)
		{
			this.diskDrive = diskDrive;
			this.partition = partition;
		}

		public string DiskDrive
		{
			get { return this.diskDrive; }
		}

		public string Partition
		{
			get { return this.partition; }
		}

		/// <summary>
		/// Get disk drive / partition association from the system.
		/// Should not generally be used.
		/// </summary>
		/// <returns>A new empty list if no devices found.</returns>
		public static List<WmiDiskDriveToPartition> GetAssociationInfo()
		{
			List<WmiDiskDriveToPartition> ret = new List<WmiDiskDriveToPartition>();
			ManagementClass wmiClass;
			ManagementObjectCollection instances = null;

			try
			{
				wmiClass = new ManagementClass("Win32_DiskDriveToDiskPartition");
				instances = wmiClass.GetInstances();
			}
			catch (System.Exception)
			{
				return ret;
			}

			if (instances == null)
			{
				return ret;
			}

			foreach (ManagementObject mo in instances)
			{
				string antecedent = (string )mo["Antecedent"];
				antecedent = CleanName(antecedent);

				string dependent = (string )mo["Dependent"];
				dependent = CleanName(dependent);

                if (antecedent != null && dependent != null)
                {
                    // Pairs whose reference cannot be parsed are skipped rather than stored with
                    // null names.
                    ret.Add(new WmiDiskDriveToPartition(antecedent, dependent));
					}
				}

			return ret;
		}

		internal void Dump()
		{
			Logger.WriteLine("WmiDiskDriveToPartition");
			Logger.WriteLine("  diskDrive: {0}", diskDrive);
			Logger.WriteLine("  partition: {0}", partition);
		}
	}

	/// <summary>
	/// Simple class that represents a WmiLogicalDisk - WmiPartition association returned by WMI.
	/// </summary>
	internal class WmiLogicalDiskToPartition : WmiItem
	{
		private string logicalDisk;
		private string partition;

		public WmiLogicalDiskToPartition(string logicalDisk, string partition)
		{
			this.logicalDisk = logicalDisk;
			this.partition = partition;
		}

		public string LogicalDisk
		{
			get { return this.logicalDisk; }
		}

		public string Partition
		{
			get { return this.partition; }
		}

		/// <summary>
		/// Get logical disk / partition association from the system.
		/// Should not generally be used.
		/// </summary>
		/// <returns>A new empty list if no devices found.</returns>
		public static List<WmiLogicalDiskToPartition> GetAssociationInfo()
		{
			List<WmiLogicalDiskToPartition> ret = new List<WmiLogicalDiskToPartition>();
			ManagementClass wmiClass;
			ManagementObjectCollection instances = null;

			try
			{
				wmiClass = new ManagementClass("Win32_LogicalDiskToPartition");
				instances = wmiClass.GetInstances();
			}
			catch (System.Exception)
			{
				return ret;
			}

			if (instances == null)
			{
				return ret;
			}

			foreach (ManagementObject mo in instances)
			{
				string antecedent = (string )mo["Antecedent"];
				antecedent = CleanName(antecedent);

				string dependent = (string )mo["Dependent"];
				dependent = CleanName(dependent);

                if (antecedent != null && dependent != null)
                {
                    // WMI gives the partition as antecedent and the logical disk as dependent, so
                    // the constructor arguments are swapped here.
                    ret.Add(new WmiLogicalDiskToPartition(dependent, antecedent));
					}
				}

			return ret;
		}

		internal void Dump()
		{
			Logger.WriteLine("WmiLogicalDiskToPartition");
			Logger.WriteLine("  logicalDisk: {0}", logicalDisk);
			Logger.WriteLine("  partition: {0}", partition);
		}
	}
}
