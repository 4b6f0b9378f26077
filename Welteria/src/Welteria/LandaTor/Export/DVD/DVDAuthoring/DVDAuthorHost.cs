/*
 * Builds a DVD-Video folder from an export definition by running external command-line tools in
 * six reported stages. DVDAuthorHost.Create encodes a menu still to MPEG-2 (stage 0), multiplexes
 * it with silent AC3 through mplex (1), overlays the menu subpictures through spumux (2), encodes
 * the video samples to MPEG-2 while duplicating frames to follow timestamp gaps (3), multiplexes
 * that with MP2 audio or silence (4), and finally runs dvdauthor over the extracted XML (5).
 * Format-specific resource files are written into the staging folder first and removed at the end.
 * The HostedProcess subclasses build each tool's command line and turn its stderr lines into
 * progress, and SpumuxProcess pumps files through the tool's stdin and stdout on two background
 * threads.
 */
#region

using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Stream = System.IO.Stream;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Welteria.CCTVModel;
using Welteria.Export;
using Welteria.Export.Rendering;
using Welteria.LandaTor.Export.FFMpegExporter;
using GarneVan;

#endregion

namespace Welteria.LandaTor.Export.DVD.DVDAuthoring
{
    /// <summary>
    /// Hosts the processes that author a DVD-Video structure.
    /// </summary>
    internal class DVDAuthorHost
    {
        /// <summary>
        /// Backing delegate for the Progress event; the add and remove accessors below swap it
        /// without a lock.
        /// </summary>
        private SV_MultiStageProgressHandler _progress;

        private ExportDefinition exportDefinition;
        private string stagingPath;
        /// <summary>
        /// Wraps the single video stream found in the definition; every sample of the menu and
        /// movie stages is read through it, in order.
        /// </summary>
        private ExportStreamWrapper exportVideoStream;
        /// <summary>
        /// Stays null when the definition has no audio stream; Create then multiplexes with
        /// silence.ac3.
        /// </summary>
        private AudioStream audioStream;
        /// <summary>
        /// First set up at the layout's container size for the menu stage, closed after the menu,
        /// then replaced by an encoder sized 720 x imageHeight for the movie stage.
        /// </summary>
        private IppEncoder mpeg2Encoder;

        /// <summary>
        /// Picks the audio and video streams out of the definition and prepares the menu encoder;
        /// the staging path becomes the working folder for every intermediate file.
        /// </summary>
        public DVDAuthorHost(string stagingPath, ExportDefinition exportDefinition)
        {
            this.stagingPath = stagingPath;
            IStream videoStream = null;
            // When several streams share a type, the last one in the sequence is kept; if no video
            // stream exists, null is passed to the wrapper.
            foreach (IStream stream in exportDefinition.Streams)
            {
                switch (stream.StreamType)
                {
                    case StreamType.AudioStream:
                        audioStream = stream as AudioStream;
                        break;
                    case StreamType.VideoStream:
                        videoStream = stream;
                        break;
                }
            }

            exportVideoStream = new ExportStreamWrapper(videoStream);
            this.exportDefinition = exportDefinition;

            mpeg2Encoder = new IppEncoder(IppEncoders.MPEG2Encoder);
            mpeg2Encoder.Init(exportDefinition.Configuration.Layout.ContainerSize.Width,
                exportDefinition.Configuration.Layout.ContainerSize.Height, 3);
        }

        /// <summary>
        /// Lock-free subscribe and unsubscribe: each pass builds a new delegate from the value last
        /// seen and stores it only if the field still holds that value, retrying otherwise, so
        /// concurrent subscribers are not lost.
        /// </summary>
        public event SV_MultiStageProgressHandler Progress
        {
            add
            {
                SV_MultiStageProgressHandler observed = _progress;
                SV_MultiStageProgressHandler expected;
                do
                {
                    expected = observed;
                    SV_MultiStageProgressHandler updated = (SV_MultiStageProgressHandler) Delegate.Combine(expected, value);
                    // CompareExchange returns what it found; when that equals expected the swap
                    // took effect and the loop ends.
                    observed = Interlocked.CompareExchange(ref _progress, updated, expected);
                } while (observed != expected);
            }
            remove
            {
                SV_MultiStageProgressHandler observed = _progress;
                SV_MultiStageProgressHandler expected;
                do
                {
                    expected = observed;
                    SV_MultiStageProgressHandler updated = (SV_MultiStageProgressHandler) Delegate.Remove(expected, value);
                    observed = Interlocked.CompareExchange(ref _progress, updated, expected);
                } while (observed != expected);
            }
        }

        /// <summary>
        /// Returns the handler's answer, which callers treat as a cancel request; with several
        /// handlers the multicast call yields the last handler's result, and with none it returns
        /// false.
        /// </summary>
        protected virtual bool OnProgress(int stage, int totalStages, double progress)
        {
            if (_progress != null)
                return _progress(this, stage, totalStages, progress);

            return false;
        }

