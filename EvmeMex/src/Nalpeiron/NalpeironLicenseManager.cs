/*
 * Activates, deactivates and queries a product license, either online or by exchanging codes,
 * through a license object built from five identity values. Each activation or deactivation first
 * sets the cached check result to null, so the next read of HasNalpeironLicense, Features or
 * ExpiryDate runs CheckAuthorisation again. That check runs once per cache. When it succeeds, it
 * rebuilds the feature flags from one flag query per module. A successful activation writes the
 * license code to a registry value, which LicenseCode reads back. The license calls return integer
 * codes where 0 means success, and an ApplicationException is shown to the user instead of being
 * rethrown.
 */
using System;
using Microsoft.Win32;
using System.IO;

namespace EvmeMex.Nalpeiron
{
	
	public class NalpeironLicenseManager
	{
		private NLSLicense nlsLicense;
		/// <summary>
		/// Cached check result: index 0 holds the status, such as "SUCCESS" or "FAIL", and index 1
		/// holds the message. Null means the cache is stale.
		/// </summary>
		private string[] nlsLicenseCheckResult;
		/// <summary>
		/// This field is static, so every instance shares it, and it holds the flags from the most
		/// recent successful check by any instance.
		/// </summary>
		static ProductIdentity.ProductFeatures features;

		/// <summary>
		/// Copies the identity values into the license object. The cache starts null, so the first
		/// query triggers a check.
		/// </summary>
		public NalpeironLicenseManager(int customerNumber, int productID, int constantX, int constantY, int constantZ)
		{
			nlsLicense = new NLSLicense();
			nlsLicense.nCustomerID = customerNumber;
			nlsLicense.nProductID = productID;
			nlsLicense.nConstantX = constantX;
			nlsLicense.nConstantY = constantY;
			nlsLicense.nConstantZ = constantZ;
			nlsLicenseCheckResult = null;
		}

		/// <summary>
		/// Works like the other constructor but uses fixed identity values.
		/// </summary>
		public NalpeironLicenseManager()
		{ // With Defaults
			nlsLicense = new NLSLicense();
			nlsLicense.nCustomerID = 2932;
			nlsLicense.nProductID = 100;
			nlsLicense.nConstantX = 13;
			nlsLicense.nConstantY = 844;
			nlsLicense.nConstantZ = 482;
			nlsLicenseCheckResult = null;
		}

		/// <summary>
		/// True only when the status at index 0 is exactly "SUCCESS". "FAIL" and any other status
		/// give false.
		/// </summary>
		public bool HasNalpeironLicense
		{
			get
			{
				CheckAuthorisation ();
				return nlsLicenseCheckResult[0] == "SUCCESS";
			}
		}

		/// <summary>
		/// Only a successful check reassigns the shared field, so after a failed check this returns
		/// whatever value the field already held.
		/// </summary>
		public ProductIdentity.ProductFeatures Features
		{
			get
			{
				CheckAuthorisation();
				return features;
			}
		}

		public DateTime ExpiryDate
		{
			get
			{
				CheckAuthorisation();
				return nlsLicense.nExpiryDate;
			}
		}

		/// <summary>
		/// Returns "unknown" when the registry value is missing or the read throws, and never
		/// returns null.
		/// </summary>
		public string LicenseCode
		{
			get 
			{
				return GetStoredLicenseKey();
			}
		}
		
		/// <summary>
		/// Any nonzero code from the call gives an empty string, so an error looks the same as an
		/// empty id.
		/// </summary>
		public string InstallationId
		{
			get
			{
				string idStr = string.Empty;
				
				int error = nlsLicense.nDisplayInstallationID(ref idStr);
				if (error == 0)
				{
					return idStr;
				}
				else {
					return string.Empty;
				}

			}
		}

		public string ComputerId
		{
			get
			{
				string idStr = string.Empty;

				int error = nlsLicense.nGetComputerID(ref idStr);
				if (error == 0)
				{
					return idStr;
				}
				else {
					return string.Empty;
				}

			}
		}

		/// <summary>
		/// Installs an offline activation code. Only when the result is 0 does it store the
		/// separate license code, so that LicenseCode reports it. A nonzero code or an exception
		/// gives false.
		/// </summary>
		public bool ManualActivate(String activationCode, String licenseCode)
		{
			try
			{
				nlsLicenseCheckResult = null;
				int error = nlsLicense.nInstallLicense(activationCode);
				Logger.WriteLine(LogLevel.Debug,"NLS > Activation return result {0}",error);
				if (error == 0)
				{
					StoreLicenseKey(licenseCode);
					return true;
				}
			}
			catch (ApplicationException e)
			{
				UserMessage.Show (e.Message, "Manual Activation Error");
			}
			return false;
		}

