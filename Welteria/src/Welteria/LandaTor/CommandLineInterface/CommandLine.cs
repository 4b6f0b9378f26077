using System;
using System.IO;
using Welteria.CCTVModel;

namespace Welteria.LandaTor.CommandLineInterface
{
    /// <summary>
    /// The viewer's command line: LandaTor [file [decoderName]]. The file is opened at start-up with
    /// the named decoder, or auto-detected (DecoderInfo.Unknown) when none is named or the name is
    /// not one of the decoders.
    /// </summary>
    public class CommandLine
    {
        private readonly DecoderCollection decoderCollection;

        public CommandLine(DecoderCollection decoderCollection)
        {
            this.decoderCollection = decoderCollection;
            selectedDecoder = DecoderInfo.Unknown;
        }

        public bool hasLoadPath { get; private set; }

        public string loadPath { get; private set; }

        public DecoderInfo selectedDecoder { get; private set; }

        public void Parse(string[] args)
        {
            if (args == null || args.Length == 0 || String.IsNullOrEmpty(args[0]))
                return;

            // Made absolute now: start-up then moves the working directory to the program's folder.
            loadPath = Path.GetFullPath(args[0]);
            hasLoadPath = true;

            if (args.Length > 1)
            {
                selectedDecoder = decoderCollection.FindDecoder(args[1]);
                if (selectedDecoder == DecoderInfo.Unknown)
                {
                    Logger.WriteLine(LogLevel.Warning, "CommandLine > no decoder named {0}; the file's decoder will be detected", args[1]);
                }
            }
        }
    }
}
