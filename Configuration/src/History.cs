/*
 * Keeps one shared, lazily created list of history items and stores it as a serialized file in the
 * user's application data folder. Singleton builds the instance under a lock and runs
 * Configuration. Configuration writes an empty file when none exists and otherwise loads the saved
 * one. Loading replaces the static instance, so Singleton returns the deserialized object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FileHolder;
using Serializer;

namespace Configuration
{
	[Serializable]
	public class History
	{
		#region Variables

		private const string SettingFilename = "History.ldp";
		private readonly string _savePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Unpack Monitor\\data";
		
	    private static readonly object padLock = new object();
		private static History _history = null;
	    public List<HistoryItem> HistoryList = new List<HistoryItem>();

		#endregion

		#region Constructor

        /// <summary>
        /// Create the History class only once.
        /// </summary>
        private History()
        {}

		#endregion

		#region Singleton

        public static History Singleton()
        {
            lock (padLock)
            {
                if (_history == null)
                {
                    _history = new History();
					// Perform configuration
					_history.Configuration();
                }
                return _history;
            }
        }

	    #endregion

		public void Configuration()
		{
			// A new folder cannot hold a saved file, so it goes straight to the defaults.
			if (Directory.Exists(_savePath) == false)
			{
				Directory.CreateDirectory(_savePath);
				DefaultSetting();
			}
			else
			{
				if (File.Exists(_savePath + "\\" + SettingFilename))
					LoadSettings();
				else
					DefaultSetting();
			}
		}

	    public void LoadSettings()
		{
			var serializer = new Serializer.Serializer();
			// A null result falls back to an empty instance, and Singleton returns whatever this
			// assigns.
			_history = (History)serializer.DeSerializeObject(_savePath + "\\" + SettingFilename, new History()) ?? new History();
		}

        public void SaveChanges()
        {
			try
			{
				var serializer = new Serializer.Serializer();
				serializer.SerializeObjectOnNewSingleObject(_savePath + "\\" + SettingFilename, this);
			}
            catch (Exception e)
            {
                // Failures are only logged, so callers get no sign that nothing was written.
                ErrorLogger.noteError(e.Message, ErrorLogger.LogType.GeneralError, false);
            }
        }

        private void DefaultSetting()
        {
	        SaveChanges();
        }
	}
}
