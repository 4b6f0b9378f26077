using System;
using System.Collections.Generic;

namespace Welteria.FileOpenWizard
{
	/// <summary>
	/// Represents a device to which video files can be exported.
	/// This could be a CD, a memory card, a USB memory stick or an AVD.
	/// </summary>
	public class VideoExportDevice : IComparable<VideoExportDevice>
	{
		private string path;
		private string caption;
		private string volumeName;
		private VideoExportDeviceType type;
		private bool mediaLoaded;

		public VideoExportDevice(string path, string caption, string volumeName, VideoExportDeviceType type, bool mediaLoaded)
		{
			this.path = path;
			this.caption = caption;
			this.volumeName = volumeName;
			this.type = type;
			this.mediaLoaded = mediaLoaded;
		}

		/// <summary>
		/// Path to the device.
		/// Currently, this is a simple drive letter, with a colon.
		/// </summary>
		public string Path
		{
			get { return path; }
		}

		/// <summary>
		/// Windows driver caption, something like "SigmaTel C-Major Audio".
		/// </summary>
		public string Caption
		{
			get { return caption; }
		}

		/// <summary>
		/// Volume name. If there is no media loaded, the name may be left over from a previously loaded one.
		/// </summary>
		public string VolumeName
		{
			get { return volumeName; }
		}

		/// <summary>
		/// Device type.
		/// </summary>
		public VideoExportDeviceType Type
		{
			get { return type; }
		}

		/// <summary>
		/// True if there is a disk inserted to the drive (always true for non-CD drives).
		/// </summary>
		public bool MediaLoaded
		{
			get { return mediaLoaded; }
		}

		/// <summary>
		/// Generate a string representation of the device.
		/// </summary>
		public string DisplayName
		{
			get
			{
				string name = null;

				// CD entries show only the caption; other types prefix the drive path and add the
				// volume name when it is non-empty, e.g. "(E:) CAM01 - USB Disk".
				if (this.type == VideoExportDeviceType.CompactDisc)
				{
					name = this.caption;
				}
				else
				{
					if ((this.volumeName != null) && (this.volumeName != ""))
					{
						name = string.Format("({0}) {1} - {2}", this.path, this.volumeName, this.caption);
					}
					else
					{
						name = string.Format("({0}) {1}", this.path, this.caption);
					}
				}
				if (this.mediaLoaded == false)
				{
					name = name + " - Drive contains no media";
				}

				return name;
			}
		}

		/// <summary>
		/// Writes a descriptive statement to the debug log.
		/// </summary>
		public void Dump()
		{
			Logger.WriteLine(this.DisplayName);
			Logger.WriteLine("VideoExportDevice");
			Logger.WriteLine("  Path: {0}", this.Path);
			Logger.WriteLine("  Caption: {0}", this.Caption);
			Logger.WriteLine("  VolumeName: {0}", this.VolumeName);
			Logger.WriteLine("  Type: {0}", this.Type);
		}

