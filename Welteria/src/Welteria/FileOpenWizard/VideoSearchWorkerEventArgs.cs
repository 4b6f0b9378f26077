/*
 * Event data carrying a single LoadCandidate, fixed at construction and exposed read-only with no
 * setter.
 */
using System;

namespace Welteria.FileOpenWizard
{
    class VideoSearchWorkerEventArgs:EventArgs
    {
        private LoadCandidate loadCandidate;

        public VideoSearchWorkerEventArgs(LoadCandidate loadCandidate)
        {
            this.loadCandidate = loadCandidate;
        }

        public LoadCandidate LoadCandidate
        {
            get { return loadCandidate; }
        }
    }
}
