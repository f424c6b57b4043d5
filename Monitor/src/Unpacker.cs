/*
 * Runs one archive through the plug-in that the factory gives for it. It tests first, extracts
 * only if the test passed, and moves the status through Testing and Unpacking to its final value.
 * Each failure adds one to the archive's failure count, and the plug-in is closed after every use.
 * UnpackAsync runs the same work as a pool task.
 */
using System;
using System.Threading.Tasks;
using Decompresser;
using FileHolder;

namespace Monitor
{
    // The Unpacker unpacks one archive into its UnpackDirectoryPath through the plug-in for its type.
    public class Unpacker
    {
        private readonly CompressedFileInfo _compressedFileInfo;

        public Unpacker(CompressedFileInfo compressedFileInfo)
        {
            _compressedFileInfo = compressedFileInfo;
        }

        public Task UnpackAsync()
        {
            return Task.Run(() => Unpack());
        }

        /// <summary>
        /// Tests and extracts the archive; the status ends as Unpacked, Skipped, MissingPassword or Broken.
        /// </summary>
        public bool Unpack()
        {
            var file = _compressedFileInfo;
            var decompressor = DecompressorFactory.Instance.GetDecompressor(file);
            // Without a plug-in the status becomes Skipped, with no failure counted and nothing to
            // close.
            if (decompressor == null)
            {
                file.LogThis("No plug-in for " + file.CompactFileInfo.FileExtension);
                file.UnpackStatus = CompressedFileInfo.Status.Skipped;
                return false;
            }

            // The factory shares one plug-in instance per extension, so its uses take turns.
            lock (decompressor)
            {
                try
                {
                    // The target folder is made before Initialize so that the plug-in can write
                    // into it.
                    DirectoryUtility.EnsureDirectoryExist(file.UnpackDirectoryPath);
                    decompressor.Initialize(file);

                    file.LogThis("Testing with " + decompressor.Name);
                    file.UnpackStatus = CompressedFileInfo.Status.Testing;
                    var unpacked = decompressor.TestArchive();
                    if (unpacked)
                    {
                        file.LogThis("Extracting to " + file.UnpackDirectoryPath);
                        file.UnpackStatus = CompressedFileInfo.Status.Unpacking;
                        unpacked = decompressor.Extract();
                    }

                    if (unpacked)
                    {
                        file.LogThis("Unpacked");
                        file.UnpackStatus = CompressedFileInfo.Status.Unpacked;
                        return true;
                    }

                    // A failed test or extraction becomes MissingPassword when the archive reports
                    // that a password is required, and Broken otherwise.
                    file.LogThis(file.IsPasswordRequired ? "Password missing" : "Archive broken");
                    Fail(file.IsPasswordRequired ? CompressedFileInfo.Status.MissingPassword : CompressedFileInfo.Status.Broken);
                }
                catch (Exception e)
                {
                    // Any exception from the plug-in also counts as Broken.
                    file.LogThis("Plug-in error: " + e.Message);
                    Fail(CompressedFileInfo.Status.Broken);
                }
                finally
                {
                    // Runs on every path, success or failure, before the lock lets the next
                    // archive use this plug-in.
                    decompressor.Close();
                }
            }

            return false;
        }

        /// <summary>
        /// Both steps happen on every failure, so the count equals the number of failed attempts.
        /// </summary>
        private void Fail(CompressedFileInfo.Status status)
        {
            _compressedFileInfo.FailedUnpackingCount++;
            _compressedFileInfo.UnpackStatus = status;
        }
    }
}
