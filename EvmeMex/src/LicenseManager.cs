/*
 * Finds the license that applies on this machine, either by scanning a folder for license files or
 * by building one from an NLS license. When nothing verifies, it falls back to DefaultLicense.
 * File candidates are parsed by LoadCompositeFile or Load and then verified with
 * License.IsProductLicensed. The NLS path computes its own key in the same field order that
 * License rebuilds, so its record passes that check. GetNodeCode, GetHostName and GetDomainName
 * compute machine identity on first call and cache it in static fields, which License also reads.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Xml;

using System.Collections;
using Welteria.CCTVModel;

namespace EvmeMex
{

	public class LicenseManager
	{
		/// <summary>
		/// Only static members exist, so no instance is ever created.
		/// </summary>
		private LicenseManager()
		{
		}

		// this function will attempt to retrieve an NLS key
		public static List<ProductIdentity> GetLikelyIdentities()
		{
			// With an NLS license present, the result is a single identity chosen by the Premium
			// feature; otherwise ProductIdentity.Identities is returned. The constructor arguments
			// are the same ones LookForNalpeironLicenses passes.
			EvmeMex.Nalpeiron.NalpeironLicenseManager nalpeiron	= new EvmeMex.Nalpeiron.NalpeironLicenseManager( 2932, 100, 13, 0x34c, 0x1e2 );

			if ( nalpeiron.HasNalpeironLicense )
			{
				if ( nalpeiron.HasFeature( ProductIdentity.ProductFeatures.Premium ) )
				{
					List<ProductIdentity> products = new List<ProductIdentity>();
					products.Add( ProductIdentity.LandaTorPlus );
					return products;
				}
				else
				{
					List<ProductIdentity> products = new List<ProductIdentity>();
					products.Add( ProductIdentity.LandaTorExpress );
					return products;
				}
			}
			return ProductIdentity.Identities;
		}

		/// <summary>
		/// Scans only the top level of searchPath; Directory.GetFiles throws if the folder does not
		/// exist, and that is not caught here. All .clf files are examined before all .lic files.
		/// </summary>
		public static License LookForLocalLicenses( string searchPath, ProductIdentity product )
		{
			Logger.WriteLine ( LogLevel.DebugMax, "LicenseManager::LookForLocalLicenses in {0} for {1}", searchPath, product.Name );
			Logger.WriteLine ( LogLevel.DebugMax, "LicenseManager > Checking for license files" );

			Guid	productId	                = product.Id;
			List<string> licenseFiles	        = new List<string>();
			licenseFiles.AddRange(Directory.GetFiles( searchPath, "*.clf" ));
			licenseFiles.AddRange(Directory.GetFiles( searchPath, "*.lic" ));
			License	mostLikelyLicense           = null;
			string mostLikelyLicenseFilename    = "";

			// The loop stops at the first file whose license verifies. Each failed check resets
			// mostLikelyLicense to null, so no unverified candidate survives to the end.
			foreach ( string licenseFile in licenseFiles )
			{
				Logger.WriteLine ( LogLevel.DebugMax, "LicenseManager > Examining file {0}", licenseFile );

				// Matching uses substrings of the full path, so ".clf" or a node code anywhere in
				// a directory name also selects a branch. There is no else, so a composite file
				// whose name also contains the node code is parsed again by Load.
				if ( licenseFile.Contains( ".clf" ) )
				{
					mostLikelyLicense = LoadCompositeFile( licenseFile );
					if ( mostLikelyLicense != null )
					{
						if ( mostLikelyLicense.IsProductLicensed( productId ) )
						{
							Logger.WriteLine ( LogLevel.DebugMax, "LicenseManager > Found a valid license for {0}", productId );
							break;
						}
						else
						{
							mostLikelyLicense = null;
						}
					}
				}

				// The file is verified against this machine's node code, so only a license locked
				// to this machine, or one with node code "None" or the empty-GUID string, can
				// pass.
				if ( licenseFile.Contains( LicenseManager.GetNodeCode() ) )
				{
					mostLikelyLicense	= LicenseManager.Load( licenseFile );
					if ( mostLikelyLicense != null )
					{
						if ( mostLikelyLicense.IsProductLicensed( productId, LicenseManager.GetNodeCode() ) )
						{
							Logger.WriteLine ( LogLevel.DebugLow, "LicenseManager > Found a valid license for {0}", productId );
							break;
						}
						else
						{
							mostLikelyLicense	= null;
						}
					}
				}
				else if ( licenseFile.Contains( Guid.Empty.ToString() ) )
				{
					// Files named with the empty-GUID string go through the same node-code
					// verification as files named after this machine.
					mostLikelyLicenseFilename	= licenseFile;

					mostLikelyLicense	= LicenseManager.Load( mostLikelyLicenseFilename );
					if ( mostLikelyLicense != null )
					{
						if ( mostLikelyLicense.IsProductLicensed( productId, LicenseManager.GetNodeCode() ) )
						{
							Logger.WriteLine ( LogLevel.DebugLow, "LicenseManager > Found a valid license for {0}", productId );
							break;
						}
						else
						{
							mostLikelyLicense	= null;
						}
					}
				}

			}

			// Null here means no file verified, including the case of an empty folder.
			if ( mostLikelyLicense == null )
			{
				Logger.WriteLine ( LogLevel.DebugLow, "LicenseManager > Using default license" );
				return ( LicenseManager.DefaultLicense );
			}

			return ( mostLikelyLicense );
		}




		// NLS version of the above
		public static License LookForNalpeironLicenses( ProductIdentity product, DecoderCollection decoderCollection )
		{
			// Builds a License in memory. Export components follow the NLS features, and then each
			// decoder adds its ComponentId. The key is computed with the empty-GUID string as node
			// code, the same value IsProductLicensed hashes for this record, so the result
			// verifies for product.Id.
			EvmeMex.Nalpeiron.NalpeironLicenseManager nalpeiron	= new EvmeMex.Nalpeiron.NalpeironLicenseManager( 2932, 100, 13, 0x34c, 0x1e2 );

			if ( nalpeiron.HasNalpeironLicense )
			{
				List<Component> components	= new List<Component>();
				if ( nalpeiron.HasFeature( ProductIdentity.ProductFeatures.Export_QuickTime ) )
				{
					components.Add( Component.ExportMOV );
				}
				if ( nalpeiron.HasFeature( ProductIdentity.ProductFeatures.Export_DVD ) )
				{
					components.Add( Component.ExportDVD );
				}

				for (int i = 0, count = decoderCollection.Decoders.Length; i < count; i++  )
				{
					DecoderInfo currentDecoderFromCollection = decoderCollection.Decoders[i];
					Component component	= new Component( currentDecoderFromCollection.Name, currentDecoderFromCollection.ComponentId );
					components.Add( component );
				}

				// Components are stored as Guid.ToString strings because License hashes and
				// compares them in that form.
				ArrayList    plugins	= new ArrayList();
				foreach(Component component in components)
				{
					plugins.Add( component.Id.ToString() );
				}

				string userName			= Environment.UserName;
				// The formatted time is both stored and hashed, and never parsed, so its
				// culture-dependent format does not affect verification.
				string issueDate		= ( DateTime.Now ).ToString();
				string expiryDateTicks	= ( nalpeiron.ExpiryDate ).Ticks.ToString();

				// A tick count of zero, the DateTime.MinValue case, becomes "Never", so the expiry
				// tests skip it.
				if ( expiryDateTicks == "0" ) expiryDateTicks = "Never";

				string parameters	= LicenseSecret + product.Id.ToString() + userName + issueDate + expiryDateTicks + Guid.Empty.ToString();
				foreach ( string plugin in plugins )
				{
					parameters	+= plugin;
				}

				// Domain and host are null, so the one-argument check skips host locking and
				// hashes the empty-GUID node code exactly as the key was built. The short date
				// string is only for display.
				License license	= new License( userName, issueDate,  product.Name, nalpeiron.ExpiryDate.ToShortDateString(), expiryDateTicks, Guid.Empty.ToString(), null, null, plugins, MD5.GetMD5( parameters ), true );

				Logger.WriteLine ( LogLevel.DebugLow, "LicenseManager > Using NLS license" );
				return ( license );
			}

			Logger.WriteLine ( LogLevel.DebugLow, "LicenseManager > Using default license" );
			return ( LicenseManager.DefaultLicense );
		}

		internal static string StandardRegistryKey			= "SOFTWARE\\Welteria Defence and Security\\Licenses\\";
		/// <summary>
		/// Every key built or checked here and in License starts with this value, so changing it
		/// invalidates all issued keys.
		/// </summary>
		internal static string LicenseSecret			= "LICENSE_SECRET_PLACEHOLDER";

		/// <summary>
		/// Fallback record. Its null components make every product check fail, and its null tick
		/// string makes HasExpired report true.
		/// </summary>
		public static License DefaultLicense	= new License("Unlicensed", "", "", "", null, "None", null, null, null, "", false );
		/// <summary>
		/// Static initializers run in textual order, so this must stay below DefaultLicense or it
		/// would copy null.
		/// </summary>
		public static License CurrentLicense	= LicenseManager.DefaultLicense;
		public static bool IsLicensed			= false;
		public static bool  UseWatermark		= true;
		public static bool  TrialMode			= false;

		// load a composite license file and pick the license that matches this machine
		private static License LoadCompositeFile( string filename )
		{
			// Builds one License per <License> element, emitting it at the end tag and resetting
			// every field so that nothing carries into the next record; a field a record lacks
			// stays "". Each text value comes from the node right after its start tag, so an empty
			// element yields whatever node follows.
			List<License> licenses	= new List<License>();

			XmlTextReader textReader = new XmlTextReader ( filename );
			// With no resolver, the reader does not fetch external DTDs or entities.
			textReader.XmlResolver = null;
			try
			{
				string user				= "";
				string issued			= "";

				string productName		= "";

				string expiryDate		= "";
				string expiryTicks		= "";

				string nodeCode			= "";
				string hostName			= "";
				string domainName		= "";

				string licenseKey       = "";

				ArrayList components   = new ArrayList();

				while ( textReader.Read() )
				{
					switch ( textReader.NodeType )
					{
						case XmlNodeType.Element:
						{
							// <License> itself carries no data; its fields are collected by the
							// branches below.
							if ( textReader.Name == "License" )
							{
								// get fields from the XML tags of interest
							}

							else if ( textReader.Name == "User" )                    // <User>
							{
								textReader.Read();                              // Read the text node.
								user    = textReader.Value;
							}
							else if ( textReader.Name == "Issued" )             // <Issued>
							{
								textReader.Read();                              // Read the text node.
								issued  = textReader.Value;
							}

							else if ( textReader.Name == "Product" )            // <Product>
							{

								// read the Name attribute
								while ( textReader.MoveToNextAttribute() )
								{
									if ( textReader.Name == "Name" )
									{
										productName  = textReader.Value;     // name of product
									}
								}
							}

							else if ( textReader.Name == "Expires" )                 // <Expires>
							{
								textReader.Read();                              // Read the text node.
								expiryDate  = textReader.Value;
							}
							else if ( textReader.Name == "ExpiresTicks" )            // <ExpiresTicks>
							{
								textReader.Read();                              // Read the text node.
								expiryTicks  = textReader.Value;
							}
							else if ( textReader.Name == "NodeCode" )                // <NodeCode>
							{
								textReader.Read();
								nodeCode  = textReader.Value;
							}

							else if ( textReader.Name == "HostId" )                  // <HostId Domain="F" HostName="*">
							{
								// read the Name attribute
								while ( textReader.MoveToNextAttribute() )
								{
									// Composite files name the domain attribute Domain, while Load
									// reads DomainName, so the two formats are not
									// interchangeable.
									if ( textReader.Name == "Domain" )
									{
										domainName  = textReader.Value;			// from domain
									}
									else if ( textReader.Name == "HostName" )
									{
										hostName  = textReader.Value;			// from hostname
									}
								}
							}

							else if ( textReader.Name == "Component" )          // <Component
							{
								// read the Name attribute
								while ( textReader.MoveToNextAttribute() )
								{
									// Ids are kept in document order, and that order feeds the key
									// hash.
									if ( textReader.Name == "Id" )
									{
										// get guid id of component
										components.Add( textReader.Value );
									}
								}
							}

							else if ( textReader.Name == "LicenseKey" )
							{
								textReader.Read();                          // Read the text node.
								licenseKey  = textReader.Value;
							}
						}
						break;

						case XmlNodeType.EndElement:
						{
							if ( textReader.Name == "License" )
							{
								License license = new License( user, issued, productName, expiryDate, expiryTicks, nodeCode, domainName, hostName, components, licenseKey, false );
								licenses.Add( license );

								user				= "";
								issued				= "";

								productName			= "";

								expiryDate			= "";
								expiryTicks			= "";

								nodeCode			= "";
								hostName			= "";
								domainName			= "";
								licenseKey			= "";

								// A fresh list rather than Clear, because the finished License
								// still references the old one.
								components 			= new ArrayList();
							}
						}
						break;

						case XmlNodeType.Attribute:
						{
						}
						break;

						case XmlNodeType.Text:
						{

						}
						break;

					}
				}
			}
			catch ( XmlException xmle )
			{
				// Malformed XML anywhere discards every record read so far, including valid ones.
				Logger.WriteLine ( xmle.Message );
				return ( LicenseManager.DefaultLicense );
			}

			// now sort through found licenses for most likely license
			foreach ( License license in licenses )
			{
				// Records are taken in file order. The first one with a matching domain and either
				// host "*" or this host wins, or failing that one whose node code equals this
				// machine's. Its key is not verified here; the caller does that.
				if ( license.DomainName.ToUpper() == LicenseManager.GetDomainName() )
				{
					if ( license.HostName == "*" )
					{
						return ( license );
					}
					else if ( license.HostName.ToUpper() == LicenseManager.GetHostName() )
					{
						return ( license );
					}
				}

				if ( license.NodeLockCode == LicenseManager.GetNodeCode() )
				{
					return ( license );
				}
			}

			// DefaultLicense rather than null, so the caller's null test does not fire; the caller
			// then rejects it because its components are null.
			return ( LicenseManager.DefaultLicense );
		}


		// for old style licenses
		public static License Load ( string filename )
		{
			// Fields are kept across the whole file. If it holds several <License> elements, the
			// last value of each field wins, while component ids from all of them accumulate into
			// one list.
			string	userName		= "";
			string  issued			= "";
			string	productName		= "";

			string nodeCode			= "";
			string hostName			= "";
			string domainName		= "";

			string expiryDate		= "";
			string expiryTicks		= "";

			string licenseKey       = "";

			ArrayList   components	= new ArrayList();

			XmlTextReader textReader = new XmlTextReader ( filename );
			textReader.XmlResolver = null;
			try
			{
				while ( textReader.Read() )
				{
					switch ( textReader.NodeType )
					{
						case XmlNodeType.Element:
						{
							if ( textReader.Name == "License" )
							{
								// fields from the XML tags of interest
							}

							else if ( textReader.Name == "User" )
							{
								textReader.Read();                              // Read the text node.
								userName    = textReader.Value;
							}
							else if ( textReader.Name == "Issued" )
							{
								textReader.Read();                              // Read the text node.
								issued  = textReader.Value;
							}

							else if ( textReader.Name == "Product" )
							{
								// read the Name attribute
								while ( textReader.MoveToNextAttribute() )
								{
									if ( textReader.Name == "Name" )
									{
										productName  = textReader.Value;
									}
								}
							}

							else if ( textReader.Name == "Expires" )
							{
								textReader.Read();                              // Read the text node.
								expiryDate  = textReader.Value;
							}
							else if ( textReader.Name == "ExpiresTicks" )
							{
								textReader.Read();                              // Read the text node.
								expiryTicks  = textReader.Value;
							}
							else if ( textReader.Name == "NodeCode" )            // <NodeCode
							{
								textReader.Read();                              // Read the text node.
								nodeCode  = textReader.Value;
							}

							else if ( textReader.Name == "HostId" )                  // <HostId DomainName="F" HostName="*">
							{
								// read the Name attribute
								while ( textReader.MoveToNextAttribute() )
								{
									if ( textReader.Name == "DomainName" )
									{
										domainName  = textReader.Value;
									}
									else if ( textReader.Name == "HostName" )
									{
										hostName  = textReader.Value;
									}
								}
							}
							else if ( textReader.Name == "Component" )          // <Component
							{
								// read the Name attribute
								while ( textReader.MoveToNextAttribute() )
								{
									if ( textReader.Name == "Id" )
									{
										// get guid id of component
										components.Add( textReader.Value );
									}
								}
							}
							else if ( textReader.Name == "LicenseKey" )
							{
								textReader.Read();                              // Read the text node.
								licenseKey  = textReader.Value;
							}

						}
						break;

						case XmlNodeType.Attribute:
						{
						}
						break;

						case XmlNodeType.Text:
						{

						}
						break;

						case XmlNodeType.EndElement:
						{

						}
						break;
					}
				}

				// Built even when no known element appeared; an empty key can never equal an MD5
				// GUID string, so such a record never verifies.
				License license = new License( userName, issued, productName, expiryDate, expiryTicks, nodeCode, domainName, hostName, components, licenseKey, false );

				return ( license );
			}
			catch ( XmlException xmle )
			{
				Logger.WriteLine ( xmle.Message );
				return ( LicenseManager.DefaultLicense );
			}
		}

		/// <summary>
		/// Mixed into the node-code hash; changing it changes every machine's node code, which
		/// invalidates node-locked licenses and any file names embedding the code.
		/// </summary>
		private static Guid welteriaNodeSecret = new Guid("00000000-0000-0000-0000-000000000000");

		// cached now
		static string currentMachineNodeLockCode			= null;

		/// <summary>
		/// Computed once per process and then cached; the first call queries WMI through
		/// MachineIdentity. The result has the form guid-MACHINENAME(xxxx), where the four hex
		/// digits are a CRC of the text before them. File names must contain this whole string to
		/// be picked up by LookForLocalLicenses.
		/// </summary>
		public static string GetNodeCode()
		{
			if ( LicenseManager.currentMachineNodeLockCode == null )
			{
				string tin    = MD5.GetMD5( welteriaNodeSecret.ToString() + MachineIdentity.GetMotherboardSerial() + MachineIdentity.GetMacAddress() );

				LicenseManager.currentMachineNodeLockCode	= tin + "-" + System.Environment.MachineName + "(" + GetCRC( tin + "-" + System.Environment.MachineName ) + ")";
			}

			return ( LicenseManager.currentMachineNodeLockCode );
		}

		private static string GetCRC( string s )
		{
			// ASCII encoding turns non-ASCII machine-name characters into '?' before the checksum
			// is taken.
			CRC16 crc   = new CRC16( CRC16.InitialCrcValue.Zeros );

			byte[] crc_bytes    = crc.ComputeChecksumBytes( System.Text.Encoding.ASCII.GetBytes( s ) );

			// Only the first two checksum bytes are used, each as two lowercase hex digits.
			return ( string.Format( "{0:x2}{1:x2}", crc_bytes[0], crc_bytes[1] ) );
		}

		private static string currentMachineHostName	= null;

		/// <summary>
		/// Upper-cased once and cached, matching the upper-casing License applies to stored host
		/// names.
		/// </summary>
		public static string GetHostName()
		{
			if ( LicenseManager.currentMachineHostName == null )
			{
				LicenseManager.currentMachineHostName	= Environment.MachineName.ToUpper();
			}

			return ( LicenseManager.currentMachineHostName );
		}

		private static string currentMachineDomainName	= null;

		/// <summary>
		/// "" when the machine is not joined to a domain, so a record without a HostId passes the
		/// domain test on such a machine.
		/// </summary>
		public static string GetDomainName()
		{
			if ( LicenseManager.currentMachineDomainName == null )
			{
				string domainName			= MachineIdentity.GetJoinedDomain();

				LicenseManager.currentMachineDomainName	= domainName.ToUpper();
			}

			return ( LicenseManager.currentMachineDomainName );
		}

	}
}
