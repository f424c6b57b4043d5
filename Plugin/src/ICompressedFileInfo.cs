/*
 * Gathers what a decompressor is given about one archive: its file description, the unpack target,
 * several password sources and a logging hook. IsPasswordRequired is settable, so implementations
 * can record it once known.
 */
using System.Collections.Generic;

namespace Plugin
{
    public interface ICompressedFileInfo
    {
        ICompactFileInfo CompactFileInfo { get; }
        string Id { get; }
        string UnpackDirectoryPath { get; set; }
        string Password { get; set; }
        string PasswordFilePath { get; set; }
        bool IsPasswordRequired { get; set; }
        List<string> PasswordsFromDatabase { get; set; }
        void LogThis(string message);
    }
}