        /// <summary>
        /// Copies one embedded resource into the staging folder unless a file of that name is
        /// already there. For example, prefix "PAL" and "spumux.xml" read resource
        /// "Welteria.LandaTor.Export.DVD.Resources.PAL.spumux.xml", while a null prefix drops the
        /// format segment.
        /// </summary>
        private void ExtractResource(string prefix, string shortFilename, string outPath)
        {
            if (File.Exists(Path.Combine(outPath, shortFilename)))
                return;

            var assembly = Assembly.GetExecutingAssembly();
            Stream inStream, outStream;
            var resName = "Welteria.LandaTor.Export.DVD.Resources." + (prefix != null ? prefix + "." : "") + shortFilename;
            inStream = assembly.GetManifestResourceStream(resName);
            // This plain Exception is not of the type caught in Create, so it reaches Create's
            // caller.
            if (inStream == null)
                throw new Exception("DVD binary resource " + resName + " not found in assembly. Fatal build error.");

                outStream = File.Create(Path.Combine(outPath, shortFilename));
            var buffer = new byte[inStream.Length];
            inStream.Read(buffer, 0, (int) inStream.Length);
            outStream.Write(buffer, 0, (int) inStream.Length);
                outStream.Close();
            inStream.Close();
        }

        /// <summary>
        /// Delete failures are swallowed so the remaining cleanup calls still run.
        /// </summary>
        private static void DeleteResource(string shortFilename, string path)
        {
            string fn = Path.Combine(path, shortFilename);
            if (File.Exists(fn))
            {
                try
                {
                    File.Delete(fn);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The staging folder is created on demand; silence.ac3 is shared by both formats (null
        /// prefix), while the XML files, the empty MPEG and the three menu images come from the
        /// format's own resource folder.
        /// </summary>
        private void ExtractResources(string stagingPath, string resourcePrefix)
        {
            if (!Directory.Exists(stagingPath))
                Directory.CreateDirectory(stagingPath);

            ExtractResource(resourcePrefix, "dvdauthor.xml", stagingPath);
            ExtractResource(resourcePrefix, "spumux.xml", stagingPath);
            ExtractResource(resourcePrefix, "empty_mp2.mpg", stagingPath);
            ExtractResource(null, "silence.ac3", stagingPath);
            ExtractResource(resourcePrefix, "menu1-0.mpg_buttons.png", stagingPath);
            ExtractResource(resourcePrefix, "menu1-0.mpg_highlight.png", stagingPath);
            ExtractResource(resourcePrefix, "menu1-0.mpg_select.png", stagingPath);
        }

        /// <summary>
        /// Removes the same seven names ExtractResources writes; it does nothing when the folder is
        /// absent, and a file that is already gone is skipped.
        /// </summary>
        public static void DeleteResources(string stagingPath)
        {
            if (Directory.Exists(stagingPath))
            {
                DeleteResource("dvdauthor.xml", stagingPath);
                DeleteResource("spumux.xml", stagingPath);
                DeleteResource("empty_mp2.mpg", stagingPath);
                DeleteResource("silence.ac3", stagingPath);
                DeleteResource("menu1-0.mpg_buttons.png", stagingPath);
                DeleteResource("menu1-0.mpg_highlight.png", stagingPath);
                DeleteResource("menu1-0.mpg_select.png", stagingPath);
            }
        }

        /// <summary>
        /// Starts the process and loops for as long as Wait(125) reports it has not finished,
        /// forwarding its stage progress each time. A true answer from the progress observers kills
        /// the process. Returns false on cancellation or a nonzero exit code, true otherwise. With
        /// reportProgress false there is no cancellation check while waiting.
        /// </summary>
        private bool RunResponsiveProcess(HostedProcess process, bool reportProgress)
        {
            bool escape = false;
            process.Start();
            while (!process.Wait(125))
            {
                if (reportProgress && ReportProgress(process.Stage, process.TotalStages, process.Progress))
                {
                    escape = true;
                    break;
                }
            }

            if (escape)
            {
                process.Kill();
                return false;
            }

            // Callers cannot tell a cancelled run from a failed one by the return value alone;
            // Create checks ExitCode for that in the spumux stage.
            if (process.ExitCode  != 0)
            return false;

            return true;
        }

        /// <summary>
        /// Runs the whole export and returns Success, Warning or Failed. Failures of the menu mplex
        /// stage, a missing start frame and cancellation during encoding give Failed; later tool
        /// failures and CCTVModelException give Warning. imageHeight selects the TV format and the
        /// height of every encoded movie frame.
        /// </summary>
        public UserOperationResult Create(TimeMode timeMode, VideoMode videoMode, int imageHeight)
        {
            Logger.WriteLine(LogLevel.Debug, "DVD Export > Start ");
            double imageWritingProgress = 0;
            bool escape = false;

            // Clears old resources first, because ExtractResource skips files that already exist
            // and would otherwise reuse copies from another format.
            DeleteResources(stagingPath);

            Graphics gfx;

            byte[] bits;

            // dvdformat also names the resource folder and the menu graphic to load.
            var dvdformat = "PAL";
            // Nominal frame duration in 100 ns ticks: 400,000 for PAL and 333,333.3 for NTSC, used
            // to turn timestamp gaps into frame counts.
            double nomDurationTicks = 400000;

            // Only a height of exactly 480 selects NTSC; any other height, such as 576, stays PAL.
            if (imageHeight == 480)
            {
                dvdformat = "NTSC";
                nomDurationTicks = 333333.3;
            }

            ExtractResources(stagingPath, dvdformat);

            #region menu generation

            OnMessageAvailable("Creating DVD menu");

            string menuPath = Path.Combine(stagingPath, "menu.m2v");
            // Opened before the try block; it is closed in the no-video branch and after the menu
            // frames are written.
            Stream menuStream = File.Create(menuPath);

            string vobPath = null;
            // Folder written by dvdauthor; it is removed again when authoring fails or a
            // CCTVModelException is caught.
            string videoTsPath = Path.Combine(stagingPath, "VIDEO_TS");

            try
            {
                // Seeks to the start time and skips non-video samples to get a still for the menu.
                // This loop keeps reading until a VideoSample arrives; the end of the stream fails
                // the export.
                ISample sample = exportVideoStream.GoToTime(new SvSeekParams(exportDefinition.StartTime));
                while (sample == null || !(sample is VideoSample))
                {
                    sample = exportVideoStream.GetNextSample(SvGetSampleParams.Default);
                    if (sample == null)
                    {
                        menuStream.Close();
                        OnMessageAvailable("No video to export after the start time");
                        return UserOperationResult.Failed;
                    }
                }
                var sourceVideoFrame = sample as VideoSample;

                // Scales the first frame to 360 x 288 and draws it at (176, 98) on the menu
                // graphic at that same size, so no second scaling happens.
                var smallVidFrame = new Bitmap(sourceVideoFrame.RawImage, new Size(360, 288));

                var assembly = Assembly.GetExecutingAssembly();
                var resName = "Welteria.LandaTor.Export.DVD.Resources." + dvdformat + ".menugraphic.png";
                var inStream = assembly.GetManifestResourceStream(resName);
                if (inStream == null)
                    throw new Exception("DVD binary resource " + resName +
                                        " not found in assembly. Fatal build error.");

                var slide = (Bitmap) Image.FromStream(inStream);

                gfx = Graphics.FromImage(slide);
                gfx.DrawImage(smallVidFrame, new Rectangle(176, 98, 360, 288));

                // The same slide is encoded 125 times, and stage 0 progress climbs from 0 to
                // 124/125.
                const int menuNumFrames = 125;
                for (int i = 0; i < menuNumFrames; i++)
                {
                    bool encoded = mpeg2Encoder.Encode(slide, out bits);
                    // The encoder may hold frames back and return no bytes; only non-empty output
                    // is written, and write errors are ignored.
                    if (encoded && bits.Length > 0)
                    {
                        try
                        {
                            menuStream.Write(bits, 0, bits.Length);
                        }
                        catch
                        {
                        }
                    }

                    // The cancel answer is ignored here, so the menu stage always completes.
                    ReportProgress(0, 6, (double) i/menuNumFrames);
                }

                menuStream.Close();
                mpeg2Encoder.Close();

                OnMessageAvailable("Multiplexing DVD menu");
                string menuStage1Path = Path.Combine(stagingPath, "menu.mpg");
                string silencePath = Path.Combine(stagingPath, "silence.ac3");
                
                // Combines menu.m2v with silence.ac3 into menu.mpg as stage 1 of 6.
                var mplex = new MplexProcess(menuPath, silencePath, menuStage1Path);
                mplex.Stage = 1;
                mplex.TotalStages = 6;
                mplex.StoreAllOutput = true;
                // On cancellation or failure both menu intermediates are removed and the export
                // stops as Failed.
                if (!RunResponsiveProcess(mplex, true))
                {
                    File.Delete(menuPath);
                    if (File.Exists(menuStage1Path))
                        File.Delete(menuStage1Path);

                    OnMessageAvailable("Multiplexing DVD menu failed");
                    Logger.WriteLine(LogLevel.Error, mplex.Error);
                    return UserOperationResult.Failed;
                }
                File.Delete(menuPath);

                string spuXmlPath = Path.Combine(stagingPath, "spumux.xml");
                string menuFinalPath = Path.Combine(stagingPath, "menu_final.mpg");
                OnMessageAvailable("Multiplexing DVD subitems");
                // Runs spumux with spumux.xml, feeding menu.mpg and writing menu_final.mpg as
                // stage 2 of 6.
                var spumux = new SpumuxProcess(spuXmlPath, menuStage1Path, menuFinalPath);
                spumux.Stage = 2;
                spumux.TotalStages = 6;
                spumux.StoreAllOutput = true;
                // RunResponsiveProcess returns false for both a kill and a nonzero exit; ExitCode
                // picks Warning for a nonzero code and Failed otherwise.
                if (!RunResponsiveProcess(spumux, true))
                {
                    // The output file is corrupted and thus deleted
                    if (File.Exists(menuFinalPath))
                        File.Delete(menuFinalPath);

                    Logger.WriteLine(LogLevel.Error, spumux.Error);
                    if (spumux.ExitCode != 0)
                    {
                        OnMessageAvailable("Multiplexing DVD subitems failed with exitcode " +
                                           spumux.ExitCode);
                        return UserOperationResult.Warning;
                    }
                    OnMessageAvailable("Multiplexing DVD subitems failed");
                    return UserOperationResult.Failed;
                }
                if (spumux.ExitCode != 0)
                {
                    OnMessageAvailable("Multiplexing DVD subitems failed with exitcode " +
                                       spumux.ExitCode);
                    return UserOperationResult.Warning;
                }
                #endregion

                #region movie generation

                // New encoder at the DVD frame width of 720 and the chosen height; the menu
                // encoder was closed above.
                mpeg2Encoder = new IppEncoder(IppEncoders.MPEG2Encoder);
                mpeg2Encoder.Init(720, imageHeight, 3);

                var outPath = Path.Combine(stagingPath, "out.m2v");

                OnMessageAvailable("Encoding MPEG2 stream");
                Stream outStream = File.Create(outPath);
                // Set when the elementary stream reaches 4 GiB, which stops encoding and is
                // reported after authoring.
                var maxSize = false;

                // readAheadFrame holds the sample fetched to measure the gap after currFrame; on
                // the next pass it is promoted to currFrame, and each sample is released once it
                // is replaced.
                VideoSample readAheadFrame = null;
                VideoSample currFrame = null;
                Image loadedImage;
                while (true)
                {
                    if (readAheadFrame != null)
                    {
                        if (currFrame != null)
                        {
                            currFrame.Release();
                            GC.Collect();
                        }
                        currFrame = readAheadFrame;
                    }
                    else
                    {
                        if (currFrame != null)
                            currFrame.Release();
                        // The cast yields null for a non-video sample, so such a sample ends the
                        // loop just as the end of the stream does.
                        currFrame = exportVideoStream.GetNextSample(SvGetSampleParams.Default) as VideoSample;

                        if (currFrame == null)
                            break;

                        // Samples without an image are released and skipped.
                        if (currFrame.RawImage == null)
                        {
                            currFrame.Release();
                            continue;
                        }
                    }
                    readAheadFrame = null;

                    loadedImage = currFrame.RawImage;

                    Graphics renderGfx = null;
                    PointF metadataBoxSize = new PointF(0, 0);

                    // Target box before the 15/16 width squeeze applied below: 768 * 15/16 = 720,
                    // the encoded width.
                    int mustFitPxWidth = 768;
                    int mustFitPxHeight = imageHeight;

                    // Renders the frame plus its metadata into a canvas twice the frame height,
                    // then crops to the box size the renderer returns (rounded to whole pixels).
                    // That image must fit 613 x 460 (768 - 155 = 613).
                    if (videoMode == VideoMode.IncludeMetadata)
                    {
                        loadedImage = new Bitmap(currFrame.RawImage.Width, currFrame.RawImage.Height*2);
                        renderGfx = Graphics.FromImage(loadedImage);
                        metadataBoxSize = VideoSampleRenderer.Render(renderGfx,
                            new RectangleF(0, 0, loadedImage.Width, loadedImage.Height), currFrame,
                            exportDefinition.HourCorrection, exportVideoStream.UnderlyingStream, "track name", false,
                            ProductIdentity.Current.HostEnvironment, true, "");
                        Bitmap newLoadedImage = new Bitmap((int) (metadataBoxSize.X + .5), (int) (metadataBoxSize.Y + .5),
                            PixelFormat.Format24bppRgb);
                        renderGfx.Dispose();
                        renderGfx = Graphics.FromImage(newLoadedImage);
                        renderGfx.DrawImageUnscaled(loadedImage, new Point(0, 0));
                        renderGfx.Dispose();
                        loadedImage.Dispose();
                        loadedImage = newLoadedImage;
                        mustFitPxWidth = 768 - 155;
                        mustFitPxHeight = 460;
                    }
                    else
                    {
                        // Without metadata the raw image is resampled to the stream's display size
                        // before fitting.
                        var dispSize = currFrame.Description.DisplaySize;
                        loadedImage = new Bitmap(loadedImage, dispSize);
                    }

                    Bitmap fitImage = null;
                    // Scales to the box height first and falls back to fitting the width when that
                    // overflows. A 1280 x 720 frame at height 576 gives scale 0.8 and width 1024 >
                    // 768, so scale 0.6, height 432 and a 720 x 432 image; a 640 x 480 frame gives
                    // width 768, which fits, so 720 x 576.
                    double scaleFactor = mustFitPxHeight/(double) loadedImage.Height;
                    var proposedAdjWidth = (int) Math.Round(loadedImage.Width*scaleFactor);
                    if (proposedAdjWidth > mustFitPxWidth)
                    {
                        scaleFactor = mustFitPxWidth/(double) loadedImage.Width;
                        int newHeight = (int) Math.Round(loadedImage.Height*scaleFactor);
                        if (newHeight > mustFitPxHeight)
                            newHeight = mustFitPxHeight;
                        // The width-bound branch always uses the full box width times 15/16 and
                        // clamps the height to the box.
                        fitImage = new Bitmap(loadedImage,
                            new Size((int) Math.Round(mustFitPxWidth*15/16.0), newHeight));
                    }
                    else
                        fitImage =
                            new Bitmap(loadedImage,
                                new Size((int) Math.Round(proposedAdjWidth*15/16.0), mustFitPxHeight));
                    // Both branches above replaced loadedImage with a new bitmap, so only that
                    // copy is disposed, never currFrame.RawImage.
                    loadedImage.Dispose();

                    // The fitted image is centred on a 720 x imageHeight frame; a 720 x 432 image
                    // at height 576 lands at offset (0, 72).
                    var videoFrame = new Bitmap(720, imageHeight);

                    int offsetY = (int) Math.Round((videoFrame.Height - fitImage.Height)/2.0);
                    int offsetX = (int) Math.Round((videoFrame.Width - fitImage.Width)/2.0);

                    gfx = Graphics.FromImage(videoFrame);
                    gfx.DrawImage(fitImage, new Point(offsetX, offsetY));

                    bool encoded = mpeg2Encoder.Encode(videoFrame, out bits);
                    if (encoded && bits.Length > 0)
                    {
                        outStream.Write(bits, 0, bits.Length);
                        // 4 * 1024^3 = 4,294,967,296 bytes; reaching it stops encoding with the
                        // frames written so far.
                        if (outStream.Length >= 4*1024.0*1024.0*1024.0)
                        {
                            maxSize = true;
                            break;
                        }
                    }

                    // In NoDuplicatesOrGaps mode each sample is written once; every other mode
                    // repeats frames so playback follows the timestamps.
                    if (timeMode != TimeMode.NoDuplicatesOrGaps)
                    {
                        long gap = 0;
                        // The next sample is fetched here only to measure the gap; it is kept in
                        // readAheadFrame and becomes currFrame on the next pass, so no sample is
                        // read twice or lost.
                        readAheadFrame = exportVideoStream.GetNextSample(SvGetSampleParams.Default) as VideoSample;
                        // Samples with no image are released and skipped here too.
                        while (readAheadFrame != null && readAheadFrame.RawImage == null)
                        {
                            readAheadFrame.Release();
                            readAheadFrame = exportVideoStream.GetNextSample(SvGetSampleParams.Default) as VideoSample;
                        }
                        if (readAheadFrame != null)
                        {
                            gap = readAheadFrame.TimeStamp.PlaybackTime - currFrame.TimeStamp.PlaybackTime;
                        }
                        else
                        {
                            // For the last sample one nominal frame is assumed, which rounds to 1
                            // and adds no copies.
                            gap = (long) nomDurationTicks;
                            readAheadFrame = null;
                        }

                        // Gap in 100 ns ticks divided by the nominal frame duration gives the
                        // frame count; e.g. a 2,000,000-tick gap at PAL's 400,000 ticks per frame
                        // rounds to 5, so the frame already written plus 4 copies fill the span. A
                        // gap under half a frame rounds to 0 and adds no copies.
                        int duplicateFrames = (int) Math.Round(gap/nomDurationTicks);

                        Logger.WriteLine(LogLevel.Debug, "DVD Export > duplicateFrames = {0}", duplicateFrames);

                        // Limit long runs of duplicate frames
                        if (timeMode == TimeMode.NoGaps && duplicateFrames > 1500)
                        {
                            Logger.WriteLine(LogLevel.Debug, "DVD Export > too many duplicates: skipping  gap");
                            duplicateFrames = 24;
                        }
 
                        // Copies start at 1 because the frame was already written once; each copy
                        // redraws the same fitted image and encodes the frame again.
                        maxSize = false;
                        for (int i = 1; i < duplicateFrames; ++i)
                        {
                            gfx.DrawImage(fitImage, new Point(offsetX, offsetY));
                            encoded = mpeg2Encoder.Encode(videoFrame, out bits);
                            if (encoded && bits.Length > 0)
                            {
                                outStream.Write(bits, 0, bits.Length);
                                if (outStream.Length > 4*1024.0*1024.0*1024.0)
                                {
                                    maxSize = true;
                                    break;
                                }
                            }
                        }
                        // A size stop inside the copy loop ends the outer loop too.
                        if (maxSize)
                            break;
                    }
                    gfx.Dispose();
                    videoFrame.Dispose();
                    fitImage.Dispose();

                    // Progress is the current frame's offset into the export span: a 600 s span
                    // with the frame at 150 s gives 0.25, which ReportProgress turns into 3/6 +
                    // 0.25/6, about 0.542 overall.
                    long diff = exportDefinition.EndTime.PlaybackTime - exportDefinition.StartTime.PlaybackTime;

                    imageWritingProgress =
                        (currFrame.TimeStamp.PlaybackTime - exportDefinition.StartTime.PlaybackTime)/(double) diff;
                    // Cancellation is honoured only here in the movie stage; the partial out.m2v
                    // is deleted and the result is Failed.
                    if (ReportProgress(3, 6, imageWritingProgress))
                    {
                        escape = true;
                        break;
                    }

                    // The check follows encoding, so the first frame past EndTime is still
                    // included.
                    if (currFrame.TimeStamp.PlaybackTime > exportDefinition.EndTime.PlaybackTime)
                        break;
                }

                outStream.Close();
                OnMessageAvailable("MPEG2 encoding finished");
                if (escape)
                {
                    if (File.Exists(outPath))
                        File.Delete(outPath);
                    return UserOperationResult.Failed;
                }

                vobPath = Path.Combine(stagingPath, "video.vob");

                // MPEG-PS erase multiplexed result from last multiplexer run
                if (File.Exists(vobPath))
                    File.Delete(vobPath);

                // Silence is the default audio track, replaced by MP2 only when an audio stream
                // produced a non-empty file.
                string audioStreamPath = silencePath;

                if (audioStream != null)
                {
                    audioStreamPath = Path.Combine(stagingPath, "out.mp2");
                    // Create MP2 audio stream
                    var exportAudio = new AudioStreamExportAdapter(audioStream, 0, exportDefinition.StartTime,
                        exportDefinition.EndTime);
                    // Encodes the audio between the export's start and end times into out.mp2.
                    var audioPipeline = new ExportPipeline(exportAudio, null, audioStreamPath);
                    audioPipeline.Run();

                    // If file is empty (it must contain at least MP2 headers) use the silent track
                    var audioFile = new FileInfo(audioStreamPath);
                    if (audioFile.Length == 0)
                        audioStreamPath = silencePath; // no audio
                }

                OnMessageAvailable("Multiplexing stream");
                // Stage 4 of 6 multiplexes out.m2v with the chosen audio into video.vob. When
                // mplex fails, the audio file deleted may be silence.ac3 itself; DeleteResources
                // later skips it because it is already gone.
                mplex = new MplexProcess(outPath, audioStreamPath, vobPath);
                mplex.Stage = 4;
                mplex.TotalStages = 6;
                mplex.StoreAllOutput = true;
                if (!RunResponsiveProcess(mplex, true))
                {
                    if (File.Exists(vobPath))
                        File.Delete(vobPath);
                    if (File.Exists(audioStreamPath))
                        File.Delete(audioStreamPath);

                    Logger.WriteLine(LogLevel.Error, mplex.Error);
                    return UserOperationResult.Warning;
                }
                OnMessageAvailable("Multiplexing finished");

                // out.m2v is removed only after a successful multiplex; on failure it stays in the
                // staging folder.
                if (File.Exists(outPath))
                    File.Delete(outPath);

                #endregion

                #region Authoring

                string dvdAuthXmlPath = Path.Combine(stagingPath, "dvdauthor.xml");
                string dvdOutPath = stagingPath;

                OnMessageAvailable("Authoring DVD structure");
                // Stage 5 of 6 runs dvdauthor over dvdauthor.xml into the staging folder. Progress
                // reporting is off, so this step cannot be cancelled while it runs.
                var dvdAuthor = new DVDAuthorProcess(dvdAuthXmlPath, dvdOutPath);
                dvdAuthor.Stage = 5;
                dvdAuthor.TotalStages = 6;
                dvdAuthor.StoreAllOutput = true;
                if (!RunResponsiveProcess(dvdAuthor, false))
                {
                    if (Directory.Exists(videoTsPath))
                        Directory.Delete(videoTsPath, true);
                    if (File.Exists(vobPath))
                        File.Delete(vobPath);
                    if (File.Exists(audioStreamPath))
                        File.Delete(audioStreamPath);
                    Logger.WriteLine(LogLevel.Error, dvdAuthor.Error);
                    return UserOperationResult.Warning;
                }

                // The multiplexed video and the audio track are deleted once authoring has
                // finished.
                if (File.Exists(vobPath))
                    File.Delete(vobPath);
                if (File.Exists(audioStreamPath))
                    File.Delete(audioStreamPath);

                // Called directly, so observers get stage 5 of 6 here rather than the 1-of-1 form
                // ReportProgress sends.
                OnProgress(5, 6, 1.0);
                OnMessageAvailable("DVD authoring finished");
                if (maxSize)
                {
                    OnMessageAvailable("Not all frames were written, as file size exceeded 4GB");
                }
                else
                    OnMessageAvailable("");
                #endregion

                // Delete resource files.
                DeleteResources(stagingPath);

                // The menu files are no longer needed.
                try
                {
                    // Menu intermediates are removed here, and any delete failure is ignored.
                    if (File.Exists(Path.Combine(stagingPath, "menu.mpg")))
                        File.Delete(Path.Combine(stagingPath, "menu.mpg"));
                    if (File.Exists(Path.Combine(stagingPath, "menu_final.mpg")))
                        File.Delete(Path.Combine(stagingPath, "menu_final.mpg"));

                    DeleteResources(stagingPath);
                }
                catch
                {
                }

                // Success is returned even when maxSize cut the movie short; that is reported only
                // through the message.
                return UserOperationResult.Success;
            }
            catch (CCTVModelException)
            {
                // Only CCTVModelException is handled; it removes the authored folder and video.vob
                // and returns Warning, while other exceptions propagate.
                OnMessageAvailable("Error authoring DVD");
                if (Directory.Exists(videoTsPath))
                    Directory.Delete(videoTsPath, true);
                if (File.Exists(vobPath))
                    File.Delete(vobPath);
                return UserOperationResult.Warning;
            }
        }

        /// <summary>
        /// Maps progress within a stage onto one overall fraction: stage/totalStages +
        /// progress/totalStages. For example, stage 1 of 6 at 0.5 gives 1/6 + 0.5/6 = 0.25,
        /// reported as stage 1 of 1.
        /// </summary>
        private bool ReportProgress(int stage, int totalStages, double progress)
        {
            double stageSize = (1.0/totalStages);
            double stageStart = ((double) stage/totalStages);

            double totalProgress = stageSize*progress + stageStart;
            return OnProgress(1, 1, totalProgress);
        }

        #region event MessageAvailable

        public event ExportEventHandler MessageAvailable;
        /// <summary>
        /// Last text passed to OnMessageAvailable while there were subscribers; handlers read it
        /// through Message.
        /// </summary>
        private string message;

        public string Message
        {
            get { return message; }
        }

        /// <summary>
        /// The text is stored only when someone is subscribed, and an empty string is stored
        /// without raising the event.
        /// </summary>
        protected virtual void OnMessageAvailable(string msg)
        {
            if (MessageAvailable != null)
            {
                message = msg;

                if (!string.IsNullOrEmpty(msg))
                    MessageAvailable(ExportEventType.Message);
            }
        }

        #endregion
    }


    /// <summary>
    /// Authors the DVD-Video structure using dvdauthor
    /// </summary>
    internal class DVDAuthorProcess : HostedProcess
    {
        /// <summary>
        /// Builds "dvdauthor -o &lt;output&gt; -x &lt;xml&gt;" with both paths quoted, running in
        /// the XML file's folder.
        /// </summary>
        public DVDAuthorProcess(string inputFile, string outputPath)
        {
            processStartInfo.FileName = "dvdauthor";
            processStartInfo.WorkingDirectory = Path.GetDirectoryName(inputFile);
            processStartInfo.Arguments = "-o \"" + outputPath + "\" -x \"" + inputFile + "\"";
        }
    }

    /// <summary>
    /// Writes a DVD-Video folder into an ISO image using mkisofs
    /// </summary>
    internal class MkisofsProcess : HostedProcess
    {
        /// <summary>
        /// Needs an existing input folder, otherwise it throws ArgumentException; mkisofs runs
        /// inside that folder with -dvd-video and writes the quoted output file.
        /// </summary>
        public MkisofsProcess(string inputPath, string outputFile)
        {
            if (!Directory.Exists(inputPath))
                throw new ArgumentException("Path must be an existing folder", "inputPath");

            processStartInfo.FileName = "mkisofs";
            processStartInfo.WorkingDirectory = inputPath;
            processStartInfo.Arguments = "-A LandaTor_1_2 -publisher LandaTor_1_2 -p LandaTor_1_2 " +
                                         "-dvd-video -V LandaTorExport_1_2 -o \"" + outputFile + "\" \"" + inputPath +
                                         "\"";
        }

        /// <summary>
        /// Looks for "% done" in stderr lines and parses the five characters before it; for example
        /// " 45.67% done" yields "45.67", which becomes 0.4567. Malformed numbers are logged rather
        /// than thrown.
        /// </summary>
        protected override void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e == null)
                return;

            string msg = e.Data;
            if (msg == null)
                return;

            int progLoc = msg.IndexOf("% done");
            if (progLoc != -1 && progLoc > 5)
            {
                string progString = msg.Substring(progLoc - 5, 5);
                try
                {
                    double prog = double.Parse(progString)/100.0;
                }
                catch (FormatException)
                {
                    Logger.WriteLine(LogLevel.Error, "Got unexpected output from mkisofs (format exception)");
                }
                catch (OverflowException)
                {
                    Logger.WriteLine(LogLevel.Error, "Got unexpected output from mkisofs (overflow exception)");
                }
            }
        }
    }


    /// <summary>
    /// Wraps mplex, and it estimates progress from the sector numbers that mplex prints for the
    /// video stream.
    /// </summary>
    internal class MplexProcess : HostedProcess
    {
        private long inputFileLength;
        private long inputFileSectors;

        public MplexProcess(string inputVideo, string inputAudio, string outputFile)
        {
            processStartInfo.FileName = "mplex";
            processStartInfo.WorkingDirectory = Path.GetDirectoryName(inputVideo);
            processStartInfo.Arguments = "-f8 -v2 -o \"" + outputFile + "\" \"" + inputVideo + "\" \"" + inputAudio +
                                         "\"";

            // Reads the video file's length up front, so constructing the wrapper already requires
            // the input file to exist.
            var fs = File.OpenRead(inputVideo);
            inputFileLength = fs.Length;
            fs.Close();

            // The estimated sector count uses 2048-byte sectors plus 100 of headroom; a
            // 204,800,000-byte file gives 100,000 + 100 = 100,100.
            inputFileSectors = inputFileLength/2048 + 100;
        }

        /// <summary>
        /// Acts only on lines containing both "Video e0:" and "sector="; everything after "sector="
        /// must parse as one integer. Values below the estimate set the inherited progress field,
        /// so 50,050 of 100,100 gives 0.5, and larger values are ignored so progress stays below 1.
        /// </summary>
        protected override void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e == null)
                return;

            string msg = e.Data;
            if (msg == null)
                return;

            int progLoc = msg.IndexOf("sector=");
            int videoLoc = msg.IndexOf("Video e0:");
            if (progLoc != -1 && videoLoc != -1)
            {
                if (msg.Length > progLoc + 7)
                {
                    string progString = msg.Substring(progLoc + 7);
                    try
                    {
                        int parsedProg = int.Parse(progString);
                        if (parsedProg < inputFileSectors)
                        {
                            progress = parsedProg/(double) inputFileSectors;
                        }
                    }
                    catch (FormatException)
                    {
                        Logger.WriteLine(LogLevel.Error, "Got unexpected output from mplex (format exception)");
                    }
                    catch (OverflowException)
                    {
                        Logger.WriteLine(LogLevel.Error, "Got unexpected output from mplex (overflow exception)");
                    }
                }
                else
                {
                    Logger.WriteLine(LogLevel.Error, "Got unexpected output from mplex (line too short after sector token)");
                }
            }
        }
    }

