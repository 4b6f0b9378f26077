/*
 * Writes each video stream of an export range as a numbered series of BMP images in a destination
 * folder, with an optional data dump of sample timestamps for each stream. Begin requires a
 * destination folder that is absent or empty. It exports the streams one after another, giving
 * each its own subfolder when there is more than one, and stops at the first stream that does not
 * succeed. ExportStream seeks to the start time, then saves images and writes data lines until the
 * end time, passing samples through the layout when it shows metadata. It reports progress through
 * ProgressChanged, whose handler can cancel by returning true. Every path it writes is recorded
 * for GetExportedFilenames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Welteria.CCTVModel;
using System.Drawing.Imaging;
using Welteria.LandaTor.Export.FileFormats;
using System.Runtime.InteropServices;

namespace Welteria.LandaTor.Export.FileSetExporter
{
    public class FileSetExporter
    {
        /// <summary>
        /// Initializes an instance of the FileSetExporter class.
        /// </summary>
        public FileSetExporter(ExportDefinition exportDefinition)
        {
            this.ExportDefinition = exportDefinition;
        }

        /// <summary>
        /// Set once by the constructor.
        /// </summary>
        protected ExportDefinition ExportDefinition { get; private set; }

        public ExportDestination.ExportDestinationType ExportDestinationType
        {
            get { return ExportDestination.ExportDestinationType.Folder; } // This only works with a folder.
        }

        /// <summary>
        /// Cleared at each Begin and added to across all streams. It includes data dump files as
        /// well as images.
        /// </summary>
        private List<string> exportedFilenames = new List<string>();

        /// <summary>
        /// Returns a copy, so callers cannot change the recorded list.
        /// </summary>
        public string[] GetExportedFilenames()
        {
            return exportedFilenames.ToArray();
        }

        public TaskResult Begin()
        {
            this.exportedFilenames.Clear();
            if (this.ExportDefinition.Destination.DestinationType != ExportDestination.ExportDestinationType.Folder)
            {
                return TaskResult.Failed("FILESET exporter requires ExportDestination to be a folder.");
            }

            // An absent folder is created. An existing folder must hold no files or subfolders, or
            // the export fails before anything is written.
            if (!Directory.Exists(this.ExportDefinition.Destination.WelteriaPath.FullPath))
            {
                Directory.CreateDirectory(this.ExportDefinition.Destination.WelteriaPath.FullPath);
            }
            else
            {
                IEnumerable<String> entries = Directory.EnumerateFileSystemEntries(this.ExportDefinition.Destination.WelteriaPath.FullPath);
                if (entries.Count() > 0)
                {
                    return TaskResult.Failed("Output folder is not empty.");
                }
            }

            // The Where query is lazy, so each Count() call below enumerates the streams again.
            IEnumerable<Welteria.CCTVModel.IStream> videoStreams = this.ExportDefinition.Streams.Where(s => s.StreamType == StreamType.Video);
            if (videoStreams.Count() == 0)
            {
                return TaskResult.Failed("FILESET exporter requires at least one video stream");
            }

            TaskResult res = null;

            // With a single stream, the images go straight into the destination folder.
            string streamFolderName = this.ExportDefinition.Destination.WelteriaPath.FullPath;

            foreach (var stream in videoStreams)
            {
                if (videoStreams.Count() > 1)
                {
                    // Worked example: stream 2 named "Lobby" goes to "<destination>\Stream
                    // 2\Lobby". A stream without a name stops at "Stream 2".
                    streamFolderName = Path.Combine(this.ExportDefinition.Destination.WelteriaPath.FullPath, "Stream " + stream.Number);
                    if (!string.IsNullOrEmpty(stream.Name))
                        streamFolderName = Path.Combine(streamFolderName, stream.Name.SanitisePath());
                    Directory.CreateDirectory(streamFolderName);      
                }
                res = ExportStream(stream, streamFolderName);
                // A failure or a cancellation in one stream returns at once, and later streams are
                // not exported.
                if (res.TaskStatus != TaskStatus.Succeeded)
                    return res;
            }
                
            return TaskResult.Succeeded();
        }

        /// <summary>
        /// Nineteen column titles, each followed by a comma: eight playback columns, one empty
        /// separator column, eight display columns and two timezone columns. The order must match
        /// GetDataLine.
        /// </summary>
        private string GetDataHeaders()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("PlaybackTime (100ns),");
            sb.Append("Year,");
            sb.Append("Month,");
            sb.Append("Day,");
            sb.Append("Hour,");
            sb.Append("Minute,");
            sb.Append("Second,");
            sb.Append("Millisecond,");
            sb.Append(",");
            sb.Append("DisplayTime (100ns),");
            sb.Append("Year,");
            sb.Append("Month,");
            sb.Append("Day,");
            sb.Append("Hour,");
            sb.Append("Minute,");
            sb.Append("Second,");
            sb.Append("Millisecond,");
            sb.Append("DaylightSavingsTimeOffset,");
            sb.Append("TimezoneOffset,");
            return sb.ToString();
        }

        /// <summary>
        /// One row in the same column order as GetDataHeaders, with raw tick values followed by
        /// their calendar parts in each time basis.
        /// </summary>
        private string GetDataLine(ISample sample)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(sample.TimeStamp.PlaybackTime + ",");
            sb.Append(sample.TimeStamp.Year(TimeBasis.Playback) + ",");
            sb.Append(sample.TimeStamp.Month(TimeBasis.Playback) + ",");
            sb.Append(sample.TimeStamp.Day(TimeBasis.Playback) + ",");
            sb.Append(sample.TimeStamp.Hour(TimeBasis.Playback) + ",");
            sb.Append(sample.TimeStamp.Minute(TimeBasis.Playback) + ",");
            sb.Append(sample.TimeStamp.Second(TimeBasis.Playback) + ",");
            sb.Append(sample.TimeStamp.Millisecond(TimeBasis.Playback) + ",");

            sb.Append(",");

            sb.Append(sample.TimeStamp.DisplayTime + ",");
            sb.Append(sample.TimeStamp.Year(TimeBasis.Display) + ",");
            sb.Append(sample.TimeStamp.Month(TimeBasis.Display) + ",");
            sb.Append(sample.TimeStamp.Day(TimeBasis.Display) + ",");
            sb.Append(sample.TimeStamp.Hour(TimeBasis.Display) + ",");
            sb.Append(sample.TimeStamp.Minute(TimeBasis.Display) + ",");
            sb.Append(sample.TimeStamp.Second(TimeBasis.Display) + ",");
            sb.Append(sample.TimeStamp.Millisecond(TimeBasis.Display) + ",");
            sb.Append(sample.TimeStamp.TimezoneContext.DaylightSavingsTimeOffset + ",");
            sb.Append(sample.TimeStamp.TimezoneContext.TimezoneOffset + ",");

            return sb.ToString();
        }

        private TaskResult ExportStream(IStream stream, string folderName)
        {
            ISample currentSample = null;
            try
            {
                currentSample = stream.GoToTime(new SvSeekParams(this.ExportDefinition.StartTime, SvGetSampleParams.Default));
            }
            catch (Welteria.CCTVModel.EndOfStreamBeforeStartException)
            {
                currentSample = stream.GetNextSample(SvGetSampleParams.Default);
            }

            // A missing or invalid seek result gets one more forward read. If that also fails, the
            // stream fails before any file is created.
            if (currentSample == null || currentSample.SampleState != SampleState.Valid)
            {
                currentSample = stream.GetNextSample(SvGetSampleParams.Default);
                if (currentSample == null || currentSample.SampleState != SampleState.Valid)
                    return TaskResult.Failed("Could not obtain starting sample from stream");
            }

            string dataFilename = null;
            StreamWriter dataFile = null;
            if (this.ExportDefinition.Configuration.DataDumpFormat != null)
            {
                // Named after the stream number and the extension of the dump format; a CSV format
                // gives "Stream 3.csv", for example. The file goes into the stream's own folder.
                dataFilename = Path.Combine(folderName, "Stream " + stream.Number + "." + this.ExportDefinition.Configuration.DataDumpFormat.PermittedExtension);

                // Refuses to overwrite an existing file.
                if (File.Exists(dataFilename))
                    return TaskResult.Failed("Could not create data dump file - file already exists");
                
                dataFile = File.CreateText(dataFilename);
                dataFile.WriteLine(this.GetDataHeaders());
                this.exportedFilenames.Add(dataFilename);
            } 

            int onOperationNotDoneCounter = 0;
            // The range in 100 ns ticks, so progress is a fraction from 0 to 1.
            double totalTicks = this.ExportDefinition.EndTime.PlaybackTime - this.ExportDefinition.StartTime.PlaybackTime;
            double currentProgress = 0.0;
            int frameNumber = 0;
            string filename = null;
            // Only valid samples strictly before EndTime are exported, so a sample exactly at
            // EndTime is left out.
            while (currentSample != null && currentSample.SampleState == SampleState.Valid && currentSample.TimeStamp.PlaybackTime < this.ExportDefinition.EndTime.PlaybackTime)
            {
                VideoSample sample = currentSample as VideoSample;
                if (sample == null)
                {
                    // The data file is closed on every early return so that its rows written so
                    // far are kept.
                    if (dataFile != null)
                        dataFile.Close();
                    return TaskResult.Failed("Stream yielded wrong type of sample");
                }

                if (dataFile != null)
                    dataFile.WriteLine(this.GetDataLine(currentSample));

                // D6 pads to six digits: frame 7 becomes "000007.bmp". Beyond 999999, the names
                // grow to seven digits.
                filename = Path.Combine(folderName, string.Format("{0:D6}", frameNumber)) + ".bmp";
                // Recorded before the save, so the list also holds names whose save failed or was
                // skipped.
                this.exportedFilenames.Add(filename);
                
                try
                {
                  // With no configuration or layout, no image is written for this frame, but its
                  // number and name are still used.
                  if (this.ExportDefinition.Configuration != null && this.ExportDefinition.Configuration.Layout != null)
                  {
                    if (this.ExportDefinition.Configuration.Layout.ShowMetadata)
                    {
                        // The layout is applied only when it shows metadata; otherwise the raw
                        // image is saved as it came.
                        VideoSample transformed = this.ExportDefinition.Configuration.Layout.Transform(sample, ExportDefinition.HourCorrection);      
                        transformed.RawImage.Save(filename, System.Drawing.Imaging.ImageFormat.Bmp);
                        transformed.Release();
                        transformed.Dispose();
                    }
                    else
                    {
                        sample.RawImage.Save(filename, System.Drawing.Imaging.ImageFormat.Bmp);
                    }
                  } 
                }
                catch (ExternalException exception)
                {
                    DriveInfo[] drives = DriveInfo.GetDrives();
                    foreach (DriveInfo drive in drives)
                    {
                        // Any ready drive with less than 1,048,576 bytes free ends the export as
                        // failed, whichever drive it is. Otherwise the error is logged and the
                        // next frame is exported.
                        if (drive.IsReady && drive.AvailableFreeSpace < 1048576) // 1 MB free space.
                        {
                            currentSample.Release();
                            GC.Collect();
                            if (dataFile != null)
                                dataFile.Close();
                            return TaskResult.Failed(exception, "One or more disks has run out of space");
                        }
                    }
                    Logger.WriteLine(LogLevel.Exception, "Exception saving image in FILESET exporter");
                    Logger.WriteLine(LogLevel.Exception, exception.ToString());
                }

                // The frame number advances whether or not the save succeeded, so the numbering
                // follows the sample count.
                frameNumber++;
                currentSample.Release();
                sample.Dispose();
                sample = null;
                currentSample = null;
                GC.Collect();              
                // Flushing after each frame keeps the data rows on disk in step with the images.
                if (dataFile != null)
                    dataFile.Flush();

                readNextSample:
                try
                {
                  currentSample = stream.GetNextSample(SvGetSampleParams.Default);
                }
                catch (EndOfStreamAfterEndException)
                {
                    // Reaching the stream's end finishes the stream as a success.
                    break;
                }
                catch (OperationNotDoneException)
                {
                    // The read is tried again. The counter is never reset, so five not-ready
                    // results across the whole stream end it early. Ending this way still counts
                    // as success.
                    onOperationNotDoneCounter++;
                    if (onOperationNotDoneCounter >= 5)
                        break;
                    goto readNextSample;
                }

                // A stream may also answer null at its end.
                if (currentSample == null)
                    break;

                // Test for cancelled.
                currentProgress = (currentSample.TimeStamp.PlaybackTime - this.ExportDefinition.StartTime.PlaybackTime) / totalTicks;
                // Worked example: for a range of 100,000,000 ticks (10 s), a sample 25,000,000
                // ticks after the start gives 0.25. A true return from the handler cancels the
                // export.
                if (this.OnProgressChanged(currentProgress))
                {
                    if (dataFile != null)
                        dataFile.Close();
                    return TaskResult.Cancelled;
                }
            }
            
            if (dataFile != null)
                dataFile.Close();
            return TaskResult.Succeeded();
        }

        public event TaskProgress ProgressChanged;

        protected virtual bool OnProgressChanged(double progress)
        {
            // With no subscriber this returns false, so the export cannot be cancelled.
            if (this.ProgressChanged != null)
                return this.ProgressChanged(progress);
            else
                return false;
        }

        public event EventHandler<EventArgs<string>> Message;

        protected virtual void OnMessage(string message)
        {
            // Wraps the text in EventArgs<string> with this exporter as the sender.
            if (this.Message != null)
                this.Message(this, new EventArgs<string>(message));
        }

    }
}
