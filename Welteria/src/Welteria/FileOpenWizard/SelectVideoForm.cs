/*
 * Shows the video candidates found during a search, one row per group, and hands the chosen group
 * to the owning wizard. Each row's Tag holds a List<VideoCandidate> ordered by falling
 * LoadConfidence, and rows are placed by their first candidate's confidence, so fully confident
 * rows come first. Add places each incoming candidate: a perfect one evicts every overlapping
 * candidate, while a lesser one is dropped, merged into a row with the same first file, or given
 * its own row. OK is enabled only after Searching is cleared and exactly one row is selected.
 */
namespace Welteria.FileOpenWizard
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.IO;
	using System.Text;
	using System.Windows.Forms;

	/// <summary>
	/// Form used by the open video wizard to select a file candidate.
	/// </summary>
	internal class SelectVideoForm : Form
	{
		public SelectVideoForm(OpenVideoWizard parent, CachedFolder baseFolder)
		{
			InitializeComponent();
			this.parent = parent;
			this.baseFolder = baseFolder;
			dumpButton.Visible = false;
			// Must come after InitializeComponent and after baseFolder is stored, because the
			// setter touches the progress bar, the label and baseFolder.Path.
			Searching = true;
		}

		/// <summary>
		/// Set/reset the searching flag.
		/// </summary>
		public bool Searching
		{
			get { return searching; }
			set
			{
				searching = value;
				progressBar.Visible = searching;
				SetOKButtonEnable();
				if (searching)
				{
					topLabel.Text = "Searching for CCTV video files in " + baseFolder.Path;
				}
				else
				{
					topLabel.Text = "Select CCTV video to open";
				}
			}
		}

		/// <summary>
		/// Set the current progress.
		/// </summary>
		public int Progress
		{
			// InitializeComponent leaves the bar's range at the default 0 to 100, and ProgressBar
			// rejects a value outside its range with an exception.
			set { progressBar.Value = value; }
		}

		/// <summary>
		/// Have any files been found.
		/// </summary>
		public bool FilesFound
		{
			get { return fileListView.Items.Count > 0; }
		}

		/// <summary>
		/// Add a file to the form with its associated information. The user must
		/// click on the entry to select it.
		/// </summary>
		/// <param name="vc">File information</param>
		public void Add(VideoCandidate vc)
		{
			// The LoadConfidence setter clamps to 100, so this branch takes exactly the perfect
			// candidates.
			if (vc.LoadConfidence >= 100)
			{
				fileListView.BeginUpdate();

				// Remove existing matching entries

				for (int i = fileListView.Items.Count-1 ; i >= 0 ; i--)
				{
					ListViewItem lvi = fileListView.Items[i];
					List<VideoCandidate> candidates = lvi.Tag as List<VideoCandidate>;

					bool updated = false;
					// Walks backwards for the same reason; a row left empty is removed, and a row
					// that only shrank has its Video Type text rebuilt.
					for (int j = candidates.Count-1 ; j >= 0 ; j--)
					{
						VideoCandidate item = candidates[j];
						if (vc.Overlaps(item))
						{
							candidates.RemoveAt(j);
							updated = true;
						}
					}

					if (candidates.Count == 0)
					{
						fileListView.Items.RemoveAt(i);
					}
					else if (updated)
					{
						UpdateListViewItem(i);
					}
				}

				AddListViewItem(vc);

				fileListView.EndUpdate();
			}
			else
			{
				// Skip involves a perfect candidate

				int i = 0;
				// Perfect rows sort first, so this loop stops at the first row whose top
				// confidence is not 100; a lesser candidate overlapping a perfect row is
				// discarded.
				for ( ; i < fileListView.Items.Count ; ++i)
				{
					ListViewItem lvi = fileListView.Items[i];
					List<VideoCandidate> candidates = lvi.Tag as List<VideoCandidate>;

					if (candidates[0].LoadConfidence != 100)
					{
						break;
					}

					if (candidates[0].Overlaps(vc))
					{
						return;
					}
				}

				// Search for an existing entry for the file being opened

				for ( ; i < fileListView.Items.Count ; ++i)
				{
					ListViewItem lvi = fileListView.Items[i];
					List<VideoCandidate> candidates = lvi.Tag as List<VideoCandidate>;
					// Files are compared by reference, and i continues from the previous loop, so
					// only non-perfect rows are searched.
					if (candidates[0].Files[0] == vc.Files[0])
					{
						int j = 0;
						for ( ; j < candidates.Count ; ++j)
						{
							// Inserts before the first lower candidate, keeping the list
							// descending; an equal confidence goes after the existing entries.
							// Example: confidences 80 and 60 with an incoming 70 give 80, 70, 60.
							if (candidates[j].LoadConfidence < vc.LoadConfidence)
							{
								candidates.Insert(j, vc);
								break;
							}
						}
						if (j == candidates.Count)
							candidates.Add(vc);

						UpdateListViewItem(i);

						return;
					}
				}

				// Add to the list

				AddListViewItem(vc);
			}
		}

		/// <summary>
		/// Add a candidate entry to the list.
		/// </summary>
		/// <param name="vc">Candidate for opening</param>
		private void AddListViewItem(VideoCandidate vc)
		{
			ListViewItem lvi = new ListViewItem(vc.Files[0].FileName);
			List<VideoCandidate> candidates = new List<VideoCandidate>();
			candidates.Add(vc);
			lvi.Tag = candidates;
			lvi.SubItems.Add(vc.Files[0].Parent.Path);
			// This third column is SubItems[2], the one UpdateListViewItem rewrites.
			lvi.SubItems.Add(vc.Rule.Decoder.Name.ToString());

			// Insert at the right point

			int i = 0;
			for ( ; i < fileListView.Items.Count ; ++i)
			{
				ListViewItem row = fileListView.Items[i];
				List<VideoCandidate> rowCandidates = row.Tag as List<VideoCandidate>;
				// The new row goes before the first row with a lower top confidence, so ties land
				// after the existing rows; if none is lower, it is appended.
				if (rowCandidates[0].LoadConfidence < vc.LoadConfidence)
				{
					fileListView.Items.Insert(i, lvi);
					break;
				}
			}

			if (i == fileListView.Items.Count)
				fileListView.Items.Add(lvi);
		}

		/// <summary>
		/// Update a list entry with the video types.
		/// </summary>
		/// <param name="i">List view item</param>
		private void UpdateListViewItem(int i)
		{
			ListViewItem lvi = fileListView.Items[i];
			List<VideoCandidate> candidates = lvi.Tag as List<VideoCandidate>;
			StringBuilder sb = new StringBuilder();

			// Joins the decoder names in candidate order, for example "A, B" for two candidates.
			sb.Append(candidates[0].Rule.Decoder.Name.ToString());
			for (int j = 1 ; j < candidates.Count ; ++j)
			{
				sb.Append(", ");
				sb.Append(candidates[j].Rule.Decoder.Name.ToString());
			}

			lvi.SubItems[2].Text = sb.ToString();
		}

		private void SetOKButtonEnable()
		{
			okButton.Enabled = !searching && (selectedFile != null);
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// The same handler is wired to the list's DoubleClick, so the guard is needed even
			// when the OK button is disabled.
			if (!Searching && selectedFile != null)
			{
				this.Enabled = false;

				// Generate a load candidate

				LoadCandidate lc = new LoadCandidate(selectedFile[0].Files[0].Path);
				// The load candidate uses the top candidate's first file path and lists every
				// candidate's decoder, rule number and confidence in the row's order.
				for (int i = 0 ; i < selectedFile.Count ; ++i)
				{
					CCTVModel.DecoderInfo decoderInfo = selectedFile[i].Rule.Decoder;
					int decoderRuleNumber = selectedFile[i].Rule.DecoderRuleNumber;
					int loadConfidence = selectedFile[i].LoadConfidence;

					lc.Add(decoderInfo, decoderRuleNumber, loadConfidence);
				}

				// Run the candidate

				parent.VideoSelected(lc);

			}
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			// The form stays usable only when CancelOperation returns false.
			this.Enabled = !parent.CancelOperation();
		}

		private void fileListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			ListView.SelectedListViewItemCollection items = this.fileListView.SelectedItems;
			if (items.Count == 1)
			{
				selectedFile = items[0].Tag as List<VideoCandidate>;
			}
			else
			{
				selectedFile = null;
			}

			SetOKButtonEnable();
		}

		private void dumpButton_Click(object sender, EventArgs e)
		{
			if (DialogResult.OK == saveFileDialog.ShowDialog())
			{
				try
				{
					StreamWriter sw = new StreamWriter(saveFileDialog.FileName);

					for (int i = 0 ; i < fileListView.Items.Count ; ++i)
					{
						List<VideoCandidate> candidates = fileListView.Items[i].Tag as List<VideoCandidate>;

						// One CSV line per row: quoted file name and folder, then each decoder
						// with its confidence in parentheses, such as "Name(100)".
						sw.Write("\"{0}\"", candidates[0].Files[0].FileName);
						sw.Write(", \"{0}\"", candidates[0].Files[0].Parent.Path);

						for (int j = 0 ; j < candidates.Count ; ++j)
						{
							sw.Write(", \"{0}({1})\"", candidates[j].Rule.Decoder.Name.ToString(), candidates[j].LoadConfidence);
						}
						sw.WriteLine();
					}

					sw.Close();
				}
				catch (Exception)
				{
					// Any failure while creating or writing the file is reported rather than
					// thrown.
					UserMessage.Show(
						this.Owner,
						"ObjectFailed to create " + saveFileDialog.FileName,
						"WelteriaDebug");
				}
			}
		}

		private void changeLocationButton_Click(object sender, EventArgs e)
		{
			// The current operation is cancelled before the wizard is asked for a new location.
			this.Enabled = !parent.CancelOperation();
			parent.ChangeLocation();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.dumpButton = new System.Windows.Forms.Button();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.topLabel = new System.Windows.Forms.Label();
			this.fileListView = new System.Windows.Forms.ListView();
			this.fileColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.locationColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.videoTypeColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.changeLocationButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.okButton.Location = new System.Drawing.Point(639, 314);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 0;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.Location = new System.Drawing.Point(720, 314);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 1;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// dumpButton
			// 
			this.dumpButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.dumpButton.Location = new System.Drawing.Point(12, 314);
			this.dumpButton.Name = "dumpButton";
			this.dumpButton.Size = new System.Drawing.Size(75, 23);
			this.dumpButton.TabIndex = 2;
			this.dumpButton.Text = "Dump";
			this.dumpButton.UseVisualStyleBackColor = true;
			this.dumpButton.Click += new System.EventHandler(this.dumpButton_Click);
			// 
			// progressBar
			// 
			this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar.Location = new System.Drawing.Point(12, 314);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(431, 23);
			this.progressBar.TabIndex = 3;
			// 
			// topLabel
			// 
			this.topLabel.AutoSize = true;
			this.topLabel.Location = new System.Drawing.Point(12, 13);
			this.topLabel.Name = "topLabel";
			this.topLabel.Size = new System.Drawing.Size(131, 13);
			this.topLabel.TabIndex = 4;
			this.topLabel.Text = "Searching for CCTV Video";
			// 
			// fileListView
			// 
			this.fileListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.fileListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.fileColumnHeader,
            this.locationColumnHeader,
            this.videoTypeColumnHeader});
			this.fileListView.Location = new System.Drawing.Point(15, 29);
			this.fileListView.Name = "fileListView";
			this.fileListView.Size = new System.Drawing.Size(780, 279);
			this.fileListView.TabIndex = 5;
			this.fileListView.UseCompatibleStateImageBehavior = false;
			this.fileListView.View = System.Windows.Forms.View.Details;
			this.fileListView.SelectedIndexChanged += new System.EventHandler(this.fileListView_SelectedIndexChanged);
			this.fileListView.DoubleClick += new System.EventHandler(this.okButton_Click);
			// 
			// fileColumnHeader
			// 
			this.fileColumnHeader.Text = "File";
			this.fileColumnHeader.Width = 118;
			// 
			// locationColumnHeader
			// 
			this.locationColumnHeader.Text = "Location";
			this.locationColumnHeader.Width = 182;
			// 
			// videoTypeColumnHeader
			// 
			this.videoTypeColumnHeader.Text = "Video Type";
			this.videoTypeColumnHeader.Width = 424;
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.DefaultExt = "csv";
			this.saveFileDialog.FileName = "dump.csv";
			this.saveFileDialog.Filter = "CSV files|*.csv|All files|*.*";
			this.saveFileDialog.RestoreDirectory = true;
			// 
			// changeLocationButton
			// 
			this.changeLocationButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.changeLocationButton.Location = new System.Drawing.Point(449, 314);
			this.changeLocationButton.Name = "changeLocationButton";
			this.changeLocationButton.Size = new System.Drawing.Size(117, 23);
			this.changeLocationButton.TabIndex = 6;
			this.changeLocationButton.Text = "New Disk";
			this.changeLocationButton.UseVisualStyleBackColor = true;
			this.changeLocationButton.Click += new System.EventHandler(this.changeLocationButton_Click);
			// 
			// SelectVideoForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(807, 349);
			this.ControlBox = false;
			this.Controls.Add(this.changeLocationButton);
			this.Controls.Add(this.topLabel);
			this.Controls.Add(this.dumpButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.fileListView);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectVideoForm";
			this.Text = "Select CCTV Video";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private OpenVideoWizard parent;
		private CachedFolder baseFolder;
		private bool searching;
		/// <summary>
		/// The same list object as the selected row's Tag, so changes made by Add show through
		/// here; null unless exactly one row is selected.
		/// </summary>
		private List<VideoCandidate> selectedFile;
		private System.ComponentModel.IContainer components;
		private Button okButton;
		private Button cancelButton;
		private Button dumpButton;
		private ProgressBar progressBar;
		private Label topLabel;
		private ListView fileListView;
		private ColumnHeader fileColumnHeader;
		private ColumnHeader locationColumnHeader;
		private SaveFileDialog saveFileDialog;
		private ColumnHeader videoTypeColumnHeader;
		private Button changeLocationButton;
	}
}
