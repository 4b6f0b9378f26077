/*
 * Lets the user choose a burner from the devices DVDService found, and enables OK only while the
 * selected device reports ready. A background worker checks the selected device once a second and
 * posts each result to the UI thread. Choosing another device shows "not ready" until the next
 * check. OK stores the chosen device id in SelectedDeviceID and stops the worker, and closing the
 * form also stops it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;

namespace Welteria.LandaTor.Export.DVD
{
    public class DVDDeviceDialog : Form
    {
        /// <summary>
        /// Maps each displayed name to its device id, so the combo box text can be turned back into
        /// an id on OK.
        /// </summary>
        private Dictionary<string, object> devices;
        private int selectedDeviceIndex;
        private BackgroundWorker dvdStatusPoll;
        public object SelectedDeviceID;

        private System.ComponentModel.IContainer components = null;
        private ComboBox comboBoxDevices;
        private Button buttonOK;
        private Label labelStatus;

        public DVDDeviceDialog()
        {
            InitializeComponent();

            labelStatus.Text = "";

            this.devices = new Dictionary<string,object>();
            

            foreach (object device in DVDService.RecordingDevices)
            {
                string deviceName = DVDService.DeviceName(device);
                // Names are used as keys, so a second burner of the same name is listed with its id.
                if (this.devices.ContainsKey(deviceName))
                    deviceName += " (" + device + ")";

                this.comboBoxDevices.Items.Add(deviceName);
                this.devices.Add(deviceName, device);
            }

            // Needs at least one device; with an empty list, setting index 0 throws. The handler
            // is attached after this line, so selectedDeviceIndex keeps its default 0, which
            // matches the selection.
            this.comboBoxDevices.SelectedIndex = 0;

            this.comboBoxDevices.SelectedIndexChanged += new EventHandler(comboBoxDevices_SelectedIndexChanged);

            this.dvdStatusPoll = new BackgroundWorker();
            this.dvdStatusPoll.WorkerSupportsCancellation = true;
            this.dvdStatusPoll.DoWork += new DoWorkEventHandler(dvdStatusPoll_DoWork);            
            this.dvdStatusPoll.RunWorkerAsync();

            // OK starts disabled, and only a ready result from the worker enables it.
            this.buttonOK.Enabled = false;
        }

        /// <summary>
        /// selectedDeviceIndex indexes DVDService.RecordingDevices. Its order matches the combo box
        /// because the constructor filled the box from that list in the same order.
        /// </summary>
        void dvdStatusPoll_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;

            // poll DVD status until form terminates
            while (!worker.CancellationPending)
            {
                bool status = DVDService.ReadyToBurn(DVDService.RecordingDevices[selectedDeviceIndex]);

                // UpdateStatus changes controls, so it is posted to the UI thread with
                // BeginInvoke; on the worker thread InvokeRequired is true.
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new Action<bool>(this.UpdateStatus), status);
                }

                // wait a second
                System.Threading.Thread.Sleep(1000);
            }
        }

        void comboBoxDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.selectedDeviceIndex = this.comboBoxDevices.SelectedIndex;

            // update status speculative status, background thread will update correctly when it's used
            UpdateStatus(false);
        }

        private void UpdateStatus(bool ready)
        {
            if (!ready)
            {
                this.labelStatus.Text = "Device is not ready to burn - insert blank disk";
                this.labelStatus.ForeColor = System.Drawing.Color.Red;
                this.buttonOK.Enabled = false;
                
                return;
            }

            this.labelStatus.Text = "Ready to burn";
            this.labelStatus.ForeColor = System.Drawing.Color.Black;
            this.buttonOK.Enabled = true;            
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;

            // Looked up by the displayed text, which is unique because a repeated name gets its id
            // appended.
            this.SelectedDeviceID = this.devices[this.comboBoxDevices.SelectedItem as string];

            // shut down thread
            if (this.dvdStatusPoll != null)
            {
                this.dvdStatusPoll.CancelAsync();
                this.dvdStatusPoll = null;
            }

            Close();
        }

        /// <summary>
        /// Primarily shutting down background monitor thread
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            if (this.dvdStatusPoll != null)
            {
                this.dvdStatusPoll.CancelAsync();
                this.dvdStatusPoll = null;
            }

            base.OnClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.comboBoxDevices = new System.Windows.Forms.ComboBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.labelStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // comboBoxDevices
            // 
            this.comboBoxDevices.FormattingEnabled = true;
            this.comboBoxDevices.Location = new System.Drawing.Point(12, 12);
            this.comboBoxDevices.Name = "comboBoxDevices";
            this.comboBoxDevices.Size = new System.Drawing.Size(389, 21);
            this.comboBoxDevices.TabIndex = 0;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(407, 12);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // labelStatus
            // 
            this.labelStatus.Location = new System.Drawing.Point(12, 47);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(389, 23);
            this.labelStatus.TabIndex = 2;
            this.labelStatus.Text = "[burner status]";
            // 
            // DVDDeviceDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(494, 81);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.comboBoxDevices);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "DVDDeviceDialog";
            this.Text = "Choose DVD Burner";
            this.ResumeLayout(false);
        }
    }
}
