using Microsoft.Win32;

namespace Welteria.Registry
{
    /// <summary>
    /// The registry keys the viewer keeps its settings under.
    /// </summary>
    public static class LandaTorRegistryKey
    {
        const string CompanyKey = @"SOFTWARE\Welteria Defence and Security";

        /// <summary>
        /// The viewer's per-user key, writable; created if absent.
        /// </summary>
        public static RegistryKey Instance
        {
            get { return Microsoft.Win32.Registry.CurrentUser.CreateSubKey(CompanyKey + @"\LandaTor"); }
        }

        /// <summary>
        /// The machine-wide branding key written when the product is rebranded; null when absent.
        /// </summary>
        public static RegistryKey Branding
        {
            get { return Microsoft.Win32.Registry.LocalMachine.OpenSubKey(CompanyKey + @"\Branding"); }
        }

        /// <summary>
        /// Where the e-mail address the user gave for reports is kept, writable; created if absent.
        /// </summary>
        public static RegistryKey UserSuppliedEmail
        {
            get { return Instance.CreateSubKey("UserSuppliedEmail"); }
        }
    }
}
