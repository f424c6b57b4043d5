using System;

namespace FileHolder
{
    // The HistoryItem is our basic building block when we unpack a RAR file.
    // It holds the RarId, the Filename we unpacked and what the password was.
    // It contains the RootDirectory, and where we unpacked the file.
    [Serializable()]
    public class HistoryItem
    {
        public String RootDirectory { get; set; }
        public String UnpackDirectory { get; set; }
        public String Filename { get; set; }
        public String UnpackedTimeStamp { get; set; }

        public String FullFilename
        {
            // Always joined with a backslash; a RootDirectory that already ends in one gives a
            // doubled separator, and a null part becomes empty.
            get { return RootDirectory + "\\" + Filename; }
        }

        public String Password { get; set; }
        public String Status { get; set; }
        public String RarID { get; set; }
    }
}
