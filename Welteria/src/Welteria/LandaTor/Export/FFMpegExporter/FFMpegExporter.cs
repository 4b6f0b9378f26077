/*
 * Splits an export definition's streams into one output file per stream or per matched audio/video
 * pair. It then runs an FFMpegFileExporter for each file in turn and gathers their results and
 * filenames. A selection of exactly one video and one audio stream always becomes a single file.
 * Otherwise, two streams sharing a Name with as many audio as video streams form one file, and
 * every other stream gets a file of its own. GetFileExportersCount repeats that split only to
 * count files, and GetExportDestinationType turns the count into a file or folder destination.
 * Messages and progress from each file exporter are re-raised here, and the progress handler's
 * return value flows back to the file exporter.
 */
using System;
using System.Collections.Generic;
using FFMpegNet.AVFormat;
using GarneVan;
using System.Linq;
using Welteria.CCTVModel;

namespace Welteria.LandaTor.Export.FFMpegExporter
{
    public class FFMpegExporter
    {
        /// <summary>
        /// Holds the output filenames of the latest Begin. It is cleared at the start of each run
        /// and filled only from file exporters whose result is Success.
        /// </summary>
        private List<string> exportedFilenames = new List<string>();

        public FFMpegExporter(ExportDefinition exportDefinition)
        {
            this.ExportDefinition = exportDefinition;
        }


        protected ExportDefinition ExportDefinition { get; private set; }


        public string[] GetExportedFilenames()
        {
            return this.exportedFilenames.ToArray();
        }


        /// <summary>
        /// Example: a video and an audio stream sharing a Name, plus a second video stream, give a
        /// count of 2, so the result is Folder.
        /// </summary>
        public static ExportDestination.ExportDestinationType GetExportDestinationType(ExportDefinition exportDefinition)
        {
            if (exportDefinition == null)
                return ExportDestination.ExportDestinationType.Unknown;

            int fileExportersCount = GetFileExportersCount(exportDefinition);

            // No exporters means either nothing to export or no data in time period 
            // of all selected streams, so not knowing
            if(fileExportersCount <= 0)
                return ExportDestination.ExportDestinationType.Unknown;

            // If only one exporter then means exporting just one file, which means the 
            // destination is a file not a folder
            if(fileExportersCount == 1)
                return ExportDestination.ExportDestinationType.File;
            
            return ExportDestination.ExportDestinationType.Folder;
        }


        /// <summary>
        /// Builds a copy of the definition limited to the given streams, with a destination that
        /// names one file. Times, hour correction and configuration pass through unchanged.
        /// </summary>
        private static ExportDefinition CreateFromStreams(IStream[] streams, ExportDefinition exportDefinition)
        {
            ExportDestination exportDestination = null;

            string destinationFilename = exportDefinition.Destination.WelteriaPath.Key;

            // If destination is folder then file must be video name + time range
            if (exportDefinition.Destination.DestinationType == ExportDestination.ExportDestinationType.Folder)
            {   
                // In folder mode each file is named from the first stream of the array. For
                // example, stream 3 named "Gate" becomes "3 - Gate - <start> - <end>.<extension>",
                // with both times written as wall-clock text and made path-safe. In a pair, the
                // stream's position in the array decides whose number and name are used.
                destinationFilename = string.Format("{0} - {1}", 
                    streams[0].Number, 
                    streams[0].Name.SanitisePath());

                if (string.IsNullOrEmpty(destinationFilename))
                {
                    destinationFilename = string.Format("stream {0}", streams[0].Number);
                }

                destinationFilename = destinationFilename + " - " +
                    exportDefinition.StartTime.ToString(TimeBasis.WallClockTime).SanitisePath() + " - " +
                    exportDefinition.EndTime.ToString(TimeBasis.WallClockTime).SanitisePath();

                // The resulting file is placed under the destination's FullPath, whereas the other
                // branch uses BasePath.
                destinationFilename = destinationFilename + "." +
                    exportDefinition.Configuration.FileFormat.PermittedExtension;
                // Create an export destination pointing directly to the file
                exportDestination = new ExportDestination(
                    exportDefinition.Destination.StagingPath, 
                    exportDefinition.Destination.WelteriaPath.FullPath,
                    destinationFilename,
                    ExportDestination.ExportDestinationType.File
                    );
            }
            else
            {
                // In file mode the name comes from the destination key, and only its extension is
                // forced to the format's: "clip.dat" becomes "clip.<extension>", and "clip" gets
                // ".<extension>" appended.
                if(System.IO.Path.HasExtension(destinationFilename))
                    destinationFilename = System.IO.Path.ChangeExtension(destinationFilename,
                    exportDefinition.Configuration.FileFormat.PermittedExtension);
                else
                    destinationFilename = destinationFilename + '.' +
                    exportDefinition.Configuration.FileFormat.PermittedExtension;

                // Create an export destination pointing directly to the file
                exportDestination = new ExportDestination(
                    exportDefinition.Destination.StagingPath,
                    exportDefinition.Destination.WelteriaPath.BasePath,
                    destinationFilename,
                    ExportDestination.ExportDestinationType.File
                    );
            }

            return new ExportDefinition(
                    exportDefinition.StartTime,
                    exportDefinition.EndTime,
                    exportDefinition.HourCorrection,
                    streams,
                    exportDefinition.Configuration,
                    exportDestination);
        }


