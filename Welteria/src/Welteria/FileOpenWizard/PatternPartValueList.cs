namespace Welteria.FileOpenWizard
{
	//
	// Pattern part values class
	//
	// This class implements a singly link list of name/valuxe pairs where one
	// name matched one Pattern part and one of its values. The head of the
	// list is returned by Resolver.Resolve when a successful match was 
	// made.
	//

	// Name value link list

	internal class PatternPartValueList
    {
		/// <summary>
		/// Nodes are never changed after construction, so lists built by Add share their tails and
		/// older heads stay valid.
		/// </summary>
		private PatternPartValueList(PatternPart patternPart, string value, PatternPartValueList next)
        {
            this.patternPart = patternPart;
            this.value = value;
            this.next = next;
        }

		// Produce a new list from an old. If the new value is successfully
		// added then a reference to the new head is returned, otherwise null is
		// returned indicating a clash in the value of a name.

		public static PatternPartValueList Add(PatternPartValueList associations,
			PatternPart patternPart, string value)
		{
			if (associations != null)
			{
				// A name already bound keeps its first value; a different value for it makes the
				// whole match fail.
				string existingValue = associations[patternPart.Name];
				if (existingValue != null)
				{
					if (value != existingValue)
					{
						return null;
					}

					// Additions not made when already added and not different

					return associations;
				}
			}

			// New bindings are pushed on the front, so the list is ordered newest first.
			return new PatternPartValueList(patternPart, value, associations);
		}

		// Resolve name to value
		
		public string this[string patternPartName]
		{
			get 
			{
				// Fixed parts have an empty name and are never looked up, so an empty name always
				// gives null.
				if (patternPartName != "")
				{
					for (PatternPartValueList scan = this ; scan != null ; scan = scan.next)
                    {
						if (scan.patternPart.Name == patternPartName)
                        {
							return scan.value;
						}
					}
				}

				return null;
			}
		}

		// Checks that two lists are compatible. They are if they do not contain 
		// any pattern part names where only the fixed pattern parts are equal. 

		public bool IsCompatibleWith(PatternPartValueList other)
		{
			PatternPartValueList listA = this;
			PatternPartValueList listB = other;

			// Walks both lists in step by position, so they are compared only as far as the
			// shorter one goes; names must line up at each position.
			while (listA != null && listB != null)
			{
				if (listA.patternPart.Name != listB.patternPart.Name)
				{
					return false;
				}

				// Non-exclusive (+) parts may differ in value between compatible lists; exclusive
				// ones must be equal.
				if (listA.patternPart.Exclusive && (listA.value != listB.value))
				{
					return false;
				}

				listA = listA.next;
				listB = listB.next;
			}

			return true;
		}



		public override string ToString()
		{
			return patternPart.Name + " " + value;
		}

		private PatternPart patternPart;
		private string value;
		private PatternPartValueList next;
    }
}
