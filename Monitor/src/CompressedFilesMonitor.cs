/*
 * Each scan walks the monitored folder, with subfolders if set, moves or copies media files once,
 * records every archive by full path and unpacks the ones that are new or were held back for lack
 * of free space. Unpacking goes through Unpacker. When UnpackProtocol is 1, output goes to a temp
 * folder and is then uploaded over FTP, after any archives found inside it are unpacked in place.
 * Timer scans and ScanNow scans run on pool threads and take turns through a lock on the archive
 * table. That table and the media list are saved with the monitor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using APIHandler;
using Decompresser;
using FileHolder;
using Lord_Lanlelio_Production.FTP;
using Microsoft.VisualBasic.FileIO;

namespace Monitor
{
    // A CompressedFilesMonitor watches one folder: every TimeInterval minutes it lists the archives
    // it has not seen yet and unpacks them as the folder's StandardMonitorSettings say.
    // It is saved with the settings, so the archives it has handled stay handled after a restart.
    [Serializable]
    public class CompressedFilesMonitor
    {
        /// <summary>
        /// 1,073,741,824 bytes, the least free space Process asks for when SizeLimit is on.
        /// </summary>
        private const long OneGigabyte = 1024L * 1024 * 1024;
        /// <summary>
        /// Both separators, so paths are split and trimmed alike whichever one they use.
        /// </summary>
        private static readonly char[] Separators = { '\\', '/' };

        private StandardMonitorSettings _settings;
        /// <summary>
        /// Every archive seen so far, keyed by full path. No key is ever removed, so an entry's
        /// status decides whether later scans touch that archive again.
        /// </summary>
        private readonly Dictionary<string, CompressedFileInfo> _archives = new Dictionary<string, CompressedFileInfo>();
        /// <summary>
        /// Full paths of media files already moved or copied and of their targets, so neither is
        /// handled twice.
        /// </summary>
        private readonly List<string> _handledMediaFiles = new List<string>();

        /// <summary>
        /// Not saved, so a loaded monitor has no timer until Start makes one.
        /// </summary>
        [NonSerialized]
        private Timer _timer;

        public delegate void FoundNewFileEvent(CompressedFileInfo compressedFileInfo);
        public delegate void ScanDoneEvent(string monitorId, int timeInterval);

        /// <summary>
        /// Not saved, so subscribers must attach again after loading.
        /// </summary>
        [field: NonSerialized]
        public event FoundNewFileEvent FoundNewFile;

        [field: NonSerialized]
        public event ScanDoneEvent ScanDone;

        public CompressedFilesMonitor(StandardMonitorSettings standardMonitorSettings)
        {
            _settings = standardMonitorSettings;
            // The hash code of this instance as text. It is set once and saved, so a loaded
            // monitor keeps the same id.
            MonitorId = GetHashCode().ToString();
        }

        public StandardMonitorSettings StandardMonitorSettings
        {
            get { return _settings; }
        }

        public string MonitorId { get; private set; }

        public string Root
        {
            get { return _settings.MonitoredPath; }
        }

        public int TimeInterval
        {
            get { return _settings.TimeInterval; }
        }

        public bool IsRunning { get; private set; }

        public bool Loaded { get; set; }

        public string LaunchProgram
        {
            get { return _settings.LaunchProgram; }
        }

        public FtpHost FTPHost
        {
            get { return _settings.FtpHost; }
        }

        public List<string> MediaFiles { get; set; }

        /// <summary>
        /// The next scans use the new settings, but a running timer keeps the period it was made
        /// with until Stop and Start.
        /// </summary>
        public void UpdateSettingsOnMonitor(StandardMonitorSettings standardMonitorSettings)
        {
            _settings = standardMonitorSettings;
        }

        /// <summary>
        /// Scans now and then every TimeInterval minutes until Stop.
        /// </summary>
        public void Start()
        {
            IsRunning = true;
            // A timer made earlier is kept as it is. Due time 0 starts a scan at once, and the
            // period is TimeInterval minutes in milliseconds, e.g. 5 gives 300,000.
            if (_timer == null)
                _timer = new Timer(state => ScanSafely(), null, 0, TimeInterval * 60 * 1000);
        }

        public void Stop()
        {
            IsRunning = false;
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        public void ScanNow()
        {
            // Runs on a pool thread; the lock in ScanSafely makes it wait for any timer scan in
            // progress.
            ThreadPool.QueueUserWorkItem(state => ScanSafely());
        }

        private void ScanSafely()
        {
            try
            {
                // One scan at a time per monitor, since both the timer and ScanNow come here and
                // Scan changes the archive table.
                lock (_archives)
                {
                    try
                    {
                        Scan();
                    }
                    finally
                    {
                        // Raised even when Scan throws, so listeners learn that the round ended;
                        // the exception is then dropped by the outer catch.
                        if (ScanDone != null)
                            ScanDone(MonitorId, TimeInterval);
                    }
                }
            }
            catch (Exception)
            {
                // A failed scan is tried again at the next one.
            }
        }

        private void Scan()
        {
            var archives = new List<CompressedFileInfo>();
            // Every archive of the scan is tracked before any is unpacked, so FoundNewFile fires
            // for all new ones first.
            foreach (var file in DirectoryUtility.GetFileInfosInDirectory(_settings.MonitoredPath, _settings.UseSubFolderScan))
            {
                if (IsArchive(file))
                    archives.Add(Track(file, ArchiveFolder(file, UnpackDirectory(file))));
                else if (IsMediaFile(file))
                    HandleMediaFile(file);
            }

            // Only New archives and those held back for free space are tried. Any other status,
            // such as Broken or MissingPassword, is left alone by later scans.
            foreach (var archive in archives.Where(a => a.UnpackStatus == CompressedFileInfo.Status.New || a.UnpackStatus == CompressedFileInfo.Status.NotEnoughFreeSpace))
            {
                Process(archive, _settings.UnpackProtocol == 1);
            }
        }

        private bool IsArchive(FileInfo file)
        {
            // Needs both the extension in ApprovedTypes, ignoring case, and a loaded plug-in for
            // that extension.
            return _settings.ApprovedTypes.Contains(file.Extension, StringComparer.InvariantCultureIgnoreCase)
                   && DecompressorFactory.Instance.IsThereAnAvilablePluginForThisFileType(file.Extension);
        }

        private CompressedFileInfo Track(FileInfo file, string unpackDirectory)
        {
            CompressedFileInfo archive;
            // A path already tracked keeps its first record and unpack folder even if the settings
            // changed since. FoundNewFile fires only when a path is first seen.
            if (!_archives.TryGetValue(file.FullName, out archive))
            {
                archive = new CompressedFileInfo(file, unpackDirectory, MonitorId);
                _archives.Add(file.FullName, archive);
                if (FoundNewFile != null)
                    FoundNewFile(archive);
            }

            return archive;
        }

        /// <summary>
        /// The first matching filter's destination, else UnpackPath (with the sub tree when UseSubTree),
        /// else the file's own folder.
        /// </summary>
        private string UnpackDirectory(FileInfo file)
        {
            // Filters are tried in list order and the first match wins; a null filter list counts
            // as no filters.
            var filter = _settings.Filters == null ? null : _settings.Filters.FirstOrDefault(f => f.Matches(file.Name));
            var directory = filter != null ? filter.Destination : _settings.UnpackPath;
            if (string.IsNullOrEmpty(directory))
                return file.DirectoryName;

            // With UnpackPath "D:\Out", monitored folder "C:\In" and a file in "C:\In\Shows",
            // UseSubTree gives "D:\Out\Shows"; without it the result is "D:\Out".
            return _settings.UseSubTree ? Path.Combine(directory, RelativePath(_settings.MonitoredPath, file.DirectoryName)) : directory;
        }

        private string ArchiveFolder(FileInfo file, string directory)
        {
            // With separate folders, "Ep1.rar" under "D:\Out\Shows" unpacks to "D:\Out\Shows\Ep1".
            return _settings.UseSeparateFolders ? Path.Combine(directory, Path.GetFileNameWithoutExtension(file.Name)) : directory;
        }

        private static string RelativePath(string folder, string path)
        {
            // Folder "C:\In\" and path "C:\In\Shows\A": the trimmed folder "C:\In" is 5 characters
            // long, the rest is "\Shows\A", and trimming gives "Shows\A".
            return Path.GetFullPath(path).Substring(Path.GetFullPath(folder).TrimEnd(Separators).Length).Trim(Separators);
        }

        private bool IsMediaFile(FileInfo file)
        {
            // MediaSize is in megabytes; e.g. 50 requires at least 52,428,800 bytes when the size
            // filter is on.
            return MediaFiles != null && MediaFiles.Contains(file.Extension, StringComparer.InvariantCultureIgnoreCase)
                   && (!_settings.UseMediaSizeFilter || file.Length >= _settings.MediaSize * 1024L * 1024);
        }

        private void HandleMediaFile(FileInfo file)
        {
            if (!(_settings.MoveVideoFiles || _settings.CopyVideoFiles) || _handledMediaFiles.Contains(file.FullName))
                return;

            var target = Path.Combine(UnpackDirectory(file), file.Name);
            // Source and target are listed before the move or copy. A target inside the monitored
            // folder is therefore not picked up again, and a file whose move fails is not retried
            // by later scans.
            _handledMediaFiles.Add(file.FullName);
            _handledMediaFiles.Add(target);
            try
            {
                DirectoryUtility.EnsurePath(target);
                if (_settings.MoveVideoFiles)
                    file.MoveTo(target);
                else
                    file.CopyTo(target, _settings.UseOverWrite);
            }
            catch (IOException)
            {
                // The file stays where it is; the archives of the scan go on.
            }
        }

        private void Process(CompressedFileInfo archive, bool useFtp)
        {
            var target = archive.UnpackDirectoryPath;
            // With FTP the output goes to a temp folder named after the archive's Id and is
            // uploaded later, so the free-space check below looks at that folder's drive.
            var local = useFtp ? Path.Combine(Path.GetTempPath(), "Unpack Monitor", archive.Id) : target;
            // An exception here or from GetPasswords is not caught in Process. It ends the whole
            // scan in ScanSafely, and the remaining archives wait for the next scan.
            if (_settings.SizeLimit && new DriveInfo(Path.GetPathRoot(Path.GetFullPath(local))).AvailableFreeSpace < OneGigabyte)
            {
                archive.UnpackStatus = CompressedFileInfo.Status.NotEnoughFreeSpace;
                return;
            }

            archive.PasswordFilePath = _settings.PasswordPath;
            if (_settings.StoreInformationInDb)
                archive.PasswordsFromDatabase = ApiHandler.GetPasswords(archive.CompactFileInfo.FileName);

            // The Unpacker reads UnpackDirectoryPath, so it points at the local folder only for
            // this call and is then set back, so the record keeps the real target.
            archive.UnpackDirectoryPath = local;
            new Unpacker(archive).Unpack();
            archive.UnpackDirectoryPath = target;
            if (archive.UnpackStatus != CompressedFileInfo.Status.Unpacked)
                return;

            try
            {
                if (_settings.StoreInformationInDb && !string.IsNullOrEmpty(archive.Password))
                    ApiHandler.SavePassword(archive.Password, archive.CompactFileInfo.FileName);

                if (_settings.UnpackSubFolders)
                {
                    // Inner archives get their own folder inside the output as target and useFtp
                    // false, so they unpack there and are uploaded with the rest. Ones already
                    // tracked are skipped by the New check.
                    foreach (var file in DirectoryUtility.GetFileInfosInDirectory(local, true).Where(IsArchive))
                    {
                        var inner = Track(file, ArchiveFolder(file, file.DirectoryName));
                        if (inner.UnpackStatus == CompressedFileInfo.Status.New)
                            Process(inner, false);
                    }
                }

                if (useFtp)
                {
                    // The temp folder is removed only after every file has been sent.
                    Upload(local, target);
                    DirectoryUtility.DeleteFolder(local);
                }

                // The source archive is removed only after its output is in place. A failure
                // anywhere in this block marks the archive Broken instead.
                if (_settings.RemoveFilesFromHdd)
                    Delete(archive.CompactFileInfo.FullFileName);

                archive.UnpackStatus = CompressedFileInfo.Status.Done;
            }
            catch (Exception e)
            {
                archive.LogThis("Error after unpacking: " + e.Message);
                archive.UnpackStatus = CompressedFileInfo.Status.Broken;
            }
        }

        private void Delete(string path)
        {
            // Any DeleteMode other than these two leaves the file in place.
            switch (_settings.DeleteMode)
            {
                case DeleteMode.Permanent:
                    File.Delete(path);
                    break;
                case DeleteMode.RecycleBin:
                    FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                    break;
            }
        }

        /// <summary>
        /// Uploads the folder's files below the UnpackPath folder of FTPHost.
        /// </summary>
        private void Upload(string localFolder, string remoteFolder)
        {
            var credentials = new NetworkCredential(FTPHost.Username, FTPHost.Password);
            var root = string.Format("ftp://{0}:{1}", FTPHost.Host, FTPHost.Port);
            foreach (var level in remoteFolder.Split(Separators, StringSplitOptions.RemoveEmptyEntries))
            {
                root += "/" + level;
                MakeFtpDirectory(root, credentials);
            }

            // Subfolders are made before files, so each file's folder exists on the server when
            // the file is sent.
            foreach (var directory in Directory.GetDirectories(localFolder, "*", System.IO.SearchOption.AllDirectories))
            {
                MakeFtpDirectory(root + "/" + RelativePath(localFolder, directory).Replace('\\', '/'), credentials);
            }

            foreach (var file in Directory.GetFiles(localFolder, "*", System.IO.SearchOption.AllDirectories))
            {
                var request = (FtpWebRequest)WebRequest.Create(root + "/" + RelativePath(localFolder, file).Replace('\\', '/'));
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.Credentials = credentials;
                using (var input = File.OpenRead(file))
                using (var output = request.GetRequestStream())
                {
                    input.CopyTo(output);
                }

                // Reading the response completes the upload and turns a server error into an
                // exception that Process catches.
                request.GetResponse().Close();
            }
        }

        private static void MakeFtpDirectory(string uri, NetworkCredential credentials)
        {
            var request = (FtpWebRequest)WebRequest.Create(uri);
            request.Method = WebRequestMethods.Ftp.MakeDirectory;
            request.Credentials = credentials;
            try
            {
                // Any WebException counts as the folder already existing, so this call never stops
                // an upload by itself.
                request.GetResponse().Close();
            }
            catch (WebException)
            {
                // The folder is there already.
            }
        }
    }
}
