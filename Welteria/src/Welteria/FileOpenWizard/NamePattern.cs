using System;
using System.Collections.Generic;
using System.Text;

namespace Welteria.FileOpenWizard
{
    /// <summary>
    /// Pattern to search backups files with - equal to all parts plus any extension.
    /// </summary>
    internal class NamePattern
    {
        private PatternPart[] patternPart;

        private NamePattern(PatternPart[] patternPart)
        {
            this.patternPart = patternPart;
        }

        /// <summary>
        /// Constructing a true filename out of the name pattern.
        /// </summary>
        /// <param name="context">The PatternPartValueList to provide context (values).</param>
        /// <returns>A string, or null, if it could not be resolved.</returns>
        public string Resolve(PatternPartValueList context)
        {
            if (patternPart == null || patternPart.Length == 0)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();
            // we need a string for every one, if we have no value...
            for (int i = 0; i < patternPart.Length; i++)
            {
                string resolved = patternPart[i].Resolve(context);
                if (resolved == null)
                {
                    return null;
                }

                sb.Append(resolved);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reeat while findings <...> we insert a FixedPatternPart for
        /// everything that is not <...>, and a PatternPart for that
        /// (query on keyword). Or we get errors if the the <..> has
        /// an unknown content.
        /// </summary>
        public static NamePattern Make(string source, int startIndex, int length, List<PatternPart> parts)
        {
            List<PatternPart> list = new List<PatternPart>();
            int textStart = -1;
            int fixedStart = startIndex;
            // The span is scanned as alternating fixed text and one "<...>" part. For "rec<n>.avi"
            // it yields "rec", "<n>" and ".avi".
            for (int i = startIndex; i < startIndex + length; i++)
            {
                if (textStart == -1)
                {
                    if (source[i] == '>') // ERROR
                    {
                        return null;
                    }
                    if (source[i] == '<')
                    {
                        textStart = i;
                        if (textStart > fixedStart)
                        {
                            PatternPart pp = PatternPart.Make(source, fixedStart, textStart - fixedStart, parts);
                            if (pp == null)
                            {
                                return null;
                            }
                            list.Add(pp);
                        }
                        // Setting this to -1 marks that the fixed run was consumed while inside
                        // brackets.
                        fixedStart = -1;
                    }
                }
                else
                {
                    if (source[i] == '<') // ERROR
                    {
                        return null;
                    }
                    if (source[i] == '>')
                    {
                        fixedStart = i + 1;
                        PatternPart text = PatternPart.Make(source, textStart, fixedStart - textStart, parts);
                        if (text == null)
                        {
                            return null;
                        }
                        list.Add(text);
                        textStart = -1;
                    }
                }
            }

            if (textStart != -1)
            {
                return null; // ERROR
            }

            // Trailing fixed text after the last '>' or in a pattern with no brackets becomes the
            // final part. An empty length makes an empty pattern, which Resolve reports as null.
            if (fixedStart != startIndex + length)
            {
                PatternPart pp = PatternPart.Make(source, fixedStart, startIndex + length - fixedStart, parts);
                if (pp == null)
                {
                    return null;
                }
                list.Add(pp);
            }

            return new NamePattern(list.ToArray());
        }

        /// <summary>
        /// This match uses the same algorithm as if editing the name in a text field:
        /// 1:
        /// It stats with the first part, and tries to find as much as it can, it it has 
        /// a value, and if not, it's min/max size is guessed to either be forced, or it
        /// has to be just one file.
        /// On failure any change to the list is reset.
        /// 2:
        /// it continues until the last part is covered, but as above
        /// 3:
        /// it traverses backwards from the end if a part is not determined.
        /// 5:
        /// it walks forward, and those parts without value is allocated, greedily. While
        /// parsing the last ones may be correct, it is likely that enough could not be
        /// matched, leaving the problem of walking to the first missed part, to gather
        /// additional info.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="startIndex"></param>
        /// <param name="length"></param>
        /// <param name="precedingContext"></param>
        /// <returns></returns>
        public PatternPartValueList Match(string source, int startIndex, int length, PatternPartValueList precedingContext)
        {
            // we may change the context, but make a new list if we need to do so.
            // we store the changes in the final 'context' list, but for efficiency
            // only clone 'precedingContext' first time this list is changed.
            PatternPartValueList context = precedingContext;

            // an empty pattern matches no name, as it resolves to none.
            if (patternPart.Length == 0)
            {
                return null;
            }

            // parts that have a value at the end.
            bool[] valueAtEnd = new bool[patternPart.Length];

            // the index where this part start in source.
            int[] matchStart = new int[patternPart.Length + 1];
            
            // length of the match in index
            int[] matchLength = new int[patternPart.Length];

            // where comparision members start.
            matchStart[0] = startIndex;
            // Only part 0 has a known start; the others start at -1, meaning not yet placed. The
            // extra final slot always holds the end of the span.
            matchLength[0] = -1;

            // part 2: forward it on every one.
            for (int i = 1; i < patternPart.Length; i++)
            {
                valueAtEnd[i] = false;
                matchStart[i] = -1;
                matchLength[i] = -1;
            }

            // Because of this end slot, part i ends where matchStart[i + 1] begins, and the final
            // check compares against it.
            matchStart[patternPart.Length] = startIndex + length;

            // part 1
            for (int i = 0; i < patternPart.Length; i++)
            {
                PatternPart pp = patternPart[i];

                if (matchStart[i] != -1) // must have started.
                {
                    // A value already in the context pins the part, including fixed parts, whose
                    // value always matches, so it is checked by compare, not by parsing.
                    string value = context == null ? null : context[pp.Name];
                    if (value != null)
                    {
                        // see if the value matches: (allways match fixedpatterns).
                        if (startIndex + length - matchStart[i] < value.Length)
                        {
                            // The value would run past the end of the span.
                            return null; // too short.
                        }
                        for (int j = 0; j < value.Length; j++)
                        {
                            char c = source[matchStart[i] + j];
                            char d = value[j];
                            if (char.ToLowerInvariant(c) != char.ToLowerInvariant(d))
                            {
                                return null;
                            }
                        }
                        valueAtEnd[i] = true;
                        matchLength[i] = value.Length;
                        matchStart[i + 1] = matchStart[i] + matchLength[i];
                    }
                    else
                    {
                        // maxsize == 0 is for fixed (and size too but overlooked)
                        if (pp.MaxSize == 0 || pp.MinSize != pp.MaxSize)
                        {
                            // cannot guess on - we must wait for someone else to trigger this one.
                            break;
                        }

                        // set length to the only possible one.
                        if (source.Length - matchStart[i] < pp.MinSize)
                        {
                            return null;
                        }

                        // run the guess one last time - it requires integers for all parse anyway.
                        int guessMatchLength = pp.Match(source, matchStart[i], pp.MinSize);
                        if (guessMatchLength < 0 || guessMatchLength != pp.MinSize)
                        {
                            return null;
                        }

                        // entry in context
                        // 'context' is 'precedingContext' or a clone of it, that we can edit in
                        context = PatternPartValueList.Add(context, pp, source.Substring(matchStart[i], pp.MinSize));
                        // could not update 'context'
                        if (context == null)
                        {
                            return null;
                        }

                        valueAtEnd[i] = true;
                        matchLength[i] = pp.MinSize;
                        matchStart[i + 1] = matchStart[i] + matchLength[i];
                    }
                }
            }

            // match is at lest first.
            matchStart[patternPart.Length] = startIndex + length;

            // part 3
            for (int i = patternPart.Length - 1; i > 0; i--)
            {
                // This walks backward from the end and stops at the first part already placed by
                // the forward pass. Part 0 is never handled here.
                if (valueAtEnd[i])
                {
                    break;
                }

                PatternPart pp = patternPart[i];

                string value = context == null ? null : context[pp.Name];
                if (value != null)
                {
                    // see if the value matches: (allways match fixedpatterns).
                    if (matchStart[i + 1] - startIndex < value.Length)
                    {
                        return null; // too short.
                    }
                    for (int j = 0; j < value.Length; j++)
                    {
                        // The value is aligned so that it ends where the next part starts.
                        char c = source[matchStart[i + 1] - value.Length + j];
                        char d = value[j];
                        if (char.ToLowerInvariant(c) != char.ToLowerInvariant(d))
                        {
                            return null;
                        }
                    }
                    valueAtEnd[i] = true;
                    matchLength[i] = value.Length;
                    matchStart[i] = matchStart[i + 1] - matchLength[i];
                }
                else
                {
                    // maxsize == 0 is for fixed (and size too but overlooked)
                    if (pp.MaxSize == 0 || pp.MinSize != pp.MaxSize)
                    {
                        // cannot guess on this one - the gap below starts here.
                        break;
                    }

                    // set length to the only possible one.
                    int newStart = matchStart[i + 1] - pp.MinSize;
                    if (newStart < 0)
                    {
                        return null;
                    }

                    // run the guess one last time - it requires integers for all parse anyway.
                    int guessMatchLength = pp.Match(source, newStart, pp.MinSize);
                    if (guessMatchLength < 0 || guessMatchLength != pp.MinSize)
                    {
                        return null;
                    }

                    // entry in context
                    // 'context' is 'precedingContext' or a clone of it, that we can edit in
                    context = PatternPartValueList.Add(context, pp, source.Substring(newStart, pp.MinSize));
                    // could not update 'context'
                    if (context == null)
                    {
                        return null;
                    }

                    valueAtEnd[i] = true;
                    matchLength[i] = pp.MinSize;
                    matchStart[i] = newStart;
                }
            }

            // first part may have knowledge to say about firstPart..lastPart.
            int firstPart = 0;
            // After both passes, the parts still unplaced form one gap between firstPart and
            // lastPart. It is filled by letting each part take what it can, up to the gap's end.
            while (firstPart < patternPart.Length && valueAtEnd[firstPart])
            {
                firstPart++;
            }
            if (firstPart < patternPart.Length)
            {
                int lastPart = patternPart.Length;
                while (lastPart > firstPart && valueAtEnd[lastPart - 1])
                {
                    lastPart--;
                }

                // best guess is that the missing guess is from start to end.
                // we could assume that the filename after the marker is as large as all guesses, but say its always one page or 25K - whichever is smallest.
                int start = matchStart[lastPart];
                for (int part = firstPart; part < lastPart; part++)
                {
                    int currentStart = matchStart[part];
                    PatternPart current = patternPart[part];

                    int currentPatternlength = start - currentStart;
                    int currentMatch = current.Match(source, currentStart, currentPatternlength);
                    // A part may take less than the rest of the gap. The next part then starts
                    // there, and must agree with any start already fixed.
                    if (currentMatch < 0 || currentMatch > currentPatternlength)
                    {
                        return null;
                    }

                    // entry in context
                    // 'context' is 'precedingContext' or a clone of it, that we can edit in
                    context = PatternPartValueList.Add(context, current, source.Substring(currentStart, currentMatch));
                    // could not update 'context'
                    if (context == null)
                    {
                        return null;
                    }

                    matchLength[part] = currentMatch;
                    if (matchStart[part + 1] == -1)
                    {
                        matchStart[part + 1] = matchStart[part] + currentMatch;
                    }
                    else if (matchStart[part + 1] != matchStart[part] + currentMatch)
                    {
                        return null; // ERROR - no match would be true.
                    }

                    valueAtEnd[part] = true;
                }
            }

            for (int i = 0; i < valueAtEnd.Length; i++)
            {
                if (!valueAtEnd[i])
                {
                    return null;
                }
                // The parts must cover the span exactly, each ending where the next starts, or the
                // whole match fails.
                if (matchStart[i] + matchLength[i] != matchStart[i + 1])
                {
                    return null;
                }
            }

            return context;
        }

        /// <summary>
        /// The external way to get the code and the pattern.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < patternPart.Length; i++)
            {
                sb.Append(patternPart[i].ToString());
            }

            return sb.ToString();
        }

        internal bool HasNoExtension()
        {
            if (patternPart.Length < 1)
            {
                return false;
            }

            FixedPatternPart fp=patternPart[patternPart.Length - 1] as FixedPatternPart;
            // A last fixed part ending in "." means the name pattern stops before the extension.
            return fp!=null && fp.Text.EndsWith(".");
            }
   }
}
