/*
 * Copies a FileInfo's extension, name, name without extension, full path, directory and length
 * into serializable properties once, in the constructor, so later readers see the values as they
 * were at that moment rather than the live file.
 */
using System;
using System.IO;
using Plugin;

namespace Decompresser
{

    [Serializable]
    public class CompactFileInfo : ICompactFileInfo
    {
        public CompactFileInfo(FileInfo file)
        {
            FileExtension = file.Extension;
            FileName = file.Name;
            FileNameWithoutExtension = Path.GetFileNameWithoutExtension(file.Name);
            FullFileName = file.FullName;
            FilePath = file.DirectoryName;
            FileSize = file.Length;
            // FileId is the FileInfo object's hash code as text; CompressedFileInfo returns it as
            // its Id, and the private setter keeps it fixed after construction.
            FileId = file.GetHashCode().ToString();
        }

       
        public long FileSize { get; set; }

        public string FileName { get; set; }

        public string FileNameWithoutExtension { get; set; }

        public string FileId { get; private set; }

        public string FileExtension { get; set; }

        public string FilePath { get; set; }

        public string FullFileName { get; private set; }
    }
}
