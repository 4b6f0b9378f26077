/*
 * Begin checks the definition, logs one export entry per stream, runs the chosen engine and then
 * logs the outcome, even when the engine throws, since any exception becomes a failed result. The
 * FFMPEG, ENCODERSERVER and FILESET exporters have the same events and share the same two handlers
 * here. The DVD exporter reports through its own events and result flags, which are turned into a
 * TaskResult here. Abort only sets a flag, which takes effect at the engine's next progress
 * report.
 */
using System;
using Welteria.CCTVModel;
using Welteria.Export;

namespace Welteria.LandaTor.Export
{
    /// <summary>
    /// Runs one ExportDefinition through the engine its configuration names (FFMPEG, FILESET,
    /// ENCODERSERVER, DVD) on the calling thread, passing on the engine's messages and progress.
    /// A progress handler returning true, or Abort, asks the engine to stop. The export and its
    /// outcome are written to the user event log.
    /// </summary>
    public class ExportTask : ITask
    {
        /// <summary>
        /// This flag is volatile so that an Abort made on another thread is seen by the thread
        /// running Begin.
        /// </summary>
        private volatile bool abortRequested;

        public ExportTask(ExportDefinition exportDefinition)
        {
            ExportDefinition = exportDefinition;
        }

        public ExportDefinition ExportDefinition { get; private set; }

        public override TaskResult Begin()
        {
            // Clearing the flag here means an Abort made before Begin starts does not cancel this
            // run.
            abortRequested = false;
            if (ExportDefinition == null || ExportDefinition.Configuration == null)
            {
                return TaskResult.Failed("The export has no configuration.");
            }

            ExportEngine engine = ExportDefinition.Configuration.Engine;
            foreach (IStream stream in ExportDefinition.Streams)
            {
                // DVD exports are logged as DVD and every other engine as MOV, with 0 in the
                // remaining number slots.
                UserEventLogger.VideoExport(
                    engine == ExportEngine.DVD ? UserEventLogger.VideoExportType.DVD : UserEventLogger.VideoExportType.MOV,
                    stream.Number, 0, ExportDefinition.StartTime.PlaybackTime, 0, ExportDefinition.EndTime.PlaybackTime, 0,
                    "name=" + ExportDefinition.Configuration.Name);
            }

            TaskResult result;
            try
            {
                // Exceptions from any engine are caught, so VideoExportComplete always runs.
                result = RunEngine(engine);
            }
            catch (Exception ex)
            {
                Logger.WriteLine(LogLevel.Error, "Export failed: {0}", ex.ToString());
                result = TaskResult.Failed(ex);
            }

            UserEventLogger.VideoExportComplete(result.TaskStatus, result.Message);
            return result;
        }

        private TaskResult RunEngine(ExportEngine engine)
        {
            switch (engine)
            {
                case ExportEngine.FFMPEG:
                    {
                        var exporter = new FFMpegExporter.FFMpegExporter(ExportDefinition);
                        exporter.Message += exporter_Message;
                        exporter.ProgressChanged += exporter_ProgressChanged;
                        return exporter.Begin();
                    }
                case ExportEngine.ENCODERSERVER:
                    {
                        var exporter = new EncoderServerExporter(ExportDefinition);
                        exporter.Message += exporter_Message;
                        exporter.ProgressChanged += exporter_ProgressChanged;
                        return exporter.Begin();
                    }
                case ExportEngine.FILESET:
                    {
                        var exporter = new FileSetExporter.FileSetExporter(ExportDefinition);
                        exporter.Message += exporter_Message;
                        exporter.ProgressChanged += exporter_ProgressChanged;
                        return exporter.Begin();
                    }
                case ExportEngine.DVD:
                    {
                        var exporter = new DVD.DVDExporter();
                        exporter.Init(ExportDefinition);
                        // Only MessageChanged is passed on, as the exporter's ErrorMessage text.
                        // The outcome is read from its flags after Begin returns, not from these
                        // events.
                        exporter.ExportEvent += (sender, e) =>
                        {
                            if (e.Value == ExportEventType.MessageChanged)
                            {
                                OnMessage(exporter.ErrorMessage);
                            }
                        };
                        exporter.ExportProgress += (sender, e) =>
                        {
                            // A cancel from the handler or from Abort reaches the DVD exporter
                            // only when it reports progress.
                            if (OnProgressChanged(e.Value) || abortRequested)
                            {
                                exporter.Abort();
                            }
                        };
                        exporter.Begin();
                        // Succeeded is checked before Aborted, and a success still carries the
                        // ErrorMessage text as its message.
                        if (exporter.Succeeded)
                        {
                            return TaskResult.Succeeded(exporter.ErrorMessage);
                        }
                        if (exporter.Aborted)
                        {
                            return TaskResult.Cancelled;
                        }
                        return TaskResult.Failed(exporter.Exception, exporter.ErrorMessage);
                    }
                default:
                    // Any engine value without a case above fails here.
                    return TaskResult.Failed("The export engine " + engine + " is not available.");
            }
        }

        public override void Abort()
        {
            abortRequested = true;
        }

        private void exporter_Message(object sender, EventArgs<string> e)
        {
            OnMessage(e.Value);
        }

        private bool exporter_ProgressChanged(double progress)
        {
            // Returning true tells the exporter to stop, either because a handler asked for it or
            // because Abort was called.
            return OnProgressChanged(progress) || abortRequested;
        }
    }
}
