/*
 * Runs the start-up sequence of a Windows Forms application and handles its fatal crashes.
 * InitialiseLogger runs first: it installs the configuration section for the default product
 * identity as LandaTorConfig.Current and opens the error log at that configuration's path.
 * Initialise then does the rest in order: it attaches a console, hooks the exception events and
 * parses the command line. It goes on to set the working directory, choose a product identity by
 * searching for a licence, and load that identity's configuration section. Last, it checks the
 * platform, loads logos, sets the licence and watermark flags, and fills the shared
 * ApplicationResources text. All state lives in static members of other classes, such as
 * ProductIdentity.Current, the LicenseManager flags and SyreNoResources, which later code reads.
 * The two crash handlers read LandaTorConfig.Current and the LandaTorForm property to decide how
 * to report a failure before the application exits.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Welteria.CCTVModel;
using EvmeMex;
using Welteria.Registry;
using Welteria.LandaTor.Config;
using Welteria.LandaTor.FootPedal;
using Welteria.LandaTor.WelteriaDebug;
using LandaTor;

namespace Welteria.LandaTor
{
    /// <summary>
    /// Holds only static members, so all state set here is process-wide and later calls see it.
    /// </summary>
    public class LandaTorApplication
    {
        #region Fields
        /// <summary>
        /// Passed to AttachConsole so the process joins the console of the process that launched
        /// it, if there is one, instead of creating a new one.
        /// </summary>
        private const int ATTACH_PARENT_PROCESS = -1;
        /// <summary>
        /// Null until Initialise builds and parses it; read through the CommandLine property.
        /// </summary>
        private static Welteria.LandaTor.CommandLineInterface.CommandLine commandLine = null;
        /// <summary>
        /// Backing store for LandaTorForm; both crash handlers test it for null before using the
        /// main form.
        /// </summary>
        private static Welteria.LandaTor.LandaTorForm landaTorForm;
        #endregion

        #region Imports
        /// <summary>
        /// Returns false when there is no parent console to join; Initialise ignores the result, so
        /// a launch from Explorer simply has no console output.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAsAttribute(UnmanagedType.Bool)]
        private static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAsAttribute(UnmanagedType.Bool)]
        private static extern bool AllocConsole();
        #endregion

        #region Helpers

        /// <summary>
        /// Private so the class cannot be instantiated; every member is used statically.
        /// </summary>
        private LandaTorApplication()
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Returns null if read before Initialise has run.
        /// </summary>
        public static Welteria.LandaTor.CommandLineInterface.CommandLine CommandLine
        {
            get { return commandLine; }
        }

        #endregion

        /// <summary>
        /// Returns false after showing a warning box when the log folder cannot be created or the
        /// log file cannot be opened. On success, logging stays at the most verbose level until
        /// Initialise applies the configured level.
        /// </summary>
        public static bool InitialiseLogger()
        {
            //Start with logging very verbose
            Logger.MaximumLevel = (LogLevel)Int32.MaxValue;
            // The configuration file's settings are in force from here on, so the log and a crash
            // report before Initialise use them; Initialise loads the chosen product's section.
            LandaTorConfig config = LandaTorConfig.Default;
            try
            {
                // The as-cast yields null for a missing section or one of another type, and the ??
                // then keeps LandaTorConfig.Default.
                config = (ConfigurationManager.GetSection(ProductIdentity.Default.Name) as LandaTorConfig) ?? config;
            }
            catch (ConfigurationErrorsException)
            {
                // Initialise reports the broken configuration file.
            }
            // Set before the log path is used, so the folder and file below come from the
            // configuration file when it loaded.
            LandaTorConfig.Current = config;

            //Check the log folder exists
            try
            {
                // Any exception from working out or creating the folder, such as an invalid path
                // in the configuration, stops start-up here with a warning.
                if (!Directory.Exists(Path.GetDirectoryName(config.AppErrorLog)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(config.AppErrorLog));
                }
            }
            catch (Exception)
            {
                //Don't even try to continue
                UserMessage.Show(
                    "Could not start AppErrorLog on specified path: " + config.AppErrorLog +
                    " Fix config file and retry.", "Invalid path", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            
            //Open the log
            try
            {
                // Every later Logger.WriteLine in this class goes to this file.
                Logger.SetFile(config.AppErrorLog); //Direct log to user specified path
            }
            catch (Exception ex)
            {
                //Don't even try to continue
                UserMessage.Show(
                    "Could not start AppErrorLog on specified path: " + config.AppErrorLog +
                    " because of exception " + ex.Message, "Invalid Path", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        ///     The main entry point for the application.
        /// </summary>
        /// <param name="args">Command line arguments</param>
        /// <param name="hostEnvironment">Host environment may be shared or standalone</param>
        /// <param name="decoderCollection">Collection of ordered decoders</param>
        /// <returns>Returns normalised true if the application is permitted to start</returns>
        public static bool Initialise(string[] args, HostEnvironment? hostEnvironment, DecoderCollection decoderCollection)
        {
            // There is no Console when program is executed as a GUI application.              
            // So, Console must be "created", technically "attached".
            AttachConsole(ATTACH_PARENT_PROCESS);

            //Configure exception hook
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            // Takes effect because the mode was set to CatchException just above; UI-thread
            // exceptions then go to Application_ThreadException instead of the default Windows
            // Forms error dialog.
            Application.ThreadException += Application_ThreadException;
            // Covers exceptions on other threads; the runtime still ends the process after this
            // handler returns, so the handler can only report.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;


            //Good now set up application
            Logger.WriteLine(LogLevel.Debug, "LandaTor::Main > Initialise LandaTorDecoders.dll");
            // The decoders are given to the parser so it can use them while parsing; the result
            // stays in the static field for later callers.
            commandLine = new Welteria.LandaTor.CommandLineInterface.CommandLine(decoderCollection);
            commandLine.Parse(args);

            //Need to set working directory
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            if (path.StartsWith(@"file:\" ) || path.StartsWith("file:/"))
            {
                // Windows gives "file:\C:\dir", Mono on Unix "file:/dir", whose '/' belongs to the path.
                path = path.Substring(path[5] == '/' ? 5 : 6);
            }
            try
            {
                // The working directory matters later: the local licence search uses
                // Environment.CurrentDirectory and the logo override looks for a relative "logo"
                // folder. Only DirectoryNotFoundException is caught and logged; start-up continues
                // in the old directory.
                Environment.CurrentDirectory = path;
            }
            catch (DirectoryNotFoundException dnfex)
            {
                //This can happen if the assembly base path is invalid, maybe a UNC path
                Logger.WriteLine(LogLevel.Error, "Error setting Environment.CurrentDirectory. May be related to UNC path?");
                Logger.WriteLine(LogLevel.Error, dnfex.Message);
            }

            //Search for license file or terminal server license key
            Logger.WriteLine(LogLevel.Debug, "LandaTor::Main > Establish application identity...");
            // DefaultLicense marks "nothing found"; each search below compares its result with it
            // to decide whether a licence was matched.
            License license = LicenseManager.DefaultLicense;
            try
            {
                Logger.WriteLine(LogLevel.Error, "Check branding");
                // With no branding key, only the identities already in ProductIdentity.Identities
                // are searched.
                RegistryKey branding = LandaTorRegistryKey.Branding;
                if (branding != null)
                {
                    //Try to set the brand
                    Logger.WriteLine(LogLevel.Error, "Branding: branding key is present");
                    // A missing or empty Brand value skips the whole branding block, so the other
                    // values are only read when a brand is named.
                    string brand = branding.GetValue("Brand") as string;
                    if (!string.IsNullOrEmpty(brand))
                    {
                        Logger.WriteLine(LogLevel.Error, "Branding: brand is {0}", brand);
                        string brandName = branding.GetValue("Name") as string;
                        string brandId = branding.GetValue("ID") as string;
                        string supportEmail = branding.GetValue("SupportEmail") as string;
                        string supportText = branding.GetValue("SupportText") as string;
                        string copyrightText = branding.GetValue("CopyrightText") as string;
                        // The colour components are registry DWORD values, which the registry API
                        // returns as boxed int, hence the unboxing casts; they form an opaque RGB
                        // colour below.
                        int r = (int) branding.GetValue("ColourR");
                        int g = (int) branding.GetValue("ColourG");
                        int b = (int) branding.GetValue("ColourB");
                        string logoName = branding.GetValue("Logo") as string;
                        string featureString = branding.GetValue("Features") as string;

                        //Make the features
                        Guid guid = Guid.Parse(brandId);
                        ProductIdentity.ProductFeatures features = 0;
                        // Features is a '|'-separated list of enum member names, each parsed and
                        // OR-ed in; for example "Plus|Unlicensed" sets both flags. Enum.Parse is
                        // case-sensitive here, and an unknown name throws ArgumentException.
                        string[] featureList = featureString.Split('|');
                        foreach (string featureName in featureList)
                        {
                            features |= (ProductIdentity.ProductFeatures) Enum.Parse(typeof (ProductIdentity.ProductFeatures), featureName);
                        }

                        //Software can now be rebranded but scattered about the distribution there are some hard coded brand specific URLs for recovery and BugSolutions etc.
                        //This means that the application bitmaps for the unlicensed (x) png and siralogo png must be changed to ensure the software points to the correct brand rather than mps
                        //We cannot rely on the rebrand tool to do this so we  force it here.
                        //NOTE: This means the logo must be a .png, if this changes we will need to rethink this.
                        string unlicensed = "Resources.LandaTor trans.png";
                        // The Plus flag picks the alternative unlicensed image, which both
                        // identity constructors below receive.
                        if ((features & ProductIdentity.ProductFeatures.Plus) != 0)
                        {
                            unlicensed = "Resources.Landator plus trans.png";
                        }

                        //Add a new ProductIdentity to the top of the list
                        if (brand == "MPS")
                        {
                            //MPS has legacy code and needs special consideration.
                            //1) Need open source flag.
                            //2) Must never have a custom logo
                            //3) Old name
                            var identity = new ProductIdentity(brandName, guid, supportText, supportEmail, copyrightText, Color.FromArgb(255, r, g, b), null, logoName, unlicensed, HostEnvironment.LicenseKeyServer, features);
                            // Inserted at index 0 so the licence search below tries the branded
                            // identity before any built-in one. This branch passes null in the
                            // custom-logo position and logoName in the following position, and it
                            // uses HostEnvironment.LicenseKeyServer.
                            ProductIdentity.Identities.Insert(0, identity);
                        }
                        else
                        {
                            //All others: any custom logo is placed in the custom logo slot
                            var identity = new ProductIdentity(brandName, guid, supportText, supportEmail, copyrightText,
                                Color.FromArgb(255, r, g, b), logoName, unlicensed,
                                @"Resources.Landator trans.png", HostEnvironment.Local, features);
                            // Also inserted at index 0. Here logoName goes in the custom-logo
                            // position, a fixed resource name follows it, and the host environment
                            // is Local.
                            ProductIdentity.Identities.Insert(0, identity);
                        }
                    }
                }

                //Try to find app licenses
                foreach (ProductIdentity id in ProductIdentity.Identities)
                {
                    Logger.WriteLine(LogLevel.Error, "LandaTor > Look for licenses for {0}", id.Name);

                    //First try license file
                    license = LicenseManager.LookForLocalLicenses(Environment.CurrentDirectory, id);

                    //Check to see if we has an identity match on license
                    if (license != LicenseManager.DefaultLicense)
                    {
                        ProductIdentity.Current = id;
                        Logger.WriteLine(LogLevel.Error, "LandaTor > FILE License matches identity");
                        break;
                    }
                }

                //If no file license look for nlg license
                if (license == LicenseManager.DefaultLicense)
                {
                    // Runs only when no local licence file matched; it tries the identities
                    // LicenseManager returns, in their order, against Nalpeiron licences.
                    Logger.WriteLine(LogLevel.Error, "LandaTor > No file-based license. Try NLS.");
                    List<ProductIdentity> ids = LicenseManager.GetLikelyIdentities();
                    foreach (ProductIdentity id in ids)
                    {
                        Logger.WriteLine(LogLevel.Error, "LandaTor > Look for licenses for {0}", id.Name);

                        // The decoder collection from the caller is passed through to the
                        // Nalpeiron lookup.
                        license = LicenseManager.LookForNalpeironLicenses(id, decoderCollection);
                        //Check to see if we has an identity match on license
                        if (license != LicenseManager.DefaultLicense)
                        {
                            ProductIdentity.Current = id;
                            Logger.WriteLine(LogLevel.Error, "LandaTor > NLS License matches identity");
                            break;
                        }
                    }
                }
            }
            catch (TypeInitializationException ex)
            {
                // A static initialiser failing in any type used by the identity or licence code
                // lands here. The report dialog appears only when the configuration allows it, and
                // start-up is abandoned either way.
                if (ex != null && LandaTorConfig.Current.ReportErrors)
                {
                    var reporter = new ExceptionReporter(ex);
                    var dialog = new ErrorUploadDialog(reporter);
                    dialog.ShowDialog();
                }
                return false;
            }

            //Check for failed identity
            if (ProductIdentity.Current == null)
            {
                // Reached with null when neither search matched an identity, so the default
                // identity is used and the product will be treated as unlicensed below.
                ProductIdentity.Current = ProductIdentity.Default;
            }
            Logger.WriteLine(LogLevel.Debug, "LandaTor::Main > Application identity is {0}", ProductIdentity.Current.Name);

            //Customize the host environment
            if (hostEnvironment != null)
            {
                // A caller-supplied host environment replaces the one carried by the chosen
                // identity; null keeps the identity's own.
                ProductIdentity.Current.OverrideHostEnvironment((HostEnvironment) hostEnvironment);
            }
            if (ProductIdentity.Current == null)
            {
                if (LandaTorConfig.Current.ReportErrors)
                {
                    var reporter = new ExceptionReporter(new Exception("Unable to establish a valid product identity."));
                    var dialog = new ErrorUploadDialog(reporter);
                    dialog.ShowDialog();
                }
                return false;
            }

            //Find config file
            Logger.WriteLine(LogLevel.Debug, "LandaTor::Main > Load application configuration...");
            try
            {
                // The section is named after the chosen identity, so a branded identity reads its
                // own section; when the section is missing, the defaults are used. The log file
                // opened by InitialiseLogger is not reopened, so only settings read after this
                // point follow the new section.
                var configuration = (LandaTorConfig)ConfigurationManager.GetSection(ProductIdentity.Current.Name);
                if (configuration == null)
                {
                    LandaTorConfig.Current = LandaTorConfig.Default; //Use default
                }
                else
                {
                    //Opened config file OK
                    LandaTorConfig.Current = configuration;
                }

                //Set logger max level from config
                try
                {
                    // Replaces the most verbose level set in InitialiseLogger. The three empty
                    // catches keep that verbose level if reading the configured level throws.
                    LogLevel level = LandaTorConfig.Current.LogLevel;
                    Logger.WriteLine(LogLevel.Error, "LandaTor::Main > Setting log level to {0} according to config file", level.ToString());
                    Logger.MaximumLevel = level;
                }
                catch (ArgumentNullException)
                {
                }
                catch (ArgumentException)
                {
                }
                catch (OverflowException)
                {
                }
            }
            catch (ConfigurationErrorsException ex)
            {
                // A malformed configuration is reported as non-fatal, and start-up continues with
                // the configuration already installed by InitialiseLogger or by the lines above.
                var reporter = new ExceptionReporter(ex);
                var dialog = new ErrorUploadDialog(reporter, type: ErrorUploadDialog.ErrorType.NonFatal);
                dialog.ShowDialog();
            }


            //Check for a foot pedal
            Logger.WriteLine(LogLevel.Debug, "LandaTor::Main > Check for foot pedal...");
            // Foot pedal presence is recorded as part of the user event log's Opened entry, so
            // exactly one Opened call is made.
            if (UsbFootPedal.IsPresent)
            {
                UserEventLogger.Opened(true);
            }
            else
            {
                UserEventLogger.Opened(false);
            }


            Logger.WriteLine(LogLevel.Debug, "LandaTor::Main > Check for platform support");
            // On an unsupported platform, the crash and close are recorded in the user event log
            // before the long message is shown, and then start-up is refused.
            var supported = PlatformSupport.CheckSupportedPlatform();
            if (!supported.Supported)
            {
                UserEventLogger.Crashed(supported.ResultMessage);
                UserEventLogger.Closed();
                UserMessage.Show(supported.LongMessage);
                return false;
            }

            //Setup UI thread
            Logger.WriteLine(LogLevel.Debug, "LandaTor::Main > Name main thread");
            try
            {
                // A thread's name can be set only once, so a host that has already named this
                // thread causes InvalidOperationException, which is logged and ignored.
                Thread.CurrentThread.Name = "Main Thread";
            }
            catch (InvalidOperationException)
            {
                Logger.WriteLine(LogLevel.Debug, "LandaTor::Main > Exception naming thread - running in a test harness perhaps?");
            }
                
            // Must run before any window is created for visual styles to apply; DoEvents then
            // processes any pending messages.
            Application.EnableVisualStyles();
            Application.DoEvents();


            //Set up application
            try
            {
                Logger.WriteLine(LogLevel.Debug, "LandaTor::Main > Configure application lib resources");
                // The logo bitmaps below are loaded from embedded resources; Bitmap(Type, string)
                // resolves each name relative to ApplicationResources' namespace. Each failure is
                // logged on its own and leaves that logo unset.
                SyreNoResources.LicensedSupportText = ProductIdentity.Current.LicensedSupportText;

                //If we are starting sharedview and a welteria logo is available show it
                if (!string.IsNullOrEmpty(ProductIdentity.Current.WelteriaLogoBitmapName))
                {
                    try
                    {
                        //Done here to pass to SharedViewForm which will process the actual bitmap
                        SyreNoResources.WelteriaLogoBitmap = new Bitmap(typeof(ApplicationResources), ProductIdentity.Current.WelteriaLogoBitmapName);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLine(LogLevel.Error, "LandaTor::Main > Exception handling default logo");
                        Logger.WriteLine(LogLevel.Error, ex.Message);
                    }
                }
                if (!string.IsNullOrEmpty(ProductIdentity.Current.CustomLogoBitmapName))
                {
                    try
                    {
                        //Done here to pass to SharedViewForm which will process the actual bitmap
                        SyreNoResources.CustomLogoBitmap = new Bitmap(typeof(ApplicationResources), ProductIdentity.Current.CustomLogoBitmapName);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLine(LogLevel.Error, "LandaTor::Main > Exception handling branded logo");
                        Logger.WriteLine(LogLevel.Error, ex.Message);
                    }
                }

                //Is there a logo override file? If so override logo
                string logo = null;
                Logger.WriteLine(LogLevel.Error, "LandaTor::Main > Check for logo override");
                // Relative to the working directory set earlier. The first file with an exact,
                // case-sensitive ".png" extension is used, so "LOGO.PNG" would not match, and
                // GetFiles does not guarantee an order.
                if (Directory.Exists("logo"))
                {
                    string[] logoFiles = Directory.GetFiles("logo");
                    foreach (string file in logoFiles)
                    {
                        if (Path.GetExtension(file) == ".png")
                        {
                            logo = file;
                            break;
                        }
                    }
                }
                if (logo != null)
                {
                    try
                    {
                        // An override file replaces any branded custom logo loaded above.
                        SyreNoResources.CustomLogoBitmap = Image.FromFile(logo) as Bitmap;
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLine(LogLevel.Error, "LandaTor::Main > Exception handling overridden logo");
                        Logger.WriteLine(LogLevel.Error, ex.Message);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(ProductIdentity.Current.WelteriaLogoBitmapName))
                    {
                        try
                        {
                            //Done here to pass to the Licensing Dialog which will process the actual bitmap
                            SyreNoResources.WelteriaLogoBitmap = new Bitmap(typeof(ApplicationResources),
                                ProductIdentity.Current.WelteriaLogoBitmapName);
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteLine(LogLevel.Error, "LandaTor::Main > Exception handling default logo");
                            Logger.WriteLine(LogLevel.Error, ex.Message);
                        }
                    }
                }
                
                // Loaded independently of the override, so the unlicensed image always comes from
                // the identity's resource name.
                if (!string.IsNullOrEmpty(ProductIdentity.Current.UnlicensedLogoBitmapName))
                {
                    try
                    {
                        SyreNoResources.UnlicensedLogoBitmap = new Bitmap(typeof(ApplicationResources), ProductIdentity.Current.UnlicensedLogoBitmapName);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLine(LogLevel.Error, "LandaTor::Main > Exception handling unlicensed logo");
                        Logger.WriteLine(LogLevel.Error, ex.Message);
                    }
                }
                // Copied whether or not any logo loaded.
                SyreNoResources.BackgroundColour = ProductIdentity.Current.BackgroundColour;

                try
                {
                    Logger.WriteLine(LogLevel.Debug, "LandaTor::Main > Validate license...");
                    // The licence found earlier is checked against the current identity's Id. A
                    // licensed product clears the watermark and trial flags and records the
                    // licence as current; otherwise the Unlicensed feature flag is added.
                    if (license.IsProductLicensed(ProductIdentity.Current.Id))
                    {
                        LicenseManager.IsLicensed = true;
                        LicenseManager.UseWatermark = false;
                        LicenseManager.TrialMode = false;
                        LicenseManager.CurrentLicense = license;
                    }
                    else
                    {
                        LicenseManager.IsLicensed = false;
                        LicenseManager.UseWatermark = true;
                        ProductIdentity.Current.Features |= ProductIdentity.ProductFeatures.Unlicensed;
                    }
                }
                catch (FileNotFoundException)
                {
                    // A missing file or a bad argument during the check is treated exactly like a
                    // failed check.
                    LicenseManager.IsLicensed = false;
                    LicenseManager.UseWatermark = true;
                    ProductIdentity.Current.Features |= ProductIdentity.ProductFeatures.Unlicensed;
                }
                catch (ArgumentException)
                {
                    LicenseManager.IsLicensed = false;
                    LicenseManager.UseWatermark = true;
                    ProductIdentity.Current.Features |= ProductIdentity.ProductFeatures.Unlicensed;
                }
                // Runs after either branch, so an expired licence forces the watermark even when
                // IsProductLicensed returned true.
                if (LicenseManager.CurrentLicense.HasExpired)
                {
                    LicenseManager.UseWatermark = true;
                }
            }
            catch (SecurityException)
            {
                // Privilege failures anywhere in the resource and licence block end in watermarked
                // trial mode with the Unlicensed flag set, after telling the user.
                UserMessage.Show("Insufficient privileges to install Free Trial License, running in watermarked mode.");
                LicenseManager.UseWatermark = true;
                LicenseManager.TrialMode = true;
                ProductIdentity.Current.Features |= ProductIdentity.ProductFeatures.Unlicensed;
            }
            catch (UnauthorizedAccessException)
            {
                UserMessage.Show("Insufficient privileges to install Free Trial License, running in watermarked mode.");
                LicenseManager.UseWatermark = true;
                LicenseManager.TrialMode = true;
                ProductIdentity.Current.Features |= ProductIdentity.ProductFeatures.Unlicensed;
            }

            if (!LicenseManager.IsLicensed)
            {
                Logger.WriteLine(LogLevel.Debug, "LandaTor::Main > Product is not licensed");
            }
            if (LicenseManager.UseWatermark)
            {
                Logger.WriteLine(LogLevel.Debug, "LandaTor::Main > Running in watermarked mode");
                // Assigned only when the watermark is on; otherwise ShowWatermarks keeps whatever
                // value it already had.
                WelteriaCoreGlobals.ShowWatermarks = LicenseManager.UseWatermark;
            }
            //Licensepro does not have an expiry but gives back an empty date! What are we going to doooo..
            if (LicenseManager.CurrentLicense.IsNalpeiron)
            {
                // The trial watermark is shown only for a Nalpeiron licence whose expiry ticks and
                // date are both real values. For example, an ExpiryDate of "None", "01/01/0001" or
                // an empty string leaves ShowTrialWatermark untouched.
                if (!string.IsNullOrEmpty(LicenseManager.CurrentLicense.ExpiryDateTicks) &&
                    LicenseManager.CurrentLicense.ExpiryDateTicks != "Never" &&
                    !string.IsNullOrEmpty(LicenseManager.CurrentLicense.ExpiryDate) &&
                    LicenseManager.CurrentLicense.ExpiryDate != "Never" &&
                    LicenseManager.CurrentLicense.ExpiryDate != "None" &&
                    LicenseManager.CurrentLicense.ExpiryDate != "01/01/0001" &&
                    LicenseManager.CurrentLicense.ExpiryDate != "01/01/01")
                {
                    try
                    {
                        Logger.WriteLine(LogLevel.Debug, "LandaTor::Main > Running in Free Trial mode");
                        Logger.WriteLine(LogLevel.Debug, "LandaTor::Main > Expiry date on current license is reported as [{0}]", LicenseManager.CurrentLicense.ExpiryDate);
                        WelteriaCoreGlobals.ShowTrialWatermark = true;
                    }
                    catch (FormatException)
                    {
                    }
                }
            }

            //Update application resources
            Logger.WriteLine(LogLevel.Debug, "LandaTor::Main > Configure application app resources");
            string version = ProductIdentity.Current.PresentableVersion;
            // The title is the identity name followed by its version, e.g. a name "LandaTor"
            // with version "5.1" gives "LandaTor 5.1".
            ApplicationResources.ApplicationTitle = ProductIdentity.Current.Name + " " + version;
            // The subtitle is always cleared, and the legal and support text come from
            // SyreNoResources.
            ApplicationResources.ApplicationSubTitle = "";
            ApplicationResources.LegalText = SyreNoResources.LegalText;
            ApplicationResources.SupportText = SyreNoResources.SupportText;
            ApplicationResources.SupportEmail = SyreNoResources.SupportEmail;

            //Start the application UI
            Logger.WriteLine(LogLevel.Debug, "LandaTor::Main > Start LandaTor UI");

            //Registry modifications to track first run
            if (LicenseManager.TrialMode)
            {
                try
                {
                    // Only done in trial mode. A missing FirstRun value or the string "True" logs
                    // a first run and writes false, which the registry stores as the string
                    // "False", so the next start parses it as false and skips this. Any failure,
                    // such as an unparsable value or no access to the key, is swallowed.
                    RegistryKey welteriaRegistryKey = LandaTorRegistryKey.Instance;
                    object setting = welteriaRegistryKey.GetValue("FirstRun");
                    if (setting == null || bool.Parse(setting as string))
                    {
                        Logger.WriteLine(LogLevel.Debug, "LandaTor::Main > First Run!");
                        welteriaRegistryKey.SetValue("FirstRun", false);
                    }
                }
                catch (Exception)
                {
                    //Don't let this stop the user
                }
            }

            return true;
        }

        /// <summary>
        /// Logs the error, records the crash with its stack trace in the user event log, and then
        /// reports it. With no upload URL, a plain message box is shown; otherwise the upload
        /// dialog is shown only when ReportErrors is set. The main view's model is passed when the
        /// main form exists.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Logger.WriteLine(LogLevel.Error, "Fatal internal error on non-ui thread, LandaTor must exit");
            var reporter = new ExceptionReporter(e.ExceptionObject as Exception);
            Logger.WriteLine(LogLevel.Error, reporter.Message);
            UserEventLogger.Crashed(reporter.Message + " " + reporter.StackTrace);
            if (String.IsNullOrEmpty(LandaTorConfig.Current.ErrorUploadURL))
            {
                UserMessage.Show("Fatal internal error: ErrorUploadURL is not set. LandaTor must exit." + Environment.NewLine + (e.ExceptionObject as Exception).Message + Environment.NewLine, "Fatal internal error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                if (LandaTorConfig.Current.ReportErrors)
                {
                    var dialog = new ErrorUploadDialog(reporter, LandaTorForm != null ? LandaTorForm.LandaTorView.Model : null);
                    dialog.ShowDialog();
                }
            }
            // The user event log is closed before Exit on every path through this handler.
            UserEventLogger.Closed();
            Application.Exit();
        }

        /// <summary>
        /// Handles UI-thread exceptions the same way as the handler above, but without passing a
        /// model to the upload dialog. It then has to end the message loops in the right order for
        /// the exit to take hold.
        /// </summary>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Logger.WriteLine(LogLevel.Error, "Fatal internal error, LandaTor must exit");
            var reporter = new ExceptionReporter(e.Exception);
            Logger.WriteLine(LogLevel.Error, reporter.Message);
            UserEventLogger.Crashed(reporter.Message + " " + reporter.StackTrace);
            if (String.IsNullOrEmpty(LandaTorConfig.Current.ErrorUploadURL))
            {
                UserMessage.Show(
                    "Fatal internal error, ErrorUploadURL is not set. LandaTor must exit." + Environment.NewLine +
                    e.Exception.Message + Environment.NewLine, "Fatal internal error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                if (LandaTorConfig.Current.ReportErrors)
                {
                    var dialog = new ErrorUploadDialog(reporter);
                    dialog.ShowDialog();
                }
            }
            UserEventLogger.Closed();
            // Under Mono, Application.Exit inside a modal dialog's message loop ends only that loop
            // and leaves the main loop running with no window. So the dialogs are closed here, and
            // the exit runs from the main loop once their loops have ended.
            Form[] dialogs = Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray();
            // With no modal dialog open, or no main form to queue on, exiting directly is enough.
            if (dialogs.Length == 0 || LandaTorForm == null)
            {
                Application.Exit();
                return;
            }
            // Queued on the main form's thread so Exit runs only when the main loop pumps messages
            // again, which happens after the modal dialogs closed below have ended their own
            // loops.
            LandaTorForm.BeginInvoke(new MethodInvoker(Application.Exit));
            foreach (Form dialog in dialogs)
                dialog.Close();
        }

        #region Properties
        /// <summary>
        /// Set by the code that creates the main form; until then it is null and the crash handlers
        /// fall back to their plain paths.
        /// </summary>
        public static Welteria.LandaTor.LandaTorForm LandaTorForm
        {
            get { return landaTorForm; }
            set { landaTorForm = value; }
        }
        #endregion
    }
}