		/// <summary>
		/// Exports the license identified by the stored code. If the registry has no value, the
		/// string "unknown" is passed on. Returns null on a nonzero code or an exception.
		/// </summary>
		public String ManualDeactivateWithCertificate()
		{
			try
			{
				nlsLicenseCheckResult = null;
				string deactivationCode = string.Empty;
				string licenseCode = LicenseCode;
				// On success deactivationCode holds the string the service returned, and the method
				// hands it to the caller.
				int error = nlsLicense.nExportLicense(licenseCode, ref deactivationCode);
				Logger.WriteLine(LogLevel.Debug,"NLS > Deactivation return result {0}",error);
				bool result = (error == 0);

				if (result)
				{
					ClearStoredLicenseKey();
					return deactivationCode;
				}
			}
			catch (ApplicationException e)
			{
				UserMessage.Show (e.Message, "Manual Deactivation Error");
			}
			return null;
		}

		/// <summary>
		/// Removes the license without naming a license code, and otherwise follows the same path
		/// as ManualDeactivateWithCertificate.
		/// </summary>
		public String ManualDeactivateWithoutCertificate()
		{
            try
            {
                nlsLicenseCheckResult = null;
                string deactivationCode = string.Empty;
                // On success deactivationCode holds the string the service returned, and the method
                // hands it to the caller.
                int error = nlsLicense.nRemoveLicense(ref deactivationCode);
                Logger.WriteLine(LogLevel.Debug, "NLS > Deactivation return result {0}", error);
                bool result = (error == 0);

                if (result)
                {
                    ClearStoredLicenseKey();
                    return deactivationCode;
                }
            }
            catch (ApplicationException e)
            {
                UserMessage.Show(e.Message, "Manual Deactivation Error");
            }
            return null;
		}

		/// <summary>
		/// Activates online with the given code. The other two arguments are passed as null and 0.
		/// </summary>
		public bool Activate(String licenseCode)
		{
			try
			{
				nlsLicenseCheckResult = null;
                int error = nlsLicense.nInternetActivate(licenseCode, null, 0);
				Logger.WriteLine(LogLevel.Debug,"NLS > Activation return result {0}",error);
				if (error == 0)
				{
					StoreLicenseKey(licenseCode);
					return true;
				}
			}
			catch (ApplicationException e)
			{
				UserMessage.Show (e.Message, "Internet Activation Error");
			}
			return false;
		}

		/// <summary>
		/// Returns the license online and reports true only when the code is 0.
		/// </summary>
		public bool Deactivate(String licenseCode)
		{
			try
			{
				nlsLicenseCheckResult = null;
                int error = nlsLicense.nReturnLicense(licenseCode, null, 0);
				Logger.WriteLine(LogLevel.Debug,"NLS > Deactivation return result {0}",error);

				bool result = (error == 0);

				if (result)
				{
					ClearStoredLicenseKey();
					return true;
				}
			}
			catch (ApplicationException e)
			{
				UserMessage.Show (e.Message, "Internet Deactivation Error");
			}
			return false;
		}
			
		/// <summary>
		/// Bitwise test, which reads Features and so may run the check. For example, if Features is
		/// AutoScore|EditMarking, asking for EditMarking leaves a nonzero result and gives true. An
		/// argument that combines flags gives true if any one of its bits is set.
		/// </summary>
		public bool HasFeature(ProductIdentity.ProductFeatures feature)
		{
			return ((Features & feature) != 0);
		}

