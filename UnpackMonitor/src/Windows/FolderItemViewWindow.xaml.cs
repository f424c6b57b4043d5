/*
 * Edits one monitor's StandardMonitorSettings in a WPF window. Window_Loaded copies each setting
 * into its control and builds a check box for every decompressor the factory offers. The Closing
 * handler, attached by Window_Loaded, writes the controls back into the same settings instance the
 * constructor received, so the caller sees the edits once the window has closed. While the window
 * is open, handlers keep the delete-mode radio buttons exclusive, switch between the file and FTP
 * panels, and round-trip the filter list through a modal FilterPage. GetFtpHost builds an FtpHost
 * from the FTP fields only when the FTP protocol is selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Decompresser;
using Filters;
using Lord_Lanlelio_Production.FTP;
using Plugin;
using mssw = System.Windows;

namespace UnpackMonitor.Windows
{
    /// <summary>
    /// Interaction logic for FolderItemViewWindow.xaml
    /// </summary>
    public partial class FolderItemViewWindow
    {
        /// <summary>
        /// The settings object must be a class, since its properties are assigned through this
        /// property, so every write-back lands on the caller's own instance.
        /// </summary>
        public FolderItemViewWindow(FileHolder.StandardMonitorSettings settingsMonitorSettings)
        {
            StandardMonitorSettings = settingsMonitorSettings;
            InitializeComponent();
        }

        /// <summary>
        /// Only the constructor assigns this, so the window always edits the one instance it was
        /// given.
        /// </summary>
        public FileHolder.StandardMonitorSettings StandardMonitorSettings { get; private set; }

        private void Window_Loaded(object sender, mssw.RoutedEventArgs e)
        {
            // Each field is pushed into its control here, and FolderItemViewWindow_Closing reads
            // the same controls back into the same fields.
            programToLaunch.Text = StandardMonitorSettings.LaunchProgram;
            passwordPathBox.Text = StandardMonitorSettings.PasswordPath;
            monitoredFolder.Text = StandardMonitorSettings.MonitoredPath;
            unpackFolder.Text = StandardMonitorSettings.UnpackPath;
            stopUnpackingUnderOneGb.IsChecked =
                StandardMonitorSettings
                    .SizeLimit;
            MoveMediaFiles.IsChecked = StandardMonitorSettings.MoveVideoFiles;
            DeleteRar.IsChecked = StandardMonitorSettings.RemoveFilesFromHdd;
            unpackRarFilesFromUnpackFolder.IsChecked = StandardMonitorSettings.UnpackSubFolders;

            // The three separate delete flags are applied first, then the switch below checks the
            // radio button that matches DeleteMode.
            CustomDelete.IsChecked = StandardMonitorSettings.CustomDeleteFiles;
            PermanentlyDelete.IsChecked = StandardMonitorSettings.PermanentDeleteFiles;
            RecycleBin.IsChecked = StandardMonitorSettings.MoveToRecycleBin;
            timeScanInterval.Text = StandardMonitorSettings.TimeInterval.ToString();
            UseSubFolderScanning.IsChecked = StandardMonitorSettings.UseSubFolderScan;
            UseSubTreeStructure.IsChecked = StandardMonitorSettings.UseSubTree;
            UseOverWriteFunctionality.IsChecked = StandardMonitorSettings.UseOverWrite;
            UseNewFolder.IsChecked = StandardMonitorSettings.UseSeparateFolders;
            MediaSizeText.Text = StandardMonitorSettings.MediaSize.ToString();
            CopyMediaFiles.IsChecked = StandardMonitorSettings.CopyVideoFiles;

            switch (StandardMonitorSettings.DeleteMode)
            {
                case FileHolder.DeleteMode.Permanent:
                    PermanentlyDelete.IsChecked = true;
                    break;
                case FileHolder.DeleteMode.RecycleBin:
                    RecycleBin.IsChecked = true;
                    break;
                case FileHolder.DeleteMode.Custom:
                    CustomDelete.IsChecked = true;
                    break;
                default:
                    // A DeleteMode outside the three known values throws here, and the remaining
                    // controls are never filled.
                    throw new ArgumentOutOfRangeException();
            }

            // The order in which items are added fixes the index: 0 is File and 1 is FTP.
            // UnpackProtocol stores that index, and GetFtpHost and protocol_SelectionChanged both
            // depend on it.
            protocol.Items.Add("File://");
            protocol.Items.Add("FTP://");
            protocol.SelectedIndex = StandardMonitorSettings.UnpackProtocol;

            // Tag holds the decompressor's Name so that GetCheckedDecompressors can find it again,
            // while approval is matched and saved by Extension. If ApprovedTypes is null, every
            // box starts unchecked.
            foreach (Decompressor decompressor in DecompressorFactory.Instance.Decompressors)
            {
                var cb = new mssw.Controls.CheckBox()
                    {
                        Content = decompressor.PrettyTypeName,
                        Tag = decompressor.Name,
                        Margin = new mssw.Thickness(10, 10, 0, 0)
                    };
                if (StandardMonitorSettings.ApprovedTypes != null)
                {
                    // FirstOrDefault returns the matching extension, or null when there is none,
                    // and IsNullOrEmpty turns that into a yes or no.
                    if (!string.IsNullOrEmpty(StandardMonitorSettings.ApprovedTypes.FirstOrDefault(a => a.Equals(decompressor.Extension))))
                        cb.IsChecked = true;
                }

                decompressorList.Children.Add(cb);
            }
            // Closing is attached only here, so settings are written back only for a window that
            // has loaded.
            Closing += FolderItemViewWindow_Closing;
        }

        /// <summary>
        /// Returns a host only when UnpackProtocol is 1 (FTP). It reads the stored setting rather
        /// than the combo box, so it reflects the live selection only after the Closing handler has
        /// saved it.
        /// </summary>
        public FtpHost GetFtpHost()
        {
            if (StandardMonitorSettings.UnpackProtocol == 1)
            {
                int port;
                if (!Int32.TryParse(FtpPortText.Text, out port))
                {
                    // A port field that is empty or not a number, such as "abc", falls back to 21.
                    port = 21;
                }

                return new FtpHost(FtpHostText.Text, FtpUserText.Text, FtpPassText.Password, port);
            }

            // For the File protocol (index 0) there is no host.
            return null;
        }

        /// <summary>
        /// Copies every control back into the settings instance, parsing the numeric text boxes
        /// with fallbacks and deriving DeleteMode from the radio buttons.
        /// </summary>
        private void FolderItemViewWindow_Closing(object sender, CancelEventArgs e)
        {
            StandardMonitorSettings.MonitoredPath = monitoredFolder.Text;
            StandardMonitorSettings.PasswordPath = passwordPathBox.Text;
            StandardMonitorSettings.UnpackPath = unpackFolder.Text;
            StandardMonitorSettings.SizeLimit = stopUnpackingUnderOneGb.IsChecked.Value;
            StandardMonitorSettings.MoveVideoFiles = MoveMediaFiles.IsChecked.Value;
            StandardMonitorSettings.RemoveFilesFromHdd = DeleteRar.IsChecked.Value;
            StandardMonitorSettings.UnpackSubFolders = unpackRarFilesFromUnpackFolder.IsChecked.Value;
            StandardMonitorSettings.CustomDeleteFiles = CustomDelete.IsChecked.Value;
            StandardMonitorSettings.PermanentDeleteFiles = PermanentlyDelete.IsChecked.Value;
            StandardMonitorSettings.MoveToRecycleBin = RecycleBin.IsChecked.Value;
            StandardMonitorSettings.LaunchProgram = programToLaunch.Text;
            StandardMonitorSettings.UseSubFolderScan = UseSubFolderScanning.IsChecked.Value;
            StandardMonitorSettings.UseSubTree = UseSubTreeStructure.IsChecked.Value;
            StandardMonitorSettings.UseOverWrite = UseOverWriteFunctionality.IsChecked.Value;
            StandardMonitorSettings.UseSeparateFolders = UseNewFolder.IsChecked.Value;
            // This must be saved before GetFtpHost is called at the end, because GetFtpHost
            // decides from this stored value.
            StandardMonitorSettings.UnpackProtocol = protocol.SelectedIndex;
            StandardMonitorSettings.CopyVideoFiles = CopyMediaFiles.IsChecked.Value;
            // The stored list holds extensions, not names, matching how Window_Loaded checks the
            // boxes.
            StandardMonitorSettings.ApprovedTypes = GetCheckedDecompressors();
            try
            {
                int i = 0;
                // A number that parses and is not zero is kept as typed. For example, "30" gives
                // 30, while "0", "" or "abc" give 10.
                StandardMonitorSettings.TimeInterval = (int.TryParse(timeScanInterval.Text, out i) && i != 0) ? i : 10;
            }
            catch (Exception)
            {
                StandardMonitorSettings.TimeInterval = 10;
            }

            try
            {
                // Int32.Parse throws on empty, non-numeric or out-of-range text, and the catch
                // then turns the filter off. For example, "500" gives 500 with the filter on, and
                // "" gives 0 with the filter off.
                StandardMonitorSettings.MediaSize = Int32.Parse(MediaSizeText.Text);
                StandardMonitorSettings.UseMediaSizeFilter = true;
            }
            catch (Exception)
            {
                StandardMonitorSettings.MediaSize = 0;
                StandardMonitorSettings.UseMediaSizeFilter = false;
            }

            // Custom takes priority, then Permanent, then RecycleBin. If none is checked,
            // DeleteMode keeps its previous value.
            if (CustomDelete.IsChecked.Value)
            {
                StandardMonitorSettings.DeleteMode = FileHolder.DeleteMode.Custom;
            }
            else if (PermanentlyDelete.IsChecked.Value)
            {
                StandardMonitorSettings.DeleteMode = FileHolder.DeleteMode.Permanent;
            }
            else if (RecycleBin.IsChecked.Value)
            {
                StandardMonitorSettings.DeleteMode = FileHolder.DeleteMode.RecycleBin;
            }
            StandardMonitorSettings.FtpHost = GetFtpHost();

        }

        /// <summary>
        /// Walks the generated check boxes and maps each checked one, through its Tag name, back to
        /// the decompressor's extension.
        /// </summary>
        private List<string> GetCheckedDecompressors()
        {
            var list = new List<string>();
            foreach (mssw.UIElement control in decompressorList.Children)
            {
                if (control is mssw.Controls.CheckBox)
                {
                    mssw.Controls.CheckBox checkBox = (mssw.Controls.CheckBox) control;

                    if (checkBox.IsChecked != null && checkBox.IsChecked.Value)
                    {
                        // A checked box whose name no longer matches any decompressor in the
                        // factory adds nothing.
                        Decompressor decompressor = DecompressorFactory.Instance.Decompressors.FirstOrDefault(
                             d => d.Name.Equals(checkBox.Tag));
                        if (decompressor != null)
                            list.Add(decompressor.Extension);
                    }
                }
            }
            return list;
        }

        private void unpackPathChange_Click(object sender, mssw.RoutedEventArgs e)
        {
            // Uses the WinForms folder dialog. Any result other than OK leaves the current path
            // unchanged.
            var dialog = new System.Windows.Forms.FolderBrowserDialog();

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                unpackFolder.Text = dialog.SelectedPath;
            }
        }

        private void DeleteRar_Checked(object sender, mssw.RoutedEventArgs e)
        {
            // The delete-mode options can be edited only while deleting is turned on.
            deleteRarOptions.IsEnabled = DeleteRar.IsChecked.Value;
        }

        /// <summary>
        /// Shared Checked handler that keeps the three delete radio buttons exclusive by unchecking
        /// the other two, chosen by the sender's Name. Any other name is ignored.
        /// </summary>
        private void DeleteMode_Checked(object sender, mssw.RoutedEventArgs e)
        {
            var rb = (mssw.Controls.RadioButton)sender;
            switch (rb.Name)
            {
                case "PermanentlyDelete":
                    RecycleBin.IsChecked = false;
                    CustomDelete.IsChecked = false;
                    break;
                case "RecycleBin":
                    PermanentlyDelete.IsChecked = false;
                    CustomDelete.IsChecked = false;
                    break;
                case "CustomDelete":
                    PermanentlyDelete.IsChecked = false;
                    RecycleBin.IsChecked = false;
                    break;
            }
        }

        private void protocol_SelectionChanged(object sender, mssw.Controls.SelectionChangedEventArgs e)
        {
            // Index 0 shows the local path and filter panels, and index 1 shows the FTP panel
            // instead. Both set the same height.
            switch (protocol.SelectedIndex)
            {
                case 0:
                    selectPath.Visibility = System.Windows.Visibility.Visible;
                    FilterDP.Visibility = System.Windows.Visibility.Visible;
                    FtpProtocol.Visibility = System.Windows.Visibility.Hidden;
                    this.Height = 750;
                    break;
                case 1:
                    FtpProtocol.Visibility = System.Windows.Visibility.Visible;
                    FilterDP.Visibility = System.Windows.Visibility.Hidden;
                    selectPath.Visibility = System.Windows.Visibility.Hidden;
                    this.Height = 750;
                    break;
            }
        }
        
        private void ManageFilter_Click(object sender, mssw.RoutedEventArgs e)
        {
            // The popup works on its own list. Filters are copied in, and the result is copied
            // back only after the modal dialog returns.
            var popup = new FilterPage();

            // A null filter list is replaced with an empty one, so the copy loops and Clear below
            // always have a list to work on.
            if (StandardMonitorSettings.Filters == null)
                StandardMonitorSettings.Filters = new List<Filter>();

            foreach (Filter filter in StandardMonitorSettings.Filters)
            {
                popup.Filters.Add(filter);
            }

            popup.ShowDialog();
            // The existing list instance is cleared and refilled rather than replaced, so anything
            // else holding this list sees the edited filters.
            StandardMonitorSettings.Filters.Clear();

            foreach (Filter item in popup.Filters)
            {
                StandardMonitorSettings.Filters.Add(item);
            }
        }
    }
}
