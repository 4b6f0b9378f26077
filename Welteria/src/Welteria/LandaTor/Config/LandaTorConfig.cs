/*
 * Exposes the application's settings as a configuration section whose values are read and written
 * through the base class indexer, keyed by the same name as each property. A setting missing from
 * the config file falls back to the default in its attribute. Most path and URL strings pass
 * through ExpandString on every read, so placeholders and environment variables in stored text
 * resolve at read time while the raw text stays stored. Setters store the value and then raise
 * Changed so listeners can react. A static constructor creates a single instance that Current and
 * Default both start out pointing to, and IsReadOnly returning false keeps that instance writable
 * at runtime.
 */
using System;
using System.Configuration;
using System.Reflection;

namespace Welteria.LandaTor.Config {

    [Obfuscation( Feature = "rename", Exclude = true )]
    public class LandaTorConfig : System.Configuration.ConfigurationSection {

        /// <summary>
        /// Event for notification of configuration changes.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Support function for event firing.
        /// </summary>
        protected void OnChanged() {
            // An event with no subscribers is null, so invoking it unchecked would throw a
            // NullReferenceException on every setter call.
            if (Changed != null) {
                Changed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The configuration system creates the section from the config file through a public
        /// parameterless constructor, so this must stay public and argument-free.
        /// </summary>
        public LandaTorConfig() {
        }

        /// <summary>
        /// Indicate whether the config is read only or not.
        /// </summary>
        public override bool IsReadOnly() {
            // The base indexer setter throws when IsReadOnly returns true, and sections obtained
            // from the configuration manager are normally read-only; returning false lets the
            // setters below change values after loading.
            return false;
        }

        /// <summary>
        /// The current (and in this case the only) configuration.
        /// </summary>
        public static LandaTorConfig Current;

        /// <summary>
        /// The default configuration (as supplied at startup).
        /// </summary>
        public static LandaTorConfig Default;

        /// <summary>
        /// Static initialization for LandaTorConfig.
        /// </summary>
        static LandaTorConfig() {
            // Both fields start on the same object, so until one of them is reassigned, a change
            // made through Current is also seen through Default.
            Default = new LandaTorConfig();
            Current = Default;
        }

        /// <summary>
        /// Each property reads and writes the base indexer under its attribute name, so the string
        /// key in the getter and setter must match the name in ConfigurationProperty exactly, or
        /// the lookup misses the declared property.
        /// </summary>
        [ConfigurationProperty("HelpUrl", IsRequired = false, DefaultValue = "LandaTor_User_Guide_v3.chm")]
        public string HelpUrl {
            // When the attribute is absent from the file, the indexer returns the declared
            // default, which is then expanded like any stored value.
            get { return ExpandString((string)base["HelpUrl"]); }
            // The value is stored before OnChanged runs, so handlers that read the property back
            // see the new value.
            set { base["HelpUrl"] = value; OnChanged(); }
        }

        [ConfigurationProperty("QuickStartUrl", IsRequired = false, DefaultValue = "LandaTor_QuickStart_Guide_v3.chm")]
        public string QuickStartUrl {
            get { return ExpandString((string)base["QuickStartUrl"]); }
            set { base["QuickStartUrl"] = value; OnChanged(); }
        }

        [ConfigurationProperty("BuyUrl", IsRequired = false, DefaultValue = "http://www.vendor.example/shop")]
        public string BuyUrl {
            get { return ExpandString((string)base["BuyUrl"]); }
            set { base["BuyUrl"] = value; OnChanged(); }
        }

        [ConfigurationProperty("UpdateUrl", IsRequired = false, DefaultValue = "http://www.vendor.example/products/viewer/")]
        public string UpdateUrl {
            get { return ExpandString((string)base["UpdateUrl"]); }
            set { base["UpdateUrl"] = value; OnChanged(); }
        }

        [ConfigurationProperty("AllowExport", IsRequired = false, DefaultValue = true)]
        public bool AllowExport {
            // Boolean settings are converted when the section loads, so the cast here only unboxes
            // and does no parsing.
            get { return (bool)base["AllowExport"]; }
            set { base["AllowExport"] = value; OnChanged(); }
        }
        
        [ConfigurationProperty("WizardSpecialDVDHandling", IsRequired = false, DefaultValue = true)]
        public bool WizardSpecialDVDHandling {
            get { return (bool)base["WizardSpecialDVDHandling"]; }
            set { base["WizardSpecialDVDHandling"] = value; OnChanged(); }
        }

        [ConfigurationProperty("ExportPath", IsRequired = false, DefaultValue = "")]
        public string ExportPath {
            get { return ExpandString((string)base["ExportPath"]); }
            set { base["ExportPath"] = value; OnChanged(); }
        }

        [ConfigurationProperty("StillExportPath", IsRequired = false, DefaultValue = "")]
        public string StillExportPath {
            get { return ExpandString((string)base["StillExportPath"]); }
            set { base["StillExportPath"] = value; OnChanged(); }
        }
       
        /// <summary>
        /// This default is written as the string "false"; the property's type converter turns it
        /// into a bool, as it does for the string defaults "51200", "3", "True" and "STATUS"
        /// further down.
        /// </summary>
        [ConfigurationProperty("ShowExplorerAfterStillExport", IsRequired = false, DefaultValue = "false")]
        public bool ShowExplorerAfterStillExport {
            get { return (bool)base["ShowExplorerAfterStillExport"]; }
            set { base["ShowExplorerAfterStillExport"] = value; OnChanged(); }
        }

        [ConfigurationProperty("HandleMissingStillExportPathBy", IsRequired = false, DefaultValue = "")]
        public string HandleMissingStillExportPathBy {
            // Returned as stored, without expansion, so placeholders or environment variables in
            // this value stay literal.
            get { return (string)base["HandleMissingStillExportPathBy"]; }
            set { base["HandleMissingStillExportPathBy"] = value; OnChanged(); }
        }

        [ConfigurationProperty("InitialOpenFilePath", IsRequired = false, DefaultValue = "")]
        public string InitialOpenFilePath {
            get { return ExpandString((string)base["InitialOpenFilePath"]); }
            set { base["InitialOpenFilePath"] = value; OnChanged(); }
        }

        /// <summary>
        /// With nothing set in the file, %temp% expands to the current user's temporary folder,
        /// giving that folder followed by "\LandaTor Disc Images".
        /// </summary>
        [ConfigurationProperty("ExportTempPath", IsRequired = false, DefaultValue = @"%temp%\LandaTor Disc Images")]
        public string ExportTempPath {
            get { return ExpandString((string)base["ExportTempPath"]); }
            set { base["ExportTempPath"] = value; OnChanged(); }
        }

        [ConfigurationProperty("AppErrorLog", IsRequired = false, DefaultValue = @"%AppData%\$(manufacturerName)\$(productName)$(productVersion)\%computername%-errorlog.txt")]
        public string  AppErrorLog{
            get { return ExpandString((string)base["AppErrorLog"]); }
            set { base["AppErrorLog"] = value; OnChanged(); }
        }


        /// <summary>
        /// The default "STATUS" has to name a member of LogLevel so that the enum converter can
        /// turn it into a value when the section loads.
        /// </summary>
        [ConfigurationProperty("LogLevel", IsRequired = false, DefaultValue = "STATUS")]
        public LogLevel LogLevel {
            get { return (LogLevel)base["LogLevel"]; }
            set { base["LogLevel"] = value; OnChanged(); }
        }

        /// <summary>
        /// Resolves three fixed $(...) placeholders and then Windows %VAR% environment variables,
        /// and returns a new string each time. A null input yields null, and a string with no
        /// placeholders comes back unchanged apart from any environment variables.
        /// </summary>
        public static string ExpandString(string value) {
            // Default values of "" are not null and go through the substitution below, coming back
            // as "".
            if ( value == null ) {
                return null;
            }
            String manufacturerName = "Welteria Defence and Security";

            // The null-conditional operator gives null when there is no current product identity,
            // and the fallbacks below then apply.
            string prodName = ProductIdentity.Current?.Name;
            string prodVersion = ProductIdentity.Current?.PresentableVersion;

            // An empty or missing name or version is replaced so that paths built from the
            // placeholders never contain an empty segment between separators.
            if ( String.IsNullOrEmpty(prodName)) prodName = "Common";
            if ( String.IsNullOrEmpty(prodVersion) ) prodVersion = "0.0.0.0";

            // String.Replace is case-sensitive, so a placeholder is only replaced when its
            // spelling and case match exactly.
            string expanded = value.Replace("$(manufacturerName)", manufacturerName);
            expanded = expanded.Replace("$(productName)", prodName);
            expanded = expanded.Replace("$(productVersion)", prodVersion);
            // Environment variables are expanded after the placeholders, so %...% text inside a
            // product name or version would also be expanded. A variable that is not defined is
            // left in the string as written.
            expanded = Environment.ExpandEnvironmentVariables(expanded);
            // Every getter that expands a value logs through this line, so reading settings often
            // produces many debug entries.
            Logger.WriteLine(LogLevel.DEBUG_1, "LandaTorConfig::ExpandString {0} -> {1}", value, expanded);
            return expanded;
        }

        [ConfigurationProperty("LogFilePath", IsRequired = false, DefaultValue = @"%AppData%\$(manufacturerName)\$(productName)$(productVersion)\%computername%.csv")]
        public virtual string LogFilePath {
            get { 
                return ExpandString((string)base["LogFilePath"]); 
            }
            set { base["LogFilePath"] = value; OnChanged(); }
        }

        [ConfigurationProperty("LogFileMaximumSize", IsRequired = false, DefaultValue = "51200")]
        public virtual int LogFileMaximumSize {
            get { return (int)base["LogFileMaximumSize"]; }
            set { base["LogFileMaximumSize"] = value; OnChanged(); }
        }

        [ConfigurationProperty("FileOpenWizardFolder", IsRequired = false, DefaultValue = "")]
        public string FileOpenWizardFolder {
            get { return ExpandString((string)base["FileOpenWizardFolder"]); }
            set { base["FileOpenWizardFolder"] = value; OnChanged(); }
        }

        [ConfigurationProperty("SOPText", IsRequired = false, DefaultValue = "")]
        public string SOPText {
            // Returned without expansion, so any text here, including % signs, is passed on
            // literally.
            get { return (string)base["SOPText"]; }
            set { base["SOPText"] = value; OnChanged(); }
        }

        [ConfigurationProperty("EnableAudio", IsRequired = false, DefaultValue = true)]
        public bool EnableAudio {
            get { return (bool)base["EnableAudio"]; }
            set { base["EnableAudio"] = value; OnChanged(); }
        }

        [ConfigurationProperty("EnableStoryboard", IsRequired = false, DefaultValue = false)]
        public bool EnableStoryboard {
            get { return (bool)base["EnableStoryboard"]; }
            set { base["EnableStoryboard"] = value; OnChanged(); }
        }

        /// <summary>
        /// The foot pedal keys are raw strings, empty by default, and are handed back without any
        /// expansion or validation.
        /// </summary>
        [ConfigurationProperty("FootPedalKey_None", IsRequired = false, DefaultValue = "")]
        public string FootPedalKey_None {
            get { return (string)base["FootPedalKey_None"]; }
            set { base["FootPedalKey_None"] = value; OnChanged(); }
        }

        [ConfigurationProperty("FootPedalKey_Play", IsRequired = false, DefaultValue = "")]
        public string FootPedalKey_Play {
            get { return (string)base["FootPedalKey_Play"]; }
            set { base["FootPedalKey_Play"] = value; OnChanged(); }
        }

        [ConfigurationProperty("FootPedalKey_Rwd", IsRequired = false, DefaultValue = "")]
        public string FootPedalKey_Rwd {
            get { return (string)base["FootPedalKey_Rwd"]; }
            set { base["FootPedalKey_Rwd"] = value; OnChanged(); }
        }

        [ConfigurationProperty("FootPedalKey_Fwd", IsRequired = false, DefaultValue = "")]
        public string FootPedalKey_Fwd {
            get { return (string)base["FootPedalKey_Fwd"]; }
            set { base["FootPedalKey_Fwd"] = value; OnChanged(); }
        }

        [ConfigurationProperty("FootPedalSeekInterval", IsRequired = false, DefaultValue = "3")]
        public int FootPedalSeekInterval {
            get { return (int)base["FootPedalSeekInterval"]; }
            set { base["FootPedalSeekInterval"] = value; OnChanged(); }
        }

        [ConfigurationProperty("ErrorUploadURL", IsRequired = false, DefaultValue = "http://fogbugz.vendor.example/default.asp?pg=pgPublicEdit")]
        public string ErrorUploadURL {
            get { return ExpandString((string)base["ErrorUploadURL"]); }
            set { base["ErrorUploadURL"] = value; OnChanged(); }
        }

        [ConfigurationProperty("ShowFramerate", IsRequired = false, DefaultValue = false)]
        public bool ShowFramerate {
            get { return (bool)base["ShowFramerate"]; }
            set { base["ShowFramerate"] = value; OnChanged(); }
        }

        [ConfigurationProperty("EnableFileAssociationsMenuItem", IsRequired = false, DefaultValue = false)]
        public bool EnableFileAssociationsMenuItem {
            get { return (bool)base["EnableFileAssociationsMenuItem"]; }
            set { base["EnableFileAssociationsMenuItem"] = value; OnChanged(); }
        }

        [ConfigurationProperty("CheckForUpdates", IsRequired = false, DefaultValue = true)]
        public bool CheckForUpdates {
            get { return (bool)base["CheckForUpdates"]; }
            set { base["CheckForUpdates"] = value; OnChanged(); }
        }

        [ConfigurationProperty("RetrieveUserEmailAddressFromActiveDirectory", IsRequired = false, DefaultValue = true)]
        public bool RetrieveUserEmailAddressFromActiveDirectory {
            get { return (bool)base["RetrieveUserEmailAddressFromActiveDirectory"]; }
            set { base["RetrieveUserEmailAddressFromActiveDirectory"] = value; OnChanged(); }
        }


        [ConfigurationProperty("ReportFirstRun", IsRequired = false, DefaultValue = true)]
        public bool ReportFirstRun {
            get { return (bool)base["ReportFirstRun"]; }
            set { base["ReportFirstRun"] = value; OnChanged(); }
        }

        [ConfigurationProperty("LatestVersionUrl", IsRequired = false, DefaultValue = @"http://www.vendor.example/latestversion.txt")]
        public string LatestVersionUrl {
            get { return ExpandString((string)base["LatestVersionUrl"]); }
            set { base["LatestVersionUrl"] = value; OnChanged(); }
        }

        [ConfigurationProperty("LatestVersionInfo", IsRequired = false, DefaultValue = @"http://www.vendor.example/latestversioninfo.txt")]
        public string LatestVersionInfo {
            get { return ExpandString((string)base["LatestVersionInfo"]); }
            set { base["LatestVersionInfo"] = value; OnChanged(); }
        }

        [ConfigurationProperty("ReportLoadFailures", IsRequired = false, DefaultValue = "True")]
        public bool ReportLoadFailures {
            get { return (bool)base["ReportLoadFailures"]; }
            // The setter stores the value directly, without calling OnChanged.
            set { base["ReportLoadFailures"] = value; }
        }

        [ConfigurationProperty("LoadFailureCustomMessage", IsRequired = false, DefaultValue = null)]
        public string LoadFailureCustomMessage {
            // There is no setter, so this value comes only from the config file or from its
            // default.
            get { return (string)base["LoadFailureCustomMessage"]; }
        }

        [ConfigurationProperty("ReportErrors", IsRequired = false, DefaultValue = "True")]
        public bool ReportErrors {
            get { return (bool)base["ReportErrors"]; }
            set { base["ReportErrors"] = value; }
        }

        [ConfigurationProperty("LoadFailureURL", IsRequired = false, DefaultValue = "http://fogbugz.vendor.example/scoutSubmit.asp")]
        public string LoadFailureURL {
            get { return ExpandString((string)base["LoadFailureURL"]); }
        }

        [ConfigurationProperty("LoadFailureUseEmail", IsRequired = false, DefaultValue = false)]
        public bool LoadFailureUseEmail {
            // A read-only flag: it can only be changed by editing the configuration, not at
            // runtime through this class.
            get { return (bool)base["LoadFailureUseEmail"]; }
        }

        [ConfigurationProperty("LoadFailureSenderAddress", IsRequired = false, DefaultValue = "support@vendor.example")]
        public string LoadFailureSenderAddress {
            // Not expanded, so the address is used exactly as written in the file.
            get { return (string)base["LoadFailureSenderAddress"]; }
        }

        [ConfigurationProperty("LoadFailureRecipientAddress", IsRequired = false, DefaultValue = "support@vendor.example")]
        public string LoadFailureRecipientAddress {
            get { return (string)base["LoadFailureRecipientAddress"]; }
        }

        /// <summary>
        /// The folder report mails are written to (SMTP pickup folder) instead of being sent to the
        /// mail server of the mailSettings section; empty sends them.
        /// </summary>
        [ConfigurationProperty("LoadFailureMailPickupFolder", IsRequired = false, DefaultValue = "")]
        public string LoadFailureMailPickupFolder {
            // Expanded on read, so the folder may be given with environment variables such as
            // %AppData% or with the $(...) placeholders.
            get { return ExpandString((string)base["LoadFailureMailPickupFolder"]); }
        }

        /// <summary>
        /// The FFmpeg program the load-failure scan probes each file with.
        /// </summary>
        [ConfigurationProperty("FileScanProbeTool", IsRequired = false, DefaultValue = "ffmpeg-55.exe")]
        public string FileScanProbeTool {
            // A bare file name is the default here; expansion only resolves placeholders and
            // variables and does not turn it into a full path.
            get { return ExpandString((string)base["FileScanProbeTool"]); }
        }

        /// <summary>
        /// Where the crash report dialog posts its BugzScout report.
        /// </summary>
        [ConfigurationProperty("ErrorSubmitURL", IsRequired = false, DefaultValue = "http://bugs.vendor.example/scoutSubmit.asp")]
        public string ErrorSubmitURL {
            // Expanded on read like the other report URLs above, so $(productName) and
            // $(productVersion) may appear in it.
            get { return ExpandString((string)base["ErrorSubmitURL"]); }
        }

        [ConfigurationProperty("BlocklistURL", IsRequired = false, DefaultValue = "DecoderBlocklist.txt")]
        public string BlocklistURL {
            // Unlike most URL settings, this one is returned raw, so placeholders and environment
            // variables in it are not resolved.
            get { return (string)base["BlocklistURL"]; }
        }

        [ConfigurationProperty("ExportBlocklistURL", IsRequired = false, DefaultValue = "ExportBlocklist.txt")]
        public string ExportBlocklistURL {
            // Also returned raw, with a bare file name as its default, like BlocklistURL.
            get { return (string)base["ExportBlocklistURL"]; }
        }

        [ConfigurationProperty("EnableExportTimezoneCorrection", IsRequired = false, DefaultValue = false)]
        public bool EnableExportTimezoneCorrection {
            // Defaults to false and has no setter, so it can only be turned on in the config file.
            get { return (bool)base["EnableExportTimezoneCorrection"]; }
        }

        [ConfigurationProperty("GenericWarning", IsRequired = false, DefaultValue = "Warning: This decoder is marked as 'Generic' which means it may not decode video metadata correctly, eg. timestamps, camera numbers etc.")]
        public string GenericWarning {
            // The default text is returned as written, with no expansion.
            get { return (string)base["GenericWarning"]; }
        }

        [ConfigurationProperty("EnableJpegStills", IsRequired = false, DefaultValue = true)]
        public bool EnableJpegStills {
            // The still-format flags default to true and are read-only, so they can only be turned
            // off through the configuration file.
            get { return (bool)base["EnableJpegStills"]; }
        }

        [ConfigurationProperty("EnableBitmapStills", IsRequired = false, DefaultValue = true)]
        public bool EnableBitmapStills {
            get { return (bool)base["EnableBitmapStills"]; }
        }

        [ConfigurationProperty("ShowLogFileMenuItems", IsRequired = false, DefaultValue = true)]
        public bool ShowLogFileMenuItems {
            get { return (bool)base["ShowLogFileMenuItems"]; }
        }

        [ConfigurationProperty("ShowExportTimePopup", IsRequired = false, DefaultValue = true)]
        public bool ShowExportTimePopup {
            // Like the other flags at the end of the section, this has no setter and never raises
            // Changed.
            get { return (bool)base["ShowExportTimePopup"]; }
        }

    }
}
