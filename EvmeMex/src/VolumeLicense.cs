/*
 * Marks a product as volume-licensed when the local machine registry holds a matching entry for
 * its GUID.
 */
using System;
using Microsoft.Win32;

namespace EvmeMex
{
    public class VolumeLicense : License
    {
        private bool isLicensed;
        
        public VolumeLicense(Guid productId) : base("Volume License", "", productId.ToString(), "", null, "None", null, null, null, null, false)
        {
            isLicensed = false;

            RegistryKey localMachine = Registry.LocalMachine;
            var key = localMachine.OpenSubKey(LicenseManager.StandardRegistryKey);
            if (key == null) return;

            // The value name is the GUID's default hyphenated text in upper case; a missing or
            // non-string value leaves the license off.
            string text = key.GetValue(productId.ToString().ToUpper()) as string;
            if (text == null)
            {
                return;
            }
            try
            {
                // The comparison is ordinal and case-sensitive, so "volumelicense" does not count.
                if (text == "VolumeLicense")
                {
                    isLicensed = true;
                }
            }
            catch (ArgumentException)
            {
            }
        }

        public bool IsLicensed
        {
            get { return isLicensed; }
        }

    }
}
