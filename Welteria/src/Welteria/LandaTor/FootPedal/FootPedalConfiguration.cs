using Microsoft.Win32;
using Welteria.Registry;
using System.Windows.Forms;

namespace Welteria.LandaTor.FootPedal
{
	/// <summary>
	/// Provide interface for the footpedal key configuration, as configured in the registry.
	/// </summary>
	public class FootPedalConfiguration
	{
		#region Fields

		private RegistryKey configKey;

		#endregion Fields

		#region LandaTorFootpedalSettings properties

		/// <summary>
		/// Get/Set Rewind amount to go back (in seconds)
		/// </summary>
		public int RewindSeconds
		{
			// The value is cast to int, so a non-integer registry value throws here; the
			// constructor only guarantees the value exists.
			get { return (int)this.configKey.GetValue("Seconds"); }
			set { this.configKey.SetValue("Seconds", value); }
		}

		#endregion LandaTorFootpedalSettings properties

        #region Constructor

        public FootPedalConfiguration()
        {
            configKey = LandaTorRegistryKey.Instance.OpenSubKey("LandaTorFootpedalConfig", true);
            if (configKey == null)
            {
                configKey = LandaTorRegistryKey.Instance.CreateSubKey("LandaTorFootpedalConfig");
            }

            // A missing value is seeded with 0 so the getter never reads null.
            if (configKey.GetValue("Seconds") == null)
            {
                configKey.SetValue("Seconds", 0);
            }
        }

        #endregion Constructor
    }
}
