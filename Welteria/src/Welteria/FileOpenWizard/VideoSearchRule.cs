using System;
using System.IO;
using System.Collections.Generic;
using Welteria.CCTVModel;

namespace Welteria.FileOpenWizard
{
	/// <summary>
	/// This class implements a VideoPathRule that can be dumped onto a collection of disks.
	/// VideoPathRule is the class that does all of the real work of performing pattern matching.
	/// Although parsing a string yields a VideoSearchRule object, it does not yield an actual file search.
	/// That part is handled through calls to VideoCandidate and VideoEpisode.
	/// A VideoSearchRule object is maintained by a VideoDecoderDB object.
	/// Note that a search rule maintains multiple path rules that are appended together (the disk layout).
	/// If only one is needed, use the routines on that object instead.
	/// </summary>
	class VideoSearchRule
	{
		/// <summary>
		/// Our decoder instance.
		/// </summary>
		private CCTVModel.DecoderInfo decoder = CCTVModel.DecoderInfo.Unknown;

		/// <summary>
		/// The index of the rule used to generate this search rule.
		/// </summary>
		private int decoderRuleNumber = 0;

		/// <summary>
		/// This is an array of individual path rules.
		/// The first one describes path names from the top disk folder, 
		/// the second describes paths further down, and so on.
		/// </summary>
		private VideoPathRule[] pathRule;

		/// <summary>
		/// VideoSearchRule constructor.
		/// This constructor is private, so make searchRule objects using Make instead.
		/// </summary>
		/// <param name="pathRule"></param>
		private VideoSearchRule(VideoPathRule[] pathRule)
		{
			this.pathRule = pathRule;
		}

		/// <summary>
		/// Make a search rule object, given a sequence of VideoPathRule strings separated by | characters.
		/// </summary>
		/// <param name="decoder">The decoder object this rule belongs to (this is used to check field syntax).</param>
		/// <param name="source">The source string.</param>
		/// <returns>The rule, or null if the source string is bad.</returns>
		public static VideoSearchRule Make(DecoderInfo decoder, int ruleNumber, string source)
		{
			List<PatternPart> parts = new List<PatternPart>();
			List<VideoPathRule> rules = new List<VideoPathRule>();

			if ((source == null) || (source.Length < 1))
			{
				return null;
			}

			int start = 0;
			VideoPathRule pathRule = null;

			for (int i = 0; i < source.Length; i++)
			{
				if (source[i] == '|')
				{
					// Each '|' closes one path rule; the same parts list is passed to every call
					// so later rules can refer to pattern parts named by earlier ones.
					pathRule = VideoPathRule.Make(source, start, i-start, parts);

					if (pathRule == null)
					{
						return null;
					}
					else
					{
                        rules.Add(pathRule);
						start = i + 1;
					}
				}
			}

			// The text after the last '|' forms the final rule, so "a|b" yields two rules and a
			// trailing '|' yields an empty final segment, which makes the whole rule fail.
			pathRule = VideoPathRule.Make(source, start, source.Length-start, parts);

			if (pathRule == null)
			{
				return null;
			}
			else
			{
                rules.Add(pathRule);
			}

            VideoSearchRule ret = new VideoSearchRule(rules.ToArray());
			ret.decoder = decoder;
			ret.decoderRuleNumber = ruleNumber;
			return ret;
		}

		/// <summary>
		/// Get decoder object associated with this search rule.
		/// </summary>
		public CCTVModel.DecoderInfo Decoder
		{
			get { return this.decoder; }
		}

		/// <summary>
		/// Get index of the rule used to generate this search rule.
		/// </summary>
		public int DecoderRuleNumber
		{
			get { return this.decoderRuleNumber; }
		}

		/// <summary>
		/// Generate the canonical search rule string that matches this search rule (makes it easy to dump onto the disk for recovery).
		/// </summary>
		/// <returns></returns>
		public override String ToString()
		{
			string ret = string.Empty;

			if (pathRule != null)
			{
				// pathRule always has at least one entry when built by Make, so the last element
				// is appended without a trailing '|'.
				for (int i = 0; i < pathRule.Length - 1; i++)
				{
					ret = ret + pathRule[i].ToString() + "|";
				}

				ret = ret + pathRule[pathRule.Length - 1].ToString();
			}

			return ret;
		}

