/*
 * Wraps a native encoder library so managed code can write video and audio into one output. Create
 * is given a path, image size, sample rate and channel count; frames are then passed with
 * timestamps, and Close ends the work. The native calls take no handle, so nothing in this class
 * ties a frame to a particular Create. The Stream overloads copy the data into per-instance
 * buffers, pin them and forward to the IntPtr overloads.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.IO;
using NLog;

namespace JalleVo
{
    public class WelteriaEncoderWrapper
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Reused across video Stream calls, and reallocated only when a stream's length differs
        /// from the previous buffer's length.
        /// </summary>
        private byte[] videoDataBuffer;
        /// <summary>
        /// Kept separate from the video buffer, so alternating audio and video frames of different
        /// sizes don't keep reallocating one shared buffer.
        /// </summary>
        private byte[] audioDataBuffer;

    #region DllImport

        [DllImport("WelteriaEncoderWrapper", EntryPoint = "Create", CallingConvention = CallingConvention.Cdecl)]
        extern private static int _Create(
            string path,
            int imageWidth,
            int imageHeight,
            int sampleRate,
            int channels);

        [DllImport("WelteriaEncoderWrapper", EntryPoint = "EncodeVideoFrame", CallingConvention = CallingConvention.Cdecl)]
        extern private static int _EncodeVideoFrame(
            Int64 timestamp,
            IntPtr data,
            int size,
            int frameWidth,
            int frameHeight,
            int frameFormat);

        [DllImport("WelteriaEncoderWrapper", EntryPoint = "EncodeAudioFrame", CallingConvention = CallingConvention.Cdecl)]
        private extern static int _EncodeAudioFrame(
            Int64 timestamp,
            IntPtr data,
            int size,
            int sampleRate,
            int channels);

        [DllImport("WelteriaEncoderWrapper", EntryPoint = "Close", CallingConvention = CallingConvention.Cdecl)]
        extern private static int _Close();

    #endregion

        public WelteriaEncoderWrapper()
        {
        }

        public int Create(string path, int imageWidth, int imageHeight, int sampleRate, int channels)
        {
            logger.Debug("EncoderWrapper.Create(path:{0}, width:{1}, height:{2}, sampleRate:{3}, channels:{4})", path, imageWidth, imageHeight, sampleRate, channels);
            // Returns the native result code unchanged, unlike the encode methods, which turn it
            // into a bool.
            return _Create(path, imageWidth, imageHeight, sampleRate, channels);
        }

        public bool EncodeVideoFrame(Int64 timestamp, IntPtr data, int size, int frameWidth, int frameHeight, int frameFormat)
        {
            logger.Debug("EncodeVideoFrame (with IntPtr)");
            // A native result of 0 gives true, and any other code gives false.
            return _EncodeVideoFrame(timestamp, data, size, frameWidth, frameHeight, frameFormat) == 0;
        }

        public unsafe bool EncodeVideoFrame(Int64 timestamp, System.IO.Stream stream, int frameWidth, int frameHeight, int frameFormat = 2)
        {
            logger.Debug("EncodeVideoFrame (with Stream)");
            // Rewinds so the whole stream is sent wherever the caller left its position, which
            // needs a seekable stream.
            stream.Seek(0, SeekOrigin.Begin);

            if (videoDataBuffer == null || videoDataBuffer.Length != stream.Length)
            {
                videoDataBuffer = new byte[stream.Length];
            }

            // A single Read may return fewer bytes than asked for, so the stream is copied to its end.
            stream.CopyTo(new MemoryStream(videoDataBuffer));

            // Pinning stops the garbage collector moving the buffer while native code reads
            // through the pointer. The pointer is valid only inside this block.
            fixed (byte* ptr = videoDataBuffer)
            {
                return EncodeVideoFrame(timestamp, new IntPtr(ptr), videoDataBuffer.Length, frameWidth, frameHeight, frameFormat);
            }
        }

        public bool EncodeAudioFrame(Int64 timestamp, IntPtr data, int size, int sampleRate, int channels)
        {
            logger.Debug("EncodeAudioFrame (with IntPtr)");
            return _EncodeAudioFrame(timestamp, data, size, sampleRate, channels) == 0;
        }

        public unsafe bool EncodeAudioFrame(Int64 timestamp, System.IO.Stream stream, int samplerate, int channels)
        {
            logger.Debug("EncodeAudioFrame (with Stream)");
            // Same rewind as the video overload, for the same reason.
            stream.Seek(0, SeekOrigin.Begin);

            if (audioDataBuffer == null || audioDataBuffer.Length != stream.Length)
            {
                audioDataBuffer = new byte[stream.Length];
            }

            // A single Read may return fewer bytes than asked for, so the stream is copied to its end.
            stream.CopyTo(new MemoryStream(audioDataBuffer));

            fixed (byte* ptr = audioDataBuffer)
            {
                // The size passed is the buffer length, which matches stream.Length.
                return EncodeAudioFrame(timestamp, new IntPtr(ptr), audioDataBuffer.Length, samplerate, channels);
            }
        }

        public int Close()
        {
            logger.Debug("Close");
            // Returns the native result code as is.
            return _Close();
        }
    }

}
