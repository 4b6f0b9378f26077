/*
 * Groups the CachedVideoFile entries gathered for one CachedFolder, kept in the order they were
 * added. VideoFile reads by index and returns null outside 0 to FileCount-1 rather than throwing.
 */
using System;
using System.Collections.Generic;

namespace Welteria.FileOpenWizard
{
    /// <summary>
    /// A folder representation holding links to all video files in the folder.
    /// </summary>
    internal class CachedVideoFolder
    {
        private CachedFolder folder;
        private List<CachedVideoFile> videoFiles;

        public CachedVideoFolder(CachedFolder folder)
        {
            this.folder = folder;
            this.videoFiles = new List<CachedVideoFile>();
        }

        public CachedFolder Folder
        {
            get { return this.folder; }
        }

        public int FileCount
        {
            get { return videoFiles.Count; }
        }

        public CachedVideoFile VideoFile(int index)
        {
            if (index < 0 || index >= videoFiles.Count)
            {
                return null;
            }
            else
            {
                return videoFiles[index];
            }
        }

        public bool AddVideoFile(CachedVideoFile videoFile)
        {
            for (int i = 0; i < videoFiles.Count; i++)
            {
                // Duplicates are found by reference, so two distinct objects for the same file are
                // both kept; returning false tells the caller nothing was added.
                if (videoFiles[i] == videoFile)
                {
                    return false;
                }
            }
            videoFiles.Add(videoFile);
            return true;
        }
    }
}
