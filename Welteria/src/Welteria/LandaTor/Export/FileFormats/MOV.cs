/*
 * Describes the QuickTime MOV export format, with "mov" as both name and extension. Its
 * parameterless constructor lets a saved configuration recreate it by class name.
 */
using System.Reflection;

namespace Welteria.LandaTor.Export.FileFormats
{
    [Obfuscation(Feature = "rename", Exclude = true)]
    public class MOV : IExportFileFormat
    {
        public MOV ()
        {
        }

        public string Name
        {
            get { return "mov"; }
        }

        public string PermittedExtension
        {
            get { return "mov"; }
        }

        public string Description
        {
            get { return "Quicktime MOV file"; }
        }
    }
}
