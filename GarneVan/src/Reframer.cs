/*
 * Regroups audio from its source into frames of a fixed byte size, as an encoder with a fixed
 * frame size needs. MoveNext copies bytes from source frames into per-plane staging buffers until
 * a full block is staged or the source ends. The Frame getter turns the staged block into a new
 * frame and empties the staging. A size of zero or less makes the class a pass-through. Output
 * timestamps start at the first source frame's Pts and advance by one block's duration for each
 * frame built.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace GarneVan
{
    using FFMpegNet;
	using FFMpegNet.AVCodec;
	using FFMpegNet.AVUtil;

	public class Reframer : IFrameSource
	{
		public Reframer(IFrameSource frameSource, int outputFrameSizeBytes)
		{
            if(frameSource == null)
                throw new System.ArgumentNullException("frameSource");

            this.frameSource = frameSource;
            this.outputFrameSizeBytes = outputFrameSizeBytes;

            // Only a positive size sets up staging; in pass-through mode these fields keep their
            // defaults.
            if(this.outputFrameSizeBytes > 0)
            {
                bytesInStaging = 0;
                bytesAtInput = 0;
                inputFrame = null;
                inputPTS = long.MinValue;
                msTimebase = new AVRational(1, 1000);
            }
		}

        public void MoveNext()
        {
            if(outputFrameSizeBytes <= 0)
            {
                frameSource.MoveNext();
                return;
            }

            /* Device to take a section of the incoming frame and copy it into the staging buffer */
            int FillStaging()
            {
                // size is what the staging still lacks. The return value is what it still lacks
                // after the copy, so 0 means a full block.
                int size = outputFrameSizeBytes - bytesInStaging;

                int copy = Math.Min(size, bytesAtInput);
                if(copy > 0)
                {
                    // The staging buffers are created once, on the first copy, from the first
                    // input frame's layout, and that layout is not checked again for later frames.
                    if(stagingBuffers == null)
                    {
                        stagingBuffers = new List<byte[]>();
                        numberOfPlanes = 0;

                        // count planes
                        if(AVSampleFormatHelper.IsPlanar(inputFrame.SampleFormat))
                        {
                            // For planar formats, the plane count is the number of non-null data
                            // pointers.
                            for(int i = 0; i < AVFrame.AV_NUM_DATA_POINTERS; ++i)
                            {
                                System.IntPtr p = inputFrame.GetData(i);
                                if(p != System.IntPtr.Zero)
                                    ++numberOfPlanes;

                            }
                        }
                        else numberOfPlanes = 1;

                        // Example: 4608 bytes over 2 planes gives 2304 bytes per plane, while 4607
                        // would throw.
                        if(outputFrameSizeBytes % numberOfPlanes != 0)
                            throw new ArgumentException("Deferred: outputFrameSizeBytes must be a multiple of the number of planes");

                        // Although, in the main, it seems that the array isn't equally divided between the planes;
                        // Dunno what to do about that, so ignore it
                        bytesPerPlane = outputFrameSizeBytes / numberOfPlanes;

                        for(int i = 0; i < numberOfPlanes; ++i)
                            stagingBuffers.Add(new byte[bytesPerPlane]);
                    }

                    // Each plane gets an equal share of the copy. The source offset is the bytes
                    // already taken from this frame and the destination offset is the bytes
                    // already staged, both divided by the plane count. For example, with 2 planes
                    // a copy of 1000 moves 500 bytes from each plane.
                    for(int i = 0; i < numberOfPlanes; ++i)
                    {
                        IntPtr p = inputFrame.GetData(i);
                        System.IntPtr srcPtr = new System.IntPtr(
                            p.ToInt64() +
                            (inputFrame.Size - bytesAtInput) / numberOfPlanes);
                        Marshal.Copy(
                            srcPtr, stagingBuffers[i],
                            bytesInStaging / numberOfPlanes,
                            copy / numberOfPlanes);
                    }

                    totalBytesSupplied += copy;

                    bytesInStaging += copy;
                    bytesAtInput -= copy;
                }

                return size - copy;
            }

            /* Release the previously supplied output frame */
            if(outputFrame != null)
            {
                // The frame the getter built is released here, so the next Frame read builds a
                // fresh one from the newly staged bytes.
                outputFrame.Release();
                outputFrame = null;
            }

            /* Main loop of MoveNext */
            for(;;)
            {
                // The loop stops as soon as a block is full. Otherwise it fetches the next source
                // frame once the current one is used up, and it stops at the source's end with a
                // partial block. Only the Frame getter empties the staging, so if Frame is not
                // read, the next MoveNext finds the block still full and does nothing, and no
                // block is skipped.
                if(FillStaging() == 0)
                    break;

                if(bytesAtInput <= 0)
                {
                    if(inputFrame != null)
                        inputFrame.Release();

                    frameSource.MoveNext();
                    inputFrame = frameSource.Frame as AVAudioFrame;
                    if(inputFrame == null)
                    {
                        bytesAtInput = 0;
                        break;
                    }

                    // The reference keeps the frame's data alive while bytes are still copied out
                    // of it across later MoveNext calls. It is released when the frame is used up.
                    inputFrame.AddRef();
                    ++totalFramesConsumed;
                    totalBytesConsumed += inputFrame.Size;
                    bytesAtInput = inputFrame.Size;
                    inputSampleFormat = inputFrame.SampleFormat;
                    inputChannels = inputFrame.Channels;
                    inputSampleRate = inputFrame.SampleRate;
                    inputPTS = inputFrame.Pts;

                    // outputPTS is taken only from the first source frame. Later timing comes from
                    // counting bytes, not from the source's Pts.
                    if(outputPTS == long.MinValue)
                        outputPTS = inputPTS;

                    int sampleSize = AVSampleFormatHelper.BytesPerSample(inputSampleFormat);

                    if(outputFrameSizeBytes % (inputChannels * sampleSize) != 0)
                        throw new System.ArgumentException("Delayed error - this object was initialised with an invalid output frame size. It needs to be a multiple of the samplesize * channels.");

                    // Example: stereo S16 at 44100 Hz gives 1000/(2×44100×2) ≈ 0.00567 ms per
                    // byte. A 4608-byte block then lasts about 26.1 ms, rounded to 26 and rescaled
                    // into the source time base.
                    msPerByte = 1000.0f / (inputChannels * inputSampleRate * sampleSize);
                    ptsDeltaInStream = AVRational.RescaleQ((long)Math.Round(outputFrameSizeBytes * msPerByte), msTimebase, frameSource.TimeBase);
                }
            }
        }

        public AVFrame Frame
        {
            get
            {
                // In pass-through mode the source's frame is returned unchanged.
                if(outputFrameSizeBytes <= 0)
                    return frameSource.Frame;

                if(outputFrame == null)
                {
                    // With nothing staged after the source ends, null signals the end. A partly
                    // filled last block still yields a frame of full size.
                    if(bytesInStaging == 0)
                        return null;

                    ++totalFramesSupplied;

                    // The sample count per channel is bytes / (channels × bytes per sample), for
                    // example 4608/(2×2) = 1152.
                    outputFrame = new AVAudioFrame(
                        inputSampleFormat,
                        outputFrameSizeBytes / (inputChannels * AVSampleFormatHelper.BytesPerSample(inputSampleFormat)),
                        inputChannels, inputSampleRate);

                    outputFrame.AddRef();

                    // outputFrame may be planar format or not
                    // - if it is planar format, each plane is a channel
                    // - if it is not planar format, channels are interleaved on the first plane
                    if(AVSampleFormatHelper.IsPlanar(outputFrame.SampleFormat))
                    {
                        // In the planar case, staging buffer i is copied for each channel i, so
                        // the plane count found earlier has to match the channel count.
                        for(int i = 0; i < outputFrame.Channels; ++i)
                        {
                            Marshal.Copy(
                                stagingBuffers[i], 0,
                                outputFrame.GetData(i), outputFrame.GetLineSize(i)
                            );
                        }
                    }
                    else
                    {
                        Marshal.Copy(
                            stagingBuffers[0], 0,
                            outputFrame.GetData(0), outputFrame.GetLineSize(0)
                        );
                    }

                    // The frame takes the running timestamp, which then advances by one block's
                    // duration in the source time base.
                    outputFrame.Pts = outputPTS;
                    bytesInStaging = 0;

                    outputPTS += (long)Math.Round(ptsDeltaInStream);
                }

                return outputFrame;
            }
        }

        public int StreamIndex
        {
            get { return frameSource.StreamIndex; }
            set { frameSource.StreamIndex = value;}
        }

        public AVRational TimeBase
        {
            get { return frameSource.TimeBase; }
        }

        AVAudioFrame inputFrame, outputFrame;

        IFrameSource frameSource;
        int outputFrameSizeBytes;

        List<byte[]> stagingBuffers;
        int bytesInStaging;

        int     bytesAtInput;
        AVSampleFormat      
                inputSampleFormat;
        int     inputChannels;
        int     inputSampleRate;
        long    inputPTS;
        /// <summary>
        /// long.MinValue marks that no source frame has set the starting timestamp yet.
        /// </summary>
        long    outputPTS = long.MinValue;

        int     numberOfPlanes, bytesPerPlane;

        double  msPerByte;
        double  ptsDeltaInStream;
        AVRational
                msTimebase;

        long    totalFramesConsumed, totalBytesConsumed;
        long    totalFramesSupplied, totalBytesSupplied;
    }
}
