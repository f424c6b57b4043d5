/*
 * Drives CompressedFilesMonitor end to end on temporary folders. Each test builds a monitor over
 * an input folder of zips made on the spot, runs a scan, and checks the output folder and the
 * CompressedFileInfo objects the monitor reported. xUnit creates a new instance for each test, so
 * _found and _scanDone start fresh every time. A scan is complete when ScanDone fires, and the
 * helpers turn that into a bounded wait. Other tests cover plugin loading, API passwords,
 * deletion, media copying, reloading a monitor from saved settings, and the Unpacker on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Configuration;
using Decompresser;
using FileHolder;
using Filters;
using Monitor;
using Xunit;

namespace UnpackMonitor.Tests
{
    public class MonitorTests
    {
        /// <summary>
        /// The input folder is "in" inside a new random temp folder, and the output folder "out" is
        /// its sibling, so each test gets its own pair.
        /// </summary>
        private readonly string _input = TestSupport.NewFolder("in");
        private readonly string _output;
        private readonly List<CompressedFileInfo> _found = new List<CompressedFileInfo>();
        /// <summary>
        /// AutoResetEvent clears itself after each successful wait, so consecutive Scan calls each
        /// wait for their own ScanDone.
        /// </summary>
        private readonly AutoResetEvent _scanDone = new AutoResetEvent(false);

        public MonitorTests()
        {
            // Plugins must be in place before DecompressorFactory is first used; EnsureZipPlugin
            // copies them only once per test run.
            TestSupport.EnsureZipPlugin();
            _output = Path.Combine(Path.GetDirectoryName(_input), "out");
        }

        private CompressedFilesMonitor NewMonitor(Action<StandardMonitorSettings> configure)
        {
            // Every monitor watches .zip, unpacks into _output and skips the database unless told
            // otherwise. configure then changes what a test needs, and Watch hooks the events
            // before any scan starts.
            var settings = new StandardMonitorSettings { MonitoredPath = _input, UnpackPath = _output, StoreInformationInDb = false };
            settings.ApprovedTypes.Add(".zip");
            configure(settings);
            return Watch(new CompressedFilesMonitor(settings));
        }

        private CompressedFilesMonitor Watch(CompressedFilesMonitor monitor)
        {
            monitor.FoundNewFile += file => _found.Add(file);
            monitor.ScanDone += (id, time) => _scanDone.Set();
            return monitor;
        }

        private void Scan(CompressedFilesMonitor monitor)
        {
            monitor.ScanNow();
            WaitForScan();
        }

        private void WaitForScan()
        {
            // Twenty seconds bounds the wait, so a scan that never ends fails the test instead of
            // hanging it.
            Assert.True(_scanDone.WaitOne(20000), "the scan did not end");
        }

        private string Input(string name)
        {
            return Path.Combine(_input, name);
        }

        [Fact]
        public void PluginsLoadFromTheirFoldersAndAMarkedFolderIsRemoved()
        {
            // Only the plugin in the Zip folder is expected to load. The Removed folder holds the
            // same assembly plus removeplugin.txt and must be deleted rather than loaded.
            Assert.Equal(".zip", DecompressorFactory.Instance.Decompressors.Single().Extension);
            Assert.False(Directory.Exists(Path.Combine(Environment.CurrentDirectory, "Plugins", "Removed")));
        }

        [Fact]
        public void ScanNowUnpacksEachNewArchiveOnce()
        {
            TestSupport.MakeZip(Input("first.zip"), "first.txt");
            TestSupport.MakeZip(Input(Path.Combine("sub", "second.zip")), "second.txt");
            // UseSubFolderScan makes the archive in sub count too, so two archives are found.
            var monitor = NewMonitor(s => s.UseSubFolderScan = true);

            Scan(monitor);

            Assert.True(File.Exists(Path.Combine(_output, "first.txt")));
            Assert.True(File.Exists(Path.Combine(_output, "second.txt")));
            Assert.Equal(2, _found.Count);
            Assert.All(_found, file => Assert.Equal(CompressedFileInfo.Status.Done, file.UnpackStatus));

            File.Delete(Path.Combine(_output, "first.txt"));
            // A second scan must neither unpack first.zip again nor report it again, so the
            // deleted extract stays missing and the count stays at 2.
            Scan(monitor);
            Assert.False(File.Exists(Path.Combine(_output, "first.txt")));
            Assert.Equal(2, _found.Count);
        }

        [Fact]
        public void FiltersSubTreeAndSeparateFoldersPickTheUnpackDirectory()
        {
            var filtered = Path.Combine(_output, "filtered");
            TestSupport.MakeZip(Input("movie.zip"), "movie.txt");
            TestSupport.MakeZip(Input(Path.Combine("sub", "other.zip")), "other.txt");
            // movie.zip and other.zip both contain o, so the NOTCONTAINS filter matches neither.
            // The test expects STARTSWITH MOV to catch movie.zip, so that comparison ignores case,
            // while other.zip falls back to the plain output folder.
            var monitor = NewMonitor(s =>
            {
                s.UseSubFolderScan = true;
                s.UseSubTree = true;
                s.UseSeparateFolders = true;
                s.Filters = new List<Filter>
                {
                    new Filter(Filter.Method.NOTCONTAINS, "o", Path.Combine(_output, "unused"), "without o"),
                    new Filter(Filter.Method.STARTSWITH, "MOV", filtered, "movies")
                };
            });

            Scan(monitor);

            // UseSeparateFolders adds a folder named after the archive without its extension, and
            // UseSubTree keeps the archive's path relative to the input. That gives filtered/movie
            // for the root archive and out/sub/other for the nested one.
            Assert.True(File.Exists(Path.Combine(filtered, "movie", "movie.txt")));
            Assert.True(File.Exists(Path.Combine(_output, "sub", "other", "other.txt")));
        }

        [Fact]
        public void PasswordsComeFromThePasswordFileAndTheApi()
        {
            TestSupport.MakeZip(Input("locked.zip"), "locked.txt");
            // Only a request naming locked.zip gets a password list; any other target gets a 404.
            using (var server = new LocalHttpServer(target => target.Contains("method=stats.getpassword&filename=locked.zip") ? Encoding.UTF8.GetBytes("<r><Passwords>secret</Passwords></r>") : null))
            using (new ApiProxy(server.Url))
            {
                Scan(NewMonitor(s =>
                {
                    s.StoreInformationInDb = true;
                    s.PasswordPath = "passwords.txt";
                }));
            }

            // The found file is expected to carry the password file path as set and the list from
            // the API, and the zip, having no password, still unpacks to Done.
            Assert.Equal("passwords.txt", _found.Single().PasswordFilePath);
            Assert.Equal(new[] { "secret" }, _found.Single().PasswordsFromDatabase);
            Assert.Equal(CompressedFileInfo.Status.Done, _found.Single().UnpackStatus);
        }

        [Fact]
        public void DeleteAfterUnpackingRemovesTheArchive()
        {
            var archive = TestSupport.MakeZip(Input("gone.zip"), "gone.txt");
            var monitor = NewMonitor(s =>
            {
                s.RemoveFilesFromHdd = true;
                // In Permanent mode the archive is expected to be deleted outright after a
                // successful unpack, so it no longer exists in the input folder.
                s.DeleteMode = DeleteMode.Permanent;
            });

            Scan(monitor);

            Assert.True(File.Exists(Path.Combine(_output, "gone.txt")));
            Assert.False(File.Exists(archive));
            Assert.Equal(CompressedFileInfo.Status.Done, _found.Single().UnpackStatus);
        }

        [Fact]
        public void DeleteFolderListsTheFilesItCouldNotDeleteInItsSubFolders()
        {
            var root = TestSupport.NewFolder("root");
            // The file sits in a subfolder, so the test checks that DeleteFolder reports failures
            // below the top level, not just in root itself.
            var kept = Path.Combine(Directory.CreateDirectory(Path.Combine(root, "sub")).FullName, "kept.txt");
            File.WriteAllText(kept, "locked");
            // An immutable file stands in for a locked one, since the tests may run as root; where
            // chattr can't mark it, nothing fails to delete and there is nothing to check.
            if (!Chattr("+i", kept))
                return;
            try
            {
                // DeleteFolder returns the paths it could not remove; here that is exactly the
                // immutable file.
                Assert.Equal(new[] { kept }, DirectoryUtility.DeleteFolder(root));
            }
            finally
            {
                // Clearing the flag in finally keeps the file removable even when the assertion
                // fails.
                Chattr("-i", kept);
            }
        }

        /// <summary>
        /// Runs chattr with the given change on one file and reports whether it succeeded. If
        /// chattr is not installed, Process.Start throws Win32Exception, which counts as false so
        /// the caller skips its check.
        /// </summary>
        private static bool Chattr(string change, string file)
        {
            try
            {
                // The path is quoted to survive spaces, and standard error is redirected so
                // chattr's complaints stay out of the test output.
                using (var chattr = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("chattr", change + " \"" + file + "\"") { UseShellExecute = false, RedirectStandardError = true }))
                {
                    chattr.WaitForExit();
                    return chattr.ExitCode == 0;
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return false;
            }
        }

        [Fact]
        public void ADamagedArchiveEndsBrokenAndAnUnapprovedTypeIsLeftAlone()
        {
            // Text under a .zip name passes the type check but cannot be unpacked, so one failed
            // attempt leaves the file Broken.
            File.WriteAllText(Input("damaged.zip"), "this is no zip");

            Scan(NewMonitor(s => { }));
            Assert.Equal(CompressedFileInfo.Status.Broken, _found.Single().UnpackStatus);
            Assert.Equal(1, _found.Single().FailedUnpackingCount);

            _found.Clear();
            TestSupport.MakeZip(Input("plain.zip"), "plain.txt");
            // NewMonitor adds .zip before configure runs, so clearing ApprovedTypes here removes
            // it again; the archive is then neither reported nor extracted.
            Scan(NewMonitor(s => s.ApprovedTypes.Clear()));
            Assert.Empty(_found);
            Assert.False(File.Exists(Path.Combine(_output, "plain.txt")));
        }

        [Fact]
        public void MediaFilesAreCopiedWhenLargeEnough()
        {
            // 3 * 1024 * 1024 / 2 is 1,572,864 bytes. With MediaSize 1, the test needs that size
            // to pass the filter while 10 bytes does not.
            File.WriteAllBytes(Input("large.mkv"), new byte[3 * 1024 * 1024 / 2]);
            File.WriteAllBytes(Input("small.mkv"), new byte[10]);
            var monitor = NewMonitor(s =>
            {
                s.CopyVideoFiles = true;
                s.UseMediaSizeFilter = true;
                s.MediaSize = 1;
            });
            // MediaFiles is set on the monitor rather than in its settings, so only .mkv counts as
            // media here.
            monitor.MediaFiles = new List<string> { ".mkv" };

            Scan(monitor);

            Assert.True(File.Exists(Path.Combine(_output, "large.mkv")));
            Assert.False(File.Exists(Path.Combine(_output, "small.mkv")));
            // Media files are copied, not moved, so the source stays in the input folder.
            Assert.True(File.Exists(Input("large.mkv")));
        }

        [Fact]
        public void AMonitorLoadedFromSettingsKeepsItsArchivesAndStarts()
        {
            TestSupport.MakeZip(Input("old.zip"), "old.txt");
            var monitor = NewMonitor(s => { });
            Scan(monitor);
            var settings = Settings.Singleton();
            settings.Monitors.Clear();
            settings.Monitors.Add(monitor);
            settings.SaveChanges();
            // Saving and reloading replace the Settings singleton, so the monitor is fetched again
            // and Watch hooks this new instance's events.
            settings.LoadSettings();

            var loaded = Watch(Settings.Singleton().Monitors.Single());
            Assert.NotSame(monitor, loaded);
            Assert.Equal(monitor.MonitorId, loaded.MonitorId);
            // old.txt is deleted so that its return would show old.zip being unpacked a second
            // time; the reloaded monitor must remember it.
            File.Delete(Path.Combine(_output, "old.txt"));
            TestSupport.MakeZip(Input("new.zip"), "new.txt");
            // Start is expected to begin with a scan; WaitForScan blocks until its ScanDone, and
            // only then is the monitor stopped.
            loaded.Start();
            WaitForScan();
            loaded.Stop();

            Assert.False(loaded.IsRunning);
            Assert.True(File.Exists(Path.Combine(_output, "new.txt")));
            Assert.False(File.Exists(Path.Combine(_output, "old.txt")));
            // _found gathers the reports of both monitor instances in order: old.zip from the
            // first scan, then new.zip from the reloaded monitor, with old.zip not reported twice.
            Assert.Equal(new[] { "old.zip", "new.zip" }, _found.Select(f => f.CompactFileInfo.FileName));
        }

        [Fact]
        public async Task UnpackerAloneExtractsOrSkipsATypeWithoutPlugin()
        {
            var zip = new CompressedFileInfo(new FileInfo(TestSupport.MakeZip(Input("again.zip"), "again.txt")), _output, "-1");
            await new Unpacker(zip).UnpackAsync();
            // Run alone, the Unpacker ends at Unpacked, unlike the Done that the monitor tests
            // see.
            Assert.Equal(CompressedFileInfo.Status.Unpacked, zip.UnpackStatus);
            Assert.True(File.Exists(Path.Combine(_output, "again.txt")));

            File.WriteAllText(Input("unknown.rar"), "");
            var rar = new CompressedFileInfo(new FileInfo(Input("unknown.rar")), _output, "-1");
            await new Unpacker(rar).UnpackAsync();
            // No plugin handles .rar, so the empty file is Skipped rather than counted as Broken.
            Assert.Equal(CompressedFileInfo.Status.Skipped, rar.UnpackStatus);
        }
    }
}
