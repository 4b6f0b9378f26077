using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Welteria.FileOpenWizard
{
    /// <summary>
    /// While searching for video files, use this to keep track of the the 
    /// video files we have found so far.
    /// </summary>
    internal class CachedFolder
    {
        /// <summary>
        /// Use this to make the tree of cached folders. If there is an object
        /// here, it is because this is where the searches are planned to be.
        /// </summary>
        CachedFolder parent;

        /// <summary>
        /// A value that is always the parent's depth+1
        /// </summary>
        int depth;

        /// <summary>
        /// The name of this folder
        /// </summary>
        string folderName;

        /// <summary>
        /// Set if we have determined which subfolders there are, useful to keep track of 
        /// which folders we have searched.
        /// </summary>
        bool allSubFoldersKnown;

        /// <summary>
        /// Subfolders are kept sorted.
        /// </summary>
        List<CachedFolder> subFolders;

        /// <summary>
        /// Set if we have determined which files are in this folder, useful to keep track of 
        /// if we have searched the folder.
        /// </summary>
        bool allFilesKnown;

        /// <summary>
        /// Not heavily used, but subfolders are kept sorted.
        /// </summary>
        List<CachedFile> files;

        /// <summary>
        /// Create a folder named by the input. 
        /// </summary>
        /// <param name="path">The full path to the folder.</param>
        /// <returns>The newly created folder object.</returns>
        /// <exception cref="ArgumentException">Thrown if the input is not a full path.</exception>
        public static CachedFolder Create(string path)
        {
            // if path is not an absolite path, an exception is thrown.
            System.IO.Path.GetFullPath(path); // dirty trick

            // the last folder counts only when the path ends with \, so add one if it is missing.
            if (!path.EndsWith(separator.ToString()))
                path += separator;
            
            // Directory.Exists runs before the rooted check, so a relative path to an existing
            // folder is tested against the process's current directory. Either failure gives null,
            // not an exception.
            if (!Directory.Exists(path))
            {
                // no directory.
                return null;
            }

            if (!System.IO.Path.IsPathRooted(path))
            {
                // not absolute path. e.g. "c:dir\" is rooted, but not absolute.
                return null;
            }
            
            // split by \ alone. Current way is a bit crude for assuming "\\?\UNC\" is on Vista and non at XP.
            string[] parts = path.Split(System.IO.Path.DirectorySeparatorChar);
            
            //0 = "c:", "Program Files", "Welteria", "Video Client", "image.bmp" i.e."".
            // last is removed, as the path ends with \

            CachedFolder top = new CachedFolder(parts[0]);  // e.g. "C:"
            // Create builds a fresh chain each time, so two calls on the same path give two
            // separate trees that share no nodes.
            top.depth = 0;

            // skip first, as that is the 'drive' e.g. "C:" aback AND last which is the not folder in the path.
            for (int i = 1; i < parts.Length - 1; i++)
            {
                // Only the parts between the drive and the last separator become folders. For
                // "C:\a\b\" the parts are "C:", "a", "b" and "", so the chain is C: > a > b;
                // "C:\a\b" got its trailing separator above, so it gives the same chain.
                CachedFolder cf = new CachedFolder(parts[i]);
                // AddSubFolder sets the depth from the parent, so the folder at parts[i] gets
                // depth i.
                top.AddSubFolder(cf);
                // prepare for next lap.
                top = cf;
            }
            
            // how much do we rember.
            return top;
        }

        /// <summary>
        /// Create a new object of this type telling the name of the folder this object
        /// represents.
        /// Note that this is not public, so only this class can create objects.
        /// </summary>
        /// <param name="folderName">The name of the folder represented.</param>
        private CachedFolder(string folderName)
        {
            this.folderName = folderName;
            this.parent = null;

            // we don't know anything.
            allSubFoldersKnown = false;
            allFilesKnown = false;

            // an empty list of subfolders we know of.
            subFolders = new List<CachedFolder>();
            // an empty list of files we know of.
            files = new List<CachedFile>();
        }

        /// <summary>
        /// Internal function to add a new folder to the subfolders
        /// </summary>
        /// <param name="cf">The new folder.</param>
        private void AddSubFolder(CachedFolder cf)
        {
            // The parent link and the depth must be set here, as MinimalCommonFolder, SharesPath
            // and NextDown walk Parent and compare Depth.
            cf.parent = this;

            // most be initialized as depth is known later, so it must be patched later anyway, 
            // at the time of insertion we know.
            cf.depth = this.depth + 1;

            // This appends without sorting and without a duplicate check. The two internal callers
            // make sure the name is new in this folder.
            subFolders.Add(cf);
        }

        /// <summary>
        /// Retrieving the CachedFile object for the file in ths folder with the 
        /// specified name will give a link to its parent.
        /// </summary>
        public CachedFolder Parent
        {
            get { return parent; }
        }

        /// <summary>
        /// A value that is always the parent's depth+1
        /// </summary>
        public int Depth
        {
            get { return depth; }
        }

        /// <summary>
        /// The name of the folder this object refers to.
        /// </summary>
        public string FolderName
        {
            get { return folderName; }
        }

        /// <summary>
        /// Retrieve a list of all the subfolders for this folder. May list 
        /// folders that are not caches, if this call is made for the first 
        /// time.
        /// </summary>
        /// <returns>An array of the subfolders.</returns>
        public CachedFolder[] GetSubFolders()
        {
            // The disk is read once. Later calls return the cached list even if folders were
            // created or removed on disk since.
            if (!allSubFoldersKnown)
            {
                GetFoldersInternal();
            }

            return subFolders.ToArray();
        }

        /// <summary>
        /// Retrieve a subfolder telling its name. Note that it is possible 
        /// that the folder does not exist (then null is returned).
        /// </summary>
        /// <param name="subFolderName">The name of the subfolder, cf. FolderName.</param>
        /// <returns>A CachedFolder object.</returns>
        public CachedFolder GetSubFolder(string subFolderName)
        {
            if (subFolderName == null || subFolderName == string.Empty)
            {
                return null;
            }

            // ".." goes up through the cached tree, not the disk, so at the root it gives null.
            if (subFolderName == @"..")
            {
                return Parent;
            }

            if (!allSubFoldersKnown)
            {
                GetFoldersInternal();
            }

            for (int i = 0; i < subFolders.Count; i++)
            {
                // Names are compared case-insensitively, to match Windows file names.
                if (string.Compare(subFolders[i].FolderName, subFolderName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    return subFolders[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Internal funcion to retrieve the folders.
        /// </summary>
        private void GetFoldersInternal()
        {
            // Any failure (no access, folder gone) leaves an empty listing but still marks the
            // folder as searched, so it is not retried.
            string[] fullPaths = null;
            try
            {
                // all complete paths.
                fullPaths = Directory.GetDirectories(this.Path);
                
                // a dirty sort, fullpaths are sorted by some unknown value.
                Array.Sort<string>(fullPaths);
                
                for (int i = 0; i < fullPaths.Length; i++)
                {
                    // we just want the name of the folder, not the whole path.
                    fullPaths[i] = System.IO.Path.GetFileName(fullPaths[i]);
                }

                // obviously not every name give the same sort as fullpath, so do it again.
                Array.Sort<string>(fullPaths);
            }
            catch (Exception)
            {
                // couldnt find or access the folder.
                fullPaths = null;
            }

            // if the folder couldnt be accessed, nothing is found. We call it done anyway.
            if (fullPaths != null)
            {
                // Folders already made by Create are kept as they are, and only missing names are
                // added. Because Create appended them first, the list is not fully sorted when
                // known folders come before the disk names.
                foreach (string s in fullPaths)
                {
                    // search deep in cache to see if we already know about it.
                    // we might as well have started at the root as we could have created more than we have seen.
                    bool found = false;
                    foreach (CachedFolder c in subFolders)
                    {
                        // This is an exact, case-sensitive compare, unlike GetSubFolder. A cached
                        // name that differs only in case from the disk name gets a second entry.
                        found = c.FolderName == s;
                        if (found)
                        {
                            break;
                        }
                    }

                    // add folder to list.
                    if (!found)
                    {
                        // The names were already cut to file names above, so normally no separator
                        // is left here.
                        int pos = s.LastIndexOf(separator);
                        string name = (pos < 0 ? s : s.Substring(pos + 1));
                        AddSubFolder(new CachedFolder(name));
                    }
                }
            }

            allSubFoldersKnown = true;
        }

        /// <summary>
        /// Retrieve a list of the files in this folder. May list 
        /// files that are not caches, if this call is made for the first 
        /// time.
        /// </summary>
        /// <returns></returns>
        public CachedFile[] GetFiles()
        {
            if (!allFilesKnown)
            {
                GetFilesInternal();
            }

            return files.ToArray();
        }

        /// <summary>
        /// Retrieve a file in this folder telling its name. Note that it is 
        /// possible that the file does not exist (then null is returned).
        /// </summary>
        /// <param name="fileName">The name of the file, cf. FileName</param>
        /// <returns>A CachedFile objevt</returns>
        public CachedFile GetFile(string fileName)
        {
            if (fileName == null || fileName == string.Empty)
            {
                return null;
            }

            if (!allFilesKnown)
            {
                GetFilesInternal();
            }

            for (int i = 0; i < files.Count; i++)
            {
                if (string.Compare(files[i].FileName, fileName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    return files[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Internal method to retrieve the list of files.
        /// </summary>
        private void GetFilesInternal()
        {
            string[] fullPaths = null;
            try
            {
                // all complete paths.
                fullPaths = Directory.GetFiles(this.Path);

                // a dirty sort, fullpaths are sorted by some unknown value.
                Array.Sort<string>(fullPaths);
            }
            catch (Exception)
            {
                // couldnt find or access the folder.
                fullPaths = null;
            }

            // even if we already know about previous files, we redo it all.
            files.Clear();

            if (fullPaths != null)
            {
                foreach (string path in fullPaths)
                {
                    // This keeps the part after the last separator, then strips anything before a
                    // ':', so the stored name never contains a separator or a colon.
                    int pos = path.LastIndexOf(separator);
                    string name = (pos < 0 ? path : path.Substring(pos + 1));
                    // what is all this around?
                    pos = name.LastIndexOf(':');
                    name = (pos < 0 ? name : name.Substring(pos + 1));
                    // Unlike folders, the file list is rebuilt from scratch, so CachedFile objects
                    // handed out before are not the ones in the new list.
                    files.Add(new CachedFile(this, name));
                }
            }

            // This sorts with CachedFile's own comparison, not the string sort above.
            files.Sort();
            allFilesKnown = true;
        }

        /// <summary>
        /// Return the full path to this folder.
        /// </summary>
        public string Path
        {
            get
            {
                // The path is rebuilt on every call by walking up to the root, so the cost grows
                // with depth.
                System.Text.StringBuilder sb = new System.Text.StringBuilder(FolderName);
                CachedFolder parent = Parent;
                while (parent != null)
                {
                    sb.Insert(0, separator);
                    sb.Insert(0, parent.FolderName);

                    parent = parent.Parent;
                }

                // the root has no parent, but we want a "c:\"
                if (Parent == null)
                {
                    // Only the root gets a trailing separator: the root gives "C:\", while C: > a
                    // gives "C:\a" with no trailing separator.
                    sb.Append(separator);
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Return the length of the path.
        /// </summary>
        public int PathLength
        {
            get
            {
                // This sums the name lengths only and leaves out separators, so it is shorter than
                // Path.Length. For C: > a it gives 3, but "C:\a" is 4 characters.
                int length = this.FolderName.Length;
                // the root has parent==null.
                if (parent != null)
                {
                    length += parent.PathLength;
                }
                return length;
            }
        }

        /// <summary>
        /// Return the next folder downwards from this one, but there must be
        /// a path to the endPoint.
        /// path back to the endpoint. 
        /// </summary>
        public CachedFolder NextDown(CachedFolder endPoint)
        {
            // find the ancestor to endpoint n this that is a direct child
            // afunction could be written, but I dont want to create new
            // objects.
            CachedFolder down = endPoint;
            // This walks up from endPoint and returns the ancestor whose parent is this. It gives
            // null if endPoint is this or is not below it.
            while (down != null && down != this)
            {
                if (down.Parent == this)
                {
                    return down;
                }
                down = down.Parent;
            }

            return null;
        }

        /// <summary>
        /// Build a list of all cachedfolders on the cut up the graph from this object, including
        /// all parent dirs of this. The list is editable by the caller.
        /// Naive implementation.
        /// </summary>
        /// <returns>A list of CachedFolders, may contain itself.</returns>
        public static List<CachedFolder> GetFullFolderList(string path)
        {
            List<CachedFolder> list = new List<CachedFolder>();

            // A new chain is built, so the list starts at the deepest folder of the path, not at
            // the drive, and its nodes are not shared with other trees.
            CachedFolder cf = Create(path);
            if (cf != null)
            {
                cf.AddSubFoldersToList(list);
            }

            return list;
        }

        public static List<CachedFolder> GetFullFolderList(CachedFolder folder)
        {
            List<CachedFolder> list = new List<CachedFolder>();

            if (folder != null)
            {
                folder.AddSubFoldersToList(list);
            }

            return list;
        }

        /// <summary>
        /// Add a folder to the listand all the subfolders.
        /// </summary>
        /// <param name="list">Where to add it.</param>
        private void AddSubFoldersToList(List<CachedFolder> list)
        {
            // This is a pre-order walk. It lists every subfolder from the disk, so on a large tree
            // it can touch many folders.
            list.Add(this);
            foreach (CachedFolder cf in this.GetSubFolders())
            {
                cf.AddSubFoldersToList(list);
            }
        }

        /// <summary>
        /// Return the folder that is the root of both this and the input parameter.
        /// If the input is null, null is returned.
        /// </summary>
        public CachedFolder MinimalCommonFolder(CachedFolder cf)
        {
            if (cf == null)
            {
                return null;
            }

            CachedFolder left = this;
            CachedFolder right = cf;

            // flatten depths first.
            while (left.Depth > right.Depth)
            {
                // Depth is measured from each tree's own root, so folders from different Create
                // calls never share an object and the result is null.
                left = left.Parent;
            }
            while (left.Depth < right.Depth)
            {
                right = right.Parent;
            }
            // flatten until paths are same.
            while (left != null && right != null && left != right)
            {
                // Both sides are at equal depth here, so they reach null together if no common
                // node exists.
                left = left.Parent;
                right = right.Parent;
            }

            return left;
        }

        /// <summary>
        /// Return true if the input and this one shares all holder dirs.
        /// Note that if the input is null, they share all folders.
        /// Note that this is no recursive.
        /// </summary>
        public bool SharesPath(CachedFolder cf)
        {
            // if the input is null, all folders are regarded as shared.
            if (cf == null)
            {
                return true;
            }

            // traverse to root of shorter folder.
            CachedFolder left = this;
            CachedFolder right = cf;

            if (left.Depth < right.Depth)
            {
                // Left is made the deeper one, and only it climbs. The result is true when the
                // shallower folder is the same object as left's ancestor, or left itself.
                left = cf;
                right = this;
            }

            while (left.Depth > right.Depth)
            {
                left = left.Parent;
            }

            return left == right;
        }

        public override string ToString()
        {
            return this.Path;
        }

        // I hate type something for a function two get a constant
        private static char separator = System.IO.Path.DirectorySeparatorChar;
    }
}
