/*
 * Represents a file by its name and a link to its folder, so the full path is rebuilt on demand by
 * walking up the folder chain instead of being stored. Files sort by name alone, ignoring case
 * under the invariant culture.
 */
using System.Globalization;
using System.IO;
using System.Text;

namespace Welteria.FileOpenWizard {
    internal class CachedFile : System.IComparable<CachedFile> {
        private CachedFolder parent;
        private string fileName;

        public CachedFile(CachedFolder parent, string fileName) {
            this.parent = parent;
            this.fileName = fileName;
        }
        public CachedFolder Parent {
            get { return parent; }
        }

        public string FileName {
            get { return fileName;  }
        }

        /// <summary>
        /// Prepends each ancestor's name and a separator, innermost folder first. For example,
        /// a.txt in b inside c gives c\b\a.txt on Windows. With no parent the path is just the file
        /// name.
        /// </summary>
        public string Path {
            get {
                StringBuilder stb = new StringBuilder(FileName);

                for (CachedFolder node = Parent; node != null; node = node.Parent) {
                    stb.Insert(0, separator);
                    stb.Insert(0, node.FolderName);
                }

                return stb.ToString();
            }
        }

        /// <summary>
        /// Counts the characters Path would produce without building the string, one separator per
        /// ancestor. For the same example this is 5, then 5+1+1 = 7, then 7+1+1 = 9.
        /// </summary>
        public int PathLength {
            get {
                int length = FileName.Length;
                for (CachedFolder node = Parent; node != null; node = node.Parent) {
                    length = length + 1 + node.FolderName.Length;
                }
                return length;
            }
        }

        public override string ToString() {
            return Path;
        }

        #region IComparable<CachedFile> Members

        /// <summary>
        /// Only names are compared, so files with equal names in different folders compare as
        /// equal.
        /// </summary>
        public int CompareTo(CachedFile other) {
            return string.Compare(FileName, other.FileName, true, CultureInfo.InvariantCulture);
        }

        #endregion

        private static char separator = System.IO.Path.DirectorySeparatorChar;
    }
}