        /// <summary>
        /// Returns the streams of every same-Name group of exactly two whose audio and video counts
        /// match. That means one audio and one video, or two streams of neither type, since 0
        /// equals 0. Groups of one, or of three or more, are left out, so callers treat their
        /// streams as unpaired.
        /// </summary>
        private static List<IStream> GetStreamsInGroup(IStream[] streams)
        {
            List<IStream> audioVideoGroup = new List<IStream>();
            IEnumerable<IGrouping<string, IStream>> sameNamed = streams.GroupBy(s => s.Name);
            if (sameNamed.Count() > 0)
            {
                foreach (IGrouping<string, IStream> sameNamedGroup in sameNamed)
                {
                    if (sameNamedGroup.Count() == 2)
                    {
                        List<IStream> maybeVideoAudio = sameNamedGroup.ToList();
                        IEnumerable<IStream> audio = maybeVideoAudio.Where(s => s.StreamType == StreamType.AudioStream);
                        IEnumerable<IStream> video = maybeVideoAudio.Where(s => s.StreamType == StreamType.VideoStream);

                        if (audio.Count() == video.Count())
                        {
                            audioVideoGroup.AddRange(maybeVideoAudio);
                        }
                    }
                }
            }

            return audioVideoGroup;

        }


        // Counts the number of file exporters needed for the export definition
        public static int GetFileExportersCount(ExportDefinition exportDefinition)
        {
            // The count must match what GetFileExportersFromStreams builds. Each pair counts once
            // and each other stream once, so one pair and two other streams give 1 + 2 = 3.
            IStream[] streams = exportDefinition.Streams;

            // Check if only 2 video and audio streams are selected
            if (exportDefinition.Streams.Length == 2)
            {
                int nVideos = 0, nAudios = 0;
                foreach (IStream stream in exportDefinition.Streams)
                {
                    switch (stream.StreamType)
                    {
                        case StreamType.VideoStream:
                            nVideos++;
                            break;
                        case StreamType.AudioStream:
                            nAudios++;
                            break;
                    }
                }

                if (nVideos == 1 && nAudios == 1)
                {
                    // if only one file export is selected, nFileExporters is 1, regardless on which file
                    // format is selected
                    return 1;
                }
            }

            // Group the same named audio and video streams
            List<IStream> audioVideoStreams = GetStreamsInGroup(streams);

            // Streams that are not in audio / video pair
            IStream[] unpairedStreams = streams.Except(audioVideoStreams).ToArray();

            // Count the audio / video pairs grouped by stream name plus the unpaired streams
            return audioVideoStreams.GroupBy(s => s.Name).Count() + unpairedStreams.Count();
        }


