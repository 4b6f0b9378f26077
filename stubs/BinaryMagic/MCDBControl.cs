// Stand-in for BinaryMagic's MCDB disc-burner control (a device). The one "burner" it offers is a
// file: the appSettings key BurnerDiscFile names it. Without that setting there is no burner.
// Burning an ISO image copies it to that file, with the blocks written counted as it goes.
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace BinaryMagic
{
    public delegate void DoneEvent(int DeviceId, bool Failed);

    public class MCDBControl
    {
        private const int BlockSize = 2048;
        private readonly string discFile = ConfigurationManager.AppSettings["BurnerDiscFile"];
        private int selected = -1;
        private volatile bool abort;
        private long blocksWritten, imageBlocks;

        public string AuthorizationKey { get; set; }
        public string AuthorizationName { get; set; }
        public bool FinalizeDisc { get; set; }

        public event DoneEvent OnWriteDone;

        public short DeviceCount()
        {
            return (short)(string.IsNullOrEmpty(discFile) ? 0 : 1);
        }

        public bool SelectDevice(int index)
        {
            if (index < 0 || index >= DeviceCount())
                return false;
            selected = index;
            return true;
        }

        public bool DeviceIsBurner()
        {
            return selected == 0;
        }

        public string DeviceName(int index)
        {
            return "Disc file " + discFile;
        }

        /// <summary>Ready when the disc file's folder exists.</summary>
        public bool Writable()
        {
            return selected == 0 && Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(discFile)));
        }

        public void EnableConsoleEvents()
        {
        }

        /// <summary>Starts copying the image to the disc file; OnWriteDone reports the end.</summary>
        public bool BurnISOImage(string isoPath)
        {
            if (!Writable() || !File.Exists(isoPath))
                return false;
            abort = false;
            blocksWritten = 0;
            imageBlocks = (new FileInfo(isoPath).Length + BlockSize - 1) / BlockSize;
            int device = selected;
            new Thread(() =>
            {
                bool failed = false;
                try
                {
                    using (FileStream input = File.OpenRead(isoPath))
                    using (FileStream output = File.Create(discFile))
                    {
                        byte[] block = new byte[BlockSize];
                        int read;
                        while (!abort && (read = input.Read(block, 0, block.Length)) > 0)
                        {
                            output.Write(block, 0, read);
                            Interlocked.Increment(ref blocksWritten);
                        }
                    }
                    failed = abort;
                }
                catch (IOException)
                {
                    failed = true;
                }
                if (OnWriteDone != null)
                    OnWriteDone(device, failed);
            }) { IsBackground = true }.Start();
            return true;
        }

        public int BlocksWritten()
        {
            return (int)Interlocked.Read(ref blocksWritten);
        }

        public int ImageSize()
        {
            return (int)Math.Max(1, imageBlocks);
        }

        public void AbortOperation()
        {
            abort = true;
        }
    }
}
