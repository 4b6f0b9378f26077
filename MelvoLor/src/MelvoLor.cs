using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Threading;
using NLog;

namespace MelvoLor
{
    public class MelvoLor
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);

        private bool clientCreatedThisSession;
        private HttpClient httpClient;
        private string host;
        private int port;
        private string encoderPrefix;
        private string servicePrefix;
        private MemoryMappedFile memoryMappedFile;
        private string memoryMappedFileName;
        private byte[] imageBytes;
        public MelvoLor(string host, int port)
        {
            httpClient = new HttpClient();
            this.host = host;
            this.port = port;
            encoderPrefix = "http://" + host + ":" + port + "/api/Encoder/";
            servicePrefix = "http://" + host + ":" + port + "/api/Service/";

            logger.Debug("MelvoLor on {0}:{1}", host, port);
        }

        /// <summary>
        /// This loops without limit until a service answers. Each round launches a new process on a
        /// random port in 10000..19999, and the process for a failed port is neither killed nor
        /// disposed.
        /// </summary>
        public static MelvoLor CreateServer(string serverOutputPath, string serverExecutablePath = null)
        {
            if (serverExecutablePath != null && !File.Exists(serverExecutablePath))
            {
                throw new ArgumentException("serverExecutablePath");
            }

            if (!Directory.Exists(serverOutputPath))
            {
                throw new ArgumentException("serverOutputPath");
            }


            logger.Debug("MelvoLor.CreateServer");


            // Keep trying handshake attempts with multiple ports
            // Since this only normally succeeds if the OS gives the right port to the server
            Random rnd = new Random(System.DateTime.Now.Millisecond);
            // Seeding from the millisecond gives only 1000 possible sequences, so two calls in the
            // same millisecond pick the same ports.
            int randPort =  rnd.Next(10000,20000);

            MelvoLor client = null;

            JalleVoProcess process = null;

            while(true)
            {
                logger.Trace("Starting server process...");
                process = new JalleVoProcess(serverOutputPath, randPort, serverExecutablePath);
                process.Start();

                // A client for this round's port, so the handshake probes the service just started.
                client = new MelvoLor("localhost", randPort);

                logger.Trace("Starting handshake attempts");

                // Each attempt takes at least about 200 ms (a 100 ms sleep plus a 100 ms Wait), so
                // 100 attempts come to roughly 20 s per port.
                int maxAttempts = 100;

                int attempts = 0;
                bool succeeded = false;

                do
                {
                    // wait some time before starting requests
                    Thread.Sleep(100);

                    // Process failure. Keep trying a new port
                    if (process.Wait(100))
                    {
                        // If the process exits, the handshake is abandoned and a new port is
                        // tried.
                        break;
                    }

                    attempts++;
                    logger.Trace("Handshake attempt {0}", attempts);
                    succeeded = client.ServiceOK();
                }
                while (!succeeded && attempts < maxAttempts);

                if (succeeded)
                {
                    break;
                }

                // Try a new port:  either process exited, or handshake timed out
                randPort = rnd.Next(10000, 20000);
            }

            // Need to register for shutdown notification
            client.clientCreatedThisSession = true;

            return client;
        }

        public bool Create(string path, int width, int height, int samplerate, int channels)
        {
            FormUrlEncodedContent form = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("Path", path),
                new KeyValuePair<string, string>("Width", width.ToString()),
                new KeyValuePair<string, string>("Height", height.ToString()),
                new KeyValuePair<string, string>("Samplerate", samplerate.ToString()),
                new KeyValuePair<string, string>("Channels", channels.ToString()),
            });


            // The call blocks on .Result. A transport failure surfaces as an AggregateException;
            // only HTTP error statuses return false.
            HttpResponseMessage response = httpClient.PostAsync(encoderPrefix + "Create/", form).Result;
            if (response.IsSuccessStatusCode)
            {
                return true;
            }

            logger.Debug(String.Format("httpClient got error code. Response was {0}", response.ToString()));
            logger.Debug(response.Content.ReadAsStringAsync().Result);
            return false;
        }

        public bool ServiceOK()
        {
            logger.Trace("MelvoLor Handshaking with server");
            HttpResponseMessage response;
            try
            {
                response = httpClient.GetAsync(servicePrefix + "GetRunningStatus/").Result;
            }
            catch (AggregateException e)
            {
                // A port that nobody answers yet counts as a failed attempt.
                logger.Trace("MelvoLor no answer: {0}", e.InnerException.Message);
                return false;
            }

            

            logger.Trace("MelvoLor Response was {0}", response.Content.ReadAsStringAsync().Result);
            return response.IsSuccessStatusCode;
        }

        public bool Close()
        {
            // True only when the file was finished and, for a service started by CreateServer, the
            // shutdown was accepted.
            HttpResponseMessage response = httpClient.GetAsync(encoderPrefix + "Close/").Result;
            bool closed = response.IsSuccessStatusCode;
            if (imageBytes != null)
            {
                imageBytes = null;
            }
            if (memoryMappedFile != null)
            {
                memoryMappedFile.Dispose();
                memoryMappedFile = null;
                File.Delete(Path.Combine(Path.GetTempPath(), memoryMappedFileName));
                memoryMappedFileName = null;
            }
            if (clientCreatedThisSession)
            {
                response = httpClient.GetAsync(servicePrefix + "RequestShutdown/").Result;
                if (response.IsSuccessStatusCode && closed)
                {
                    return true;
                }
            }
            else if (closed)
            {
                return true;
            }

            logger.Debug("httpClient got error code. Response was:");
            logger.Debug(response.Content.ReadAsStringAsync().Result);
            return false;
        }

        public unsafe bool EncodeVideoMMF(long timestamp, IntPtr srcPtr, int length, int frameWidth, int frameHeight, int frameFormat)
        {
            string mmfGuid = Guid.NewGuid().ToString().Trim(new char[] { '{', '}' });

            // The name should be the same on both sides. We communicate it to the server
            string mmfName = memoryMappedFile == null ? "SVMMF_" + mmfGuid : memoryMappedFileName;

            FormUrlEncodedContent form = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("Timestamp", timestamp.ToString()),
                new KeyValuePair<string, string>("DataSize", length.ToString()),
                new KeyValuePair<string, string>("MMFName", mmfName),
                new KeyValuePair<string, string>("Width", frameWidth.ToString()),
                new KeyValuePair<string, string>("Height", frameHeight.ToString()),
                new KeyValuePair<string, string>("Format", frameFormat.ToString()),
            });

            // We should make the share memory lazily the first frame
            // because it is only at that point we will know how big it needs to be
            // its an assumption that it only needs to be allocated once 
            if (memoryMappedFile == null)
            {
                // The section is sized by the first frame's length. A later, larger length is
                // refused below rather than copied past the view.
                // Backed by a file of that name in the temporary folder, so that the service can
                // open the same map from its own process.
                memoryMappedFile = MemoryMappedFile.CreateFromFile(Path.Combine(Path.GetTempPath(), mmfName), FileMode.Create, null, length, MemoryMappedFileAccess.ReadWrite);
                memoryMappedFileName = mmfName;
            }

            // A fresh view is opened and disposed for every frame, while the mapping itself lives
            // until Close.
            MemoryMappedViewAccessor accessor = memoryMappedFile.CreateViewAccessor();
            if (length > accessor.Capacity)
            {
                accessor.Dispose();
                throw new ArgumentException("Passed in length is larger than the shared memory made for the first frame. It would appear the image size has changed: that's not supported by this client implementation.");
            }

            // Ideally we can write directly with pointers: SafeMemoryMappedViewHandle is sealed so we can't inherit to implement the unsafeway
            // we have to use the safe pointer
            byte* pointer = null;
            accessor.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);

            // The copy is complete before the POST is sent, so the service reads a finished frame.
            CopyMemory((IntPtr)pointer, srcPtr, (uint)length);

            accessor.SafeMemoryMappedViewHandle.ReleasePointer();
            accessor.Dispose();

            HttpResponseMessage response = httpClient.PostAsync(encoderPrefix + "EncodeVideoMMF/", form).Result;
            if (response.IsSuccessStatusCode)
            {
                return true;
            }

            logger.Debug(String.Format("httpClient got error code. Response was {0}", response.ToString()));
            logger.Debug(response.Content.ReadAsStringAsync().Result);
            return false;
        }

        public unsafe bool EncodeVideoMMF(long timestamp, byte[] data, int frameWidth, int frameHeight, int frameFormat)
        {
            int length = data.Length;
            // Pinning keeps the array from moving during the native copy.
            fixed (byte* dataPtr = data)
            {
                return EncodeVideoMMF(timestamp, (IntPtr)dataPtr, length, frameWidth, frameHeight, frameFormat);
            }
        }

        public bool EncodeVideo(long timestamp, byte[] data, int frameWidth, int frameHeight, int frameFormat)
        {
            MultipartFormDataContent multipartForm = new MultipartFormDataContent();
            FormUrlEncodedContent form = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("Timestamp", timestamp.ToString()),
                new KeyValuePair<string, string>("Width", frameWidth.ToString()),
                new KeyValuePair<string, string>("Height", frameHeight.ToString()),
                new KeyValuePair<string, string>("Format", frameFormat.ToString()),
            });

            var fileContent = new ByteArrayContent(data);

            // Fields and raw bytes travel as two parts of one multipart body with no part names
            // set.
            multipartForm.Add(form);
            multipartForm.Add(fileContent);
            

            HttpResponseMessage response = httpClient.PostAsync(encoderPrefix + "EncodeVideo/", multipartForm).Result;
            if (response.IsSuccessStatusCode)
            {
                return true;
            }

            logger.Debug(String.Format("httpClient got error code. Response was {0}", response.ToString()));
            logger.Debug(response.Content.ReadAsStringAsync().Result);
            return false;
        }

        public bool EncodeVideo(long timestamp, IntPtr scan0, int imageLength, int frameWidth, int frameHeight, int frameFormat, out long bytesSent)
        {
            // We should make the share memory lazily the first frame so we will know how big it needs to be

            // Design would normally be to pass the memory over
            if (imageBytes == null)
            {
                // The buffer size is fixed by the first call. A frame of a different size then
                // throws instead of reallocating.
                imageBytes = new byte[imageLength];
            }
            if (imageBytes.Length != imageLength)
            {
                throw new ArgumentException("Passed in imageLength doesn't match pre-allocated image buffer. It would appear the image size has changed: that's not supported by this client implementation.");
            }

            // Copy to process memory buffer
            Marshal.Copy(scan0, imageBytes, 0, imageBytes.Length);
            // The reported bytesSent is the buffer size, even if the MMF upload then fails.
            bytesSent = imageBytes.Length;


            // Now copy bytes over to server: MMF
            return EncodeVideoMMF(timestamp, imageBytes, frameWidth, frameHeight, frameFormat);
        }

        public unsafe bool EncodeVideo(long timestamp, Bitmap image, int frameWidth, int frameHeight, int frameFormat, out long bytesSent)
        {
            // Put it into byte array so we can send it over the network
            BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            // The service takes packed 24-bit BGR, 3 bytes per pixel: the lock converts other pixel
            // formats, and the rows are copied without their padding. For example, 640x480 gives
            // 921600 bytes.
            int rowLength = data.Width * 3;
            int imageLength = rowLength * data.Height;
            byte[] packed = new byte[imageLength];
            for (int row = 0; row < data.Height; row++)
            {
                Marshal.Copy(data.Scan0 + row * data.Stride, packed, row * rowLength, rowLength);
            }

            // Bits stay locked while the frame is uploaded, and an exception here would leave them
            // locked.
            bool result;
            fixed (byte* packedPtr = packed)
            {
                result = EncodeVideo(timestamp, (IntPtr)packedPtr, imageLength, frameWidth, frameHeight, frameFormat, out bytesSent);
            }

            image.UnlockBits(data);
            return result;
        }

        public bool EncodeAudio(long timestamp, int samplerate, int channels, byte[] data)
        {
            MultipartFormDataContent multipartForm = new MultipartFormDataContent();
            FormUrlEncodedContent form = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("Timestamp", timestamp.ToString()),
                new KeyValuePair<string, string>("Samplerate", samplerate.ToString()),
                new KeyValuePair<string, string>("Channels", channels.ToString()),
            });

            var fileContent = new ByteArrayContent(data);

            multipartForm.Add(form);
            multipartForm.Add(fileContent);
            

            HttpResponseMessage response = httpClient.PostAsync(encoderPrefix + "EncodeAudio/", multipartForm).Result;
            if (response.IsSuccessStatusCode)
            {
                return true;
            }

            logger.Debug(String.Format("httpClient got error code. Response was {0}", response.ToString()));
            logger.Debug(response.Content.ReadAsStringAsync().Result);
            return false;
        }

        public void Test()
        {
            var response = httpClient.GetAsync(encoderPrefix + "Test/").Result;
        }
    }
}
