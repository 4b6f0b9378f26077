/*
 * Holds one license record, read from a file or built from an NLS check, and decides whether it
 * covers a product, component or export. Each check compares the stored key with an MD5 of
 * LicenseManager.LicenseSecret, the product id and the stored fields, so changing any field breaks
 * the match. The node-code overload checks against a caller-supplied code, while the one-argument
 * overload asks LicenseManager for this machine's node code, domain and host name.
 */
using System;
using System.Collections;




namespace EvmeMex
{
	public class License
	{
		string         licenseKey;
		string         licensedUser;
		protected string         expiryDate;
		protected string         expiryDateTicks;
		string         issueDate;
		string         licensedProductName;
		string         nodeLockCode;
		string	       hostName;
		string	       domainName;
		ArrayList      components;
		/// <summary>
		/// True when LicenseManager built this record from an NLS license; the checks in this class
		/// never read it.
		/// </summary>
		bool isNalpeiron;


		internal License(	string licensedUser, string issueDate, string licensedProductName,
							string expiryDate, string expiryDateTicks, string nodeLockCode, string domainName,
							string hostName, ArrayList components, string licenseKey, bool isNalpeiron )
		{
			this.licensedUser 			= licensedUser;
			this.issueDate 				= issueDate;
			this.licensedProductName 	= licensedProductName;
			this.expiryDate 			= expiryDate;
			this.expiryDateTicks 		= expiryDateTicks;
			this.components 			= components;
			this.licenseKey 			= licenseKey;
			this.nodeLockCode 			= nodeLockCode;
			this.domainName				= domainName;
			this.hostName				= hostName;
			this.isNalpeiron			= isNalpeiron;
		}


		public string LicensedUser
		{
			get { return ( licensedUser ); }
		}


		public  string ExpiryDate
		{
			get { return ( expiryDate ); }
		}

		public string ExpiryDateTicks
		{
			get { return ( expiryDateTicks ); }
		}


		public  string IssueDate
		{
			get { return ( issueDate ); }
		}


		public  string LicensedProductName
		{
			get { return ( licensedProductName ); }
		}


		public  string NodeLockCode
		{
			get { return ( nodeLockCode ); }
		}


		public string HostName
		{
			get { return ( hostName ); }
		}


		public string DomainName
		{
			get { return ( domainName ); }
		}



		/// <summary>
		/// "None" and "Never" mean no expiry, a null tick string counts as expired, and so does a
		/// tick count below DateTime.Now.Ticks. A string that fails to parse also counts as
		/// expired: "" throws FormatException and falls through to the final return.
		/// </summary>
		public bool HasExpired
		{
			get
			{
				try
				{
					if ( expiryDateTicks == "None" )
						return false;
					if ( expiryDateTicks == "Never" )
						return false;

					if ( expiryDateTicks == null )
						return true;

					long ticks	= long.Parse( expiryDateTicks );

					if ( ticks < DateTime.Now.Ticks )
						return true;

					return false;
				}
				catch ( FormatException )
				{
				}
				catch ( ArgumentException )
				{
				}
				catch ( OverflowException )
				{
				}

				return true;
			}

		}
		/// <summary>
		/// Node code "None" or the empty-GUID string skips the node match. Unlike HasExpired, a
		/// tick string that cannot be parsed is ignored here, and the check goes on to the key.
		/// </summary>
		public bool IsProductLicensed( Guid productId, string nodeCode )
		{
			Logger.WriteLine ( LogLevel.DebugMax, "License > Is Product Licensed for this node?" );

			if ( nodeLockCode != "None" && nodeLockCode != Guid.Empty.ToString() && nodeLockCode != nodeCode )
			{
				Logger.WriteLine ( LogLevel.DebugMax, "License > node lock code mismatch" );
				return ( false );
			}

			if ( components == null )
			{
				return ( false );
			}

			if ( expiryDateTicks != null && expiryDateTicks != "Never" && expiryDateTicks != "None" )
			{
				try
				{
					long ticks	= long.Parse( expiryDateTicks );

					if ( ticks < DateTime.Now.Ticks )
					{
						Logger.WriteLine ( LogLevel.DebugMax, "License > expired" );
						return ( false );
					}
				}
				catch ( FormatException )
				{
				}
				catch ( ArgumentException )
				{
				}
				catch ( OverflowException )
				{
				}
			}


			// Field order must match the order LookForNalpeironLicenses uses to build a key.
			// Component strings are appended in stored order, so reordering them changes the hash.
			string parameters = LicenseManager.LicenseSecret + productId.ToString() + licensedUser + issueDate + expiryDateTicks + nodeLockCode;     // secret + node lock code
			foreach ( string component in components )
			{
				parameters	+= component;
			}

			string licenseCheck	= MD5.GetMD5( parameters );


			if ( licenseKey.Equals( licenseCheck ) )
			{
				return ( true );
			}

			Logger.WriteLine ( LogLevel.DebugMax, "License > MD5 failure" );
			return ( false );
		}

