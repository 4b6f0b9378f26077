using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using Welteria.LandaTor.Config;
using Xunit;

namespace Viewer.Tests
{
    /// <summary>
    /// Tests that change the program-wide Logger and ProductIdentity state run on their own.
    /// </summary>
    [CollectionDefinition("ViewerCoreGlobals", DisableParallelization = true)]
    public class ViewerCoreGlobalsCollection { }

    [Collection("ViewerCoreGlobals")]
    public class LoggerTests
    {
        [Fact]
        public void WritesOnlyLinesWithinMaximumLevelAndTagFilterToEventAndFile()
        {
            // The unique marker picks out this test's lines from anything else logged meanwhile.
            string marker = Guid.NewGuid().ToString();
            string logPath = Path.Combine(Path.GetTempPath(), marker + ".log");
            var seen = new List<string>();
            Logger.MessageEventHandler handler = (level, message) =>
            {
                if (message != null && message.Contains(marker)) seen.Add(level + " " + message.Replace(marker, "#"));
            };

            // Logger is program-wide, so MaximumLevel is saved here and restored in the finally
            // block.
            LogLevel before = Logger.MaximumLevel;
            Logger.SetFile(logPath);
            Logger.Message += handler;
            try
            {
                Logger.MaximumLevel = LogLevel.Status;
                Logger.TagFilter.Set("BGFS, Wizard");
                // ERROR passes at level Status. Debug and debug11 are too detailed, and the
                // "Other" tag is not in the filter.
                Logger.WriteLine(LogLevel.ERROR, "{0} error {1}", marker, 1);
                Logger.WriteLine(LogLevel.Debug, marker + " debug");
                Logger.WriteLine("BGFS", LogLevel.Error, marker + " tagged");
                Logger.WriteLine("Other", LogLevel.Error, marker + " other tag");
                Logger.WriteLine("Wizard", LogLevel.debug11, marker + " tagged but too detailed");
                Logger.TagFilter.Set("");
                Logger.WriteLine("BGFS", LogLevel.Error, marker + " tag no longer set");
            }
            finally
            {
                Logger.Message -= handler;
                Logger.MaximumLevel = before;
            }

            // Only the untagged error and the BGFS-tagged error pass. A tagged line shows as "tag
            // > message". Once the filter is empty, tagged lines are dropped.
            Assert.Equal(new[] { "Error # error 1", "Error BGFS > # tagged" }, seen.ToArray());
            string[] fileLines = File.ReadAllLines(logPath);
            // The log file holds the same two lines.
            Assert.Equal(2, fileLines.Length);
            Assert.EndsWith("# tagged", fileLines[1].Replace(marker, "#"));
        }
    }

    /// <summary>
    /// The viewer's settings files: a LandaTorConfig section read from an app.config file, and an
    /// app.config file written with a LandaTor section.
    /// </summary>
    static class ConfigFiles
    {
        /// <summary>
        /// Opens any config file as if it were the program's own. The section comes back as the
        /// LandaTorConfig type its declaration names.
        /// </summary>
        internal static LandaTorConfig ReadSection(string configFile, string sectionName)
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = configFile };
            Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            return (LandaTorConfig)configuration.GetSection(sectionName);
        }

        /// <summary>
        /// Writes an app.config file whose LandaTor section holds these attributes.
        /// </summary>
        internal static void WriteLandaTorSection(string configFile, string attributes)
        {
            // The configSections entry declares the LandaTor section's type, so GetSection can
            // build a LandaTorConfig from it.
            File.WriteAllText(configFile,
                "<?xml version=\"1.0\"?><configuration><configSections>" +
                "<section name=\"LandaTor\" type=\"Welteria.LandaTor.Config.LandaTorConfig, LandaTor\" />" +
                "</configSections><LandaTor " + attributes + " /></configuration>");
        }
    }

    [Collection("ViewerCoreGlobals")]
    public class ConfigTests
    {
        [Fact]
        public void ShippedSectionNamedAfterTheProductParsesWithPathsUnderHome()
        {
            ProductIdentity saved = ProductIdentity.Current;
            // The default identity supplies both the section name and the settings folder. The
            // previous identity is restored in the finally block.
            ProductIdentity.Current = ProductIdentity.Default;
            try
            {
                // The shipped settings file sits beside the assembly as "<assembly>.config".
                string shipped = typeof(LandaTorConfig).Assembly.Location + ".config";
                LandaTorConfig config = ConfigFiles.ReadSection(shipped, ProductIdentity.Current.Name);

                Assert.NotNull(config);
                Assert.Equal(LogLevel.Status, config.LogLevel);
                // The expected folder is HOME/.config/<company>/<product name + version>.
                string expectedFolder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".config",
                    "Welteria Defence and Security", ProductIdentity.Current.Name + ProductIdentity.Current.PresentableVersion);
                Assert.Equal(Path.Combine(expectedFolder, "errorlog.txt"), config.AppErrorLog);
                Assert.Equal(Path.Combine(expectedFolder, "events.csv"), config.LogFilePath);
                Assert.True(Path.IsPathRooted(config.ExportTempPath));
            }
            finally
            {
                ProductIdentity.Current = saved;
            }
        }
    }
}
