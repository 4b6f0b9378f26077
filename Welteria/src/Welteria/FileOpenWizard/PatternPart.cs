namespace Welteria.FileOpenWizard
{
	using System;
	using System.Collections.Generic;
	using System.Text;

	//
	// Pattern part class
	//

	// We have one concrete class for fixed pattern parts and one abstract class
	// for variable pattern parts. The specific types for each are provided by
	// derived classes. There is no abstract base/fixed class pair.
	//
	// Conceptually each pattern part offers two methods; one to check that the
	// beginning of some string matches its pattern and one to resolve the
	// pattern part using a list of other pattern part values.
	//
	// To match against a pattern part the match function is provided with a
	// string and the start and length of the relevant portion to be checked.
	// The return value is -1 to indicate no match or >= 0 to indicate the
	// number of characters matched.
	//
	// To resolve we return for a fixed pattern part its constant value and for
	// a variable part we return the associated value from the provided list.
	//
	// There are four types of variable pattern parts which all derive from an
	// abstract class with this class providing the name, minimum length and
	// maximum length. The max length attribute has been added since it is used
	// by the open wizard without my input; its use there does not really seem
	// right.
	//
	// The derived types are General, Decimal, Alphabetic and NonDecimal which 
	// indicate that the value is one or more characters, is one or more digits
	// only, is one or more letters only and one or more characters but cannot
	// contain digits. Decimal patterns are exclusive - other types of patterns
	// that match the same text are likely to cause odd behaviour.
	//

	// Abstract class providing matching and resolving

	internal abstract class PatternPart
	{
		// Call to determine how much of the pattern matches. Return -1 to
		// indicate no match or the number of characters array that match with
		// at least the minimum amount of characters for the part.

		public abstract int Match(string source, int startIndex, int length);

		// Call to get the fixed value or pattern name. If the pattern name
		// is "" then the fixed value is always returned; if the value has
		// yet to be determined the names is not associated with a value.

		public string Resolve(PatternPartValueList context)
		{
			// Fixed values are always accessible

			FixedPatternPart fixedPatternPart = this as FixedPatternPart;
			// Fixed parts resolve to their lower-cased text without consulting the context, so a
			// null context still yields a value for them.
			if (fixedPatternPart != null)
			{
				return fixedPatternPart.Text;
			}

			// Return null when unknown

			if (context == null)
			{
				return null;
			}

			// Returns null when the name has no value in the list yet, which callers treat the
			// same as an unknown name.
			return context[Name];
		}

		// Name of the full pattern part; "" for fixed values. MinSize and
		// MaxSize can return 0 when not specified. Exclusive is true when the
		// part is surrounded by <>.

		public abstract string Name { get; }
		public abstract int MinSize { get; }
		public abstract int MaxSize { get; }
		public abstract bool Exclusive { get; }

		// Protected constructor prevents they being instance of this class

		protected PatternPart()
		{
		}

		//
		// Debug stuff
		//

		public override string ToString()
		{
			// Debug form of a variable part is <name:type min,max>, e.g. <cam:d2,3>; 'u' marks a
			// type outside the four known ones.
			if (this is FixedPatternPart)
			{
				return (this as FixedPatternPart).Text;
			}

			StringBuilder result = new StringBuilder();
			result.Append('<');
			result.Append(this.Name);
			result.Append(':');
			if (this is GeneralPatternPart)
			{
				result.Append('c');
			}
			else if (this is DecimalPatternPart)
			{
				result.Append('d');
			}
			else if (this is AlphabeticPatternPart)
			{
				result.Append('a');
			}
			else if (this is NotDecimalPatternPart)
			{
				result.Append('n');
			}
			else
			{
				result.Append('u');
			}
			result.AppendFormat("{0},{1}>", MinSize, MaxSize);

			return result.ToString();
		}

		//
		// Static creation methods
		//

		// Support type codes

		protected enum PatternPartType
		{
			Unknown,
			General,
			Decimal,
			Alphabetic,
			NotDecimal
		}

		// Builds a pattern part from a range of a string; if the string contains
		// < or > then we assume that it is a variable part otherwise one part
		// is returned per character in the string. return null on error.

		public static PatternPart Make(string source, int startIndex, int length, List<PatternPart>parts)
		{
			// Everything past this guard indexes source[startIndex], so a zero length is refused
			// too.
			if (source == null || startIndex < 0 || length < 1 ||
				startIndex + length > source.Length)
			{
				return null;
			}

			// We start in the fixed text state, unless we find a <

			if (source[startIndex] != '<')
			{
				// State 0 - name is null

				for (int i = 0 ; i < length ; i++)
				{
					// Fixed text may not contain the pattern syntax characters; any of them means
					// the range is malformed rather than literal.
					switch (source[startIndex+i])
					{
						case ':':
						case '<':
						case '>':
							return null;
					}
				}

				// The whole range becomes one fixed part; the constructor lower-cases it, so fixed
				// matching is case-insensitive.
				return new FixedPatternPart(source.Substring(startIndex, length));
			}
			else
			{
				// Initially assume the default type 

				PatternPartType type = PatternPartType.General;
				int minimum = 0;
				int maximum = 0;
				string name = null;
				// Parts with no explicit + or - are exclusive, meaning their value must agree
				// across lists in IsCompatibleWith.
				bool exclusive = true;

				// default no min/max specified

				// State 1 - name is known

				// Check for the < and > characters

				if (source[startIndex] != '<' || source[startIndex+length-1] != '>')
				{
					return null;
				}

				// If a : is found then we have a type, otherwise we do not.
				// Strip of the < and > and check what remains.

				int colon = source.IndexOf(':', startIndex+1, length-2);
				// A bare <name> has no type or sizes; Unknown lets it reuse an earlier definition
				// of the same name without having to repeat them.
				if (colon == -1)
				{
					name = source.Substring(startIndex+1, length-2).Trim();
					type = PatternPartType.Unknown;
					minimum = 0;
					maximum = 0;
				}
				else
				{
					// Check what we have before the :

					name = ParseName(source, startIndex+1, colon-startIndex-1);
					if (name == null)
					{
						return null;
					}

					// Remove the < and > and the name and colon

					int afterColon = colon+1;
					// Walks past spaces after the colon; the closing > is not whitespace, so this
					// stops inside the brackets.
					while (Char.IsWhiteSpace(source, afterColon))
					{
						++afterColon;
					}

					int trimmedEnd = startIndex+length-1;
					// Nothing but spaces after the colon means no type letter, which is an error.
					if (afterColon == trimmedEnd)
					{
						return null;
					}

					// Moves trimmedEnd back over spaces before the >, so the size text below ends
					// at the last non-space character.
					while (Char.IsWhiteSpace(source, trimmedEnd-1))
					{
						--trimmedEnd;
					}

					// Look for + or - which means the name is exclusive or 
					// not; otherwise we just carry on

					switch (source[afterColon])
					{
						case '+':
							exclusive = false;
							afterColon++;
							break;
						case '-':
							exclusive = true;
							afterColon++;
							break;
						default:
							exclusive = true;
							break;
					}

					// State 2 - next is the specifier

					switch(source[afterColon])
					{
						case 'a':
							type = PatternPartType.Alphabetic;
							break;
						case 'd':
							type = PatternPartType.Decimal;
							break;
						case 'c':
							type = PatternPartType.General;
							break;
						case 'n':
							type = PatternPartType.NotDecimal;
							break;
						default:
							return null;
					}
					++afterColon;

					// that's all if there is nothing else

					int subLength = trimmedEnd - afterColon;
					if (subLength == 0)
					{
						minimum = 0;
						maximum = 0;
					}
					else
					{
						// State 3 - Min and max

						// If a comma is found then we have a min and max otherwise we only have a min.

						int comma = source.IndexOf(',', afterColon, subLength);
						if (comma < 0)
						{
							if (!ParseNumber(source, afterColon, trimmedEnd - afterColon, out minimum))
							{
								return null;
							}
							// A single number sets both bounds, so "d3" means exactly three
							// characters.
							maximum = minimum;
						}
						else
						{
							if (!ParseNumber(source, afterColon, comma - afterColon, out minimum))
							{
								return null;
							}
							if (!ParseNumber(source, comma + 1, trimmedEnd - comma - 1, out maximum))
							{
								return null;
							}

							// Check for max < min

							if (maximum > 0 && minimum > maximum)
							{
								return null;
							}
						}
					}
				}

				// Now we have a known name and type 

				// Find that name

				int index = -1;
				// Parts with the same name share one object across the pattern, which is what lets
				// one value be bound to every occurrence.
				for (int i = 0 ; i < parts.Count ; i++)
				{
					if (parts[i].Name == name)
					{
						index = i;
						break;
					}
				}

				// Create or return an existing one

				PatternPart result = null;
				if (index == -1)
				{
					switch (type)
					{
						case PatternPartType.Unknown:
						case PatternPartType.General:
							// An untyped first occurrence becomes a General part with no size
							// bounds.
							result = new GeneralPatternPart(name, minimum, maximum, exclusive);
							break;
						case PatternPartType.Decimal:
							result = new DecimalPatternPart(name, minimum, maximum, exclusive);
							break;
						case PatternPartType.Alphabetic:
							result = new AlphabeticPatternPart(name, minimum, maximum, exclusive);
							break;
						case PatternPartType.NotDecimal:
							result = new NotDecimalPatternPart(name, minimum, maximum, exclusive);
							break;
					}
					parts.Add(result);
				}
				else
				{
					result = parts[index];
					// A repeat with a type must give the same sizes and type as the first
					// definition; an untyped repeat accepts whatever exists.
					if (type != PatternPartType.Unknown)
					{
						if (minimum != result.MinSize || maximum != result.MaxSize)
						{
							return null;
						}

						if (type == PatternPartType.General &&
							!(result is GeneralPatternPart))
						{
							return null;
						}
						else if (type == PatternPartType.Decimal &&
							!(result is DecimalPatternPart))
						{
							return null;
						}
						else if (type == PatternPartType.Alphabetic &&
							!(result is AlphabeticPatternPart))
						{
							return null;
						}
						else if (type == PatternPartType.NotDecimal &&
							!(result is NotDecimalPatternPart))
						{
							return null;
						}
					}
				}

				return result;
			}
		}

		private static void Trim(string source, ref int startIndex, ref int length)
		{
			while (length > 0 && Char.IsWhiteSpace(source, startIndex))
			{
				startIndex++;
				length--;
			}

			while (length > 0 && Char.IsWhiteSpace(source, startIndex+length-1))
			{
				length--;
			}
		}

		private static bool ParseNumber(string source, int startIndex, int length, out int result)
		{
			// Spaces around the number are allowed; negative values are rejected so 0 keeps its
			// meaning of "not specified".
			Trim(source, ref startIndex, ref length);

			if (!Int32.TryParse(source.Substring(startIndex, length), out result))
			{
				return false;
			}

			return result >= 0;
		}

		private static string ParseName(string source, int startIndex, int length)
		{
			Trim(source, ref startIndex, ref length);

			if (length == 0)
			{
				return null;
			}

			// Names must start with a letter and hold only letters or digits.
			if (!Char.IsLetter(source, startIndex))
			{
				return null;
			}

			for (int i = 0 ; i < length ; i++)
			{
				if (!Char.IsLetterOrDigit(source, startIndex + i))
				{
					return null;
				}
			}

			return source.Substring(startIndex, length);
		}
	}

	//
	// Now the derived types
	//

	// Fixed pattern part

	internal class FixedPatternPart : PatternPart
	{
		private string text;

		// Constructor - access is via Matcher class only

		internal FixedPatternPart(string text)
		{
			// Stored lower-cased; Match lower-cases each source character before comparing, giving
			// case-insensitive matching.
			this.text = text.ToLowerInvariant();
		}

		// Read-only access to the value

		public string Text
		{
			get { return text; }
		}

		// Properties set the zero and indicate not exclusive

		public override string Name
		{
			get { return String.Empty; }
		}

		public override int MinSize
		{
			get { return text == null ? 0 : text.Length; }
		}

		public override int MaxSize
		{
			get { return text == null ? 0 : text.Length; }
		}

		public override bool Exclusive
		{
			get { return true; }
		}

		// Call to determine how much of the pattern matches

		public override int Match(string source, int startIndex, int length)
		{
			// Too little text left to hold the whole literal is a failed match, not a partial one.
			if (length < text.Length)
			{
				return -1;
			}

			for (int i = 0 ; i < text.Length ; i++)
			{
				if (Char.ToLowerInvariant(source[startIndex+i]) != text[i])
				{
					return -1;
				}
			}

			return text.Length;
		}
	}

	// Pattern part

	internal abstract class VariablePatternPart : PatternPart
	{
		// Constructor - access via Matcher class only

		protected VariablePatternPart(string name, int minSize, int maxSize, bool exclusive)
		{
			this.name = name;
			this.minSize = minSize;
			this.maxSize = maxSize;
			this.exclusive = exclusive;
		}

		// Access to values

		public override string Name
		{
			get { return name; }
		}

		public override int MinSize
		{
			get { return minSize; }
		}

		public override int MaxSize
		{
			get { return maxSize; }
		}

		public override bool Exclusive
		{
			get { return exclusive; }
		}

		// Values

		protected string name;
		protected int minSize;
		protected int maxSize;
		protected bool exclusive;
	}

	// Specific types

	internal class GeneralPatternPart : VariablePatternPart
	{
		// Constructor
		internal GeneralPatternPart(string name, int minSize, int maxSize, bool exclusive)
			:base(name, minSize, maxSize, exclusive)
		{
		}

		// Match function returns number of matched characters

		public override int Match(string source, int startIndex, int length)
		{
			// General parts are greedy: they take all remaining text up to maxSize, e.g. length 10
			// and maxSize 4 gives 4.
			if (length < this.minSize)
			{
				return -1;
			}

			if (maxSize == 0 || length < maxSize)
			{
				return length;
			}

			return maxSize;
		}
	}

	internal class DecimalPatternPart : VariablePatternPart
	{
		// Constructor
		internal DecimalPatternPart(string name, int minSize, int maxSize, bool exclusive)
			:base(name, minSize, maxSize, exclusive)
		{
		}

		// Match function returns number of matched characters

		public override int Match(string source, int startIndex, int length)
		{
			if (length < this.minSize)
			{
				return -1;
			}

			// The upper bound is the smaller of maxSize and the remaining length, with 0 meaning
			// no limit.
			int actualMaxSize = this.maxSize;
			if (actualMaxSize == 0 || length < actualMaxSize)
			{
				actualMaxSize = length;
			}

			// The first minSize characters must all be digits or the match fails outright.
			for (int i = 0 ; i < this.minSize ; ++i)
			{
				if (!Char.IsDigit(source, startIndex + i))
				{
					return -1;
				}
			}

			// Past the minimum, the first non-digit ends the match and its offset is the matched
			// count.
			for (int i = this.minSize ; i < actualMaxSize ; ++i)
			{
				if (!Char.IsDigit(source, startIndex + i))
				{
					return i;
				}
			}

			return actualMaxSize;
		}
	}

	internal class AlphabeticPatternPart : VariablePatternPart
	{
		// Constructor 
		internal AlphabeticPatternPart(string name, int minSize, int maxSize, bool exclusive)
			:base(name, minSize, maxSize, exclusive)
		{
		}

		// Match function returns number of matched characters

		public override int Match(string source, int startIndex, int length)
		{
			if (length < this.minSize)
			{
				return -1;
			}

			int actualMaxSize = this.maxSize;
			if (actualMaxSize == 0 || length < actualMaxSize)
			{
				actualMaxSize = length;
			}

			// Same scheme as the decimal part, testing for letters instead of digits.
			for (int i = 0 ; i < this.minSize ; ++i)
			{
				if (!Char.IsLetter(source, startIndex + i))
				{
					return -1;
				}
			}

			for (int i = this.minSize ; i < actualMaxSize ; ++i)
			{
				if (!Char.IsLetter(source, startIndex + i))
				{
					return i;
				}
			}

			return actualMaxSize;
		}
	}

	internal class NotDecimalPatternPart : VariablePatternPart
	{
		// Constructor
		internal NotDecimalPatternPart(string name, int minSize, int maxSize, bool exclusive)
			:base(name, minSize, maxSize, exclusive)
		{
		}

		// Match function returns number of matched characters

		public override int Match(string source, int startIndex, int length)
		{
			if (length < this.minSize)
			{
				return -1;
			}

			int actualMaxSize = this.maxSize;
			if (actualMaxSize == 0 || length < actualMaxSize)
			{
				actualMaxSize = length;
			}

			// Same scheme again, except any digit fails inside the minimum and ends the match
			// beyond it.
			for (int i = 0 ; i < this.minSize ; ++i)
			{
				if (Char.IsDigit(source, startIndex + i))
				{
					return -1;
				}
			}

			for (int i = this.minSize ; i < actualMaxSize ; ++i)
			{
				if (Char.IsDigit(source, startIndex + i))
				{
					return i;
				}
			}

			return actualMaxSize;
		}
	}
}