		/// <summary>
		/// Get a set of VideoExportDevice objects describing all writeable drives
		/// in the computer system / simulator.
		/// </summary>
		/// <param name="includeRawDisks">If False, raw disks are not returned.</param>
		/// <returns>Video export devices. May be empty, but is never null.</returns>
		public static List<VideoExportDevice> GetDevices(bool includeRawDisks)
		{
			List<VideoExportDevice> devices = new List<VideoExportDevice>();

			OperatingSystem os = Environment.OSVersion;

			// Non-NT platforms and NT versions before 5 get no devices at all, so callers see an
			// empty list rather than an error.
			if ((os.Platform != PlatformID.Win32NT) || (os.Version.Major < 5))
			{
				return devices;
			}

			// Major version 5 with minor 0 is Windows 2000 only; XP reports minor 1 and takes the
			// disk drive path below.
			bool win2k = (os.Version.Major == 5) && (os.Version.Minor == 0);

			// Retrieve our WMI information; it makes the rest of the logic much simpler.
			List<WmiLogicalDisk> logicalDisks = WmiLogicalDisk.GetDiskInfo();
			List<WmiDiskDrive> diskDrives = WmiDiskDrive.GetDiskInfo();
			List<WmiCDDrive> cdDrives = WmiCDDrive.GetDriveInfo();
			List<WmiLogicalDiskToPartition> logicalDiskToPartition = WmiLogicalDiskToPartition.GetAssociationInfo();
			List<WmiDiskDriveToPartition> diskDriveToPartition = WmiDiskDriveToPartition.GetAssociationInfo();

			// Make all of the relationship between disk drives and logical drives explicit.

			foreach (WmiDiskDriveToPartition itemDDP in diskDriveToPartition)
			{
				WmiDiskDrive diskDrive = null;

				foreach (WmiDiskDrive wmiDiskDrive in diskDrives)
				{
					if (wmiDiskDrive.Name == itemDDP.DiskDrive)
					{
						diskDrive = wmiDiskDrive;
						break;
					}
				}

				if (diskDrive != null)
				{
					foreach (WmiLogicalDiskToPartition itemLDP in logicalDiskToPartition)
					{
						// One partition can match several logical disk associations, so the inner
						// loop does not break after the first match.
						if (itemDDP.Partition == itemLDP.Partition)
						{
							foreach (WmiLogicalDisk logicalDisk in logicalDisks)
							{
								if (logicalDisk.Name == itemLDP.LogicalDisk)
								{
									diskDrive.AddLogicalDisk(logicalDisk);
									break;
								}
							}
						}
					}
				}
			}

			// The association lists are only needed to build the links above and are released
			// here.
			logicalDiskToPartition = null;
			diskDriveToPartition = null;

			// Now find the eligible devices.

			foreach (WmiCDDrive wmiCDDrive in cdDrives)
			{
				// CD drives are always listed, whatever the platform branch and regardless of
				// includeRawDisks.
				devices.Add(new VideoExportDevice(wmiCDDrive.Id, wmiCDDrive.Caption, wmiCDDrive.VolumeName, VideoExportDeviceType.CompactDisc, wmiCDDrive.MediaLoaded));
			}

			if (!win2k)
			{
				foreach (WmiDiskDrive diskDrive in diskDrives)
				{
					bool cDrive = false;

					// Any drive carrying C: is skipped entirely, so none of its other partitions
					// are offered for export either.
					for (int i = 0; (!cDrive) && (i < diskDrive.LogicalDiskCount); i++)
					{
						if (diskDrive[i].Name == "C:")
						{
							cDrive = true;
						}
					}

					if (!cDrive)
					{
						if (diskDrive.LogicalDiskCount == 0)
						{
							// only include if specified
							if (includeRawDisks)
							{
								devices.Add(new VideoExportDevice(diskDrive.Name, diskDrive.Caption, "", VideoExportDeviceType.RawDisk, diskDrive.MediaLoaded));
							}
						}
						else
						{
							for (int i = 0; i < diskDrive.LogicalDiskCount; i++)
							{
								WmiLogicalDisk logicalDisk = diskDrive[i];

								// Every logical disk on a drive shares the drive's caption and
								// media flag; only path and volume name differ per entry.
								devices.Add(new VideoExportDevice(logicalDisk.Name, diskDrive.Caption, logicalDisk.VolumeName, VideoExportDeviceType.RemovableDisk, diskDrive.MediaLoaded));
							}
						}
					}
				}
			}
			else
			{
				// non-CD drives are all just listed as logical drives on these systems

				foreach (WmiLogicalDisk logicalDisk in logicalDisks)
				{
					if (logicalDisk.Type == WmiDriveType.RemovableDisk)
					{
						// if it's removable, it's either a usb key or an mp3 player.

						// I'm making explicit the absence of media-loaded checking on this platform.
						// (we can't check whether the device is ready)

						devices.Add(new VideoExportDevice(logicalDisk.Name, "(" + logicalDisk.Name + ")", logicalDisk.VolumeName, VideoExportDeviceType.RemovableDisk, true));
					}
				}
			}

			return devices;
		}

		/// <summary>
		/// Used for sorting device instances.
		/// Simply compares device paths.
		/// </summary>
		/// <param name="other">Device to compare to.</param>
		/// <returns>less than zero, this instance precedes other in the sort order. zero, this instance occurs in the same position in the sort order as other. greater than zero, this instance follows other in the sort order. Devices without a path sort last.</returns>
		public int CompareTo(VideoExportDevice other)
		{
			// A null path sorts after any non-null path; two null paths both return 1, so their
			// relative order is not stable.
			if (this.path == null)
			{
				return 1;
			}
			else if (other.Path == null)
			{
				return -1;
			}
			else
			{
				return this.path.CompareTo(other.path);
			}
		}
	}
}
