/*
 * Matches a file name against a text by one of three methods, ignoring case, and carries the
 * folder that matching archives are unpacked to. It is binary-serialized with the settings, so its
 * change event is kept out of the saved data. Only Destination raises that event, since FilterText
 * and Name are set once in the constructor.
 */
using System;
using System.ComponentModel;

namespace Filters
{
    // A Filter sends the archives whose file name matches it to a destination folder of its own.
    [Serializable()]
    public class Filter : INotifyPropertyChanged
    {
        /// <summary>
        /// The order here fixes the numeric values that saved filters hold for FilterMethod, and
        /// STARTSWITH is also what Matches falls back to for any value that is not one of the first
        /// two.
        /// </summary>
        public enum Method
        {
            CONTAINS,
            NOTCONTAINS,
            STARTSWITH
        }

        public Filter(Method method, string filter, string destination, string name)
        {
            FilterMethod = method;
            FilterText = filter;
            Destination = destination;
            Name = name;
        }

        public Method FilterMethod { get; set; }

        /// <summary>
        /// Gives the method's name as text, e.g. "NOTCONTAINS", for display.
        /// </summary>
        public String FilterMethodS
        {
            get { return FilterMethod.ToString(); }
        }

        public String FilterText { get; private set; }

        public String Name { get; private set; }

        private string _destination;
        public String Destination
        {
            get { return _destination; }
            set
            {
                _destination = value;
                OnPropertyChanged("Destination");
            }
        }

        /// <summary>
        /// Compares the file name with the filter text, ignoring case.
        /// </summary>
        public bool Matches(string fileName)
        {
            // With FilterText "sample" and the name "Show.SAMPLE.mkv": CONTAINS gives true,
            // NOTCONTAINS gives false, and STARTSWITH gives false since the name begins with
            // "Show".
            switch (FilterMethod)
            {
                case Method.CONTAINS:
                    return fileName.IndexOf(FilterText, StringComparison.InvariantCultureIgnoreCase) >= 0;
                case Method.NOTCONTAINS:
                    return fileName.IndexOf(FilterText, StringComparison.InvariantCultureIgnoreCase) < 0;
                default:
                    return fileName.StartsWith(FilterText, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Kept out of the saved data because the handlers attached at run time need not be
        /// serializable; after loading, the field stays null until handlers attach again.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