		private void CheckAuthorisation()
		{
			if (nlsLicenseCheckResult == null)
			{
				nlsLicenseCheckResult = nlsLicense.CheckAuthorization();
				Logger.WriteLine(LogLevel.Debug, "NLS > Nalpeiron Check {0} {1}", nlsLicenseCheckResult [0], nlsLicenseCheckResult [1]);
				// Two known FAIL messages are logged as warnings, and any other FAIL message is
				// left at the debug line above.
				if (nlsLicenseCheckResult [0] == "FAIL")
				{
					if (nlsLicenseCheckResult [1] == "Authorization component not found.")
					{
						Logger.WriteLine (LogLevel.Warning, "NLS > The filechk.dll was missing. No Nalpeiron support in this release.");
					}
					else if (nlsLicenseCheckResult [1] == "One of the support DLLs in this folder is for a different product. Run setup again.")
					{
						Logger.WriteLine (LogLevel.Warning, "NLS > Incorrect filechk.dll was installed. No Nalpeiron support in this release.");
					}
				}
				else if (nlsLicenseCheckResult [0] == "SUCCESS")
				{
					// Starting from None stops flags from an earlier check from surviving. Each
					// test below asks for one feature's module flag and ORs that feature in when
					// the flag is 1. The first test instead adds OnlineFixrBase when the
					// OnlineFixr flag is not 1.
					features = ProductIdentity.ProductFeatures.None;
					// N.B. The features are passed into features as '1's
					if (nlsLicense.nCheckFlags(ProductIdentity.FeatureToModule(ProductIdentity.ProductFeatures.OnlineFixr)) != 1)
						features |= ProductIdentity.ProductFeatures.OnlineFixrBase;
					if (nlsLicense.nCheckFlags(ProductIdentity.FeatureToModule(ProductIdentity.ProductFeatures.AutoScore)) == 1)
						features |= ProductIdentity.ProductFeatures.AutoScore;
					if (nlsLicense.nCheckFlags(ProductIdentity.FeatureToModule(ProductIdentity.ProductFeatures.ComputerMarkingEssays)) == 1)
						features |= ProductIdentity.ProductFeatures.ComputerMarkingEssays;
					if (nlsLicense.nCheckFlags(ProductIdentity.FeatureToModule(ProductIdentity.ProductFeatures.ComputerMarkingMimimiser)) == 1)
						features |= ProductIdentity.ProductFeatures.ComputerMarkingMimimiser;
					if (nlsLicense.nCheckFlags(ProductIdentity.FeatureToModule(ProductIdentity.ProductFeatures.ComputerMarkingScripts)) == 1)
						features |= ProductIdentity.ProductFeatures.ComputerMarkingScripts;
					if (nlsLicense.nCheckFlags(ProductIdentity.FeatureToModule(ProductIdentity.ProductFeatures.EditMarking)) == 1)
						features |= ProductIdentity.ProductFeatures.EditMarking;
					if (nlsLicense.nCheckFlags(ProductIdentity.FeatureToModule(ProductIdentity.ProductFeatures.Administrator)) == 1)
						features |= ProductIdentity.ProductFeatures.Administrator;
					if (nlsLicense.nCheckFlags(ProductIdentity.FeatureToModule(ProductIdentity.ProductFeatures.OnlineFixr)) == 1)
						features |= ProductIdentity.ProductFeatures.OnlineFixr;
				}
			}
		}

		private string GetStoredLicenseKey()
		{
			try
			{
				
				// If the registry helper returned null, the next line throws, and the catch block
				// turns that into "unknown".
				RegistryKey key = GetStoredLicenseRegKey();

				// The as-cast yields null both for a missing value and for a value that is not a
				// string.
				string licenseKey = key.GetValue("nls") as string;
				if (licenseKey == null) {
					return "unknown";
				}
				
				return licenseKey;

			}
			catch
			{
				Logger.WriteLine(LogLevel.Error,"NLM Encountered exception retrieving license key");
				return "unknown";
			}
		}

		/// <summary>
		/// Exceptions here, including a null key, are logged and swallowed, so an activation still
		/// returns true even if the code was not stored.
		/// </summary>
		private void StoreLicenseKey(String licenseCode)
		{
			try
			{

				RegistryKey key = GetStoredLicenseRegKey();
				
				key.SetValue("nls", licenseCode);

			}
			catch
			{
				Logger.WriteLine(LogLevel.Error,"NLM Encountered exception storing license key");
			}
		}

		/// <summary>
		/// Deletes a file in the temp folder if one exists at the computed path. It does nothing
		/// when the file is missing.
		/// </summary>
		private void ClearStoredLicenseKey()
		{
			string storedKey = GetStoredLicenseKeyName();
			if (File.Exists(storedKey))
			{
				File.Delete(storedKey);
			}
		}

		private string GetStoredLicenseKeyName()
		{
			// Joins the temp path, the platform's path-list separator character, the product id
			// and "_nls" by plain string concatenation.
			return Path.GetTempPath() + Path.PathSeparator + ProductIdentity.Current.Id + "_nls";
		}

		private RegistryKey GetStoredLicenseRegKey()
		{
			// The registry key the license key is stored under, created if missing
			try {
				// Opening SOFTWARE under LocalMachine for writing needs enough rights. Any
				// exception here makes the method return null, and callers rely on their own catch
				// blocks for that case.
				RegistryKey appKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE", true);
				RegistryKey storeKey = appKey.OpenSubKey("Welteria Defence and Security", true);
				if (storeKey == null) {
					// Does not exist yet.
					storeKey = appKey.CreateSubKey("Welteria Defence and Security");
				}
				Logger.WriteLine(LogLevel.Error,"NLS Accessed HKLM\\SOFTWARE\\Welteria Defence and Security");
                return storeKey;
            }
            catch
            {
				Logger.WriteLine(LogLevel.Error,"NLS encountered an exception accessing registry");
                return null;
            }
		}
	}
}
