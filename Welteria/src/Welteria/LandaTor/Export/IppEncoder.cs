/*
 * Wraps a native encoder library through P/Invoke. The constructor gets a native handle for the
 * chosen encoder, and that handle is passed to every native call. Init sets the frame size and
 * channel count. The public Encode overloads feed bitmaps, video samples, raw bytes or an empty
 * input to the native Encode call. Every call writes into one shared buffer, and a right-sized
 * array is copied out of it before returning. Close releases the handle only when the native close
 * succeeds.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Welteria.CCTVModel;

namespace Welteria.LandaTor.Export {
    class IppEncoder : IIppEncoder {
        [DllImport("IppEncodersDll.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GetIppEncoder(int encoderId);

        [DllImport("IppEncodersDll.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ReleaseIppEncoder(IntPtr handle);

        [DllImport("IppEncodersDll.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool Initialise(IntPtr handle, int width, int height, int channels);

        [DllImport("IppEncodersDll.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool Encode(IntPtr handle, IntPtr input, int inputLength, 
            byte[] output, int outputLength, out int compressedLength);

        [DllImport("IppEncodersDll.dll", EntryPoint = "Close", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool cppClose(IntPtr handle);

        /// <summary>
        /// Set back to zero only by a successful Close.
        /// </summary>
        private IntPtr handle = IntPtr.Zero;
        /// <summary>
        /// Shared output buffer of 524288 bytes, whose length is passed to the native call as the
        /// output capacity. Every encode on this instance writes here, so the compressed output can
        /// never exceed this size.
        /// </summary>
        private byte[] tempBuffer;

        public IppEncoder(IppEncoders encoderId) {
            tempBuffer = new byte[524288];

            handle = GetIppEncoder((int)encoderId);
        }

        public bool Init(int width, int height, int channels) {
            return Initialise(handle, width, height, channels);
        }

        /// <summary>
        /// The native call writes into the shared buffer and reports through the out parameter how
        /// many bytes it wrote.
        /// </summary>
        private bool Encode(IntPtr data, int dataLength, out int compressedDataLength) {
            compressedDataLength = 0;

            return Encode(handle, data, dataLength, tempBuffer, tempBuffer.Length, out compressedDataLength);
        }

        private bool Encode(Bitmap image, out int compressedDataLength) {
            // The bits are locked as 24bpp RGB, so each pixel is three bytes whatever the bitmap's
            // own format; the row length below relies on this.
            BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height),
                ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            // The encoder takes packed rows, so rows padded to the stride are copied out without
            // their padding. For example, 640x480 gives 640*480*3 = 921600 bytes.
            int rowLength = image.Width * 3;
            byte[] packed = new byte[rowLength * image.Height];
            for (int y = 0; y < image.Height; y++)
                Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), packed, y * rowLength, rowLength);
            // The packed array is pinned so the garbage collector cannot move it while native code
            // reads it through the raw pointer. It is unpinned right after the call.
            GCHandle pinned = GCHandle.Alloc(packed, GCHandleType.Pinned);
            bool retVal = Encode(pinned.AddrOfPinnedObject(), packed.Length,
                out compressedDataLength);
            pinned.Free();

            // Unlocked only after the rows are copied, because Scan0 is valid only while the bits
            // are locked.
            image.UnlockBits(data);
            return retVal;
        }

        public bool Encode(VideoSample sample, out byte[] compressedData) {
            bool retVal = false;
            int compressedDataSize = 0;

            compressedData = null;

            // Bytes are copied out of the shared buffer only when encoding reports success. On
            // failure compressedData stays null and false is returned.
            if (Encode(sample.RawImage, out compressedDataSize)) {
                compressedData = new byte[compressedDataSize];
                Array.Copy(tempBuffer, compressedData, compressedDataSize);
                retVal = true;
            }

            return retVal;
        }

        public bool Encode(Bitmap image, out byte[] compressedData) {
            bool retVal = false;
            int compressedDataSize = 0;

            compressedData = null;
            if (Encode(image, out compressedDataSize)) {
                compressedData = new byte[compressedDataSize];
                Array.Copy(tempBuffer, compressedData, compressedDataSize);
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// The caller's bytes are copied into unmanaged memory so the native call gets a fixed
        /// pointer. Unlike the bitmap overloads, the output array is built from the reported size
        /// whatever the result.
        /// </summary>
        public bool Encode(byte[] data, out byte[] compressedData) {
            bool retVal = false;
            int compressedDataSize = 0;

            IntPtr dataPtr = Marshal.AllocHGlobal(data.Length);
            Marshal.Copy(data, 0, dataPtr, data.Length);

            retVal = Encode(handle, dataPtr, data.Length,
                tempBuffer, tempBuffer.Length, out compressedDataSize);

            Marshal.FreeHGlobal(dataPtr);
            compressedData = new byte[compressedDataSize];
            Array.Copy(tempBuffer, compressedData, compressedDataSize);

            return retVal;
        }

        /// <summary>
        /// Sends no input, a zero pointer with length 0, and returns whatever bytes the encoder
        /// reports, whatever the result.
        /// </summary>
        public bool Encode(out byte[] compressedData) {
            bool retVal = false;
            int compressedDataSize = 0;

            retVal = Encode(handle, IntPtr.Zero, 0, tempBuffer, tempBuffer.Length,
                out compressedDataSize);

            compressedData = new byte[compressedDataSize];
            Array.Copy(tempBuffer, compressedData, compressedDataSize);

            return retVal;
        }

        /// <summary>
        /// If the native close fails, the handle is kept rather than released, so Close can be
        /// called again.
        /// </summary>
        public bool Close() {
            bool retVal = cppClose(handle);
            if (retVal) {
                ReleaseIppEncoder(handle);
                handle = IntPtr.Zero;
            }
            return retVal;
        }
    }
}
