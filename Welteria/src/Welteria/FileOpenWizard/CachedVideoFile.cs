using System;
using System.Collections.Generic;
using System.Text;
using Welteria.CCTVModel;

namespace Welteria.FileOpenWizard
{
    /// <summary>
    /// This should be a filename with all candidate decoders for this file.
    /// </summary>
    internal class CachedVideoFile
    {
        /// <summary>
        /// The file with the link to its folder.
        /// </summary>
        private CachedFile file;

        /// <summary>
        /// All decoders who claims to be able to play this file.
        /// Since DecoderInfo is oligosonous, we dont have to worry about deleted ones.
        /// Also entries are likely to have differnet ids.
        /// </summary>
        public List<DecoderCandidate> candidate;

        public CachedVideoFile(CachedFile file)
        {
            this.file = file;
            this.candidate = new List<DecoderCandidate>();
        }

        public CachedFile File
        {
            get { return this.file; }
        }

        /// <summary>
        /// Candidates are kept highest confidence first, so index 0 is the preferred decoder.
        /// </summary>
        public int DecoderCount
        {
            get { return candidate.Count; }
        }

        public DecoderInfo Decoder(int index)
        {
            // An index out of range gives a sentinel (DecoderInfo.Unknown or -1), not an
            // exception.
            if (index < 0 || index >= candidate.Count)
            {
                return DecoderInfo.Unknown;
            }
            else
            {
                return candidate[index].Decoder;
            }
        }

        public int RuleNumber(int index)
        {
            if (index < 0 || index >= candidate.Count)
            {
                return -1;
            }
            else
            {
                return candidate[index].RuleNumber;
            }
        }

        public int LoadConfidence(int index)
        {
            if (index < 0 || index >= candidate.Count)
            {
                return -1;
            }
            else
            {
                return candidate[index].LoadConfidence;
            }
        }

        /// <summary>
        /// Add a new decoder to the list of candidates. Sort the list afterwards, to make most likable first.
        /// This will be ranked first, if it has a higher score that all other. Two decoders of same type will exchange.
        /// </summary>
        /// <param name="decoder">Decoder to load the file</param>
        /// <param name="ruleNumber">Matching rule for this file and decoder</param>
        /// <param name="loadConfidence">How good we thinkg this combination is.</param>
        /// <returns></returns>
        public bool Add(DecoderInfo decoder, int ruleNumber, int loadConfidence)
        {
            // if 100, only that one is actually in use, and it is not changable 
            // (if not the insertion code below need "!=100" in temp[tempNext].LoadConfidence <= candidate[i].LoadConfidence).
            if (candidate.Count == 1 && candidate[0].LoadConfidence == 100)
            {
                return false;
            }

            // Confidence 100 is exclusive: it replaces all other candidates. The check above then
            // refuses any later Add, even another 100.
            if (loadConfidence == 100)
            {
                candidate.Clear();
                candidate.Add(new DecoderCandidate(decoder, ruleNumber, loadConfidence));
                return true;
            }

            // old one found already
            for (int i = 0; i < candidate.Count; i++)
            {
                // There is at most one entry per decoder. A repeat only updates that entry and
                // reports false, even when the update succeeded.
                if (candidate[i].Decoder == decoder)
                {
                    // update to that one if this one has a better score.
                    if (candidate[i].Update(ruleNumber, loadConfidence))
                    {
                        candidate.Sort((a, b) => b.CompareTo(a));
                    }
                    return false;
                }
            }

            // new one. Now we resort as we go, as we will insert object one by one. This is no serious desicion, 
            // only think it can claim to play the file as is, so few cases expected.
            DecoderCandidate dc = new DecoderCandidate(decoder, ruleNumber, loadConfidence);

            // resort while inserting new object at the approriate place
            // often 'candidate' is empty or has just one entry (or just a handfull).
            for (int i = 0; i < candidate.Count; i++)
            {
                // This inserts before the first entry with strictly lower confidence, so on a tie
                // the newer entry goes after the older ones.
                if (candidate[i].LoadConfidence < dc.LoadConfidence)
                {
                    candidate.Insert(i, dc);
                    return true;
                }
            }

            candidate.Add(dc);
            return true;
        }
    }
}
