namespace Welteria.FileOpenWizard
{
	//
	// Class to hold a value list and a file
	//

	// Class hold a link list

	//
	// New for xml based support
	//

	internal class PatternPartValueListWithFile
	{
		private PatternPartValueList list;
		/// <summary>
		/// Links entries into a chain running backwards; set after construction by whoever builds
		/// the chain.
		/// </summary>
		private PatternPartValueListWithFile previous;
		private CachedFile file;

		public PatternPartValueList List
		{
			get { return list; }
		}

		public PatternPartValueListWithFile Previous
		{
			get { return previous; }
			set { previous = value; }
		}

		public CachedFile File
		{
			get { return file; }
		}


		/// <summary>
		/// Pairs one match result with the file it came from; previous starts unlinked.
		/// </summary>
		public PatternPartValueListWithFile(PatternPartValueList list, CachedFile file)
		{
			this.list = list;
			this.file = file;
			this.previous = null;
		}
	}
}
