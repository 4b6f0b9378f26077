using System;
using System.Collections.Generic;
using System.IO;

namespace Welteria.FileOpenWizard
{
    /// <summary>
    /// This class is responsible for matching path portions associated with a disk, on a per disk level.
    /// A collection of these is owned by VideoSearchRule.
    /// </summary>
    class VideoPathRule
    {
        // holds the description of the directory this rule is designed to match.
        private NamePattern[] directoryPart;

        // holds the file name of the file this rule is designed to match.
        private NamePattern fileName;

        /// <summary>
        /// Private constructor for path rule objects.
        /// </summary>
        /// <param name="directoryName">The directory portion of the search rule.</param>
        /// <param name="fileName">The filename portion of the search rule.</param>
        private VideoPathRule(NamePattern[] directoryName, NamePattern fileName)
        {
            this.directoryPart = directoryName;
            this.fileName = fileName;
        }

        /// <summary>
        /// Create a new search rule.
        /// </summary>
        /// <param name="parts">A list of pattern parts already defined (matches encountered names against previous rules).</param>
        /// <returns>A new pattern rule, or null if the source string was bad.</returns>
        public static VideoPathRule Make(string source, int startIndex, int length, List<PatternPart> parts)
        {
            List<NamePattern> rules = new List<NamePattern>();

            if ((source == null) || (length < 1) || (startIndex < 0) || ((startIndex + length) > source.Length))
            {
                return null;
            }

            // we do not support absolute paths in this version - all paths are relative
            if (source[startIndex] == System.IO.Path.DirectorySeparatorChar)
            {
                return null;
            }
            else if ((length >= 2) && (source[startIndex + 1] == ':'))
            {
                return null;
            }

            int start = startIndex;
            for (int idx = startIndex; idx < (startIndex + length); idx++)
            {
                if (source[idx] == System.IO.Path.DirectorySeparatorChar)
                {
                    NamePattern pat = NamePattern.Make(source, start, idx - start, parts);

                    if (pat == null)
                    {
                        return null;
                    }

                    rules.Add(pat);
                    start = idx + 1;
                }
            }

            // The remaining text after the last separator becomes the file name pattern; for
            // "dir\\file" with startIndex 0, start is 4 and length 8 gives 4 characters.
            NamePattern patFile = NamePattern.Make(source, start, length - (start - startIndex), parts);

            if (patFile == null)
            {
                return null;
            }

            return new VideoPathRule(rules.ToArray(), patFile);
        }

        /// <summary>
        /// Iterates a disk to generate a collection of file / regexp context maps.  A recursive function.
        /// </summary>
        /// <param name="folder">Folder to base the search on.</param>
        /// <param name="context">The current state of the match (empty at start).</param>
        /// <returns>The rule list... or a empty list.</returns>
        public List<PatternPartValueListWithFile> FindFiles(CachedFolder folder, PatternPartValueList context)
        {
            List<PatternPartValueListWithFile> result = new List<PatternPartValueListWithFile>();
            FindFilesInternal(folder, 0, context, result);
            return result;
        }

        private void FindFilesInternal(CachedFolder basePath, int depth, PatternPartValueList context, List<PatternPartValueListWithFile> result)
        {
            CachedFolder currentBase = basePath;

            // Directory parts that resolve fully from the context are followed directly; the loop
            // stops at the first part that still needs matching against real folder names.
            for (; depth < directoryPart.Length; depth++)
            {
                NamePattern pat = directoryPart[depth];

                // Only go down if we have a valid context
                string resolvedPath = pat.Resolve(context);

                if (resolvedPath == null)
                {
                    break;
                }

                // Get new folder. Accumulate base.
                currentBase = currentBase.GetSubFolder(resolvedPath);

                // Return right away if our path does not exist
                if (currentBase == null)
                {
                    return;
                }
            }
            if (depth < directoryPart.Length)
            {
                // create new context using current base folder.
                NamePattern pat = directoryPart[depth];

                // Each subfolder whose name matches the pattern extends the context and recurses
                // with the next depth, so one rule can yield many matches.
                foreach (CachedFolder subFolder in currentBase.GetSubFolders())
                {
                    string folderName = subFolder.FolderName;
                    PatternPartValueList folderContext = pat.Match(folderName, 0, folderName.Length, context);

                    if (folderContext != null)
                    {
                        string resolvedPath = pat.Resolve(folderContext);

                        if (resolvedPath != null)
                        {
                            CachedFolder newfolder = currentBase.GetSubFolder(resolvedPath);

                            FindFilesInternal(newfolder, depth + 1, folderContext, result);
                        }
                    }
                }

                return;
            }
            else
            {
                // We got to the end, time to return a list.  Find first best match.
                string resolvedPath = fileName.Resolve(context);

                if (resolvedPath != null)
                {
                    // no wildcards, just this file
                    if (resolvedPath.EndsWith("."))
                    {
                        resolvedPath = resolvedPath.Substring(0, resolvedPath.Length - 1);
                    }

                    CachedFile file = currentBase.GetFile(resolvedPath);

                    if (file != null)
                    {
                        result.Add(new PatternPartValueListWithFile(context, file));
                    }
                }
                else
                {
                    // add entire folder
                    try
                    {
                        // find all files in this folder, keep them as our result
                        CachedFile[] files = currentBase.GetFiles();
                       
                        for (int idx = 0; idx < files.Length; ++idx)
                        {
                            string fileName = files[idx].FileName;
                            string extension = System.IO.Path.GetExtension(fileName);

                            PatternPartValueList newContext = null;
                        
                            // part of the .m1v / .m2v cosntruct we cannot handle
                            if (extension == string.Empty && this.fileName.HasNoExtension())
                            {
                                newContext = this.fileName.Match(fileName + ".", 0, fileName.Length + 1, context);
                            } else {
                                newContext = this.fileName.Match(fileName, 0, fileName.Length, context);
                            }

                            if (newContext != null)
                            {
                                result.Add(new PatternPartValueListWithFile(newContext, files[idx]));
                            }
                        }
                    }
                    catch(UnauthorizedAccessException)
                    {
                        // just break, we do not have access to the contents so just return
                    }
                                        
                }

                return;
            }
        }

        /// <summary>
        /// Returns a string that can be used to make this pattern rule.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string ret = string.Empty;
            if (directoryPart != null)
            {
                for (int i = 0; i < directoryPart.Length; i++)
                {
                    ret = ret + directoryPart[i].ToString() + Path.DirectorySeparatorChar;
                }
            }

            if (fileName != null)
            {
                ret += fileName.ToString();
            }

            return ret;
        }
    }
}
