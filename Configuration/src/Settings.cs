/*
 * Holds the application's shared settings (lists of monitors, folder items and history items, plus
 * a version and standard settings) and stores them as a serialized file in the user's application
 * data folder. Singleton creates the instance under a lock and runs ConfigurationSettings, which
 * makes sure a folder and file exist. It then runs LoadSettings, which replaces the static
 * instance with the deserialized one after reconciling its version and StandardSettings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Serializer;
using Monitor;
using FileHolder;

namespace Configuration
{
	[Serializable]
	public class Settings
	{
		#region Variables

		public List<CompressedFilesMonitor> Monitors = new List<CompressedFilesMonitor>();
		private const string SettingFilename = "Settings.ldp";
		public readonly string SavePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Unpack Monitor\\data";
		
		public List<FolderViewItem> Directories = new List<FolderViewItem>();
		public List<HistoryItem> HistoryItems = new List<HistoryItem>();

		/// <summary>
		/// Compared with a loaded file's version by parsing both with double.TryParse in the
		/// current culture, so the comma is read the same way on both sides.
		/// </summary>
		private string _version = "3,0";
		public StandardSettings StandardSettings { get; set; }

		public delegate void EventRaiser(string version);

	    private static readonly object Padlock = new object();
		private static Settings _settings = null;

	    #endregion

		#region Constructor

        /// <summary>
        /// Create the settings class only once.
        /// </summary>
        private Settings()
        { }

		#endregion

		#region Singleton

        public static Settings Singleton()
        {
            lock (Padlock)
            {
                if (_settings == null)
                {
                    _settings = new Settings();
					// Perform configuration
					_settings.ConfigurationSettings();
					_settings.LoadSettings();
                }
                return _settings;
            }
        }

	    #endregion

	    private void DefaultSetting()
		{
			// Runs during Singleton after _settings is set, so the save below writes this
			// instance.
			StandardSettings = new StandardSettings();
			SaveChanges();
		}

		// Configuration load / create new settings
		public void ConfigurationSettings()
		{
			if (Directory.Exists(SavePath) == false)
			{
				var oldSavePath = Environment.CurrentDirectory + "\\data";
				if(Directory.Exists(oldSavePath))
				{
					// Get old save data.
					Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Unpack Monitor\\");
					// The moved folder is not checked for a settings file; if none exists,
					// LoadSettings falls back to a new instance.
					Directory.Move(oldSavePath, SavePath);
				}
				else
				{
					Directory.CreateDirectory(SavePath);
					DefaultSetting();
				}
			}
			else
			{
				if (!File.Exists(SavePath + "\\" + SettingFilename))
					DefaultSetting();
			}
		}

	    public void LoadSettings()
		{
			var serializer = new Serializer.Serializer();

			Settings temp;
			try
			{
				// An exception or a null result yields a fresh Settings with the current version
				// and no StandardSettings.
				temp = ((Settings)serializer.DeSerializeObject(SavePath + "\\" + SettingFilename, new Settings())) ?? new Settings();
			}
			catch(Exception)
			{
				temp = new Settings();
			}

			double tempVersion = -1;
			double ourVersion = -1;
			if (double.TryParse(temp.Version, out tempVersion))
			{
				// If the current version does not parse, nothing is assigned and _settings keeps
				// the instance Singleton created.
				if (double.TryParse(Version, out ourVersion))
				{
					// An older saved file is kept, but its version is raised to the current one.
					// A saved file without StandardSettings gets the defaults.
					if (tempVersion < ourVersion)
					{
						_settings = temp;
						_settings.Version = Version;
						if (_settings.StandardSettings == null)
							_settings.StandardSettings = new StandardSettings();
					}
					else
					{
						_settings = temp;
						if (_settings.StandardSettings == null)
							_settings.StandardSettings = new StandardSettings();
					}
				}
			}
			else
			{
				// Files saved before the version field existed load with null and get the current
				// version, and the default StandardSettings when they have none.
				if(temp.Version == null)
				{
					// Set new version.
					_settings = temp;
					_settings.Version = Version;
					if (_settings.StandardSettings == null)
						_settings.StandardSettings = new StandardSettings();
				}
				else
				{
					// A non-null version that does not parse is kept as it is, and
					// StandardSettings stays null if the file had none.
					_settings = temp;
				}
			}
		}

		public string Version
		{
			get
			{
				return _version;
			}
			set
			{
				_version = value;
			}
		}

        public void SaveChanges()
        {
			try
			{
				var serializer = new Serializer.Serializer();
				// Writes the static instance rather than this; exceptions are logged and not
				// rethrown.
				serializer.SerializeObjectOnNewSingleObject(SavePath + "\\" + SettingFilename, _settings);
			}
            catch (Exception e)
            {
                ErrorLogger.noteError("Error saving settings, error: " + e.Message, ErrorLogger.LogType.GeneralError, false);
            }
        }
	}
}
