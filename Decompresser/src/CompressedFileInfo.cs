/*
 * Tracks one compressed file through unpacking. It wraps a CompactFileInfo snapshot, holds the
 * target directory and the password sources, appends to a timestamped log, and raises
 * StatusChanged whenever UnpackStatus is assigned. The event's backing field is excluded from
 * serialization, so a deserialized copy starts with no subscribers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Plugin;

namespace Decompresser
{
    [Serializable]
    public class CompressedFileInfo : ICompressedFileInfo
    {
      
        private readonly string _monitorId;
        private readonly CompactFileInfo _compactFileInfo;
        private Status _unpackStatus;
        public string UnpackDirectoryPath { get; set; }

        public string Password { get; set; }

        public string PasswordFilePath { get; set; }

        public List<string> PasswordsFromDatabase { get; set; }

        public string Log { get; private set; }

        public void LogThis(string message)
        {
            // Each entry is the invariant-culture timestamp followed directly by the message, with
            // no separator, then a newline; entries are only ever appended.
            Log += DateTime.Now.ToString(CultureInfo.InvariantCulture) + message + Environment.NewLine;
        }

        public bool IsPasswordRequired { get; set; }

        public ICompactFileInfo CompactFileInfo
        {
            get { return _compactFileInfo; }
        }

        public string Id
        {
            // Delegates to the snapshot, so the Id is the FileId fixed when the CompactFileInfo
            // was built.
            get { return CompactFileInfo.FileId; }
        }

        public string MonitorId
        {
            get { return _monitorId; }
        }

        public int FailedUnpackingCount { get; set; }

        public Status UnpackStatus
        {
            get { return _unpackStatus; }
            set
            {
                // The field is updated before the event fires, so handlers read the new status;
                // the event fires on every assignment, even when the value is unchanged.
                _unpackStatus = value;
                OnStatusChanged(this);
            }
        }

        public enum Status
        {
            New,
            Testing,
            Skipped,
            Unpacking,
            Unpacked,
            MissingPassword,
            Broken,
            NotEnoughFreeSpace,
            Done
        }

        public delegate void UpdatedEvent(CompressedFileInfo cfi);

        /// <summary>
        /// The field: target puts NonSerialized on the compiler-generated delegate field behind the
        /// event, because the event itself cannot take it.
        /// </summary>
        [field: NonSerialized]
        public event UpdatedEvent StatusChanged;

        public void OnStatusChanged(CompressedFileInfo cfi)
        {
            // ReSharper disable once UseNullPropagation
            if (StatusChanged != null)
            {
                StatusChanged(cfi);
            }
        }

        public CompressedFileInfo(System.IO.FileInfo file, string unpackDirectoryPath, string monitorId)
        {
            _compactFileInfo = new CompactFileInfo(file);
            _monitorId = monitorId;
            UnpackDirectoryPath = unpackDirectoryPath;
            // Going through the property runs OnStatusChanged, but no handler can be attached yet
            // inside the constructor, so nobody is notified of New.
            UnpackStatus = Status.New;
        }
    }
}
