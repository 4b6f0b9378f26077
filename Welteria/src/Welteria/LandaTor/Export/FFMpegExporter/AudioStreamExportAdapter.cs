/*
 * Turns the decoded audio samples of one audio stream into reference-counted FFmpeg audio frames,
 * one per sample, for samples up to endTime. The constructor seeks to startTime, takes the format
 * from the first usable sample, builds that sample's frame and steps the stream back. Each
 * MoveNext then reads one sample, releases the previous frame and builds the next. Frame
 * timestamps count from the first sample read, in a time base of one tick per audio sample. Frame
 * becomes null once a sample lies past endTime or the stream raises a model error.
 */
using System;
using GarneVan;
using FFMpegNet;
using FFMpegNet.AVCodec;
using Welteria.CCTVModel;
using System.Runtime.InteropServices;
using FFMpegNet.AVUtil;

namespace Welteria.LandaTor.Export.FFMpegExporter
{
    // Unmanaged DLL's contains a RtlMoveMemory() function that moves a block of memory from one address to another.
    // This function is replacing C++'s memcpy() or CopyMemory().

    class AudioStreamExportAdapter : IFrameSource
    {
        Welteria.CCTVModel.AudioStream stream;
        AudioSample currentSample;

        int streamIndex;
        
        AVAudioFrame currentFrame;
       

        Welteria.CCTVModel.SvSampleTime startTime, 
            endTime, 
            firstAvailableSampleTime;

        AVRational timeBase;
        AVRational msTimebase;


        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source,
            [MarshalAs(UnmanagedType.U4)]  uint Length);

        public AudioStreamExportAdapter(Welteria.CCTVModel.AudioStream stream, int streamIndex,
            Welteria.CCTVModel.SvSampleTime startTime, Welteria.CCTVModel.SvSampleTime endTime)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            
            this.stream = stream;
            this.streamIndex = streamIndex;
            this.startTime = startTime;
            this.endTime = endTime;

            try
            {
                this.currentSample = this.stream.GoToTime(new Welteria.CCTVModel.SvSeekParams(startTime)) as AudioSample;
            }
            catch (Welteria.CCTVModel.EndOfStreamBeforeStartException)
            {
                // If the seek raises EndOfStreamBeforeStartException, the next sample from the
                // stream's current position is taken instead of failing.
                this.currentSample = this.stream.GetNextSample(SvGetSampleParams.Default) as AudioSample;
            }

            // Only one DataMissing sample is skipped; a second one in a row is used as it is.
            if (this.currentSample.SampleState == SampleState.DataMissing)
            {
                this.currentSample = this.stream.GetNextSample(SvGetSampleParams.Default) as AudioSample;                
            }


            this.AudioSampleDescription = currentSample.Description;

            firstAvailableSampleTime = this.currentSample.TimeStamp;
            // One tick per sample at the stream's sample rate; at 8000 Hz a tick is 125
            // microseconds.
            this.timeBase = new AVRational(1, AudioSampleDescription.SampleRate);
            this.msTimebase = new AVRational(1, 1000);

            currentFrame = MakeFrameFromSample(this.currentSample);
            // This reference is the one MoveNext releases before it replaces or clears the frame.
            currentFrame.AddRef();

            // The first MoveNext reads the next sample, so the stream is stepped back over the
            // first one, as the video adapter does, or that block would be lost.
            try
            {
                this.stream.GetPreviousSample(SvGetSampleParams.Default);
            }
            catch (Welteria.CCTVModel.EndOfStreamBeforeStartException)
            {
            }
        }


        private AVAudioFrame MakeFrameFromSample(AudioSample sample)
        {

            int dataLength = sample.UncompressedData.Length;

            // Bytes are divided by the size of one interleaved 16-bit sample across all channels:
            // 3200 bytes in stereo give 3200 / (2 × 2) = 800 samples per channel.
            int nSamples = dataLength / (AVSampleFormatHelper.BytesPerSample(AVSampleFormat.AV_SAMPLE_FMT_S16)
                 * AudioSampleDescription.Channels);

            AVAudioFrame frame = new AVAudioFrame(AVSampleFormat.AV_SAMPLE_FMT_S16,
                nSamples, AudioSampleDescription.Channels, AudioSampleDescription.SampleRate);
            // Guards the single copy below, which writes dataLength bytes into plane 0, against a
            // frame that allocated a different size.
            if (dataLength != frame.Size)
            {
                throw new InvalidOperationException("Audio frame size does not match the sample data length");
            }

            System.Runtime.InteropServices.Marshal.Copy(sample.UncompressedData, 0, frame.GetData(0), dataLength);

            // frame pts is just frame timestamp in ms, using timebase of 1/1000.
            long playbackTimeMS = (long)((sample.TimeStamp.PlaybackTime - firstAvailableSampleTime.PlaybackTime) / (double)TimeSpan.TicksPerMillisecond);
            // Milliseconds since the first sample are rescaled to the sample-rate time base: a
            // sample 250 ms in at 8000 Hz gets pts 250 × 8000 / 1000 = 2000.
            frame.Pts = AVRational.RescaleQ(playbackTimeMS, msTimebase, timeBase);
    

            return frame;
        }


        public AudioSampleDescription AudioSampleDescription { get; private set; }

        #region IFrameSource Members

        public void MoveNext()
        {
            // The loop repeats only when the stream raises OperationNotDoneException; every other
            // path leaves after one pass.
            while (true)
            {
                try
                {
                    this.currentSample = this.stream.GetNextSample(SvGetSampleParams.Default) as AudioSample;
                    if (this.currentFrame != null)
                    {
                        this.currentFrame.Release();
                        this.currentFrame = null;
                    }

        
                    SvSampleTime sampleTimestamp = this.currentSample.TimeStamp;

                    // The comparison is strict, so a sample stamped exactly at endTime still
                    // becomes a frame. Past it, the old frame has already been released and Frame
                    // stays null.
                    if (sampleTimestamp.PlaybackTime > this.endTime.PlaybackTime)
                    {
                        break;
                    }

                    this.currentFrame = MakeFrameFromSample(this.currentSample);
                    this.currentFrame.AddRef();
                }
                catch (Welteria.CCTVModel.OperationNotDoneException)
                {
                    continue;
                }
                catch (Welteria.CCTVModel.CCTVModelException ex)
                {
                    // Any other model error is logged at INFO level and ends the sequence by
                    // clearing both the sample and the frame.
                    Logger.WriteLine(LogLevel.INFO, ex.Message);
                    this.currentSample = null;
                    if (this.currentFrame != null)
                    {
                        this.currentFrame.Release();
                        this.currentFrame = null;
                    }
                }

                break;
            }

        }
        public FFMpegNet.AVCodec.AVFrame Frame
        {
            get { return this.currentFrame; }
        }

        public FFMpegNet.AVUtil.AVRational TimeBase
        {
            get { return this.timeBase; }
        }

        public int StreamIndex
        {
            get { return this.streamIndex; }
            set { this.streamIndex = value; }
        }
        #endregion


    }
}
