using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welteria;
using Welteria.CCTVModel;

namespace Welteria.LandaTor.Export
{
    /// <summary>
    /// Splits one export definition into several single-file exports, runs them one after another,
    /// and passes their messages and progress on to its own subscribers.
    /// </summary>
    internal class EncoderServerExporter
    {
        #region Members

        /// <summary>
        /// Names of the files written by file exporters whose result was Complete. Each call to
        /// Begin clears this list first, so it only holds names from the latest run.
        /// </summary>
        private List<string> exportedFilenames = new List<string>();

        #endregion

        #region Constructors

        public EncoderServerExporter(ExportDefinition exportDefinition)
        {
            ExportDefinition = exportDefinition;
        }

        #endregion

        #region Core Properties

        protected ExportDefinition ExportDefinition { get; private set; }

        #endregion

        #region Helper/Export

        /// <summary>
        /// Builds a copy of the definition that covers only the given streams and always targets a
        /// single file. The streams array must not be empty, because the name comes from the first
        /// stream. Folder example: stream 3 named "Door" gives "3 - Door - &lt;start&gt; -
        /// &lt;end&gt;.&lt;ext&gt;". If the cleaned name is empty, it gives "stream 3 -
        /// &lt;start&gt; - &lt;end&gt;.&lt;ext&gt;".
        /// </summary>
        private static ExportDefinition CreateFromStreams(IStream[] streams, ExportDefinition exportDefinition)
        {
            ExportDestination destination = null;
            // Only the non-folder branch keeps this key as the file name; the folder branch
            // replaces it.
            string filename = exportDefinition.Destination.WelteriaPath.Key;
            if (exportDefinition.Destination.DestinationType == ExportDestination.ExportDestinationType.Folder)
            {
                filename = StringExtensionMethods.SanitisePath(streams[0].Name);
                if (string.IsNullOrEmpty(filename))
                    filename = "stream " + streams[0].Number;
                else
                    filename = streams[0].Number + " - " + filename;
                filename = filename + " - " + StringExtensionMethods.SanitisePath(exportDefinition.StartTime.ToString(TimeBasis.Elapsed))
                    + " - " + StringExtensionMethods.SanitisePath(exportDefinition.EndTime.ToString(TimeBasis.Elapsed));
                filename = filename + "." + exportDefinition.Configuration.FileFormat.PermittedExtension;

                // In the folder case the file goes under the destination's full path.
                destination = new ExportDestination(exportDefinition.Destination.StagingPath,
                    exportDefinition.Destination.WelteriaPath.FullPath, filename, ExportDestination.ExportDestinationType.File);
            }
            else
            {
                // Makes the file name end with the permitted extension. For example, "clip.avi"
                // becomes "clip.<ext>" and "clip" becomes "clip.<ext>".
                if (System.IO.Path.HasExtension(filename))
                {
                    filename = System.IO.Path.ChangeExtension(filename, exportDefinition.Configuration.FileFormat.PermittedExtension);
                }
                else
                {
                    filename = filename + "." + exportDefinition.Configuration.FileFormat.PermittedExtension;
                }
                // In the file case the file goes under the base path, next to the given name.
                destination = new ExportDestination(exportDefinition.Destination.StagingPath,
                    exportDefinition.Destination.WelteriaPath.BasePath, filename, ExportDestination.ExportDestinationType.File);
            }

            ExportDefinition newExportDefinition = new ExportDefinition(exportDefinition.StartTime,
                exportDefinition.EndTime, exportDefinition.HourCorrection, streams, exportDefinition.Configuration,
                destination);

            return newExportDefinition;
        }

        /// <summary>
        /// Groups streams by Name and keeps each group of exactly two whose audio and video counts
        /// are equal. For a pair, that means one audio and one video stream, or two streams of
        /// neither type. Streams in any other group are left out, so the caller exports them one by
        /// one.
        /// </summary>
        private static List<IStream> GetStreamsInGroup(IStream[] streams)
        {
            List<IStream> streamsInGroup = new List<IStream>();

            var allGroups = streams.GroupBy(s => s.Name);
            if (allGroups.Count() > 0)
            {
                foreach (var group in allGroups)
                {
                    if (group.Count() == 2)
                    {
                        var pairCandidates = group.ToList();
                        var audioStreams = pairCandidates.Where(s => s.StreamType == StreamType.Audio);
                        var videoStreams = pairCandidates.Where(s => s.StreamType == StreamType.Video);
                        
                        if (audioStreams.Count() == videoStreams.Count())
                        {
                            streamsInGroup.AddRange(pairCandidates);
                        }
                    }
                }
            }

            return streamsInGroup;
        }

        /// <summary>
        /// Gives the number of exporters that GetFileExportersFromStreams would build, without
        /// creating them. Its branches must stay in step with that method. Example: video "Cam1",
        /// audio "Cam1" and video "Cam2" give one pair plus one single stream, so the count is 2.
        /// </summary>
        public static int GetFileExportersCount(ExportDefinition exportDefinition)
        {
            var exportStreams = exportDefinition.Streams;

            // Exactly one video and one audio stream always make one file, even when their names
            // differ.
            if (exportDefinition.Streams.Length == 2)
            {
                int videoCount = 0, audioCount = 0;
                foreach (var stream in exportDefinition.Streams)
                {
                    switch (stream.StreamType)
                    {
                        case (StreamType.Video):
                            videoCount++;
                            break;
                        case (StreamType.Audio):
                            audioCount++;
                            break;
                    }
                }
                if (videoCount == 1 && audioCount == 1)
                {
                    return 1;
                }
            }

            var streamsInGroup = GetStreamsInGroup(exportStreams);
            // Except uses the default equality comparer, so a stream counts as paired only if it
            // equals an element of streamsInGroup.
            var individualStreams = exportStreams.Except(streamsInGroup);

            var allGroups = streamsInGroup.GroupBy(s => s.Name);
            return allGroups.Count() + individualStreams.Count();
        }

