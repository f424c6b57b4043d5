/*
 * Represents one monitor as a row of display strings, built either empty or from a
 * StandardMonitorSettings plus the monitor's scan time, path and id. The settings constructor
 * turns each value into text once, so later changes to the settings object are not reflected
 * unless the properties are set again. Every setter raises PropertyChanged with its own name, and
 * the event's handlers are left out when the item is serialized.
 */
using System;
using System.Windows;
using System.ComponentModel;

namespace FileHolder
{
    // A FolderViewItem is the internal deal with how we handle a monitor.
    // Each FolderViewItem represents a monitor with properties on what to do with the files once
    // they are discovered. Changes are announced through the INotifyPropertyChanged mechanism.
    // The FolderViewItem we could also call a "StandardMonitorSetting" with more info about its
    // current status, its path and id and if a file could be deleted and such.
    [Serializable()]
    public class FolderViewItem : INotifyPropertyChanged
    {
        /// <summary>
        /// The parameterless constructor leaves every property except MonitorStatus null, so a
        /// consumer that reads the other fields gets null until they are assigned.
        /// </summary>
        public FolderViewItem()
        {
            this.MonitorStatus = "Running";
        }

        /// <summary>
        /// sms must not be null, since its properties are read directly. Three flags become "On" or
        /// "Off", while MoveVideo, SizeLimit and UnpackSubFiles use Boolean.ToString and so read
        /// "True" or "False". For example, with PermanentDeleteFiles true and MoveVideoFiles false,
        /// Delete is "On" and MoveVideo is "False". Delete mirrors only PermanentDeleteFiles, not
        /// DeleteMode or MoveToRecycleBin.
        /// </summary>
        public FolderViewItem(StandardMonitorSettings sms, Int32 scanTime, String monitorPath, String monitorId)
        {
            this.Delete = sms.PermanentDeleteFiles ? "On" : "Off";
            this.DelRarFHD = sms.DeleteRarFromHarddisk ? "On" : "Off";
            this.DelRarFList = sms.DeleteRarFileFromListAfterUnpacking ? "On" : "Off";
            this.Directory = monitorPath;
            this.MonitorId = monitorId;
            this.MonitorStatus = "Running";
            this.MoveVideo = sms.MoveVideoFiles.ToString();
            this.NextScan = " - ";
            // An interval of 10 becomes "10"; no unit is attached to the text.
            this.ScanTime = scanTime.ToString();
            this.SizeLimit = sms.SizeLimit.ToString();
            this.UnpackSubFiles = sms.UnpackSubFolders.ToString();
        }

        private string _directory;
        public String Directory
        {
            get { return _directory; }
            set
            {
                _directory = value;
                // Each setter passes a literal name that must match its property, or a listener
                // that matches by name would not refresh that value.
                OnPropertyChanged("Directory");
            }
        }
        
        private string _delRarFList;
        public String DelRarFList
        {
            get { return _delRarFList; }
            set
            {
                _delRarFList = value;
                OnPropertyChanged("DelRarFList");
            }
        }
        
        private string _delRarFhd;
        public String DelRarFHD
        {
            get { return _delRarFhd; }
            set
            {
                _delRarFhd = value;
                OnPropertyChanged("DelRarFHD");
            }
        }
        
        private string _monitorStatus;
        public String MonitorStatus
        {
            get { return _monitorStatus; }
            set
            {
                _monitorStatus = value;
                OnPropertyChanged("MonitorStatus");
            }
        }
        
        private string _nextScan;
        public String NextScan
        {
            get { return _nextScan; }
            set
            {
                _nextScan = value;
                OnPropertyChanged("NextScan");
            }
        }
        
        private string _moveVideo;
        public String MoveVideo
        {
            get { return _moveVideo; }
            set
            {
                _moveVideo = value;
                OnPropertyChanged("MoveVideo");
            }
        }
        
        private string _delete;
        public String Delete
        {
            get { return _delete; }
            set
            {
                _delete = value;
                OnPropertyChanged("Delete");
            }
        }
        
        private string _sizeLimit;
        public String SizeLimit
        {
            get { return _sizeLimit; }
            set
            {
                _sizeLimit = value;
                OnPropertyChanged("SizeLimit");
            }
        }
        
        private string _unpackSubFiles;
        public String UnpackSubFiles
        {
            get { return _unpackSubFiles; }
            set
            {
                _unpackSubFiles = value;
                OnPropertyChanged("UnpackSubFiles");
            }
        }
        
        private string _scanTime;
        public String ScanTime
        {
            get { return _scanTime; }
            set
            {
                _scanTime = value;
                OnPropertyChanged("ScanTime");
            }
        }
        
        private string _monitorId;
        public String MonitorId
        {
            get { return _monitorId; }
            set
            {
                _monitorId = value;
                OnPropertyChanged("MonitorId");
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached, and does so on every set, even if the
        /// value did not change.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
