using System.IO;

namespace Welteria.Utils
{
    /// <summary>
    /// A path as the export code builds it, with Windows separators ("D:\export" + "\" +
    /// "clip.avi"): BasePath is the folder, Key the last part, FullPath the two joined with this
    /// platform's separator.
    /// </summary>
    public class WelteriaPath
    {
        public WelteriaPath(string path)
        {
            path = path ?? "";
            int last = path.LastIndexOfAny(new[] { '\\', '/' });
            BasePath = last < 0 ? "" : path.Substring(0, last).Replace('\\', Path.DirectorySeparatorChar);
            Key = path.Substring(last + 1);
            FullPath = BasePath.Length == 0 ? Key : Path.Combine(BasePath, Key);
        }

        public string BasePath { get; private set; }

        public string Key { get; private set; }

        public string FullPath { get; private set; }
    }
}
