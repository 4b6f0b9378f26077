	/*
	 * Wraps the native licensing library filechck.dll for managed callers and turns its numeric
	 * results into exceptions, status strings and messages. Nearly every public method calls one
	 * import inside a try block. Its catch blocks only record a message, and its finally block
	 * rethrows that message as an ApplicationException, so a missing library surfaces as that
	 * exception and not as DllNotFoundException. Configuration held in fields (customer and
	 * product IDs, the constants X, Y and Z, and proxy settings) must be set through the
	 * properties before nValidateDLL, nCheckLicense or CheckAuthorization run. nAuditLicense,
	 * nViewExpirationDate and CheckAuthorization fill the status, period and expiry fields that
	 * the read-only properties expose afterward.
	 */
	using System;
	using System.Text;
	using System.Globalization;
	using System.ComponentModel;

	namespace EvmeMex.Nalpeiron
	{
	/// <summary>
	/// State is per instance. The configuration properties and the results of nAuditLicense,
	/// nCheckLicense, nValidateDLL, nGetHostName, nViewExpirationDate and CheckAuthorization live
	/// in fields, while the native library keeps its own license state behind the static imports.
	/// Nothing in the class synchronizes access to those fields.
	/// </summary>
	public class NLSLicense
	{
		#region Return Constants
		/// <summary>
		/// Result codes returned by the native calls: zero for success, the positive
		/// CPROT_PRODUCT_AUTHORIZED for an authorized check, and negative values for failures. The
		/// negative list skips some numbers, and nErrorMessage returns an empty string for any code
		/// not named here.
		/// </summary>
		public const short CPROT_OK = 0;
		public const short CPROT_PRODUCT_AUTHORIZED = 10000;
		public const short CPROT_MISSING_PARM = -1;
		public const short CPROT_BAD_PARM = -2;
		public const short CPROT_BAD_UNLOCK_CODE = -3;
		public const short CPROT_PRODUCT_NOT_AUTHORIZED = -4;
		public const short CPROT_DEMO_EXPIRED = -5;
		public const short CPROT_EVAL_USES_EXPIRED = -6;
		public const short CPROT_LEASE_EXPIRED = -7;
		public const short CPROT_USES_EXHAUSTED = -8;
		public const short CPROT_OPEN_DRIVE_FAILURE = -9;
		public const short CPROT_CANNOT_FIND_HARD_DRIVE = -10;
		public const short CPROT_SERVICE_INSTALL_FAILED = -11;
		public const short CPROT_SERVICE_FAILURE = -12;
		public const short CPROT_HARDDRIVE_READ_FAILURE = -13;
		public const short CPROT_HARDDRIVE_WRITE_FAILURE = -14;
		public const short CPROT_NO_ROOM_FOR_ENTRY = -15;
		public const short CPROT_FIND_ENTRY_FAILURE = -16;
		public const short CPROT_INTERNET_DLL_NOT_PRESENT = -17;
		public const short CPROT_CANNOT_LOAD_INTERNET_DLL = -18;
		public const short CPROT_ERROR_GETTING_UNLOCKING_CODE = -19;
		public const short CPROT_INVALID_LICENSE_NUMBER = -20;
		public const short CPROT_INVALID_INSTALLATION_ID = -21;
		public const short CPROT_WRONG_LICENSE_NUMBER = -22;
		public const short CPROT_LICENSE_NUMBER_ALREADY_USED = -23;
		public const short CPROT_CANNOT_ACCESS_WEB_SITE = -24;
		public const short CPROT_CONCURRENT_USERS_EXCEEDED = -25;
		public const short CPROT_UNABLE_TO_READ_FROM_MEDIA = -26;
		public const short CPROT_UNABLE_TO_WRITE_TO_MEDIA = -27;
		public const short CPROT_INVALID_MEDIA_DATA = -28;
		public const short CPROT_LICENSE_ALREADY_INSTALLED = -29;
		public const short CPROT_UNKNOWN_ERROR = -30;
		public const short CPROT_INAPPROPRIATE_FUNCTION_CALL = -31;
		public const short CPROT_LICENSE_ALREADY_RETURNED = -32;
		public const short CPROT_DLL_NOT_CUSTOMIZED = -33;
		public const short CPROT_UNDEFINED_LICENSE_CONDITION = -34;
		public const short CPROT_SUBTRACTION_AMOUNT_GREATER_THAN_USES = -35;
		public const short CPROT_USER_IS_CHANGING_DATE = -36;
		public const short CPROT_NO_DRIVE_PRESENT = -37;
		public const short CPROT_NOT_INITIALIZED = -38;
		public const short CPROT_DLLNT_MISSING = -39;
		public const short CPROT_DLL9X_MISSING = -40;
		public const short CPROT_USBDLL9X_MISSING = -41;
		public const short CPROT_ASTDLL_MISSING = -53;
		public const short CPROT_ASTDLL_VERSION_NOT_CURRENT = -54;
		public const short CPROT_WRITE_DOES_NOT_VERIFY = -55;
		public const short CPROT_UNABLE_VERIFY_WRITE = -56;
		public const short CPROT_FUNCTION_NOT_ALLOWED = -59;
		public const short CPROT_SERVICE_MISSING = -63;
		public const short CPROT_ERROR_GETTING_DISK_SPECIFICATIONS = -64;
		public const short CPROT_SERVICE_VERSION_NOT_CURRENT = -65;
		public const short CPROT_CANNOT_CONNECT_TO_INTERNET = -68;
		public const short CPROT_LICENSE_NUMBER_NOT_AUTHORIZED = -69;
		public const short CPROT_ERROR_GETTING_REMOVAL_CODE = -70;
		public const short CPROT_VMWARE_ENVIRONMENT = -71;
		public const short CPROT_VPC_ENVIRONMENT = -72;
		public const short CPROT_CUSTOMER_REGISTRATION_REQUIRED = -73;
		public const short CPROT_PROBLEM_WITH_INTERNET_CONNECTION = -74;
		public const short CPROT_CANNOT_CONNECT_TO_WEB_SITE = -75;
		public const short CPROT_SOCKET_ERROR_1 = -76;
		public const short CPROT_SOCKET_ERROR_2 = -77;
		public const short CPROT_CANNOT_SEND_DATA = -78;
		public const short CPROT_CANNOT_RECEIVE_DATA = -79;
		public const short CPROT_LICENSE_READ_FAILURE = -80;
		public const short CPROT_LICENSE_WRITE_FAILURE = -81;
		public const short CPROT_MEDIA_INITIALIZED_ON_DRIVE_A = -82;
		public const short CPROT_NO_INTERNAL_HARD_DRIVES_FOUND = -83;
		public const short CPROT_WRONG_COMPUTER = -84;
		public const short CPROT_DLLNT_VERSION_NOT_CURRENT = -85;
		public const short CPROT_TABLE_ERROR = -86;
		public const short CPROT_WIN98_OR_ME = -87;
		public const short CPROT_DEMO_TIME_EXPIRED = -88;
		public const short CPROT_USER_CHANGING_TIME = -89;

		public const short CPROT_RETURNED_DATA_ERROR = -98;
		public const short CPROT_COMPUTER_IS_BACKDATED = -99;
		public const short CPROT_INTERNET_CONNECTION_REQUIRED = -100;
		public const short CPROT_LICENSE_ACTIVATED_ON_DIFFERENT_COMPUTER = -101;
		public const short CPROT_UNLOCK_KEY_NOT_ALLOWED = -102;
		public const short CPROT_MOVING_LICENSE_NOT_PERMITTED = -103;
		public const short CPROT_DRIVE_DOES_NOT_READ_RELIABLY = -107;
		public const short CPROT_INSUFFICIENT_PERMISSIONS = -108;
		public const short CPROT_RAM_FAILURE = -109;
		public const short CPROT_REGISTER_TRIAL_ERROR = -110;
		public const short CPROT_TM_ERROR = -111;
		public const short CPROT_CHECK_REGISTRATION_ERROR = -112;
		public const short CPROT_TRANSMISSION_ERROR = -113;
		public const short CPROT_LICENSE_TABLE_ALTERED1 = -114;
		public const short CPROT_LICENSE_TABLE_ALTERED2 = -115;
		public const short CPROT_LICENSE_TABLE_ALTERED3 = -116;
		public const short CPROT_LICENSE_MUST_BE_REACTIVATED = -117;
		#endregion

		#region AuditLicense Status Constants
		/// <summary>
		/// License type values that the native calls write into their by-reference argument, as
		/// distinct from the function result. They overlap numerically with the result codes above
		/// (CPROT_OK and CPROT_NEVER_AUTHORIZED are both 0), so each comparison must know which of
		/// the two values it reads. CheckAuthorization tests these only against parmValue after
		/// CheckLicense, and nAuditLicense only against ReturnValue.
		/// </summary>
		public const short CPROT_NEVER_AUTHORIZED = 0;
		public const short CPROT_NOT_AUTHORIZED = 1;
		public const short CPROT_UNLIMITED_USAGE = 2;
		public const short CPROT_LEASE_PERIOD_LIMITED = 3;
		public const short CPROT_AUTHORIZED_USES_LIMITED = 4;
		public const short CPROT_DEMO_DAYS_LIMITED = 5;
		public const short CPROT_DEMO_USES_LIMITED = 6;
		public const short CPROT_DEMO_USES_DAYS_LIMITED = 7;
		public const short CPROT_LIMITED_NETWORK_LICENSES = 8;
		public const short CPROT_DEMO_DAYS_EXPIRED = 9;
		public const short CPROT_DEMO_USES_EXPIRED = 10;
		public const short CPROT_LEASE_PERIOD_EXPIRED = 11;
		public const short CPROT_AUTHORIZED_USES_EXPIRED = 12;
		public const short CPROT_LEASE_USES_LIMITED = 13;
		public const short CPROT_LEASE_OR_USES_RETURNED_TO_SERVER = 14;
		public const short CPROT_DEMO_MINUTES_LIMITED = 15;
		public const short CPROT_DEMO_MINUTES_IN_USE = 16;
		public const short CPROT_DEMO_MINUTES_EXPIRED = 17;
		public const short CPROT_LICENSE_REMOVED = 20;
		#endregion

		#region Return Constants "True"/"False"
		/// <summary>
		/// First element of the array CheckAuthorization returns; callers compare against these
		/// strings instead of a bool.
		/// </summary>
		public const string CPROT_RETURN_TRUE = "SUCCESS";
		public const string CPROT_RETURN_FALSE = "FAIL";
		#endregion

		#region Private Members
		private string mLicenseNumber = "";
		private string mComputerID = "";
		private string mInstallationID = "";
		private string mVersion = "";
		/// <summary>
		/// One of None, Activated, Evaluation-Ok, Evaluation-Expired, Deactivated or Indeterminate.
		/// Only nAuditLicense writes it, and only after its error check passes, so it stays None
		/// until a call gets that far.
		/// </summary>
		private string mLicenseStatus = "None";
		private string mProxyPort = "";
		private string mProxyUsername = "";
		private string mProxyPassword = "";
		private int mCustomerID;
		private int mProductID;
		/// <summary>
		/// Constants for the offset scheme used by nValidateDLL, nPutGeneralPurpose and
		/// CheckAuthorization. The nConstant properties accept zero or a fixed range for each, and
		/// a zero X switches the offset off.
		/// </summary>
		private int mConstantX;
		private int mConstantY;
		private int mConstantZ;
		/// <summary>
		/// Challenge value and expected offset from the last nValidateDLL call, exposed through
		/// nParmValue and nOffset.
		/// </summary>
		private int mParmValue;
		private int mOffset;
		/// <summary>
		/// License type written back by the last nCheckLicense() call, narrowed from Int64 to int.
		/// </summary>
		private int mReturnValue;
		/// <summary>
		/// Set by nAuditLicense: either days until expiry, or the native ViewUses result for
		/// use-limited licenses.
		/// </summary>
		private int mLicensePeriod;
		private string mPeriodType;
		/// <summary>
		/// Written by nViewExpirationDate when it parses a date, and by CheckAuthorization.
		/// CheckAuthorization first resets it to DateTime.MinValue, so its branches that set no
		/// date leave MinValue and not a date from an earlier call.
		/// </summary>
		private DateTime mExpiryDate;
		/// <summary>
		/// Host used by every URL property. nGetHostName clears it before its native query and
		/// replaces it only when that query succeeds.
		/// </summary>
		private string mHostName = "www.internetactivation.com";
		private int mPortNumber;
		#endregion

		#region Files & Containers

		/// <summary>
		/// File names published for callers; nothing in this class opens them.
		/// </summary>
		public const string PROXYFILE = "ProxySettings.txt";
		public const string LICENSEFILE = "License.txt";

		#endregion

		#region DLL Imports
		/// <summary>
		/// Each import uses default marshaling. String parameters go out as ANSI text.
		/// StringBuilder parameters are passed as writable buffers whose current capacity sets how
		/// much the native side may write. Ref Int64 parameters let the library write a 64-bit
		/// value back.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int AuditLicense(ref Int64 returnValue);
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int CheckFlags(ref Int64 parmModuleNumber);
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int CheckLicense(ref Int64 parmReturnValue);
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int DisplayInstallationID(StringBuilder parmInstallationID);
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int DisplayVersion();
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int EndDemo();
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int EnterAuthenticationInformation(StringBuilder parmProxyUsername, StringBuilder parmProxyPassword);
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int ExportLicense(string parmLicenseCode, StringBuilder parmReturnCode);
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int GetActivationMethod();
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int GetComputerID(StringBuilder parmComputerID);
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int GetGeneralPurpose(ref Int64 parmValue);
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int GetHostName(StringBuilder parmHostName);
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int InitializeMedia(string parmDriveLetter);
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int InternetActivate(string parmLicenseCode, StringBuilder parmProxyPort, int parmPortNumber);
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int InstallFromMedia(string parmDriveLetter);
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int InstallLicense(string parmUnlockCode);
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int PutGeneralPurpose(ref Int64 parmValue, ref Int64 parmRandomNumber, ref Int64 parmChecksum);
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int RemoveLicense(StringBuilder parmRemovalCode);
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int RemoveToMedia(string parmDriveLetter);
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int ReturnLicense(string parmLicenseCode, StringBuilder parmProxyPort, Int64 parmPortNumber);
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int ReturnVersion();
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int StartDemo(string parmMesssage);
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int StartDemoAdvanced(string parmProcessPath);
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int SubtractUses(ref Int64 parmUses, ref Int64 parmUsesNum);
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int UpdateTime();
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int UsesLicenseCertificate();
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int ValidateDLL(ref Int64 parmCustomerNumber, ref Int64 parmProductNumber, ref Int64 parmReturnValue);
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int ViewExpirationDate(ref Int64 parmReturnMonth, ref Int64 parmReturnDay, ref Int64 parmReturnYear);
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int ViewTime();
		[System.Runtime.InteropServices.DllImport("filechck.dll")]
		static extern int ViewUses(ref Int64 parmUses);
		#endregion

		#region External Function Definitions
		/// <summary>
		/// Calls the native audit, then either throws for an error or translates the license type
		/// written into ReturnValue into mLicenseStatus. For dated or counted licenses it also
		/// fills mPeriodType and mLicensePeriod. CPROT_PRODUCT_NOT_AUTHORIZED is not treated as an
		/// error, so an unlicensed install returns normally with a status such as None. The raw
		/// native result is returned, and ReturnValue carries the type back to the caller.
		/// </summary>
		public int nAuditLicense(ref Int64 ReturnValue)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			try
			{
				parmResult = AuditLicense(ref ReturnValue);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				// Throwing from finally is what turns the message recorded by a catch block into
				// the exception. With an empty message, control falls through to the result
				// handling below. The same pattern repeats in every wrapper in this class, and
				// nested wrappers rewrap an inner ApplicationException with the same message.
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			string sMsg = "";
			if (parmResult < 0 && parmResult != CPROT_PRODUCT_NOT_AUTHORIZED)
			{
				// A wrong-computer result is reported under the missing-parameter code, so the
				// thrown message carries -1 and not -84.
				if (parmResult == CPROT_WRONG_COMPUTER)
				{
					parmResult = CPROT_MISSING_PARM;
				}
				if (parmResult < 0)
				{
					strErrMsg = nErrorMessage(parmResult);
					// sMsg is still empty at this point, so the generic text with the numeric code
					// replaces the looked-up message. For example, a drive failure throws "Error
					// AuditLicense. Returned Error -9".
					if (sMsg == "")
					{
						strErrMsg = "Error AuditLicense. Returned Error " + parmResult;
					}
				}
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			else
			{
				// The switch gives a status to every type from 0 to 17 and to 20. Any other value,
				// such as 18, 19 or anything above 20, becomes Indeterminate.
				Int64 lIn = ReturnValue;
				switch (lIn)
				{
					case 1:
						mLicenseStatus = "None";
						break;
					case 0:
						mLicenseStatus = "None";
						break;
					case 2:
						sMsg = "Unlimited License.";
						mLicenseStatus = "Activated";
						break;
					case 3:
						sMsg = "Product Leased.";
						mLicenseStatus = "Activated";
						break;
					case 4:
						sMsg = "Product Licensed - Limited Uses.";
						mLicenseStatus = "Activated";
						break;
					case 5:
						sMsg = "Evaluation Mode.";
						mLicenseStatus = "Evaluation-Ok";
						break;
					case 6:
						sMsg = "Evaluation Mode.";
						mLicenseStatus = "Evaluation-Ok";
						break;
					case 8:
						sMsg = "Server License.";
						mLicenseStatus = "Activated";
						break;
					case 9:
						sMsg = "Evaluation-Expired";
						mLicenseStatus = "Evaluation-Expired";
						break;
					case 7:
						sMsg = "Evaluation Mode.";
						mLicenseStatus = "Evaluation-Ok";
						break;
					case 11:
						sMsg = "Lease Expired.";
						mLicenseStatus = "Evaluation-Expired";
						break;
					case 10:
						sMsg = "Evaluation-Expired";
						mLicenseStatus = "Evaluation-Expired";
						break;
					case 13:
						sMsg = "Product Leased with limited uses.";
						mLicenseStatus = "Activated";
						break;
					case 12:
						sMsg = "Product Licensed:  No Uses Left.";
						mLicenseStatus = "Evaluation-Expired";
						break;
					case 15:
						sMsg = "Evaluation Minutes Mode.";
						mLicenseStatus = "Evaluation-Ok";
						break;
					case 14:
						sMsg = "License was returned to the server.";
						mLicenseStatus = "Deactivated";
						break;
					case 17:
						sMsg = "Evaluation Minutes Mode.";
						mLicenseStatus = "Evaluation-Expired";
						break;
					case 16:
						sMsg = "Evaluation Minutes Mode.";
						mLicenseStatus = "Evaluation-Ok";
						break;
					case 20:
						sMsg = "License removed.";
						mLicenseStatus = "Deactivated";
						break;
					default:
						sMsg = "Indeterminate license status.";
						mLicenseStatus = "Indeterminate";
						break;
				}

				// get expiration date
				if (ReturnValue == 3 || ReturnValue == 5 || ReturnValue == 7 || ReturnValue == 13)
				{
					// Only the lease types 3 and 13, demo days 5 and demo uses-and-days 7 carry a
					// date; mPeriodType names the kind.
					switch (ReturnValue)
					{
						case 3:
							mPeriodType = "Lease";
							break;
						case 5:
							mPeriodType = "Trial";
							break;
						case 7:
							mPeriodType = "Demo";
							break;
						case 13:
							mPeriodType = "Lease";
							break;
					}
					Int64 ExpirationMonth = 0;
					Int64 ExpirationDay = 0;
					Int64 ExpirationYear = 0;
					// nViewExpirationDate stores the parsed date in mExpiryDate, which the lines
					// below read, so this call must come first. A nonzero result, or any zero
					// part, leaves the status and period from the switch in place. If the parse
					// inside it fails, mExpiryDate keeps whatever an earlier call left there.
					int nViewExpirationDate_result = nViewExpirationDate(
					  ref ExpirationMonth, ref ExpirationDay, ref ExpirationYear);
					if (nViewExpirationDate_result == 0 &&
							ExpirationMonth > 0 && ExpirationDay > 0 && ExpirationYear > 0)
					{
						DateTime dtNow = DateTime.Now;
						DateTime dtEx = mExpiryDate;
						// TimeSpan.Days truncates toward zero. An expiry 9 days and 20 hours ahead
						// gives 9, and a date already past gives a negative count. The status
						// becomes Evaluation-Ok here even for the lease types 3 and 13, replacing
						// the Activated value from the switch.
						TimeSpan ts = dtEx.Subtract(dtNow);
						int numberDays = ts.Days;
						mLicenseStatus = "Evaluation-Ok";
						mLicensePeriod = numberDays;
					}
				}
				// For the use-limited types 6 and 4, the period is the native ViewUses result.
				// nViewUses passes its own copy of the argument 1, so only the function result
				// reaches mLicensePeriod.
				if (ReturnValue == 6 || ReturnValue == 4)
				{
					mPeriodType = "Uses";
					mLicenseStatus = "Evaluation-Ok";
					mLicensePeriod = nViewUses(1);
				}
			}
			return parmResult;
		}
		/// <summary>
		/// The module number goes by reference to this method's own copy, so anything the library
		/// writes back stays here; only the result is returned.
		/// </summary>
		public int nCheckFlags(Int64 moduleNumber)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			try
			{
				parmResult = CheckFlags(ref moduleNumber);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		/// <summary>
		/// Runs nValidateDLL first, so the IDs and constants must already be set, and any
		/// validation failure ends as an ApplicationException. Unlike CheckAuthorization, it
		/// returns the CheckLicense result raw, with no offset subtracted, and keeps the
		/// written-back license type in mReturnValue.
		/// </summary>
		public int nCheckLicense()
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			Int64 parmValue = 0;
			try
			{
				nValidateDLL();
				parmResult = nCheckLicense(ref parmValue);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			// The cast to int keeps the low 32 bits, which holds every status constant.
			mReturnValue = (int)parmValue;
			return parmResult;
		}
		/// <summary>
		/// Hands the caller's variable through to the native call, so the license type it writes
		/// back reaches the caller. This overload skips nValidateDLL.
		/// </summary>
		public int nCheckLicense(ref Int64 parmValue)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			try
			{
				parmResult = nCheckLicense2(ref parmValue);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		/// <summary>
		/// Innermost CheckLicense wrapper. Apart from CheckAuthorization, this is the only caller
		/// of the import.
		/// </summary>
		private int nCheckLicense2(ref Int64 parmValue)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			try
			{
				parmResult = CheckLicense(ref parmValue);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		/// <summary>
		/// The identifier is read into a 50-character buffer. It is copied to the caller only when
		/// the result is 0; on any other result, parmInstallationID keeps the value the caller
		/// passed in.
		/// </summary>
		public int nDisplayInstallationID(ref string parmInstallationID)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			StringBuilder strInstallationID = new StringBuilder(50);
			try
			{
				parmResult = DisplayInstallationID(strInstallationID);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			if (parmResult == 0)
			{
				parmInstallationID = strInstallationID.ToString();
			}
			return parmResult;
		}
		public int nDisplayVersion()
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			try
			{
				parmResult = DisplayVersion();
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		public int nEndDemo()
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			try
			{
				parmResult = EndDemo();
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		/// <summary>
		/// Gated on the library version. nReturnVersion is queried first, and any value below 593
		/// throws "Function not allowed." before the native call. The same gate applies to export,
		/// activation method, host name and certificate use. StringBuilder(value, 100) grows past
		/// 100 when the string is longer, and a null string becomes an empty buffer.
		/// </summary>
		public int nEnterAuthenticationInformation(string parmProxyUsername, string parmProxyPassword)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int nApiVersion = 0;
			nApiVersion = nReturnVersion();
			if (nApiVersion < 593)
			{
				strErrMsg = "Function not allowed.";
				ae = new ApplicationException(strErrMsg);
				throw ae;
			}
			int parmResult = 0;
			StringBuilder strProxyUsername = new StringBuilder(parmProxyUsername, 100);
			StringBuilder strProxyPassword = new StringBuilder(parmProxyPassword, 100);
			try
			{
				parmResult = EnterAuthenticationInformation(
						 strProxyUsername, strProxyPassword);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		/// <summary>
		/// The exported code is written into a 250-character buffer and copied out only on result
		/// 0; otherwise parmReturnCode is left as passed.
		/// </summary>
		public int nExportLicense(string parmLicenseCode, ref string parmReturnCode)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int nApiVersion = 0;
			nApiVersion = nReturnVersion();
			if (nApiVersion < 593)
			{
				strErrMsg = "Function not allowed.";
				ae = new ApplicationException(strErrMsg);
				throw ae;
			}
			int parmResult = 0;
			StringBuilder strReturnCode = new StringBuilder(250);
			try
			{
				parmResult = ExportLicense(parmLicenseCode, strReturnCode);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			if (parmResult == 0)
			{
				parmReturnCode = strReturnCode.ToString();
			}
			return parmResult;
		}
		/// <summary>
		/// Version-gated like nEnterAuthenticationInformation; the native result is returned
		/// unchanged.
		/// </summary>
		public int nGetActivationMethod()
		{
			ApplicationException ae;
			string strErrMsg = "";
			int nApiVersion = 0;
			nApiVersion = nReturnVersion();
			if (nApiVersion < 593)
			{
				strErrMsg = "Function not allowed.";
				ae = new ApplicationException(strErrMsg);
				throw ae;
			}
			int parmResult = 0;
			try
			{
				parmResult = GetActivationMethod();
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		/// <summary>
		/// The identifier is read into a 50-character buffer and copied out only on result 0.
		/// </summary>
		public int nGetComputerID(ref string parmComputerID)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			StringBuilder strComputerID = new StringBuilder(50);
			try
			{
				parmResult = GetComputerID(strComputerID);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			if (parmResult == 0)
			{
				parmComputerID = strComputerID.ToString();
			}
			return parmResult;
		}
		/// <summary>
		/// The caller's variable is passed straight to the import, so a value the library writes
		/// reaches the caller.
		/// </summary>
		public int nGetGeneralPurpose(ref Int64 parmValue)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			try
			{
				parmResult = GetGeneralPurpose(ref parmValue);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		public int nGetHostName(ref string parmHostName)
		{
			ApplicationException ae;
			string strErrMsg = "";
			mHostName = "";
			int nApiVersion = 0;
			nApiVersion = nReturnVersion();
			if (nApiVersion < 593)
			{
				strErrMsg = "Function not allowed.";
				ae = new ApplicationException(strErrMsg);
				throw ae;
			}
			int parmResult = 0;
			StringBuilder strHostName = new StringBuilder(100);
			try
			{
				parmResult = GetHostName(strHostName);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			if (parmResult == 0)
			{
				parmHostName = strHostName.ToString();
				mHostName = parmHostName;
			}
			return parmResult;
		}
		/// <summary>
		/// The drive letter string is passed through unchanged, with no checks on the managed side.
		/// </summary>
		public int nInitializeMedia(string parmDriveLetter)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			try
			{
				parmResult = InitializeMedia(parmDriveLetter);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		public int nInstallFromMedia(string parmDriveLetter)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			try
			{
				parmResult = InstallFromMedia(parmDriveLetter);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		public int nInstallLicense(string parmUnlockCode)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			try
			{
				parmResult = InstallLicense(parmUnlockCode);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		/// <summary>
		/// An empty or null proxy port sends null, so the library is given no proxy. Otherwise,
		/// when nProxyUsername is set, the proxy credentials are sent first, and activation then
		/// goes through the given proxy. The port comes from the parameters; the nProxyPort and
		/// nPortNumber properties are not read here.
		/// </summary>
		public int nInternetActivate(string parmLicenseCode, string parmProxyPort, int parmPortNumber)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			StringBuilder strProxyPort = new StringBuilder(parmProxyPort, 100);
			int portNumber = parmPortNumber;
			string proxyUsername = mProxyUsername;
			string proxyPassword = mProxyPassword;
			int enterAuthenticationInformation_result = 0;
			try
			{
				if (strProxyPort.Length == 0)
				{
					parmResult = InternetActivate(parmLicenseCode, null, portNumber);
				}
				else
				{
					if (proxyUsername != "")
					{
						// A nonzero credential result throws inside the try. The general catch
						// records its message and the finally rethrows it, so activation is not
						// attempted. A library version below 593 also throws from this call and
						// likewise stops activation.
						enterAuthenticationInformation_result =
								nEnterAuthenticationInformation(proxyUsername, proxyPassword);
						if (enterAuthenticationInformation_result != 0)
						{
							strErrMsg = "Error EnterAuthenticationInformation Return Result="
									+ enterAuthenticationInformation_result;
							ae = new ApplicationException(strErrMsg);
							throw ae;
						}
					}
					parmResult = InternetActivate(parmLicenseCode, strProxyPort, portNumber);
				}
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		/// <summary>
		/// Derives the random number and checksum that go with the stored value. Example with X 5,
		/// Y 501, Z 233 and Next() returning 1: the random number is 1001; part1 = 501 + (5005 %
		/// 233) = 501 + 112 = 613; part2 = 2505 + 1165 = 3670; part3 = 238 * 501 = 119238; part4 =
		/// 583665. The sum 707186 mod 10000 is 7186, and with parmValue 100 the checksum becomes
		/// 86.
		/// </summary>
		public int nPutGeneralPurpose(Int64 parmValue)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			System.Random Rndm = new System.Random();
			Int64 RandomNumber = 1000 * Rndm.Next() + 1;
			Int64 Zpart1 = (mConstantY + RandomNumber * mConstantX % mConstantZ);
			Int64 Zpart2 = (mConstantX * mConstantY + mConstantZ * mConstantX);
			Int64 Zpart3 = ((mConstantZ + mConstantX) * mConstantY);
			Int64 Zpart4 = (mConstantX * mConstantY * mConstantZ);
			Int64 Checksum = (Zpart1 + Zpart2 + Zpart3 + Zpart4) % 10000;
			// This arithmetic runs before the try. A zero parmValue, or a zero Z in the first
			// part, therefore raises DivideByZeroException directly instead of an
			// ApplicationException.
			Checksum = Checksum % parmValue;
			try
			{
				parmResult = nPutGeneralPurpose2(parmValue, RandomNumber, Checksum);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		/// <summary>
		/// Lets a caller supply its own random number and checksum instead of deriving them from X,
		/// Y and Z.
		/// </summary>
		public int nPutGeneralPurpose(Int64 parmValue, Int64 parmRandomNumber, Int64 parmChecksum)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			try
			{
				parmResult = nPutGeneralPurpose2(parmValue, parmRandomNumber, parmChecksum);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		/// <summary>
		/// Copies the three values into by-reference parameters for the import; values written back
		/// are not returned.
		/// </summary>
		private int nPutGeneralPurpose2(Int64 parmValue, Int64 parmRandomNumber, Int64 parmChecksum)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			try
			{
				parmResult = PutGeneralPurpose(ref parmValue, ref parmRandomNumber, ref parmChecksum);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		/// <summary>
		/// The removal code is read into a 20-character buffer and copied out only on result 0.
		/// </summary>
		public int nRemoveLicense(ref string parmRemovalCode)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			StringBuilder strRemovalCode = new StringBuilder(20);
			try
			{
				parmResult = RemoveLicense(strRemovalCode);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			if (parmResult == 0)
			{
				parmRemovalCode = strRemovalCode.ToString();
			}
			return parmResult;
		}
		public int nRemoveToMedia(string parmDriveLetter)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			try
			{
				parmResult = RemoveToMedia(parmDriveLetter);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		/// <summary>
		/// Uses the same proxy handling as nInternetActivate: null for no proxy, optional
		/// credentials first, and a credential failure stops the return before it starts. The port
		/// is widened to Int64 to match this import.
		/// </summary>
		public int nReturnLicense(string parmLicenseCode, string parmProxyPort, int parmPortNumber)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			StringBuilder strProxyPort = new StringBuilder(parmProxyPort, 100);
			int portNumber = parmPortNumber;
			string proxyUsername = mProxyUsername;
			string proxyPassword = mProxyPassword;
			int enterAuthenticationInformation_result = 0;
			try
			{
				if (strProxyPort.Length == 0)
				{
					parmResult = ReturnLicense(parmLicenseCode, null, portNumber);
				}
				else
				{
					if (proxyUsername != "")
					{
						enterAuthenticationInformation_result =
								nEnterAuthenticationInformation(proxyUsername, proxyPassword);
						if (enterAuthenticationInformation_result != 0)
						{
							strErrMsg = "Error EnterAuthenticationInformation Return Result="
									+ enterAuthenticationInformation_result;
							ae = new ApplicationException(strErrMsg);
							throw ae;
						}
					}
					parmResult = ReturnLicense(parmLicenseCode, strProxyPort, portNumber);
				}
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		/// <summary>
		/// Every version-gated method calls this first, so a missing library is reported here
		/// before the gated call.
		/// </summary>
		public int nReturnVersion()
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			try
			{
				parmResult = ReturnVersion();
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		public int nStartDemo(string parmMessage)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			try
			{
				parmResult = StartDemo(parmMessage);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		public int nStartDemoAdvanced(string parmProcessPath)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			try
			{
				parmResult = StartDemoAdvanced(parmProcessPath);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		/// <summary>
		/// Both counts go by reference to this method's copies, so the caller sees only the result
		/// code.
		/// </summary>
		public int nSubtractUses(Int64 parmUses, Int64 parmUsesNum)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			try
			{
				parmResult = SubtractUses(ref parmUses, ref parmUsesNum);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		public int nUpdateTime()
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			try
			{
				parmResult = UpdateTime();
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		public int nUsesLicenseCertificate()
		{
			ApplicationException ae;
			string strErrMsg = "";
			int nApiVersion = 0;
			nApiVersion = nReturnVersion();
			if (nApiVersion < 593)
			{
				strErrMsg = "Function not allowed.";
				ae = new ApplicationException(strErrMsg);
				throw ae;
			}
			int parmResult = 0;
			try
			{
				parmResult = UsesLicenseCertificate();
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		/// <summary>
		/// Challenge check that the loaded library answers for the configured customer and product.
		/// With X nonzero, a random value is sent and the reply must equal 1 plus the offset X +
		/// (value * Y % Z). With X zero, the value is 50 and the reply must be exactly 1. Example:
		/// X 5, Y 501, Z 233 and value 501 give 251001 % 233 = 60 and an offset of 65, so the
		/// library must return 66. Any other reply throws the missing-library message.
		/// </summary>
		public int nValidateDLL()
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			int parmReturn;
			if ((mCustomerID == 0) || (mProductID == 0))
			{
				strErrMsg = "Missing parameter.";
				ae = new ApplicationException(strErrMsg);
				throw ae;
			}
			System.Random Rndm = new System.Random();
			if (mConstantX != 0)
			{
				// The challenge and offset stay in the fields after the call, so nParmValue and
				// nOffset expose the pair just used.
				mParmValue = 500 * Rndm.Next();
				mParmValue = mParmValue + 1;
				mOffset = mConstantX + mParmValue * mConstantY % mConstantZ;
			}
			else
			{
				mParmValue = 50;
				mOffset = 0;
			}
			try
			{
				parmResult = nValidateDLL2(mCustomerID, mProductID, mParmValue);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			parmReturn = parmResult - mOffset;
			if (parmReturn != 1)
			{
				strErrMsg = "\"filechck.dll\" missing.";
				ae = new ApplicationException(strErrMsg);
				throw ae;
			}
			return parmReturn;
		}
		/// <summary>
		/// Raw form: sends the given value and returns the library's reply with no offset
		/// subtracted, leaving the comparison to the caller.
		/// </summary>
		public int nValidateDLL(int parmCustomerNumber, int parmShortProductNumber, int parmValue)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			try
			{
				parmResult = nValidateDLL2(parmCustomerNumber, parmShortProductNumber, parmValue);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		/// <summary>
		/// Widens the arguments to Int64 locals because the import takes them by reference; values
		/// written back are not returned. A zero customer or product throws before any native call.
		/// </summary>
		private int nValidateDLL2(Int64 parmCustomerNumber, Int64 parmProductNumber, int parmValue)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			if ((parmCustomerNumber == 0) || (parmProductNumber == 0))
			{
				strErrMsg = "Missing parameter.";
				ae = new ApplicationException(strErrMsg);
				throw ae;
			}
			Int64 customerNumber = parmCustomerNumber;
			Int64 productNumber = parmProductNumber;
			Int64 Value = parmValue;
			try
			{
				parmResult = ValidateDLL(ref customerNumber, ref productNumber, ref Value);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		/// <summary>
		/// Returns the three parts through the caller's variables, and also builds a month/day/year
		/// string from them and stores the parsed date in mExpiryDate. Fixing the culture to en-US
		/// keeps the month first on any machine, so month 3 and day 7 read as the seventh of March.
		/// A nonzero result, or an unparsable combination such as month 0 or 13, leaves mExpiryDate
		/// unchanged.
		/// </summary>
		public int nViewExpirationDate(ref Int64 parmMonth, ref Int64 parmDay, ref Int64 parmYear)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			try
			{
				parmResult = ViewExpirationDate(ref parmMonth, ref parmDay, ref parmYear);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			CultureInfo ciUS = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
			DateTimeStyles dts = System.Globalization.DateTimeStyles.None;
			DateTime res;
			string dateWithoutLeadingZeros = parmMonth.ToString() + "/" + parmDay.ToString() + "/" + parmYear.ToString();
			if (parmResult == 0 && DateTime.TryParse(dateWithoutLeadingZeros, ciUS, dts, out res))
			{
				mExpiryDate = res;
			}
			return parmResult;
		}
		public int nViewTime()
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			try
			{
				parmResult = ViewTime();
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		/// <summary>
		/// The uses argument is a copy, so only the function result comes back. nAuditLicense
		/// stores it as the period for use-limited licenses.
		/// </summary>
		public int nViewUses(Int64 parmUses)
		{
			ApplicationException ae;
			string strErrMsg = "";
			int parmResult = 0;
			try
			{
				parmResult = ViewUses(ref parmUses);
			}
			catch (System.DllNotFoundException)
			{
				strErrMsg = "\"filechck.dll\" missing.";
			}
			catch (Exception ex)
			{
				strErrMsg = ex.Message;
			}
			finally
			{
				if (strErrMsg != "")
				{
					ae = new ApplicationException(strErrMsg);
					throw ae;
				}
			}
			return parmResult;
		}
		/// <returns>An array of size 2, containing first the return result (SUCCESS or FAIL),
		/// and then the descriptive text</returns>
		public string[] CheckAuthorization()
		{
			// Calls the imports directly, not through the wrappers, and reports library and
			// runtime failures as FAIL entries instead of throwing; only missing IDs throw. It
			// validates the library with one offset challenge, then calls CheckLicense with a
			// fresh challenge, subtracts that offset from the result, and maps the result plus the
			// written-back license type to a message. The first matching test returns, so branch
			// order decides the outcome.
			ApplicationException ae;
			string strErrMsg;
			int parmResult;
			int offset = 0;
			int parmReturn;
			Int64 parmValue = 0;
			string[] results = new string[2];
			System.Random Rndm = new Random();
			if ((mCustomerID == 0) || (mProductID == 0))
			{
				strErrMsg = "Missing parameter.";
				ae = new ApplicationException(strErrMsg);
				throw ae;
			}
			
			Int64 customerNumber = (Int64)mCustomerID;
			Int64 productNumber = (Int64)mProductID;
			Int64 constantX = (Int64)this.mConstantX;
			Int64 constantY = (Int64)this.mConstantY;
			Int64 constantZ = (Int64)this.mConstantZ;
			// Reset here, so every outcome whose branch sets no date reports DateTime.MinValue.
			mExpiryDate = DateTime.MinValue;

			if (constantX != 0)
			{
				parmValue = Rndm.Next(1, 500);
				offset = (int)(constantX + (parmValue * constantY % constantZ));
			}
			else
			{
				parmValue = 50;
			}

			if ((customerNumber != 0) && productNumber != 0)
			{
				if (constantX != 0)
				{
					// Rndm.Next(1, 500) yields 1 to 499. Example with X 5, Y 501, Z 233 and value
					// 2: 2 * 501 = 1002, 1002 % 233 = 70, and the offset is 75, so the library
					// must reply 76 to pass.
					parmValue = Rndm.Next(1, 500);
					offset = (int)(constantX + (parmValue * constantY % constantZ));
				}
				else
				{
					parmValue = 50;
					offset = 0;
				}
				try
				{
					// Failures here, including a missing library, return FAIL with a message
					// instead of throwing.
					parmResult = ValidateDLL(ref customerNumber, ref productNumber, ref parmValue);
				}
				catch (System.DllNotFoundException)
				{
					results[0] = CPROT_RETURN_FALSE;
					results[1] = "Authorization component not found.";
					return results;
				}
				catch (Exception ex)
				{
					results[0] = CPROT_RETURN_FALSE;
					results[1] = "Unknown error [" + ex.Message + "].";
					return results;
				}
				// A reply that misses the offset is reported as a library for another product, not
				// thrown.
				parmReturn = parmResult - offset;
				if (parmReturn != 1)
				{
					results[0] = CPROT_RETURN_FALSE;
					results[1] = "One of the support DLLs in this folder is for a different product. Run setup again.";
					return results;
				}
			}
			if (constantX != 0)
			{
				// A new challenge from 1 to 1499 for CheckLicense. The tests below read parmValue
				// as the license type written back through the reference, not as this challenge.
				// With X 5, Y 501, Z 233 and value 2, the offset is 75, so a reply of 10075
				// becomes 10000, CPROT_PRODUCT_AUTHORIZED.
				parmValue = Rndm.Next(1, 1500);
				offset = (int)(constantX + (parmValue * constantY % constantZ));
			}
			else
			{
				parmValue = 50;
				offset = 0;
			}
			try
			{
				parmResult = CheckLicense(ref parmValue);
			}
			catch (System.DllNotFoundException)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "Authorization component not found.";
				return results;
			}
			catch (Exception ex)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "Unknown error [" + ex.Message + "].";
				return results;
			}
			// With X zero the reply is used unchanged, matching the offset of 0 set above.
			if (constantX != 0)
			{
				parmResult = parmResult - offset;
			}
			if (parmResult == CPROT_DLLNT_MISSING)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "DLLNT.dll is missing.";
				return results;
			}
			if (parmResult == CPROT_DLL9X_MISSING)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "DLL9X.dll is missing.";
				return results;
			}
			// These three tests accept unlimited, lease with uses, lease period, limited uses and
			// network types with an empty message.
			if (parmResult == CPROT_PRODUCT_AUTHORIZED && (parmValue == CPROT_UNLIMITED_USAGE || parmValue == CPROT_LEASE_USES_LIMITED))
			{
				results[0] = CPROT_RETURN_TRUE;
				results[1] = "";
				return results;
			}
			if (parmResult == CPROT_PRODUCT_AUTHORIZED && (parmValue == CPROT_LEASE_PERIOD_LIMITED || parmValue == CPROT_AUTHORIZED_USES_LIMITED))
			{
				results[0] = CPROT_RETURN_TRUE;
				results[1] = "";
				return results;
			}
			if (parmResult == CPROT_PRODUCT_AUTHORIZED && parmValue == CPROT_LIMITED_NETWORK_LICENSES)
			{
				results[0] = CPROT_RETURN_TRUE;
				results[1] = "";
				return results;
			}
			// For evaluation types, a result from 0 to 100 is a remaining count, not an error
			// code. For demo days, a count of 3 sets the expiry three days from now. A count of 0
			// means the last day and leaves the expiry at MinValue.
			if (parmResult >= 0 && parmResult <= 100 && parmValue == CPROT_DEMO_DAYS_LIMITED)
			{
				if (parmResult == 0)
				{
					results[0] = CPROT_RETURN_TRUE;
					results[1] = "This program is running in Evaluation mode. This is your last day of evaluation.";
				}
				else
				{
					results[0] = CPROT_RETURN_TRUE;
					results[1] = "This program is running in Evaluation mode. You have " + parmResult.ToString() + " days left.";
					mExpiryDate = DateTime.Now + new TimeSpan(parmResult, 0, 0, 0);
				}
				return results;
			}
			// For demo uses, the count is trials left, and no expiry is set.
			if (parmResult >= 0 && parmResult <= 100 && parmValue == CPROT_DEMO_USES_LIMITED)
			{
				if (parmResult == 0)
				{
					results[0] = CPROT_RETURN_TRUE;
					results[1] = "This program is running in Evaluation mode. This is your last evaluation trial.";
				}
				else
				{
					results[0] = CPROT_RETURN_TRUE;
					results[1] = "This program is running in Evaluation mode. You have " + parmResult.ToString() + " evaluation trials left.";
				}
				return results;
			}
			// Demo uses-and-days sets the expiry even for a count of 0, which gives the current
			// time.
			if (parmResult >= 0 && parmResult <= 100 && parmValue == CPROT_DEMO_USES_DAYS_LIMITED)
			{
				if (parmResult == 0)
				{
					results[0] = CPROT_RETURN_TRUE;
					results[1] = "This program is running in Evaluation mode. This is your last day of evaluation.";
				}
				else
				{
					results[0] = CPROT_RETURN_TRUE;
					results[1] = "This program is running in Evaluation mode. You have " + parmResult.ToString() + " evaluation days left.";
				}
				mExpiryDate = DateTime.Now + new TimeSpan(parmResult, 0, 0, 0);
				return results;
			}
			// A negative result with this type means the evaluation has ended. Lease-expired gets
			// its own wording; any other code gets the generic expiry text.
			if (parmResult < 0 && parmValue == CPROT_DEMO_USES_DAYS_LIMITED)
			{
				if (parmResult == CPROT_LEASE_EXPIRED)
				{
					results[0] = CPROT_RETURN_FALSE;
					results[1] = "Your evaluations are over.";
				}
				else
				{
					results[0] = CPROT_RETURN_FALSE;
					results[1] = "The evaluation period has expired.";
				}
				return results;
			}
			// Lease types with 0 to 48 remaining days get a warning but still succeed. Larger
			// counts fall through and, being neither authorized nor a listed code, end as "Unknown
			// error.".
			if (parmResult >= 0 && parmResult <= 48)
			{
				if (parmValue == CPROT_LEASE_PERIOD_LIMITED || parmValue == CPROT_LEASE_USES_LIMITED)
				{
					if (parmResult == 0)
					{
						results[0] = CPROT_RETURN_TRUE;
						results[1] = "This is the last day of your license period.";
					}
					else
					{
						results[0] = CPROT_RETURN_TRUE;
						results[1] = "This program's license period is about to expire. You have " + parmResult.ToString() + " days left in this license period.";
					}
					mExpiryDate = DateTime.Now + new TimeSpan(parmResult, 0, 0, 0);
					return results;
				}
			}
			// The next four tests need both the code and the matching license type. A code paired
			// with another type falls through to the checks below.
			if (parmResult == CPROT_PRODUCT_NOT_AUTHORIZED && parmValue == CPROT_NOT_AUTHORIZED)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "This program must be unlocked to use.";
				return results;
			}
			if (parmResult == CPROT_DEMO_EXPIRED && parmValue == CPROT_DEMO_DAYS_EXPIRED)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "The evaluation period has expired.";
				// Expired evaluations report the current time as the expiry.
				mExpiryDate = DateTime.Now;
				return results;
			}
			if (parmResult == CPROT_EVAL_USES_EXPIRED && parmValue == CPROT_DEMO_USES_EXPIRED)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "There are no more evaluation uses.";
				mExpiryDate = DateTime.Now;
				return results;
			}
			if (parmResult == CPROT_LEASE_EXPIRED && parmValue == CPROT_LEASE_PERIOD_EXPIRED)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "The lease period has expired.";
				return results;
			}
			if (parmResult == CPROT_USES_EXHAUSTED && parmValue == CPROT_AUTHORIZED_USES_EXPIRED)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "All uses have been exhausted.";
				return results;
			}
			// From here on only the code is tested, and each listed code maps to a fixed message
			// whatever the license type.
			if (parmResult == CPROT_SERVICE_INSTALL_FAILED)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "Unable to install Windows Service.";
				return results;
			}
			if (parmResult == CPROT_SERVICE_FAILURE)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "Windows Service failure.";
				return results;
			}
			if (parmResult == CPROT_HARDDRIVE_READ_FAILURE)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "Unable to read from hard drive.";
				return results;
			}
			if (parmResult == CPROT_HARDDRIVE_WRITE_FAILURE)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "Unable to write to hard drive.";
				return results;
			}
			if (parmResult == CPROT_NO_ROOM_FOR_ENTRY)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "License access failure 1.";
				return results;
			}
			if (parmResult == CPROT_FIND_ENTRY_FAILURE)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "License access failure 2.";
				return results;
			}
			if (parmResult == CPROT_CONCURRENT_USERS_EXCEEDED)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "Maximum number of cuncurrent users exceeded.";
				return results;
			}
			if (parmResult == CPROT_UNABLE_TO_READ_FROM_MEDIA)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "Unable to read USB Key.";
				return results;
			}
			if (parmResult == CPROT_UNABLE_TO_WRITE_TO_MEDIA)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "Unable to write to USB Key.";
				return results;
			}
			if (parmResult == CPROT_DLL_NOT_CUSTOMIZED)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "Publisher supplied non-customized DLL.";
				return results;
			}
			if (parmResult == CPROT_UNDEFINED_LICENSE_CONDITION)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "License state undefined - reinstall authorization.";
				return results;
			}
			if (parmResult == CPROT_USER_IS_CHANGING_DATE)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "Securtiy bypass attempted - product must be reauthorized.";
				return results;
			}
			if (parmResult == CPROT_DLLNT_MISSING)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "DLLNT.dll is missing.";
				return results;
			}
			if (parmResult == CPROT_ASTDLL_MISSING)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "File astdll.dll is missing.";
				return results;
			}
			if (parmResult == CPROT_ASTDLL_VERSION_NOT_CURRENT)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "File astdll.dll is not current.";
				return results;
			}
			if (parmResult == CPROT_WRITE_DOES_NOT_VERIFY)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "Media is bad or computer is not writing correctly.";
				return results;
			}
			if (parmResult == CPROT_UNABLE_VERIFY_WRITE)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "Media defective or computer not reading correctly.";
				return results;
			}
			if (parmResult == CPROT_SERVICE_MISSING)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "File astsrv.exe is missing.";
				return results;
			}
			if (parmResult == CPROT_ERROR_GETTING_DISK_SPECIFICATIONS)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "File dllnt.dll is not current version.";
				return results;
			}
			if (parmResult == CPROT_SERVICE_VERSION_NOT_CURRENT)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "File astsrv.exe is not current version.";
				return results;
			}
			if (parmResult == CPROT_VMWARE_ENVIRONMENT)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "This product will not work in a VMWare environment.";
				return results;
			}
			if (parmResult == CPROT_VPC_ENVIRONMENT)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "This product will not work in a Virtual PC environment.";
				return results;
			}
			if (parmResult == CPROT_LICENSE_READ_FAILURE)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = " Error reading license data.";
				return results;
			}
			if (parmResult == CPROT_LICENSE_WRITE_FAILURE)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "Error writing license data.";
				return results;
			}
			// Any result not matched above, other than a plain CPROT_PRODUCT_AUTHORIZED, fails. An
			// authorized result with a type not listed earlier reaches the final success return.
			if (parmResult != CPROT_PRODUCT_AUTHORIZED)
			{
				results[0] = CPROT_RETURN_FALSE;
				results[1] = "Unknown error.";
				return results;
			}
			results[0] = CPROT_RETURN_TRUE;
			results[1] = "";
			return results;
		}		
		#endregion

		#region Internal methods and Properties
		/// <summary>
		/// URL properties are rebuilt from mHostName on each read. They follow the latest
		/// nGetHostName outcome, including the empty host it leaves after a failure.
		/// </summary>
		public string nActivateURL => "http://" + mHostName;

		public string nComputerID => mComputerID;

		/// <summary>
		/// Zero is accepted and turns the offset off. Any other value must lie in 5 to 499, or the
		/// setter throws and keeps the old value: 4 throws, while 0 and 5 are stored.
		/// </summary>
		public int nConstantX
		{
			get => mConstantX;
			set
			{
				if (value < 5 || value > 499)
				{
					if (value != 0)
					{
						ApplicationException ae;
						string strErrMsg = "Bad parameter.";
						ae = new ApplicationException(strErrMsg);
						throw ae;
					}
				}
				mConstantX = value;
			}
		}

		/// <summary>
		/// Accepts zero or 501 to 999; other values throw without changing the field.
		/// </summary>
		public int nConstantY
		{
			get => mConstantY;
			set
			{
				if (value < 501 || value > 999)
				{
					if (value != 0)
					{
						ApplicationException ae;
						string strErrMsg = "Bad parameter.";
						ae = new ApplicationException(strErrMsg);
						throw ae;
					}
				}
				mConstantY = value;
			}
		}

		/// <summary>
		/// Accepts zero or 233 to 499. When X is nonzero, the offset code takes a modulo by this
		/// value outside any try block, so leaving Z at zero makes nValidateDLL and
		/// CheckAuthorization throw DivideByZeroException.
		/// </summary>
		public int nConstantZ
		{
			get => mConstantZ;
			set
			{
				if (value < 233 || value > 499)
				{
					if (value != 0)
					{
						ApplicationException ae;
						string strErrMsg = "Bad parameter.";
						ae = new ApplicationException(strErrMsg);
						throw ae;
					}
				}
				mConstantZ = value;
			}
		}

		/// <summary>
		/// While this or nProductID is zero, nValidateDLL, nCheckLicense() and CheckAuthorization
		/// throw "Missing parameter.".
		/// </summary>
		public int nCustomerID { get => mCustomerID; set => mCustomerID = value; }

		public string nDeactivateURL =>
				"http://" + mHostName + "/ECOSYSTEM/ActivationServer/tiactivate/deactivate.aspx";

		public System.DateTime nExpiryDate { get => mExpiryDate; }

		public string nHostName => mHostName;

		public string nInstallationID => mInstallationID;

		public string nLicenseNumber { get => mLicenseNumber; set => mLicenseNumber = value; }

		public int nLicensePeriod => mLicensePeriod;

		public string nLicenseStatus => mLicenseStatus;

		/// <summary>
		/// Writable, but each nValidateDLL call overwrites both mOffset and mParmValue with its new
		/// challenge pair.
		/// </summary>
		public int nOffset { get => mOffset; set => mOffset = value; }

		public int nParmValue { get => mParmValue; set => mParmValue = value; }

		public string nPeriodType => mPeriodType;

		public int nPortNumber { get => mPortNumber; set => mPortNumber = value; }

		public int nProductID { get => mProductID; set => mProductID = value; }

		public string nProxyPort { get => mProxyPort; set => mProxyPort = value; }

		public string nProxyPassword { get => mProxyPassword; set => mProxyPassword = value; }

		public string nProxyUsername { get => mProxyUsername; set => mProxyUsername = value; }

		public string nRegisterURL =>
				"http://" + mHostName + "/ECOSYSTEM/activationserver/tiactivate/checkreg.aspx";

		public int nReturnValue { get => mReturnValue; set => mReturnValue = value; }

		public string nVersion => mVersion;

		public string nWebServiceURL =>
				"http://" + mHostName + "/ECOSYSTEM/ControlActivation.asmx";


		/// <summary>
		/// Maps a negative result code to fixed text. CPROT_OK, CPROT_PRODUCT_AUTHORIZED and any
		/// code without a case return an empty string, so an empty return means no text is known
		/// for that code.
		/// </summary>
		public string nErrorMessage(int parmErrorNumber)
		{
			string sReturn;
			switch (parmErrorNumber)
			{
				case CPROT_MISSING_PARM:
					sReturn = "Missing parameter.";
					break;
				case CPROT_BAD_PARM:
					sReturn = "Bad parameter.";
					break;
				case CPROT_BAD_UNLOCK_CODE:
					sReturn = "Bad unlock code.";
					break;
				case CPROT_PRODUCT_NOT_AUTHORIZED:
					sReturn = "Product not authorized.";
					break;
				case CPROT_DEMO_EXPIRED:
					sReturn = "Demo expired.";
					break;
				case CPROT_EVAL_USES_EXPIRED:
					sReturn = "Evaluation uses expired.";
					break;
				case CPROT_LEASE_EXPIRED:
					sReturn = "Lease expired.";
					break;
				case CPROT_USES_EXHAUSTED:
					sReturn = "Uses exhausted.";
					break;
				case CPROT_OPEN_DRIVE_FAILURE:
					sReturn = "Cannot open drive.";
					break;
				case CPROT_CANNOT_FIND_HARD_DRIVE:
					sReturn = "Cannot find hard drive.";
					break;
				case CPROT_SERVICE_INSTALL_FAILED:
					sReturn = "Service install failed.";
					break;
				case CPROT_SERVICE_FAILURE:
					sReturn = "Service failure.";
					break;
				case CPROT_HARDDRIVE_READ_FAILURE:
					sReturn = "Hard drive read failure.";
					break;
				case CPROT_HARDDRIVE_WRITE_FAILURE:
					sReturn = "Hard drive write failure.";
					break;
				case CPROT_NO_ROOM_FOR_ENTRY:
					sReturn = "No room for entry.";
					break;
				case CPROT_FIND_ENTRY_FAILURE:
					sReturn = "Find entry failure.";
					break;
				case CPROT_INTERNET_DLL_NOT_PRESENT:
					sReturn = "Internet DLL not present.";
					break;
				case CPROT_CANNOT_LOAD_INTERNET_DLL:
					sReturn = "Cannot load Internet DLL.";
					break;
				case CPROT_ERROR_GETTING_UNLOCKING_CODE:
					sReturn = "Error getting unlocking code.";
					break;
				case CPROT_INVALID_LICENSE_NUMBER:
					sReturn = "Invalid license number.";
					break;
				case CPROT_INVALID_INSTALLATION_ID:
					sReturn = "Invalid Installation ID.";
					break;
				case CPROT_WRONG_LICENSE_NUMBER:
					sReturn = "Wrong license number.";
					break;
				case CPROT_LICENSE_NUMBER_ALREADY_USED:
					sReturn = "License number already used.";
					break;
				case CPROT_CANNOT_ACCESS_WEB_SITE:
					sReturn = "Cannot access web site.";
					break;
				case CPROT_CONCURRENT_USERS_EXCEEDED:
					sReturn = "Concurrent users exceeded.";
					break;
				case CPROT_UNABLE_TO_READ_FROM_MEDIA:
					sReturn = "Unable to read from media.";
					break;
				case CPROT_UNABLE_TO_WRITE_TO_MEDIA:
					sReturn = "Unable to write to media.";
					break;
				case CPROT_INVALID_MEDIA_DATA:
					sReturn = "Invalid media data.";
					break;
				case CPROT_LICENSE_ALREADY_INSTALLED:
					sReturn = "License already installed.";
					break;
				case CPROT_UNKNOWN_ERROR:
					sReturn = "Unknown error.";
					break;
				case CPROT_INAPPROPRIATE_FUNCTION_CALL:
					sReturn = "Inappropriate function call.";
					break;
				case CPROT_LICENSE_ALREADY_RETURNED:
					sReturn = "License already returned.";
					break;
				case CPROT_DLL_NOT_CUSTOMIZED:
					sReturn = "DLL not customized.";
					break;
				case CPROT_UNDEFINED_LICENSE_CONDITION:
					sReturn = "Undefined license condition.";
					break;
				case CPROT_SUBTRACTION_AMOUNT_GREATER_THAN_USES:
					sReturn = "Subtraction amount greater than uses.";
					break;
				case CPROT_USER_IS_CHANGING_DATE:
					sReturn = "User is changing date.";
					break;
				case CPROT_NO_DRIVE_PRESENT:
					sReturn = "No drive present.";
					break;
				case CPROT_NOT_INITIALIZED:
					sReturn = "Not initialized.";
					break;
				case CPROT_DLLNT_MISSING:
					sReturn = "DLLNT.dll is missing.";
					break;
				case CPROT_DLL9X_MISSING:
					sReturn = "DLL9X.dll is missing.";
					break;
				case CPROT_USBDLL9X_MISSING:
					sReturn = "The file \"USBDLL9X.DLL\" is missing.";
					break;
				case CPROT_ASTDLL_MISSING:
					sReturn = "The file ASTDLL.dll is missing.";
					break;
				case CPROT_ASTDLL_VERSION_NOT_CURRENT:
					sReturn = "ASTDLL.dll is the wrong version.";
					break;
				case CPROT_WRITE_DOES_NOT_VERIFY:
					sReturn = "Write does not verify.";
					break;
				case CPROT_UNABLE_VERIFY_WRITE:
					sReturn = "Unable verify write.";
					break;
				case CPROT_FUNCTION_NOT_ALLOWED:
					sReturn = "Function not allowed.";
					break;
				case CPROT_SERVICE_MISSING:
					sReturn = "Service missing.";
					break;
				case CPROT_ERROR_GETTING_DISK_SPECIFICATIONS:
					sReturn = "Error getting disk specifications.";
					break;
				case CPROT_SERVICE_VERSION_NOT_CURRENT:
					sReturn = "Service version not current.";
					break;
				case CPROT_CANNOT_CONNECT_TO_INTERNET:
					sReturn = "Cannot connect to Internet.";
					break;
				case CPROT_LICENSE_NUMBER_NOT_AUTHORIZED:
					sReturn = "License number not authorized.";
					break;
				case CPROT_ERROR_GETTING_REMOVAL_CODE:
					sReturn = "Error getting removal code.";
					break;
				case CPROT_VMWARE_ENVIRONMENT:
					sReturn = "Vmware environment (VMware).";
					break;
				case CPROT_VPC_ENVIRONMENT:
					sReturn = "Vpc environment (Microsoft).";
					break;
				case CPROT_CUSTOMER_REGISTRATION_REQUIRED:
					sReturn = "Customer registration required.";
					break;
				case CPROT_PROBLEM_WITH_INTERNET_CONNECTION:
					sReturn = "Problem with Internet connection.";
					break;
				case CPROT_CANNOT_CONNECT_TO_WEB_SITE:
					sReturn = "Cannot connect to web site.";
					break;
				case CPROT_SOCKET_ERROR_1:
					sReturn = "Socket error 1.";
					break;
				case CPROT_SOCKET_ERROR_2:
					sReturn = "Socket error 2.";
					break;
				case CPROT_CANNOT_SEND_DATA:
					sReturn = "Cannot send data.";
					break;
				case CPROT_CANNOT_RECEIVE_DATA:
					sReturn = "Cannot receive data.";
					break;
				case CPROT_LICENSE_READ_FAILURE:
					sReturn = "License read failure.";
					break;
				case CPROT_LICENSE_WRITE_FAILURE:
					sReturn = "License write failure.";
					break;
				case CPROT_MEDIA_INITIALIZED_ON_DRIVE_A:
					sReturn = "Media initialized on drive a.";
					break;
				case CPROT_NO_INTERNAL_HARD_DRIVES_FOUND:
					sReturn = "No hard drives found.";
					break;
				case CPROT_WRONG_COMPUTER:
					sReturn = "Wrong computer.";
					break;
				case CPROT_DLLNT_VERSION_NOT_CURRENT:
					sReturn = "DLLNT is not the current version.";
					break;
				case CPROT_TABLE_ERROR:
					sReturn = "Table error.";
					break;
				case CPROT_WIN98_OR_ME:
					sReturn = "Win98 or ME.";
					break;
				case CPROT_DEMO_TIME_EXPIRED:
					sReturn = "Demo time expired.";
					break;
				case CPROT_USER_CHANGING_TIME:
					sReturn = "User is changing time.";
					break;

				case CPROT_RETURNED_DATA_ERROR:
					sReturn = "Data stream was corrupted during transmission.";
					break;
				case CPROT_COMPUTER_IS_BACKDATED:
					sReturn = "Computer is backdated.";
					break;
				case CPROT_INTERNET_CONNECTION_REQUIRED:
					sReturn = "Internet connection required.";
					break;
				case CPROT_LICENSE_ACTIVATED_ON_DIFFERENT_COMPUTER:
					sReturn = "License activated on different computer.";
					break;
				case CPROT_UNLOCK_KEY_NOT_ALLOWED:
					sReturn = "Unlocking Keys Not Allowed. Product can only be activated.";
					break;
				case CPROT_MOVING_LICENSE_NOT_PERMITTED:
					sReturn = "Moving License Not Permitted. License may not be moved with a flash drive.";
					break;
				case CPROT_DRIVE_DOES_NOT_READ_RELIABLY:
					sReturn = "Hard drive does not read reliably.";
					break;
				case CPROT_INSUFFICIENT_PERMISSIONS:
					sReturn = "Insufficient permissions.";
					break;
				case CPROT_RAM_FAILURE:
					sReturn = "RAM failure.";
					break;
				case CPROT_REGISTER_TRIAL_ERROR:
					sReturn = "Register trial error.";
					break;
				case CPROT_TM_ERROR:
					sReturn = "TM error.";
					break;
				case CPROT_CHECK_REGISTRATION_ERROR:
					sReturn = "Check registration error.";
					break;
				case CPROT_TRANSMISSION_ERROR:
					sReturn = "Transmission error.";
					break;
				case CPROT_LICENSE_TABLE_ALTERED1:
					sReturn = "License table altered 1.";
					break;
				case CPROT_LICENSE_TABLE_ALTERED2:
					sReturn = "License table altered 2.";
					break;
				case CPROT_LICENSE_TABLE_ALTERED3:
					sReturn = "License table altered 3.";
					break;
				case CPROT_LICENSE_MUST_BE_REACTIVATED:
					sReturn = "License must be reactivated.";
					break;
				default:
					sReturn = "";
					break;
			}
			return sReturn;
		}
		#endregion
	}
}
