/*
 * Bundles a file path, a video stream, a video sample and a page source into one object. All four
 * are set once in the constructor and have private setters, so outside code cannot change them.
 * The constructor accepts any values, including null.
 */
using System.IO;
using System.Windows.Forms;

using Welteria.Export;
using Welteria.Export.Test;
using Welteria.LibraryCmd;
using EvmeMex;
using Welteria.LandaTor;
using Welteria.LandaTor.Plugins;
using Welteria.LandaTor.Export;
using Welteria.LandaTor.XML;
using Welteria.LandaTor.MVC.View;
using Welteria.CCTVModel;
using Welteria.FileOpenWizard;

namespace Welteria.LandaTor.MVC.Controller
{
    public class ExportSampleDefinition
    {
        public ExportSampleDefinition(string path, VideoStream stream, VideoSample sample, IPageSource pageSource)
        {
            Path = path;
            Stream = stream;
            Sample = sample;
            PageSource = pageSource;
        }

        public string Path { get; private set; }
        public VideoStream Stream { get; private set; }
        public VideoSample Sample { get; private set; }
        public IPageSource PageSource { get; private set; }
    }
}
