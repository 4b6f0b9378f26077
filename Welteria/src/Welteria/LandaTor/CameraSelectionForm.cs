/*
 * A dialog for choosing which streams the model shows. Each video stream with a sample control
 * becomes a CheckableImage tile showing its current frame, and when audio is supported the audio
 * streams fill a combo box led by a "No audio" entry. User changes go to the model through
 * SelectStream and DeselectStream. The form also listens to the model's SelectedStreamsChanged and
 * rebuilds itself through PopulateListBox. Three flags suppress the echo of the form's own changes
 * and of the rebuild's programmatic control updates. The model subscription is removed only in the
 * OK handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Welteria.CCTVModel;
using Welteria.LandaTor.Controls;

namespace Welteria.LandaTor
{
    /// <summary>
    /// Presents each video stream as a CheckableImage and, where audio is supported, offers the audio streams in a combo box
    /// </summary>
    class CameraSelectionForm : Form
    {
        /// <summary>
        /// Wraps a stream so it renders as "Number: Name", for example "3: Gate".
        /// </summary>
        private class StreamPresenter
        {
            public IStream Stream;

            public StreamPresenter(IStream stream)
            {
                Stream = stream;
            }

            public override string ToString()
            {
                return Stream.Number + ": " + Stream.Name;
            }
        }

        private bool supportAudio;
        /// <summary>
        /// False while PopulateListBox runs, so programmatic combo and checkbox changes are not
        /// written back to the model.
        /// </summary>
        private bool handleEvents;
        /// <summary>
        /// Cleared around each model call this form makes, so the resulting SelectedStreamsChanged
        /// does not trigger a rebuild.
        /// </summary>
        private bool handleModelEvents;
        private LandaTorModel model;
        private LandaTorView landaTorView;
        /// <summary>
        /// Cleared during batch updates so that any SelectedStreamsChanged arriving mid-batch does
        /// not rebuild the panel.
        /// </summary>
        private Boolean handleSelectedStreamsChanged;
        /// <summary>
        /// Holds only video streams; audio streams go to audioStreams and the combo box instead.
        /// </summary>
        private Dictionary<IStream, StreamPresenter> streams;
        private List<IStream> audioStreams;
        private IContainer components;
        private Button buttonOK;
        private CheckBox checkBoxShowNewCameras;
        private Button buttonSelectAll;
        private Button buttonSelectNone;
        private ComboBox comboBoxAudioChannel;
        private Label label1;
        private Label label2;
        private FlowLayoutPanel flowLayoutPanel;

        public CameraSelectionForm(LandaTorView landaTorView, bool supportAudio)
        {
            InitializeComponent();
            handleEvents = true;
            handleModelEvents = true;
            this.supportAudio = supportAudio;
            model = landaTorView.Model;
            this.landaTorView = landaTorView;
            model.SelectedStreamsChanged += model_SelectedStreamsChanged;
            audioStreams = new List<IStream>();
            handleSelectedStreamsChanged = true;

            // Without audio support the handler is never attached, so the combo box has no effect.
            if (supportAudio)
                comboBoxAudioChannel.SelectedIndexChanged += comboBoxAudioChannel_SelectedIndexChanged;

            flowLayoutPanel.AutoScroll = true;

            PopulateListBox();
        }

        private void comboBoxAudioChannel_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The selection is copied to an array before looping because deselecting changes the
            // model during the loop. Choosing B from audio streams A, B and C deselects A and C
            // and selects B.
            if (handleEvents && supportAudio)
            {
                model.PlaybackSpeed = 0;
                IStream[] deselect = audioStreams.ToArray();
                // The only string item is the "No audio" placeholder added in PopulateListBox.
                if (comboBoxAudioChannel.SelectedItem is string)
                {
                    //deselect all
                    foreach (IStream deselectableStream in deselect)
                    {
                        handleModelEvents = false;
                        model.DeselectStream(deselectableStream);
                        handleModelEvents = true;
                    }
                }
                else
                {
                    foreach (IStream deselectableStream in deselect)
                    {
                        if (!ReferenceEquals(comboBoxAudioChannel.SelectedItem as AudioStream, deselectableStream))
                        {
                            handleModelEvents = false;
                            model.DeselectStream(deselectableStream);
                            handleModelEvents = true;
                        }
                    }
                    handleModelEvents = false;
                    model.SelectStream(comboBoxAudioChannel.SelectedItem as AudioStream);
                    handleModelEvents = true;
                }
            }
        }

        /// <summary>
        /// fill the check list
        /// and check any currently selected streams
        /// </summary>
        private void PopulateListBox()
        {
            ISample sample = null;

            if (streams == null)
                streams = new Dictionary<IStream, StreamPresenter>();

            // With no known streams the method returns early, leaving the previous tiles and combo
            // entries untouched.
            if (model.KnownStreams == null)
                return;

            handleEvents = false;

            audioStreams.Clear();
            streams.Clear();
            comboBoxAudioChannel.Items.Clear();
            flowLayoutPanel.Controls.Clear();
            comboBoxAudioChannel.Items.Add("No audio");
            comboBoxAudioChannel.SelectedIndex = 0;

            foreach (IStream possibleStream in model.KnownStreams)
            {
                // Duplicate entries in KnownStreams are skipped.
                if (!streams.ContainsKey(possibleStream))
                {
                    if (possibleStream.StreamType == StreamType.VIDEO)
                        streams.Add(possibleStream, new StreamPresenter(possibleStream));
                    else if (possibleStream.StreamType == StreamType.AUDIO && supportAudio)
                    {
                        comboBoxAudioChannel.Items.Add(possibleStream);
                        comboBoxAudioChannel.SelectedItem = possibleStream;
                        audioStreams.Add(possibleStream);
                    }
                }
            }

            // Resets to "No audio"; the second pass below reselects an audio stream only if the
            // model has one selected.
            comboBoxAudioChannel.SelectedIndex = 0;

            CheckableImage streamImage;

            // The second pass builds tiles in KnownStreams order. A stream without a sample
            // control is skipped, and a sample that is not a VideoSample gives a tile with no
            // image.
            foreach (IStream stream in model.KnownStreams)
            {
                if (streams.Keys.Contains(stream))
                {
                    StreamPresenter presenter = streams[stream];
                    sample = null;
                    try
                    {
                        ISampleControl control = landaTorView.GetSampleControl(stream);
                        if(control == null)
                        {
                            continue;
                        }
                        sample = control.GetSample();
                        VideoSample videoSample = sample as VideoSample;
                        streamImage = new CheckableImage();
                        streamImage.ShowImage(videoSample != null ? videoSample.Image : null, presenter.ToString());
                        if (model.SelectedStreams.Contains(stream))
                            streamImage.Checked = true;

                        streamImage.Tag = stream;
                        // The tile is checked before this subscription, and handleEvents is false
                        // anyway, so the initial state is not sent to the model.
                        streamImage.CheckedChanged += streamImage_CheckedChanged;
                        flowLayoutPanel.Controls.Add(streamImage);
                    }
                    catch (EndOfStreamAfterEndException)
                    {
                        sample = Sample.AfterEnd;
                    }
                    catch (EndOfStreamBeforeStartException)
                    {
                        sample = Sample.BeforeStart;
                    }
                }
                else if(stream.StreamType == StreamType.AUDIO && supportAudio && model.SelectedStreams.Contains(stream))
                {
                    comboBoxAudioChannel.SelectedItem = stream;
                }
            }

            handleEvents = true;
        }

        private void model_SelectedStreamsChanged(object sender, EventArgs<IStream[]> e)
        {
            // The flags are tested on the calling thread. Invoke then runs the handler again
            // synchronously on the UI thread, where they are tested once more.
            if (handleEvents && handleModelEvents)
            {
                if (InvokeRequired)
                {
                    Invoke(new EventHandler<EventArgs<IStream[]>>(model_SelectedStreamsChanged), new object[] { sender, e });
                    return;
                }

                if (handleSelectedStreamsChanged)
                    PopulateListBox();
            }
        }

        private void streamImage_CheckedChanged(object sender, EventArgs e)
        {
            // Playback speed is set to zero, and model events are suspended around the single
            // select or deselect.
            if (handleEvents)
            {
                handleSelectedStreamsChanged = false;
                model.PlaybackSpeed = 0;
                model.SuspendEvents();
                CheckableImage streamImage = sender as CheckableImage;
                if (streamImage.Checked)
                {
                    handleModelEvents = false;
                    model.SelectStream(streamImage.Tag as IStream);
                    handleModelEvents = true;
                }
                else
                {
                    handleModelEvents = false;
                    model.DeselectStream(streamImage.Tag as IStream);
                    handleModelEvents = true;
                }
                model.ResumeEvents();
                handleSelectedStreamsChanged = true;
            }
        }

        private void checkBoxShowNewCameras_CheckedChanged(object sender, EventArgs e)
        {
            // The box starts checked in the designer and is not read from the model, so the
            // model's DisplayMode changes only when the user toggles it.
            if (handleEvents)
            {
                if (checkBoxShowNewCameras.Checked)
                {
                    handleModelEvents = false;
                    model.DisplayMode = DisplayMode.SelectedStreamsAndNewStreams;
                    handleModelEvents = true;
                }
                else
                {
                    handleModelEvents = false;
                    model.DisplayMode = DisplayMode.SelectedStreams;
                    handleModelEvents = true;
                }
            }
        }

        /// <summary>
        /// Ticking each tile raises its CheckedChanged, so every video stream with a tile is
        /// selected one by one before the batch below runs.
        /// </summary>
        private void buttonSelectAll_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < flowLayoutPanel.Controls.Count; i++)
            {
                CheckableImage streamImage = flowLayoutPanel.Controls[i] as CheckableImage;
                if (streamImage != null)
                {
                    streamImage.Checked = true;
                }
            }
            // Only the first audio stream is chosen; through the combo handler, any other selected
            // audio streams are deselected, and so are those that SelectAllStreams selects again.
            if (audioStreams != null && audioStreams.Count > 0 && supportAudio)
            {
                comboBoxAudioChannel.SelectedItem = audioStreams[0];
            }
            // Suspending events makes the select-all and the trimming of extra audio streams one
            // batch.
            handleSelectedStreamsChanged = false;
            model.SuspendEvents();
            model.SelectAllStreams();
            foreach (IStream audioStream in audioStreams.Skip(1))
                model.DeselectStream(audioStream);
            model.ResumeEvents();
            handleSelectedStreamsChanged = true;
        }

        private void buttonSelectNone_Click(object sender, EventArgs e)
        {
            // Unticking each tile deselects its stream. Setting the combo box to index 0 deselects
            // every audio stream through its handler, before the batch DeselectAllStreams runs.
            for (int i = 0; i < flowLayoutPanel.Controls.Count; i++)
            {
                CheckableImage streamImage = flowLayoutPanel.Controls[i] as CheckableImage;
                if (streamImage != null)
                {
                    streamImage.Checked = false;
                }
            }
            comboBoxAudioChannel.SelectedIndex = 0;
            handleSelectedStreamsChanged = false;
            model.SuspendEvents();
            model.DeselectAllStreams();
            model.ResumeEvents();
            handleSelectedStreamsChanged = true;
        }

        /// <summary>
        /// Unsubscribing stops rebuilds after close and drops the model's reference to this form.
        /// ControlBox is false, so the title bar has no close button and this button closes the
        /// form.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            model.SelectedStreamsChanged -= model_SelectedStreamsChanged;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The panel is anchored on all sides, so it grows with the form while the buttons and
        /// checkbox stay on the bottom edge. The icon comes from the form's resource file.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CameraSelectionForm));
            buttonOK = new Button();
            checkBoxShowNewCameras = new CheckBox();
            buttonSelectAll = new Button();
            buttonSelectNone = new Button();
            comboBoxAudioChannel = new ComboBox();
            label1 = new Label();
            label2 = new Label();
            flowLayoutPanel = new FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            buttonOK.Location = new System.Drawing.Point(754, 470);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(75, 23);
            buttonOK.TabIndex = 0;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += buttonOK_Click;
            // 
            // checkBoxShowNewCameras
            // 
            checkBoxShowNewCameras.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            checkBoxShowNewCameras.AutoSize = true;
            checkBoxShowNewCameras.Checked = true;
            checkBoxShowNewCameras.CheckState = System.Windows.Forms.CheckState.Checked;
            checkBoxShowNewCameras.Location = new System.Drawing.Point(12, 474);
            checkBoxShowNewCameras.Name = "checkBoxShowNewCameras";
            checkBoxShowNewCameras.Size = new System.Drawing.Size(140, 17);
            checkBoxShowNewCameras.TabIndex = 2;
            checkBoxShowNewCameras.Text = "Also show new cameras";
            checkBoxShowNewCameras.UseVisualStyleBackColor = true;
            checkBoxShowNewCameras.CheckedChanged += checkBoxShowNewCameras_CheckedChanged;
            // 
            // buttonSelectAll
            // 
            buttonSelectAll.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left))));
            buttonSelectAll.Location = new System.Drawing.Point(222, 470);
            buttonSelectAll.Name = "buttonSelectAll";
            buttonSelectAll.Size = new System.Drawing.Size(75, 23);
            buttonSelectAll.TabIndex = 4;
            buttonSelectAll.Text = "Select All";
            buttonSelectAll.UseVisualStyleBackColor = true;
            buttonSelectAll.Click += buttonSelectAll_Click;
            // 
            // buttonSelectNone
            // 
            buttonSelectNone.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            buttonSelectNone.Location = new System.Drawing.Point(303, 470);
            buttonSelectNone.Name = "buttonSelectNone";
            buttonSelectNone.Size = new System.Drawing.Size(75, 23);
            buttonSelectNone.TabIndex = 5;
            buttonSelectNone.Text = "Clear All";
            buttonSelectNone.UseVisualStyleBackColor = true;
            buttonSelectNone.Click += buttonSelectNone_Click;
            // 
            // comboBoxAudioChannel
            // 
            comboBoxAudioChannel.FormattingEnabled = true;
            comboBoxAudioChannel.Location = new System.Drawing.Point(97, 6);
            comboBoxAudioChannel.Name = "comboBoxAudioChannel";
            comboBoxAudioChannel.Size = new System.Drawing.Size(319, 21);
            comboBoxAudioChannel.TabIndex = 6;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(12, 9);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(79, 13);
            label1.TabIndex = 7;
            label1.Text = "Audio Channel:";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(12, 41);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(84, 13);
            label2.TabIndex = 8;
            label2.Text = "Video Channels:";
            // 
            // flowLayoutPanel
            // 
            flowLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            flowLayoutPanel.BackColor = System.Drawing.Color.White;
            flowLayoutPanel.Location = new System.Drawing.Point(15, 57);
            flowLayoutPanel.Name = "flowLayoutPanel";
            flowLayoutPanel.Size = new System.Drawing.Size(814, 407);
            flowLayoutPanel.TabIndex = 9;
            // 
            // CameraSelectionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(841, 505);
            this.ControlBox = false;
            this.Controls.Add(flowLayoutPanel);
            this.Controls.Add(label2);
            this.Controls.Add(label1);
            this.Controls.Add(comboBoxAudioChannel);
            this.Controls.Add(buttonSelectNone);
            this.Controls.Add(buttonSelectAll);
            this.Controls.Add(checkBoxShowNewCameras);
            this.Controls.Add(buttonOK);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CameraSelectionForm";
            this.Text = "Select Cameras";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
