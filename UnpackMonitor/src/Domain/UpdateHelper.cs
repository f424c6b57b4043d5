/*
 * Compares a remote version file with the running version and downloads an update executable when
 * the online number is higher. A timer started in the constructor repeats the check every hour,
 * and CheckAsync runs it once through a ThreadHandler. When a newer version is found, the current
 * working directory is written to a text file in the update location, and the executable is then
 * downloaded there asynchronously. DownloadFinished fires only on a successful download. CheckDone
 * fires only when the check finds no newer version. Timer ticks run on a thread-pool thread, so
 * handlers of either event may run off the UI thread.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Timers;

using ThreadHandler;

namespace UnpackMonitor.Domain {
	public class UpdateHelper {
		public string UpdateFilename { get; private set; }
		public string CurrentVersion { get; private set; }
		public string UpdateLocation { get; private set; }
		public string UpdateUrl { get; private set; }

		private readonly System.Timers.Timer _updateTimer;
		public delegate void NotifyUserWithoutParameters();
		public event NotifyUserWithoutParameters DownloadFinished;
		public event NotifyUserWithoutParameters CheckDone;

		public UpdateHelper(string currentVersion, string updateUrl, string updateLocation) {
			UpdateUrl = updateUrl;
			CurrentVersion = currentVersion;
			UpdateFilename = "Update.exe";
			UpdateLocation = updateLocation;

			// Enabled starts the timer at once, so the first check happens one hour after
			// construction and then every hour after that.
			_updateTimer = new System.Timers.Timer {
				Interval = 1000 * 60 * 60,// 1 hour
				AutoReset = true,
				Enabled = true
			};

			_updateTimer.Elapsed += updateHandler;
		}

		public void CheckAsync() {
			new ThreadHandler.ThreadHandler("updateCheckThread", delegate () {
				updateHandler(null, null);
			}).Start();
		}

		public void updateHandler(Object state, ElapsedEventArgs elapsedEventArgs) {
			var webClient = new WebClient();
			try {
				using(var stream = webClient.OpenRead($"{UpdateUrl}/version.txt")) {
					if(stream == null) {
						return;
					}

					using(var sr = new StreamReader(stream)) {
						var versionOnline = sr.ReadLine();
						var onlineDouble = -1D;

						// The versions are compared as numbers, not as strings. For example,
						// "1.10" parses to 1.1, which is lower than 1.9, so a current version of
						// "1.9" gets no update.
						if(!double.TryParse(versionOnline, out onlineDouble)) {
							return;
						}

						var currentDouble = -2D;

						if(!double.TryParse(CurrentVersion, out currentDouble)) {
							return;
						}

						// a newer version is available online
						if(onlineDouble > currentDouble) {
							// The return skips CheckDone, so that event means "up to date", not
							// "check finished".
							DownloadUpdate();
							return;
						}
					}
				}

				CheckDone?.Invoke();

			} catch(Exception) {
				// surpressed
			} finally {
				webClient.Dispose();
			}
		}

		public void DownloadUpdate() {
			try {
				// The install location file is written before the download starts, so it exists
				// even if the download later fails.
				using(var outputFile = File.CreateText(UpdateLocation + "\\installLocation.txt")) {
					outputFile.WriteLine(Environment.CurrentDirectory);
					outputFile.Close();
				}

				var wb = new WebClient();
				wb.DownloadFileCompleted += WbDownloadFileCompleted;
				// This returns immediately, and WbDownloadFileCompleted finishes the work when the
				// transfer ends.
				wb.DownloadFileAsync(new Uri($"{UpdateUrl}/{UpdateFilename}"), $"{UpdateLocation}\\{UpdateFilename}");

			} catch(Exception) {
				// surpressed
			}
		}

		void WbDownloadFileCompleted(object sender, AsyncCompletedEventArgs e) {
			((WebClient)sender).Dispose();
			if(e.Error != null) {
				// something went wrong while downloading the file
				return;
			}

			DownloadFinished?.Invoke();
		}
	}
}
