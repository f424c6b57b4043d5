/*
 * Shows a list of unpack history items bound to an observable collection, and on double-click
 * unpacks the selected archive again into its recorded directory if the file still exists.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Decompresser;
using FileHolder;
using Monitor;

namespace UnpackMonitor.Windows
{
    /// <summary>
    /// Interaction logic for History.xaml
    /// </summary>
    public partial class History : Window
    {
        public History()
        {
            InitializeComponent();
        }


        public ObservableCollection<HistoryItem> _historyItems = new ObservableCollection<HistoryItem>();

       

     
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The collection is bound when the window loads. addItems adds to this same
            // collection.
            HistoryView.DataContext = _historyItems;
        }


        public void addItems(List<HistoryItem> list)
        {
            foreach (HistoryItem item in list)
            {
                _historyItems.Add(item);
            }
            // Refresh makes the list view show every item added in the loop.
            HistoryView.Items.Refresh();
        }

        private void HistoryView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            HistoryItem item = (HistoryItem) HistoryView.SelectedItem;

            if (item != null && File.Exists(item.FullFilename))
            {
                CompressedFileInfo cfile = new CompressedFileInfo(new FileInfo(item.FullFilename), item.UnpackDirectory,
                                                                  "-1");
                Unpacker unpacking = new Unpacker(cfile);

                // The returned value of UnpackAsync is not kept, so the window neither waits for
                // the unpack nor reports its outcome.
                unpacking.UnpackAsync();
            }
        }
    }
}
