/*
 * Starts the viewer application, runs its Windows Forms message loop and shuts down its decoder
 * library when the loop ends. Main registers a message-box handler and initialises the logger. It
 * then initialises the decoders with plugins enabled, or disabled when Shift is held, and builds
 * the decoder collection for application initialisation. Before the main form is created, it shows
 * either the CRIS form or an SOP notice. It then sets up the error log, optionally loads a file
 * given on the command line, and runs the loop. In the Cabinet host, the static crisReference
 * field carries the CRIS reference between ShowCRISForm, Main and the About handler.
 */
namespace LandaTor
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using Welteria;
	using Welteria.LandaTor;
	using Welteria.LandaTor.Config;
	using Welteria.CCTVModel;
	using System.Security.Permissions;
	using System.IO;

    using System.Xml.Serialization;
    using System.Security.Cryptography;

	/// <summary>
	/// Summary description for Welteria Viewer.
	/// </summary>
	public class LandaTor
	{

		/// <summary>
		/// Static so that the About handler can push a new CRIS reference to the form; Main assigns
		/// it before that handler is subscribed.
		/// </summary>
		private static Welteria.LandaTor.LandaTorForm landaTorForm = null;
        /// <summary>
        /// Holds the reference last read back from the CRIS form, starting empty; copied onto the
        /// main form after each CRIS dialog.
        /// </summary>
        private static String crisReference = "";

		public LandaTor()
		{
		}

		/// <summary>
		/// Windows Forms needs a single-threaded apartment; the attribute also demands
		/// ControlAppDomain permission.
		/// </summary>
		[STAThread]
		[SecurityPermissionAttribute( SecurityAction.Demand, Flags=SecurityPermissionFlag.ControlAppDomain)]
		public static void Main( string[] args )
		{
            // Subscribed first, so every later UserMessage.Show call, including the logger failure
            // below, reaches a message box.
            UserMessage.ShowMessage += new UserMessageEventHandler(UserMessage_ShowMessage);

            // A logger failure is only reported; start-up carries on.
            if (!LandaTorApplication.InitialiseLogger())
            {
                UserMessage.Show("Failed to initialise logger");
            }

            Welteria.CCTVModel.Result result;

            // Holding Shift at start-up runs in safe mode without plugins
            if ((Control.ModifierKeys & Keys.Shift) == 0)
            {
                // The boolean argument is true here and false in safe mode; all other parameters
                // are the same in both calls.
                result = LandaTorDecodersInterface.Instance.InitLandaTorDecoders(new Welteria.CCTVModel.Structs.SvInitParams("YOUR_APPLICATION_KEY", "Example Vision Ltd", "LandaTor", "filechk.dll", 13, 844, 482, 2932, 100, true, new Logger.LoggingCallback(Logger.WriteLineNative)));

                // FailedToLoadDLL is tolerated and start-up continues; any other non-success
                // result ends Main before application initialisation.
                if (result != Welteria.CCTVModel.Result.Success && result != Welteria.CCTVModel.Result.FailedToLoadDLL)
                {
                    Logger.WriteLine(LogLevel.ERROR, "LandaTor::Main > LandaTorDecoders dll did not initialise");
                    Logger.WriteLine(LogLevel.ERROR, "LandaTor::Main ... Result code was {0}", result);
                    UserMessage.Show("LandaTor::Main > LandaTorDecoders dll did not initialise", "Initialisation failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            else
            {
                UserMessage.Show("LandaTor running in safe mode. Plugins will not be loaded.", "LandaTor - Safe mode", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Logger.WriteLine(LogLevel.ERROR, "LandaTor::Main > LandaTor running in safe mode. Plugins will not be loaded");
                result = LandaTorDecodersInterface.Instance.InitLandaTorDecoders(new Welteria.CCTVModel.Structs.SvInitParams("YOUR_APPLICATION_KEY", "Example Vision Ltd", "LandaTor", "filechk.dll", 13, 844, 482, 2932, 100, false, new Logger.LoggingCallback(Logger.WriteLineNative)));

                if (result != Welteria.CCTVModel.Result.Success && result != Welteria.CCTVModel.Result.FailedToLoadDLL)
                {
                    Logger.WriteLine(LogLevel.ERROR, "LandaTor::Main > LandaTorDecoders dll did not initialise");
                    UserMessage.Show("LandaTor::Main > LandaTorDecoders dll did not initialise", "Initialisation failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            // Load available decoders
            DecoderCollection decoders = new DecoderCollection(null, LandaTorConfig.Current.BlocklistURL, LandaTorConfig.Current.ExportBlocklistURL);

            // When initialisation fails, Main returns without creating the main form.
            if (!LandaTorApplication.Initialise(args, null, decoders))
            {
                return;
            }

            // Show Cabinet if we're in the appropriate build type
            if (ProductIdentity.Current.HostEnvironment == HostEnvironment.Cabinet)
            {
                // In the Cabinet host, the SOP text appears inside the modal CRIS form instead of
                // the separate notice below.
                ShowCRISForm();
            }
            else if (!String.IsNullOrEmpty(LandaTorConfig.Current.SOPText))
            {
                // Show the warning notice.
                DialogResult splashResult = MessageBox.Show(LandaTorConfig.Current.SOPText, "LandaTor Notice", MessageBoxButtons.OKCancel);

                // If the user closes the splash screen without accepting the warning terms, then do not continue with the load process.
                if (splashResult == DialogResult.Cancel)
                {
                    // Cancel ends start-up before the main form is created.
                    return;
                }
            }

            // This hidden form is the parent passed to LandaTorForm. Its ParentForm is what
            // Application.Run drives, so its title is set below.
            Form parentForm = new Form();

            try
            {
                // If the constructor throws InvalidOperationException, start-up ends silently.
                landaTorForm = new LandaTorForm(parentForm, ProductIdentity.Current, LandaTorView.UIFlags.None, decoders);
                LandaTorApplication.LandaTorForm = landaTorForm;
            }
            catch (InvalidOperationException)
            {
                return;
            }

            // Subscribe to Cabinet specific events if we're in the appropriate build type
            if (ProductIdentity.Current.HostEnvironment == HostEnvironment.Cabinet)
            {
                landaTorForm.AboutClicked += new EventHandler(landaTorForm_AboutClicked);
                // Passes on the reference captured by ShowCRISForm during start-up.
                landaTorForm.CRISReference = crisReference;
            }

            // Set up form
            parentForm.Text = ApplicationResources.ApplicationTitle;

            // The log location only changes when a non-empty path is configured.
            if (LandaTorConfig.Current.AppErrorLog != null && LandaTorConfig.Current.AppErrorLog != "")
            {
                // Log error view errors to disk
                // Tries again with a default path in the event of an IO error
                for (int attempt = 1; attempt <= 2; attempt++)
                {
                    try
                    {
                        // Creates the parent folder first so SetFile can open the file. If attempt
                        // 1 throws, the path is replaced with the default pattern and attempt 2
                        // runs. If attempt 2 also throws, the loop ends without a further retry.
                        // Success breaks out at once.
                        Directory.CreateDirectory(Path.GetDirectoryName(LandaTorConfig.Current.AppErrorLog));
                        Logger.SetFile(LandaTorConfig.Current.AppErrorLog);
                        Logger.WriteLine(LogLevel.ERROR, "Logging started with new identity");
                    }
                    catch (Exception e)
                    {
                        UserMessage.Show("Could not start AppErrorLog on specified path: " + LandaTorConfig.Default.AppErrorLog + " Using %AppData% instead. To avoid this message in the future, fix the config file.", "Invalid path", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        Logger.WriteLine("Could not start AppErrorLog on specified path because of exception {0}", e.Message);
                        // Writing the pattern back into the current config is what makes attempt 2
                        // use it.
                        LandaTorConfig.Current.AppErrorLog = @"%AppData%\$(manufacturerName)\$(productName)$(productVersion)\%computername%-errorlog.txt";
                        continue;
                    }

                    break;
                }
            }

            // Load from command line if specified
            if (LandaTorApplication.CommandLine != null && LandaTorApplication.CommandLine.hasLoadPath)
            {
                // Also reads the decoder name from the command line's selected decoder.
                landaTorForm.LoadFile(LandaTorApplication.CommandLine.loadPath, LandaTorApplication.CommandLine.selectedDecoder.Name);
            }

            // Run
            Application.Run(landaTorForm.ParentForm);

            // Reached once the message loop exits; the decoder library is closed last.
            UserEventLogger.Closed();

            Logger.WriteLine(LogLevel.DEBUG, "LandaTor::Main > Close LandaTorDecoders.dll");
            LandaTorDecodersInterface.Instance.CloseLandaTorDecoders();
            Logger.WriteLine(LogLevel.DEBUG, "LandaTor::Main > End");

        }

        private static void ShowCRISForm()
        {
            // The dialog starts with the current reference, so an earlier entry is shown again
            // when About reopens it.
            CRIS_SOPForm formcris = new CRIS_SOPForm();
            formcris.CRISReference = crisReference;

            if (!String.IsNullOrEmpty(LandaTorConfig.Current.SOPText))
            {
                formcris.SOPText = LandaTorConfig.Current.SOPText;
            }
            else
            {
                // When no SOPText is configured, the dialog shows the config entry that is needed
                // instead of being blank.
                formcris.SOPText = "Error in configuration file. Please add a SOPText key." + Environment.NewLine + Environment.NewLine + "For Example:" + Environment.NewLine + Environment.NewLine +
                    "<add key=\"SOPText\" value=\"SOP Text Goes Here\" />";
            }

            formcris.ShowDialog();
            // Read back after the modal dialog closes, whatever button closed it.
            crisReference = formcris.CRISReference;
        }

        private static void landaTorForm_AboutClicked(object sender, System.EventArgs e)
        {
            ShowCRISForm();
            // Pushes the reference just entered to the running main form.
            landaTorForm.CRISReference = crisReference;
        }

        private static DialogResult UserMessage_ShowMessage(IUserMessage message)
        {
            // Bridges UserMessage requests to MessageBox, using the message's owner window and
            // returning the clicked button to the caller.
            return MessageBox.Show(message.Owner, message.Message, message.Caption, message.Buttons, message.Icon);
        }
    }
}
