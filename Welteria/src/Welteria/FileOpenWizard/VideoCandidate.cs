namespace Welteria.FileOpenWizard
{
    using System;
	using CCTVModel;
    
	/// <summary>
	/// Holds a list of file candidates for opening. The first element is the
	/// open file. We store the folder to maintain the relationship between
	/// the files and the folder. We include the minimal common folder for
	/// comparison purposes.
	/// </summary>
	internal class VideoCandidate
	{
		internal VideoCandidate(VideoSearchRule rule, CachedFolder baseFolder, CachedFile[] files)
		{
			this.rule = rule;
			this.baseFolder = baseFolder;
			this.files = files;
			// New candidates start at 50 confidence; the setter keeps any later value within 0 to
			// 100.
			loadConfidence = 50;

			if (files.Length == 0)
			{
				minimalCommonFolder = null;
				return;
			}

			// Narrows to the deepest folder holding every file; with no files it stays null.
			minimalCommonFolder = files[0].Parent;

			for (int i = 1 ; i < files.Length ; ++i)
			{
				minimalCommonFolder = minimalCommonFolder.MinimalCommonFolder(files[i].Parent);
			}
		}

		public VideoSearchRule Rule
		{
			get { return rule; }
		}

		public CachedFolder BaseFolder
		{
			get { return baseFolder; }
		}

		public CachedFile[] Files
		{
			get { return files; }
		}

		public CachedFolder MinimalCommonFolder
		{
			get { return minimalCommonFolder; }
		}

		public int LoadConfidence
		{
			get { return this.loadConfidence; }
			set { loadConfidence = Math.Min(100, Math.Max(0, value)); }
		}

		public bool Overlaps(VideoCandidate vc)
		{
			// return false on a null pointer

			if (vc == null)
			{
				return false;
			}

			// No overlap if the minimal common path does not overlap

			if (this.MinimalCommonFolder != null && !this.MinimalCommonFolder.SharesPath(vc.MinimalCommonFolder))
			{
				return false;
			}

			// Search for a common file (by reference)

			for (int i = 0 ; i < this.files.Length ; ++i)
			{
				CachedFile myFile = this.files[i];

				for (int j = 0 ; j < vc.Files.Length ; ++j)
				{
					CachedFile theirFile = vc.Files[j];

					// Files are compared by reference, so two separate objects for the same path
					// do not count as an overlap.
					if (myFile == theirFile)
					{
						return true;
					}
				}
			}

			// No overlaps

			return false;
		}

		private VideoSearchRule rule;
		private CachedFolder baseFolder;
		private CachedFile[] files;
		private CachedFolder minimalCommonFolder;
		private int loadConfidence;
	}
}
