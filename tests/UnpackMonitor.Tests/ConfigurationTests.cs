/*
 * Exercises the persisted singletons: Settings, History and MediaTypes save to and reload from
 * files in the settings SavePath. ErrorLogger appends lines to umlog.txt in the current folder and
 * can also report an entry to the API. LoadSettings is expected to replace the singleton instance,
 * so the tests call Settings.Singleton() again after loading instead of reusing their old
 * reference.
 */
using System;
using System.IO;
using System.Linq;
using Configuration;
using FileHolder;
using Monitor;
using Xunit;

namespace UnpackMonitor.Tests
{
    public class ConfigurationTests
    {
        private static string DataFile(string name)
        {
            return Path.Combine(Settings.Singleton().SavePath, name);
        }

        [Fact]
        public void SettingsWriteDefaultsAndReadBackASavedChange()
        {
            var settings = Settings.Singleton();
            // Deleting the file first means the Exists check below can only pass if
            // ConfigurationSettings wrote it, not an earlier run.
            File.Delete(DataFile("Settings.ldp"));

            settings.ConfigurationSettings();
            Assert.True(File.Exists(DataFile("Settings.ldp")));

            var monitor = new CompressedFilesMonitor(new StandardMonitorSettings { MonitoredPath = TestSupport.NewFolder() });
            settings.Monitors.Clear();
            settings.Monitors.Add(monitor);
            settings.StandardSettings.WebservicePort = 9123;
            settings.SaveChanges();

            settings.LoadSettings();
            var loaded = Settings.Singleton();
            // The reloaded singleton is a new object built from the file, so the values checked
            // below come from disk rather than memory.
            Assert.NotSame(settings, loaded);
            Assert.Equal(9123, loaded.StandardSettings.WebservicePort);
            Assert.Equal(monitor.MonitorId, loaded.Monitors.Single().MonitorId);
            // Monitor ids are expected to be integer strings; RemoteServiceTests compares a paused
            // id with int.Parse of it.
            Assert.True(int.TryParse(loaded.Monitors.Single().MonitorId, out _));
        }

        [Fact]
        public void AnUnreadableOrOlderSettingsFileGetsFreshStandardSettings()
        {
            var settings = Settings.Singleton();
            var current = settings.Version;
            // Saving with a different version and no standard settings produces an outdated file.
            // Restoring Version afterwards leaves the in-memory object unchanged, so only the file
            // differs.
            settings.Version = "2,0";
            settings.StandardSettings = null;
            settings.SaveChanges();
            settings.Version = current;

            settings.LoadSettings();
            Assert.Equal(current, Settings.Singleton().Version);
            Assert.NotNull(Settings.Singleton().StandardSettings);

            settings = Settings.Singleton();
            // This added monitor must not survive: the file is replaced with text that cannot be
            // read, and loading is expected to give no monitors and default standard settings,
            // with web service port 9000.
            settings.Monitors.Add(new CompressedFilesMonitor(new StandardMonitorSettings()));
            File.WriteAllText(DataFile("Settings.ldp"), "not a saved settings object");

            settings.LoadSettings();

            var loaded = Settings.Singleton();
            Assert.Empty(loaded.Monitors);
            Assert.NotNull(loaded.StandardSettings);
            Assert.Equal(9000, loaded.StandardSettings.WebservicePort);
        }

        [Fact]
        public void HistoryAndMediaTypesAreSavedAndReloaded()
        {
            Settings.Singleton();
            var history = History.Singleton();
            history.HistoryList.Add(new HistoryItem { Filename = "kept.zip", Status = "Done" });
            history.SaveChanges();
            history.LoadSettings();
            Assert.Contains(History.Singleton().HistoryList, item => item.Filename == "kept.zip");

            var mediaTypes = MediaTypes.Singleton();
            // .mkv is expected among the built-in media types, and the custom entry added next
            // must sit beside it after the reload.
            Assert.Contains(".mkv", mediaTypes.MediaTypesList);
            mediaTypes.CustomSelectedMedias.Add(".kept");
            mediaTypes.SaveChanges();
            mediaTypes.LoadSettings();
            Assert.Contains(".kept", MediaTypes.Singleton().CustomSelectedMedias);
            Assert.Contains(".mkv", MediaTypes.Singleton().MediaTypesList);
        }

        [Fact]
        public void NoteErrorAppendsItsLineToTheLogAndSendsItWhenAsked()
        {
            var message = "logged " + Guid.NewGuid();
            // The server answers every request with an empty 200, so the reported error meets a
            // success, and Requests records exactly what was sent.
            using (var server = new LocalHttpServer(target => new byte[0]))
            using (new ApiProxy(server.Url))
            {
                ErrorLogger.noteError(message, ErrorLogger.LogType.GeneralError, false);
                ErrorLogger.noteError("sent " + message, ErrorLogger.LogType.Error, true);

                Assert.Contains(File.ReadAllLines("umlog.txt"), line => line.EndsWith("GeneralError: " + message));
                Assert.Contains(File.ReadAllLines("umlog.txt"), line => line.EndsWith("Error: sent " + message));
                Assert.Contains(server.Requests, request => request.Contains("method=stats.saveerror&message=sent%20" + message.Replace(" ", "%20")));
                // Only the entry noted with true as its last argument reaches the server; the one
                // noted with false goes to the log file alone.
                Assert.Single(server.Requests);
            }
        }
    }
}
