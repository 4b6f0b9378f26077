namespace Welteria.FileOpenWizard
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;

	/// <summary>
	/// Form used by the open video wizard to choose the device (or a folder) to search. It is shown
	/// while the devices are listed; SetDevices fills it, and the user's choice goes back through
	/// OpenVideoWizard.OpenVideoWizardFormClosed (a null device means "browse for a folder").
	/// </summary>
	internal class OpenVideoWizardForm : Form
	{
		public OpenVideoWizardForm(OpenVideoWizard parent)
		{
			InitializeComponent();
			this.parent = parent;
			// The wizard waits for the device list, so nothing can be chosen until it is in.
			okButton.Enabled = false;
			cancelButton.Enabled = false;
		}

		/// <summary>
		/// List the devices found, after the entry for choosing a folder.
		/// </summary>
		public void SetDevices(List<VideoExportDevice> devices)
		{
			deviceListBox.BeginUpdate();
			deviceListBox.Items.Clear();
			deviceListBox.Items.Add(folderEntry);
			foreach (VideoExportDevice device in devices)
			{
				deviceListBox.Items.Add(new DeviceEntry(device));
			}
			deviceListBox.EndUpdate();
			deviceListBox.SelectedIndex = 0;
			topLabel.Text = "Select the drive to search for CCTV video";
			okButton.Enabled = true;
			cancelButton.Enabled = true;
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			DeviceEntry entry = deviceListBox.SelectedItem as DeviceEntry;
			if (entry == null)
			{
				return;
			}

			parent.OpenVideoWizardFormClosed(true, entry.Device);
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			parent.OpenVideoWizardFormClosed(false, null);
		}

		/// <summary>
		/// A list entry showing a device's display name; the folder entry has no device.
		/// </summary>
		private class DeviceEntry
		{
			public DeviceEntry(VideoExportDevice device)
			{
				Device = device;
			}

			public VideoExportDevice Device { get; private set; }

			public override string ToString()
			{
				return Device == null ? "Browse for a folder..." : Device.DisplayName;
			}
		}

		private void InitializeComponent()
		{
			this.topLabel = new Label();
			this.deviceListBox = new ListBox();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.SuspendLayout();
			// 
			// topLabel
			// 
			this.topLabel.AutoSize = true;
			this.topLabel.Location = new System.Drawing.Point(12, 13);
			this.topLabel.Text = "Searching for drives";
			// 
			// deviceListBox
			// 
			this.deviceListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.deviceListBox.Location = new System.Drawing.Point(15, 32);
			this.deviceListBox.Size = new System.Drawing.Size(400, 160);
			this.deviceListBox.DoubleClick += new EventHandler(this.okButton_Click);
			// 
			// okButton
			// 
			this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.okButton.Location = new System.Drawing.Point(259, 202);
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.Text = "OK";
			this.okButton.Click += new EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.cancelButton.Location = new System.Drawing.Point(340, 202);
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
			// 
			// OpenVideoWizardForm
			// 
			this.ClientSize = new System.Drawing.Size(427, 237);
			this.ControlBox = false;
			this.Controls.Add(this.topLabel);
			this.Controls.Add(this.deviceListBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Text = "Open Video Wizard";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private OpenVideoWizard parent;
		private DeviceEntry folderEntry = new DeviceEntry(null);
		private Label topLabel;
		private ListBox deviceListBox;
		private Button okButton;
		private Button cancelButton;
	}
}