        /// <summary>
        /// Exporters come out with pairs first, ordered by each Name's first appearance among the
        /// paired streams, then unpaired streams in input order.
        /// </summary>
        public static List<FFMpegFileExporter> GetFileExportersFromStreams(ExportDefinition exportDefinition)
        {
            IStream[] streams = exportDefinition.Streams;

            List<FFMpegFileExporter> fileExporters = new List<FFMpegFileExporter>();
            
            // Check if only 2 video and audio streams are selected
            if (exportDefinition.Streams.Length == 2)
            {
                int nVideos = 0, nAudios = 0;
                foreach (IStream stream in exportDefinition.Streams)
                {
                    switch (stream.StreamType)
                    {
                        case StreamType.VideoStream:
                            nVideos++;
                            break;
                        case StreamType.AudioStream:
                            nAudios++;
                            break;
                    }
                }

                if (nVideos == 1 && nAudios == 1)
                {
                    ExportDefinition newExportDefinition = CreateFromStreams(exportDefinition.Streams, exportDefinition);
                    FFMpegFileExporter fileExporter = new FFMpegFileExporter(newExportDefinition);
                    fileExporters.Add(fileExporter);

                    return fileExporters;
                }
            }

            // Group the same named audio and video streams
            List<IStream> audioVideoStreams = GetStreamsInGroup(streams);

            // Streams that are not in audio / video pair
            IStream[] unpairedStreams = streams.Except(audioVideoStreams).ToArray();

            var grouped = audioVideoStreams
               .GroupBy(s => s.Name);

            foreach (IGrouping<string, IStream> g in grouped)
            {
                List<IStream> series = g.ToList();
                if (series.Count() == 2)
                {
                    ExportDefinition newExportDefinition = CreateFromStreams(series.ToArray(), exportDefinition);
                    FFMpegFileExporter fileExporter = new FFMpegFileExporter(newExportDefinition);
                    fileExporters.Add(fileExporter);
                }
            }

            foreach (IStream stream in unpairedStreams)
            {
                // Each unpaired stream, including an audio or video stream with no matching
                // same-named partner, gets a definition and file of its own.
                ExportDefinition newExportDefinition = CreateFromStreams(new IStream[]{stream}, exportDefinition);
                FFMpegFileExporter fileExporter = new FFMpegFileExporter(newExportDefinition);
                fileExporters.Add(fileExporter);
            }

            return fileExporters;
        }


        /// <summary>
        /// Runs the file exporters one after another on the calling thread. A file whose result is
        /// not Success does not stop later ones, and every result goes into the returned
        /// AggregateTaskResult.
        /// </summary>
        public TaskResult Begin()
        {
            FFMpeg.RegisterAll();

            // Trigger the output formats query to prevent locking when first played.
            var outputFormats = FFMpeg.OutputFormats;

            this.exportedFilenames.Clear();
            this.OnMessage("Exporting...");

            List<TaskResult> results = new List<TaskResult>();

            List<FFMpegFileExporter> fileExporters = GetFileExportersFromStreams(this.ExportDefinition);

            // Loop over file exporters
            foreach (FFMpegFileExporter fileExporter in fileExporters)
            {
                // The exporter list is built fresh for each run, so these handlers are attached
                // only to this run's exporters.
                fileExporter.Message += new EventHandler<EventArgs<string>>(fileExporter_Message);
                fileExporter.ProgressChanged += new TaskProgress(fileExporter_ProgressChanged);
                TaskResult fileResult = fileExporter.Begin();
                results.Add(fileResult);
                if (fileResult.TaskStatus == TaskStatus.Success)
                {
                    this.exportedFilenames.AddRange(fileExporter.GetExportedFilenames());
                }
            }

            return new AggregateTaskResult(results);
        }




        void fileExporter_Message(object sender, EventArgs<string> e)
        {
            this.OnMessage(e.Value);
        }

        /// <summary>
        /// Progress is passed on as each file exporter reports it, not scaled by the number of
        /// files or by which file is running.
        /// </summary>
        bool fileExporter_ProgressChanged(double progress)
        {
            return this.OnProgressChanged(progress);
        }

        #region ProgressChanged Events

        public event TaskProgress ProgressChanged;

        /// <summary>
        /// With no subscriber this returns false. With several subscribers, C# returns the last
        /// handler's return value, which the file exporter receives as its callback result.
        /// </summary>
        protected virtual bool OnProgressChanged(double progress)
        {
            if (this.ProgressChanged != null)
            {
                return this.ProgressChanged(progress);
            }
            return false;
        }

        #endregion



        #region Message Events

        public event EventHandler<EventArgs<string>> Message;

        protected virtual void OnMessage(string message)
        {
            if (this.Message != null)
            {
                this.Message(this, new EventArgs<string>(message));
            }
        }

        #endregion

    }
}
