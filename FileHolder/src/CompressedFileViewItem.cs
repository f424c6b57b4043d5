/*
 * Holds the display data for one compressed file as strings and announces each change through
 * INotifyPropertyChanged, so a bound view can refresh one value at a time. Every setter stores the
 * value and then raises PropertyChanged with the property's name. The item can also be serialized,
 * with its listeners left out.
 */
using System;
using System.ComponentModel;

namespace FileHolder
{
    // This is the CompressedFileViewItem type which is used internally when
    // dealing with unpacking one file at a time.
    // Each item holds the name, packed and unpacked size, password, path
    // and status of a compressed file, together with the ids of the file
    // and of the monitor that found it.
    [Serializable()]
    public class CompressedFileViewItem : INotifyPropertyChanged
    {
        private string _name;
        public String Name
        {
            get { return _name; }
            set
            {
                _name = value;
                // The notification fires on every assignment, even when the new value equals the
                // old one. The string passed must match the property name exactly, or listeners
                // that match by name will miss it.
                OnPropertyChanged("Name");
            }
        }

        private string _packedSize;
        public String PackedSize
        {
            get { return _packedSize; }
            set
            {
                _packedSize = value;
                OnPropertyChanged("PackedSize");
            }
        }

        private string _unpackedSize;
        public String UnpackedSize
        {
            get { return _unpackedSize; }
            set
            {
                _unpackedSize = value;
                OnPropertyChanged("UnpackedSize");
            }
        }

        private string _password;
        public String Password
        {
            get { return _password; }
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }
        
        private string _path;
        public String Path
        {
            get { return _path; }
            set
            {
                _path = value;
                OnPropertyChanged("Path");
            }
        }
        
        private string _status;
        public String Status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChanged("Status");
            }
        }
        
        private string _rarFileId;
        public String RarFileId
        {
            get { return _rarFileId; }
            set
            {
                _rarFileId = value;
                OnPropertyChanged("RarFileId");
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
        

        /// <summary>
        /// The attribute targets the event's delegate field, so attached handlers such as UI
        /// bindings are not serialized with the item. A deserialized item starts with no
        /// subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached; with none, setters
        /// just store their value.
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