    internal class SpumuxProcess : HostedProcess
    {
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetShortPathName")]
        private static extern uint GetShortPathName(
            [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.LPTStr)] string lpszLongPath,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] System.Text.StringBuilder lpszShortPath,
            uint cchBuffer);

        private string inputFile;
        private string outputFile;

        /// <summary>
        /// spumux gets only the XML path as an argument; the MPEG stream goes in through stdin and
        /// comes back through stdout, both redirected here.
        /// </summary>
        public SpumuxProcess(string xmlDef, string inputFile, string outputFile)
        {
            // Create sets StoreAllOutput back to true after construction.
            StoreAllOutput = false;

            processStartInfo.FileName = "spumux";
            processStartInfo.Arguments = "\"" + xmlDef + "\"";
            processStartInfo.WorkingDirectory = Path.GetDirectoryName(inputFile);
            processStartInfo.RedirectStandardInput = true;
            processStartInfo.RedirectStandardOutput = true;
            this.inputFile = inputFile;
            this.outputFile = outputFile;
        }

        /// <summary>
        /// Replaces the hosted process with a fresh one using the same start info and with Exited
        /// events off.
        /// </summary>
        protected override void Reset()
        {
            process = new System.Diagnostics.Process();
            process.EnableRaisingEvents = false;
            process.StartInfo = processStartInfo;
        }

        /// <summary>
        /// The process must be started before either thread touches its standard streams. Both
        /// threads are background threads, so they do not keep the application alive.
        /// </summary>
        public override void Start()
        {
            Logger.WriteLine(LogLevel.Error, "SpuMux running in working directory {0} with commandline {1} {2}",
                processStartInfo.WorkingDirectory, processStartInfo.FileName, processStartInfo.Arguments);

            process.Start();

            new System.Threading.Thread(SpumuxToFileThreadProc)
                {IsBackground = true, Name = "Spumux-to-File"}.Start();
            new System.Threading.Thread(FileToSpumuxThreadProc) {IsBackground = true, Name = "File-to-Spumux"}.Start();
        }

        /// <summary>
        /// Copies the input file into spumux's stdin in 1 MiB chunks until the file reads 0 bytes.
        /// Access and IO errors end the copy quietly, and stdin is always closed so spumux sees end
        /// of input.
        /// </summary>
        private void FileToSpumuxThreadProc()
        {
            const int bufferSize = 1024*1024;
            var buffer = new byte[bufferSize];
            var size = 0;
            Stream inputFs = null;

            try
            {
                inputFs = File.OpenRead(inputFile);
                while (true)
                {
                    size = inputFs.Read(buffer, 0, buffer.Length);
                    if (size == 0)
                        break;
                    process.StandardInput.BaseStream.Write(buffer, 0, size);
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (IOException)
            {
            }
            finally
            {
                if (inputFs != null)
                    inputFs.Close();

                process.StandardInput.BaseStream.Close();
            }
        }

        /// <summary>
        /// Copies spumux's stdout into the output file until a read returns 0 bytes. Access and IO
        /// errors end the copy quietly, and both streams are closed in finally.
        /// </summary>
        private void SpumuxToFileThreadProc()
        {
            const int bufferSize = 1024*1024;
            var buffer = new byte[bufferSize];
            var size = 0;
            Stream outputFs = null;

            try
            {
                outputFs = File.Create(outputFile);
                while (true)
                {
                    size = process.StandardOutput.BaseStream.Read(buffer, 0, buffer.Length);
                    if (size == 0)
                        break;
                    outputFs.Write(buffer, 0, size);
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (IOException)
            {
            }
            finally
            {
                if (outputFs != null)
                    outputFs.Close();

                process.StandardOutput.BaseStream.Close();
            }
        }
    }
}