		/// <summary>
		/// A non-empty nodeLockCode marks the license node locked, though "None" and the empty-GUID
		/// string skip the comparison. If both a domain and a host name are present, the license is
		/// checked as host locked instead, and nodeLocked is cleared so that the hash uses
		/// domainName + hostName.
		/// </summary>
		public bool IsProductLicensed( Guid productId )
		{
			Logger.WriteLine ( LogLevel.DebugMax, "License > Is Product Licensed?" );

			bool	nodeLocked  = false;

			if ( nodeLockCode != string.Empty )
			{
				if ( nodeLockCode != "None" && nodeLockCode != Guid.Empty.ToString() )
				{
					if ( nodeLockCode != LicenseManager.GetNodeCode() )
					{
						Logger.WriteLine ( LogLevel.DebugMax, "License > node lock code mismatch" );
						return ( false );
					}
				}
				nodeLocked = true;
			}

			// checked license is host locked
			if ( domainName != string.Empty &&  domainName != null && hostName != string.Empty && hostName != null )
			{
				// GetDomainName and GetHostName return upper case, so stored names are upper-cased
				// before comparing, but the hash still uses the stored spelling.
				if ( domainName.ToUpper() != LicenseManager.GetDomainName() )
				{
					Logger.WriteLine ( LogLevel.DebugMax, "License > domain name mismatch" );
					return ( false );
				}

				// A host name of "*" accepts any host in the matching domain.
				if ( hostName != "*" )
				{
					if ( hostName.ToUpper() != LicenseManager.GetHostName() )
					{
						Logger.WriteLine ( LogLevel.DebugMax, "License > hostname mismatch" );
						return ( false );
					}
				}

				nodeLocked = false;
			}

			if ( components == null )
			{
				Logger.WriteLine ( LogLevel.DebugMax, "License > no components" );
				return ( false );
			}

			if ( expiryDateTicks != null && expiryDateTicks != "Never" && expiryDateTicks != "None" )
			{
				try
				{
					long ticks	= long.Parse( expiryDateTicks );

					if ( ticks < DateTime.Now.Ticks )
					{
						Logger.WriteLine ( LogLevel.DebugMax, "License > expired" );
						return ( false );
					}
				}
				catch ( FormatException )
				{
				}
				catch ( ArgumentException )
				{
				}
				catch ( OverflowException )
				{
				}
			}


			// Example: node code "None", domain "F" and host "*" give "F*" after the tick string,
			// not "None".
			string parameters = LicenseManager.LicenseSecret + productId.ToString() + licensedUser + issueDate + expiryDateTicks + (nodeLocked ? nodeLockCode : domainName + hostName);     // secret + host id
			foreach ( string component in components )
			{
				parameters	+= component;
			}

			string licenseCheck	= MD5.GetMD5( parameters );


			if ( licenseKey.Equals( licenseCheck ) )
			{
				return ( true );
			}

			Logger.WriteLine ( LogLevel.DebugMax, "License > MD5 failure" );
			return ( false );
		}


		/// <summary>
		/// Returns true when the product check fails. A component is refused only when the license
		/// is valid for the product but does not list the component; the comparison is
		/// case-sensitive against Guid.ToString's lowercase form.
		/// </summary>
		public bool IsComponentLicenced( Guid productId, Guid componentId )
		{
			if ( IsProductLicensed(productId) )
			{
				if ( components == null )
				{
					return ( false );
				}

				foreach ( string component in components )
				{
					if ( component == componentId.ToString() )
						return ( true );
				}

				return ( false );
			}

			return ( true );
		}


		public bool IsComponentLicenced( Guid productId, Guid componentId, string nodeCode )
		{
			if ( IsProductLicensed(productId, nodeCode) )
			{
				if ( components == null )
				{
					return ( false );
				}

				foreach ( string component in components )
				{
					if ( component == componentId.ToString() )
						return ( true );
				}

				return ( false );
			}

			return ( true );
		}


		/// <summary>
		/// Component checks pass whenever the product check fails, so only the leading product
		/// check keeps an unverified record, such as DefaultLicense, from allowing export.
		/// </summary>
		public bool AllowExport
		{
			get
			{
				return
					( IsProductLicensed( ProductIdentity.Current.Id ))
					&&
					( ( IsComponentLicenced( ProductIdentity.Current.Id, Component.ExportMOV.Id ) || IsComponentLicenced( ProductIdentity.Current.Id, Component.ExportDVD.Id ) ) )
				;
			}
		}

		public bool IsNalpeiron
		{
			get { return isNalpeiron; }
			set { isNalpeiron = value; }
		}
	}
}
