using System;

namespace Welteria
{
    /// <summary>
    /// Whether the operating system can run the program: Windows before XP (and the Windows 9x
    /// line) cannot.
    /// </summary>
    public static class PlatformSupport
    {
        public class CheckResult
        {
            public bool Supported { get; internal set; }
            public string ResultMessage { get; internal set; }
            public string LongMessage { get; internal set; }
        }

        public static CheckResult CheckSupportedPlatform()
        {
            OperatingSystem os = Environment.OSVersion;
            bool supported = !(os.Platform == PlatformID.Win32S || os.Platform == PlatformID.Win32Windows || os.Platform == PlatformID.WinCE ||
                               (os.Platform == PlatformID.Win32NT && os.Version < new Version(5, 1)));

            CheckResult result = new CheckResult();
            result.Supported = supported;
            result.ResultMessage = (supported ? "Supported platform: " : "Unsupported platform: ") + os;
            result.LongMessage = supported ? result.ResultMessage :
                "This program cannot run on " + os + ". It needs Windows XP or later.";
            return result;
        }
    }
}
