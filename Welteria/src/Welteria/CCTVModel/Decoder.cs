using System;
using System.Collections.Generic;
using System.Linq;
using LandaTorDecoders;
using Welteria.CCTVModel;

// LandaTorToolStrip names this namespace in a using directive.
namespace Welteria.CCTVModel.Decoder
{
}

namespace Welteria.CCTVModel
{
    public enum QueryResult
    {
        CannotHandleURL,
        WillAttempt,
        Success = WillAttempt,
    }

    public enum QueryMode
    {
        /// <summary>A quick look (does the file exist).</summary>
        FastQuery,
        /// <summary>A full look into the file.</summary>
        SlowQuery,
        /// <summary>The open-video wizard's query; answered as SlowQuery.</summary>
        DoNotUse_4x3x30,
    }
}

namespace Welteria
{
    /// <summary>
    /// One decoder plug-in put to work on one recording: query, load, then read the tracks. The
    /// class is Welteria.CCTVModel's, but it stands in namespace Welteria: Welteria.CCTVModel.Decoder
    /// is a namespace, and callers that also use System.Text (System.Text.Decoder) find it here first.
    /// </summary>
    public class Decoder
    {
        public class QueryResult
        {
            internal QueryResult(CCTVModel.QueryResult value, string descriptiveInfo)
            {
                QueryResultValue = value;
                DescriptiveInfo = descriptiveInfo;
            }

            public CCTVModel.QueryResult QueryResultValue { get; private set; }

            public bool HasDescriptiveInfo
            {
                get { return !String.IsNullOrEmpty(DescriptiveInfo); }
            }

            public string DescriptiveInfo { get; private set; }

            public override string ToString()
            {
                return HasDescriptiveInfo ? QueryResultValue + " (" + DescriptiveInfo + ")" : QueryResultValue.ToString();
            }
        }

        /// <summary>
        /// The engine answers on the caller's thread, so the activity thread and the collection are
        /// not needed here.
        /// </summary>
        public Decoder(IActivityThread activityThread, DecoderCollection decoderCollection, DecoderInfo decoderInfo)
        {
            if (decoderInfo == null)
                throw new ArgumentNullException("decoderInfo");
            this.Info = decoderInfo;
            this.tracks = new ITrack[0];
            this.resources = new string[0];
        }

        public DecoderInfo Info { get; private set; }

        /// <summary>
        /// Whether this decoder will try the file. The fast query only checks that it is there.
        /// </summary>
        public QueryResult Query(string path, QueryMode queryMode)
        {
            if (queryMode == QueryMode.FastQuery)
                return new QueryResult(System.IO.File.Exists(path) ? CCTVModel.QueryResult.WillAttempt : CCTVModel.QueryResult.CannotHandleURL, null);

            MediaFile file = MediaFile.Probe(path);
            queried = file;
            if (file == null)
                return new QueryResult(CCTVModel.QueryResult.CannotHandleURL, null);
            return new QueryResult(CCTVModel.QueryResult.WillAttempt, String.Format("{0}: {1} video, {2} audio",
                file.FormatName, file.Streams.Count(s => s.IsVideo), file.Streams.Count(s => !s.IsVideo)));
        }

        /// <summary>
        /// Raised while Load reads the file, with the part done (0 to 1).
        /// </summary>
        public event EventHandler<EventArgs<double>> LoadingProgress;

        /// <summary>
        /// Opens the file as one track. Throws ObjectFailedException when the file cannot be read,
        /// and OperationNotDoneException when Abort stopped it.
        /// </summary>
        public void Load(string path)
        {
            OnLoadingProgress(0);
            // The slow query that comes before Load has already read the file's header.
            MediaFile file = queried != null && queried.Path == path ? queried : MediaFile.Probe(path);
            if (file == null)
                throw new ObjectFailedException(Info.Name + " cannot handle " + path);
            for (int i = 0; i < file.Streams.Length; i++)
            {
                if (Aborted)
                    throw new OperationNotDoneException("Loading " + path + " was aborted");
                double[] times = file.Streams[i].Times;
                OnLoadingProgress((i + 1.0) / file.Streams.Length);
            }
            if (Aborted)
                throw new OperationNotDoneException("Loading " + path + " was aborted");
            tracks = new ITrack[] { new Track(file) };
            resources = new string[] { path };
            this.file = file;
        }

        private void OnLoadingProgress(double value)
        {
            EventHandler<EventArgs<double>> handler = LoadingProgress;
            if (handler != null)
                handler(this, new EventArgs<double>(value));
        }

        /// <summary>
        /// Stops a Load in progress.
        /// </summary>
        public void Abort()
        {
            Aborted = true;
        }

        public bool Aborted { get; private set; }

        /// <summary>
        /// The files the loaded recording holds open.
        /// </summary>
        public IEnumerable<string> Resources
        {
            get { return resources; }
        }

        public ITrack[] Tracks
        {
            get { return tracks; }
        }

        /// <summary>
        /// Closes the recording: the decoder lets go of its tracks and stops its decoding processes.
        /// </summary>
        public void Close()
        {
            if (file != null)
            {
                foreach (MediaStream s in file.Streams)
                    s.StopDecoder();
                file = null;
            }
            queried = null;
            tracks = new ITrack[0];
            resources = new string[0];
        }

        /// <summary>
        /// Gives the decoder back; it is not used again.
        /// </summary>
        public void Release()
        {
            Close();
        }

        private ITrack[] tracks;
        private string[] resources;
        private MediaFile file;
        /// <summary>What the last slow query read, for Load.</summary>
        private MediaFile queried;
    }
}
