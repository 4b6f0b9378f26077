/*
 * Reads the machine facts behind node codes and domain matching: the joined domain through
 * Netapi32's NetGetJoinInformation, and the MAC address and baseboard serial through WMI. The WMI
 * methods catch every exception and return "None", so the node code can still be formed.
 * GetJoinedDomain returns "" when the machine is not in a domain.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;


namespace EvmeMex
{
	public class MachineIdentity
	{
		[DllImport("Netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		static extern int NetGetJoinInformation(string server, out IntPtr domain, out NetJoinStatus status);

		[DllImport("Netapi32.dll")]
		static extern int NetApiBufferFree(IntPtr buffer);

		const int ErrorSuccess = 0;

		// Type of join status.
		private enum NetJoinStatus
		{
			NetSetupUnknownStatus = 0,
			NetSetupUnjoined,
			NetSetupWorkgroupName,
			NetSetupDomainName
		}

		private MachineIdentity()
		{
		}


		public static string GetJoinedDomain()
		{
			int err                 = ErrorSuccess;
			string domainName       = null;
			IntPtr buffer           = IntPtr.Zero;
			NetJoinStatus status    = NetJoinStatus.NetSetupUnknownStatus;

			try
			{
				// Only a domain status yields a name; a workgroup name also comes back in the
				// buffer but is ignored, so workgroup machines report "".
				err = NetGetJoinInformation(null, out buffer, out status);

				if ((err == ErrorSuccess) && (status == NetJoinStatus.NetSetupDomainName))
				{
					domainName = Marshal.PtrToStringAuto(buffer);
				}
			}
			finally
			{
				// The API allocates the buffer even on non-domain results, so it is freed here
				// whatever the status.
				if (buffer != IntPtr.Zero) NetApiBufferFree(buffer);
			}

			if ( domainName == null )
				domainName = "";

			return ( domainName );
		}

		/// <summary>
		/// Returns the MACAddress of the first adapter whose NetConnectionID is exactly "Local Area
		/// Connection". A renamed connection, or no adapter with that name, gives "None", and the
		/// node code then varies only with the serial and machine name.
		/// </summary>
		public static string GetMacAddress()
		{
			string	macAdr = null;
			string	outString = null;
			try
			{
				ManagementClass mc					= new ManagementClass("Win32_NetworkAdapter");
				ManagementObjectCollection moc		= mc.GetInstances();

				foreach (ManagementObject mo in moc)
				{
					try
					{
						// A failure reading any one adapter ends the whole search with "None"
						// rather than moving on to the next adapter.
						macAdr = mo.GetPropertyValue("NetConnectionID") as string;
					}
					catch
					{
						Logger.WriteLine ( "Error Getting NetConnectionID" );
						Logger.WriteLine ( LogLevel.DebugMinMax, "MachineIdentity > GetMacAddress got None" );
						return ( "None" );
					}

					if ( macAdr != null )
					{
						if (macAdr == "Local Area Connection")
						{
							try
							{
								outString	= mo.GetPropertyValue("MACAddress") as string;
							}
							catch
							{
								Logger.WriteLine ( "Error Getting MACAddressProperty" );
								Logger.WriteLine ( LogLevel.DebugMinMax, "MachineIdentity > GetMacAddress got None" );
								return ( "None" );
							}
							if ( outString == null || outString == "" )
							{
								Logger.WriteLine ( LogLevel.DebugMinMax, "MachineIdentity > GetMacAddress got None" );
								return ( "None" );
							}
							Logger.WriteLine ( LogLevel.DebugMinMax, "MachineIdentity > GetMacAddress got {0}", outString );
							return ( outString );
						}
					}
				}

				Logger.WriteLine ( LogLevel.DebugMinMax, "MachineIdentity > GetMacAddress got None" );
				return ( "None" );
			}
			catch
			{
				Logger.WriteLine ( "Error getting Mac Address");
				Logger.WriteLine ( LogLevel.DebugMinMax, "MachineIdentity > GetMacAddress got None" );
				return ( "None" );
			}
		}

		/// <summary>
		/// Only the first Win32_BaseBoard instance is read; an empty or missing serial there
		/// returns "None" without checking further boards.
		/// </summary>
		public static string GetMotherboardSerial()
		{
			string outString = null;
			try
			{
				// Motherboard
				ManagementClass mc					= new ManagementClass("Win32_BaseBoard");
				ManagementObjectCollection moc		= mc.GetInstances();

				foreach (ManagementObject mo in moc)
				{
					try
					{
						outString = mo.GetPropertyValue("SerialNumber") as string;
					}
					catch
					{
						Logger.WriteLine ( "Error Getting SerialNumber" );
						Logger.WriteLine ( LogLevel.DebugMinMax, "MachineIdentity > GetMotherboardSerial got None" );
						return ( "None" );
					}
					if ( outString == null ||  outString == "" )
					{
						Logger.WriteLine ( LogLevel.DebugMinMax, "MachineIdentity > GetMotherboardSerial got None" );
						return ( "None" );
					}
					Logger.WriteLine ( LogLevel.DebugMinMax, "MachineIdentity > GetMotherboardSerial got {0}", outString );
					return (outString );
				}
				Logger.WriteLine ( LogLevel.DebugMinMax, "MachineIdentity > GetMotherboardSerial got None" );
				return ( "None" );
			}
			catch
			{
				Logger.WriteLine ( "Error getting Motherboard serial");
				Logger.WriteLine ( LogLevel.DebugMinMax, "MachineIdentity > GetMotherboardSerial got None" );
				return ( "None" );
			}
		}




	}
}
