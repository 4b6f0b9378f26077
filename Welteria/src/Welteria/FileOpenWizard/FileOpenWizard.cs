/*
 * Ranks the possible decoders for one file path. DecoderCandidate pairs a decoder with the rule
 * number and confidence that proposed it. LoadCandidate keeps a list of these, ordered from
 * highest to lowest confidence at the moment each is inserted. Callers feed guesses through
 * LoadCandidate.Add, which merges a repeated decoder into its existing entry rather than adding a
 * second one. Results are then read by index, and an out-of-range index gives Unknown or -1
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using Welteria.CCTVModel;

namespace Welteria.FileOpenWizard
{
    public class DecoderCandidate : IComparable<DecoderCandidate>
    {
        public DecoderCandidate(CCTVModel.DecoderInfo decoder, int ruleNumber, int loadConfidence)
        {
            this.decoder = decoder;
            this.ruleNumber = ruleNumber;
            this.loadConfidence = loadConfidence;
        }

        public CCTVModel.DecoderInfo Decoder
        {
            get
            {
                return decoder;
            }
        }

        public int RuleNumber
        {
            get
            {
                return ruleNumber;
            }
        }

        public int LoadConfidence
        {
            get
            {
                return loadConfidence;
            }
        }

        /// <summary>
        /// Keeps the rule that gave the best confidence. Only a strictly higher value replaces both
        /// fields, so a tie leaves the earlier rule in place. Returns whether anything changed.
        /// </summary>
        public bool Update(int ruleNumber, int loadConfidence)
        {
            if (loadConfidence > this.loadConfidence)
            {
                this.ruleNumber = ruleNumber;
                this.loadConfidence = loadConfidence;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Orders by confidence ascending, and any instance ranks above null.
        /// </summary>
        public int CompareTo(DecoderCandidate other)
        {
            if (other == null)
            {
                return 1;
            }

            return loadConfidence.CompareTo(other.loadConfidence);
        }

        private CCTVModel.DecoderInfo decoder;

        private int ruleNumber;

        private int loadConfidence;
    }
    
    /// <summary>
    /// Speculative definition for a file to load.
    /// </summary>
    public class LoadCandidate
    {
        public LoadCandidate(string path)
        {
            this.path = path;

            candidate = new List<DecoderCandidate>();
        }

        public LoadCandidate(string path, DecoderInfo decoderInfo)
        {
            this.path = path;

            candidate = new List<DecoderCandidate>();
            // A decoder given up front is recorded with rule 0 and confidence 100.
            Add(decoderInfo, 0, 100);
        }

        public string Path
        {
            get
            {
                return path;
            }
        }

        public int DecoderCount
        {
            get
            {
                return candidate.Count;
            }
        }

        public DecoderInfo Decoder(int index)
        {
            if ((index < 0) || (index >= candidate.Count))
            {
                return CCTVModel.DecoderInfo.Unknown;
            }

            return candidate[index].Decoder;
        }

        public int RuleNumber(int index)
        {
            if ((index < 0) || (index >= candidate.Count))
            {
                return -1;
            }

            return candidate[index].RuleNumber;
        }

        public int LoadConfidence(int index)
        {
            if ((index < 0) || (index >= candidate.Count))
            {
                return -1;
            }

            return candidate[index].LoadConfidence;
        }

        /// <summary>
        /// Returns true when a new entry was created. Returns false when the decoder was already
        /// listed (matched with ==); that entry is then only updated through
        /// DecoderCandidate.Update.
        /// </summary>
        public bool Add(DecoderInfo decoder, int ruleNumber, int loadConfidence)
        {
            int i;

            // search for existing record

            for (i = 0; i < candidate.Count; i++)
            {
                if (candidate[i].Decoder == decoder)
                {
                    candidate[i].Update(ruleNumber, loadConfidence);

                    return false;
                }
            }

            DecoderCandidate newDecoder = new DecoderCandidate(decoder, ruleNumber, loadConfidence);

            // sort by load cofidence (highest to lowest)

            for (i = 0; i < candidate.Count; i++)
            {
                // Inserting before the first strictly lower confidence keeps descending order and
                // puts a newcomer after existing equal ones. For confidences [90, 50, 50], adding
                // 60 goes to index 1, while adding 50 falls through to the end.
                if (candidate[i].LoadConfidence < newDecoder.LoadConfidence)
                {
                    // insert

                    candidate.Insert(i, newDecoder);

                    return true;
                }
            }

            // add at end

            candidate.Add(newDecoder);

            return true;
        }

        private string path;

        private List<DecoderCandidate> candidate;
    }
}
