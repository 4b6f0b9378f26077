using System;

namespace Welteria.FileOpenWizard
{
    /// <summary>
    /// Searching for fule to try done on a separate thread, the waiting filled
    /// with a file
    /// </summary>
    internal class VideoCandidateWithProgress
    {
        /// <summary>
        /// Carries a candidate from the searching thread with the progress so far. Last marks the
        /// final report.
        /// </summary>
        private VideoCandidate videoCandidate;
        private int progress;
        private bool last;

        public VideoCandidateWithProgress(VideoCandidate videoCandidate, int progress, bool last)
        {
            this.videoCandidate = videoCandidate;
            this.progress = progress;
            this.last = last;
        }

        public VideoCandidate VideoCandidate
        {
            get { return this.videoCandidate; }
        }

        public int Progress
        {
            get { return this.progress; }
        }

        public bool Last
        {
            get { return this.last; }
        }
    }
}
