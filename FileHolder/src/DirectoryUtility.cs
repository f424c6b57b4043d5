using System;
using System.Collections.Generic;
using System.Linq;

namespace FileHolder
{
    using System.IO;

    // The DirectoryUtility class is part of the scanning process. It
    // retrieves the files of a folder and, in case we scan subfolders,
    // also the files of its subfolders. It can also delete folders.
    public class DirectoryUtility
    {
        /// <summary>
        /// This method scans a folder and returns the fullname of each file in a list
        /// </summary>
        /// <param name="root">The root folder to scan</param>
        /// <param name="scanSubDirectories">Should we scan subfolders ? true/false</param>
        /// <returns>A list of strings containing the fullname of each file found</returns>
        public static List<string> GetFileNamesInDirectory(string root, bool scanSubDirectories)
        {
            // DirectoryInfo methods throw if root is missing or unreadable, and one unreadable
            // subfolder aborts the whole recursive listing.
            var rootDir = new DirectoryInfo(root);
            var dirs = rootDir.GetDirectories();
            var files = rootDir.GetFiles();

            var fullFileNames = new List<String>();

            // Files of subfolders are added before the files of the folder itself, so the deepest
            // folders come first in the list.
            if (scanSubDirectories == true)
            {
                foreach (DirectoryInfo dir in dirs)
                {
                    fullFileNames.AddRange(DirectoryUtility.GetFileNamesInDirectory(dir.FullName, true));
                }
            }
            fullFileNames.AddRange(files.Select(item => item.FullName));
            return fullFileNames;
        }

        public static List<FileInfo> GetFileInfosInDirectory(string root, bool scanSubDirectories)
        {
            var rootDir = new DirectoryInfo(root);
            var dirs = rootDir.GetDirectories();
            var files = rootDir.GetFiles();

            var fullFileInfos = new List<FileInfo>();

            if (scanSubDirectories == true)
            {
                foreach (DirectoryInfo dir in dirs)
                {
                    fullFileInfos.AddRange(DirectoryUtility.GetFileInfosInDirectory(dir.FullName, true));
                }
            }
            // The FileInfo objects themselves are returned, so their size and time values are
            // those read during the listing.
            fullFileInfos.AddRange(files);
            return fullFileInfos;
        }


        // This method deletes a given folder and returns the files in it that could not be deleted
        public static List<string> DeleteFolder(string root)
        {
            // The result lists the files of this folder and its subfolders that failed; the folder
            // itself staying behind is not reported.
            var failedFiles = new List<String>();

            // Verify that the directory exists.
            if (!Directory.Exists(root))
                return new List<string>();
            // A missing folder gives an empty list, the same result as a full success.
            var rootDir = new DirectoryInfo(root);
            var dirs = rootDir.GetDirectories();
            var files = rootDir.GetFiles();

            // Subfolders are emptied first, because Delete without recursion throws on a folder
            // that still has content.
            foreach (DirectoryInfo dir in dirs)
            {
                try
                {
                    failedFiles.AddRange(DirectoryUtility.DeleteFolder(dir.FullName));
                }
                catch (Exception)
                {
                }
            }

            foreach (FileInfo file in files)
            {
                try
                {
                    File.Delete(file.FullName);
                }
                catch (Exception)
                {
                    failedFiles.Add(file.FullName);
                }
            }

            try
            {
                // Throws, and is ignored, when any file or subfolder could not be removed.
                rootDir.Delete();
            }
            catch (Exception)
            {
            }
            return failedFiles;
        }

        public static void EnsureDirectoryExist(string dir)
        {
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
        }

        public static void EnsurePath(string filePath)
        {
            // GetDirectoryName returns null for a root path and an empty string for a bare file
            // name; both stand for a folder that already exists.
            var dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir))
                DirectoryUtility.EnsureDirectoryExist(dir);
        }
    }
}
