// Stands in for the third-party unpacker plug-ins, none of which ships with the program:
// a Decompressor for ".zip" over the framework's System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;
using Plugin;

namespace ZipPlugin
{
    public class ZipDecompressor : Decompressor
    {
        private ICompressedFileInfo _compressedFileInfo;

        public override void Initialize(ICompressedFileInfo compressedFileInfo)
        {
            _compressedFileInfo = compressedFileInfo;
        }

        public override bool TestArchive()
        {
            try
            {
                using (var archive = ZipFile.OpenRead(_compressedFileInfo.CompactFileInfo.FullFileName))
                {
                    var buffer = new byte[81920];
                    foreach (var entry in archive.Entries)
                    {
                        using (var stream = entry.Open())
                        {
                            while (stream.Read(buffer, 0, buffer.Length) > 0)
                            {
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                _compressedFileInfo.LogThis("Zip test failed: " + e.Message);
                return false;
            }
        }

        public override bool Extract()
        {
            return ExtractToDirectory(_compressedFileInfo.UnpackDirectoryPath);
        }

        public override bool ExtractToDirectory(string dir)
        {
            try
            {
                using (var archive = ZipFile.OpenRead(_compressedFileInfo.CompactFileInfo.FullFileName))
                {
                    foreach (var entry in archive.Entries)
                    {
                        var target = Path.Combine(dir, entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        if (entry.Name.Length > 0)
                            entry.ExtractToFile(target, true);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                _compressedFileInfo.LogThis("Zip extract failed: " + e.Message);
                return false;
            }
        }

        public override void Close()
        {
            _compressedFileInfo = null;
        }

        public override string Name
        {
            get { return "Zip"; }
        }

        public override string PrettyTypeName
        {
            get { return "Zip archive"; }
        }

        public override string Extension
        {
            get { return ".zip"; }
        }

        public override string Version
        {
            get { return "1.0"; }
        }

        public override void Dispose()
        {
            Close();
        }
    }
}