        /// <summary>
        /// Builds one file exporter for each output file. The exporters for paired groups come
        /// first, then one exporter for each remaining stream in its original order.
        /// </summary>
        public static List<EncoderServerFileExporter> GetFileExportersFromStreams(ExportDefinition exportDefinition)
        {
            var exportStreams = exportDefinition.Streams;
            List<EncoderServerFileExporter> exporters = new List<EncoderServerFileExporter>();

            // Check for special case: 1 video stream, 1 audio stream
            if (exportDefinition.Streams.Length == 2)
            {
                int videoCount = 0, audioCount = 0;
                foreach (var stream in exportDefinition.Streams)
                {
                    switch (stream.StreamType)
                    {
                        case (StreamType.Video):
                            videoCount++;
                            break;
                        case (StreamType.Audio):
                            audioCount++;
                            break;
                    }
                }
                if (videoCount == 1 && audioCount == 1)
                {
                    // Both streams go into one file, and the file is named after whichever stream
                    // is first in the array.
                    ExportDefinition newExportDefinition = CreateFromStreams(exportDefinition.Streams, exportDefinition);
                    EncoderServerFileExporter singleExporter = new EncoderServerFileExporter(newExportDefinition);
                    exporters.Add(singleExporter);
                    return exporters;
                }
            }

            var streamsInGroup = GetStreamsInGroup(exportStreams);
            var individualStreams = exportStreams.Except(streamsInGroup);
            
            var allGroups = streamsInGroup.GroupBy(s => s.Name);
            foreach (var group in allGroups)
            {
                var groupList = group.ToList();
                if (groupList.Count() == 2)
                {
                    ExportDefinition newExportDefinition = CreateFromStreams(groupList.ToArray(), exportDefinition);
                    EncoderServerFileExporter singleExporter = new EncoderServerFileExporter(newExportDefinition);
                    exporters.Add(singleExporter);
                }         
            }

            // Each stream that was not paired gets its own file and its own definition.
            foreach (var stream in individualStreams)
            {
                ExportDefinition newExportDefinition = CreateFromStreams(new IStream[] { stream }, exportDefinition);
                EncoderServerFileExporter singleExporter = new EncoderServerFileExporter(newExportDefinition);
                exporters.Add(singleExporter);
            }

            return exporters;
        }

        #endregion

        #region Export Management

        /// <summary>
        /// Runs the file exporters one after another on the calling thread. A failed exporter does
        /// not stop the ones after it, and only exporters that finish with Complete add file names.
        /// All the results are combined into one aggregate result.
        /// </summary>
        public TaskResult Begin()
        {
            exportedFilenames.Clear();

            OnMessage("Exporting...");
            
            List<TaskResult> taskResults = new List<TaskResult>();

            var exporters = GetFileExportersFromStreams(this.ExportDefinition);
            foreach (var exporter in exporters)
            {
                // The handlers are attached before Begin so that the exporter's messages and
                // progress reach this object's subscribers while it runs. The exporters are built
                // fresh on each call, so the handlers are never attached twice.
                exporter.Message += new EventHandler<EventArgs<string>>(fileExporter_Message);
                exporter.ProgressChanged += new TaskProgress(fileExporter_ProgressChanged);
                var result = exporter.Begin();
                taskResults.Add(result);

                if (result.TaskStatus == TaskStatus.Complete)
                {
                    // File names are read only after the exporter has finished, because each file
                    // exporter reports its own outputs.
                    exportedFilenames.AddRange(exporter.GetExportedFilenames());
                }
            }

            return new AggregateTaskResult(taskResults);
        }


        /// <summary>
        /// Returns a new array, so a caller that changes it does not change the stored list.
        /// </summary>
        public string[] GetExportedFilenames()
        {
            return exportedFilenames.ToArray();
        }

        private void fileExporter_Message(object sender, EventArgs<string> e)
        {
            OnMessage(e.Value);
        }

        /// <summary>
        /// Returns the subscriber's bool to the file exporter unchanged.
        /// </summary>
        private bool fileExporter_ProgressChanged(double progress)
        {
            return OnProgressChanged(progress);
        }

        #endregion

        #region Events

        public event TaskProgress ProgressChanged;

        /// <summary>
        /// Gives false when nobody has subscribed to ProgressChanged.
        /// </summary>
        protected virtual bool OnProgressChanged(double progress)
        {
            if (ProgressChanged != null)
            {
                return ProgressChanged(progress);
            }
            return false;
        }

        public event EventHandler<EventArgs<string>> Message;

        protected virtual void OnMessage(string message)
        {
            if (Message != null)
            {
                // The sender is this aggregate exporter, not the file exporter that raised the
                // message.
                Message(this, new EventArgs<string>(message));
            }
        }

        #endregion
    }
}
