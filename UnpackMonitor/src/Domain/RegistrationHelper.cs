/*
 * Marks the user as registered, both in the settings and in a per-user registry key, and reports
 * the registration to the API. On a first run, when neither marker is set, it creates the key.
 * When the key already exists and holds the string "false", it sets it to "true". Any failure is
 * swallowed and is logged only when developer logging is enabled.
 */
using Configuration;
using APIHandler;
using System;
using Microsoft.Win32;

namespace UnpackMonitor.Domain {
	public class RegistrationHelper {

		public static void Registered(Settings settings) {
			if(settings == null) {
				return;
			}

			try {
				var NotRegistered = !settings.StandardSettings.Registered;
				// Opening with write access returns null when the key does not exist yet.
				var RegistryNotSet = Registry.CurrentUser.OpenSubKey("SOFTWARE\\UnpackMonitor", true) == null;

				if(NotRegistered && RegistryNotSet) {
					if(settings.StandardSettings.StandardMonitorSettings.UseDeveloperLog) {
						ErrorLogger.noteError("Register user", ErrorLogger.LogType.DEVMSG, settings.StandardSettings.StandardMonitorSettings.StoreInformationInDb);
					}

					var regKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\UnpackMonitor");
					if(regKey != null) {
						regKey.SetValue("Registered", "true");
					}

					settings.StandardSettings.Registered = true;
					ApiHandler.RegisterUser(DateTime.Now.ToString(), "Registered", settings.Version);

				} else if(Registry.CurrentUser.OpenSubKey("SOFTWARE\\UnpackMonitor") != null) {
					var key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\UnpackMonitor", true);

					// A missing value reads as null and leaves the key unchanged, and a value that
					// is not a string throws and is caught below.
					if((string)key.GetValue("Registered") == "false") {
						key.SetValue("Registered", "true");

						settings.StandardSettings.Registered = true;
						ApiHandler.RegisterUser(DateTime.Now.ToString(), "Registered", settings.Version);
					}
				}

			} catch(Exception fEx) {
				// StandardSettings is checked for null because reading it may be what threw.
				if(settings.StandardSettings != null && settings.StandardSettings.StandardMonitorSettings.UseDeveloperLog) {
					ErrorLogger.noteError("Error occured then trying to register user, error: " + fEx.Message, ErrorLogger.LogType.DEVMSG, settings.StandardSettings.StandardMonitorSettings.StoreInformationInDb);
				}
			}
		}
	}
}