        /// <summary>
        /// Evaluates the given folder using all known rules returning the best matches.
        /// </summary>
        /// <param name="folder">The folder to check.</param>
        /// <returns>A list of possible Video Candidates found in the folder.</returns>
		public VideoCandidate[] FindFilesInFolder(CachedFolder folder)
		{
			if ((folder == null) || (pathRule.Length < 1))
			{
				return null;
			}

            List<PatternPartValueListWithFile> resultant;

            VideoPathRule rule = pathRule[0];
            // The first path rule starts with no context; each later rule is run once per earlier
            // match, using that match's values as its context.
            List<PatternPartValueListWithFile> accumulatedResults = rule.FindFiles(folder, null);                

            // If we have more rules, we will check each and if we get back any matches, dive in to the next rule groups using the last rule as the parent folder.
            for (int i = 1; i < pathRule.Length;i++)
            {
                rule = pathRule[i];

                // temporarily store these results so we do not modify the list we are enumerating
                resultant = new List<PatternPartValueListWithFile>(); 

                // Iterate all previous (not necessarily good) rule matches.
                foreach (PatternPartValueListWithFile previousMatch in accumulatedResults)
                {
                    // Look for good attempts from the previous match.
                    List<PatternPartValueListWithFile> iterationResult = rule.FindFiles(folder, previousMatch.List);

                    // add any possible match results to the full not-yet-complete list
                    foreach(PatternPartValueListWithFile res in iterationResult)
                    {
                        // Previous links each match to the one it extended, forming a chain back
                        // to the first rule's file.
                        res.Previous = previousMatch;
                        resultant.Add(res);
                    }
                }

                // set our results to complete next iteration
                accumulatedResults = resultant;
            }

            // split our tunable parameters for a final check, look for matching file name lists since if we found two items
            // with various parts, we might have more than one set of the same type of file (say: Read only and Isolocheck)
            List<List<PatternPartValueListWithFile>> possibleMatches = new List<List<PatternPartValueListWithFile>>();

            // iterate found files for the final check
            foreach (PatternPartValueListWithFile possibleMatch in accumulatedResults)
            {
                // assume we have not found a match
                bool bFound = false;

                // iterate the matches we have found so far
                foreach (List<PatternPartValueListWithFile> matchGroup in possibleMatches)
                {
                    // see if the current found file is a match
                    if (possibleMatch.List.IsCompatibleWith(matchGroup[0].List))
                    {
                        matchGroup.Add(possibleMatch); // add now, if we get to our final array, it will resolve all the way back
                        bFound = true;
                        break;
                    }
                }

                // Make a new grouping if we haven't found a file match
                if (!bFound)
                {
                    List<PatternPartValueListWithFile> matches = new List<PatternPartValueListWithFile>();
                    matches.Add(possibleMatch);

                    possibleMatches.Add(matches);
                }
            }

            // At this moment, we have up to two sets of file names, which should correlate to two different sets of performances.
            // Iterate and create new video objects based on these grouping
            VideoCandidate[] finalAnswer = new VideoCandidate[possibleMatches.Count];

            for (int idx = 0; idx < finalAnswer.Length; ++idx)
            {
                List<PatternPartValueListWithFile> currItem = possibleMatches[idx];
                List<CachedFile> totalFiles = new List<CachedFile>();

                // gather files
                for (int totIdx = 0; totIdx < currItem.Count; totIdx++)
                {
                    // Walks the Previous chain so files matched by earlier rules are included;
                    // identity comparison keeps a file shared by several chains from being added
                    // twice.
                    for(PatternPartValueListWithFile ppv = currItem[totIdx]; ppv != null; ppv = ppv.Previous)
                    {
                        bool bFound = false;

                        foreach(CachedFile f in totalFiles)
                        {
                            bFound = (f == ppv.File);
                            if (bFound)
                            {
                                break;
                            }
                        }
                    
                        if (!bFound)
                        {
                            totalFiles.Add(ppv.File);
                        }
                    }
                }

                // we should now have the full list
                finalAnswer[idx] = new VideoCandidate(this, folder, totalFiles.ToArray());
            }

            return finalAnswer;
		}
	}
}
