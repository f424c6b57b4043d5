/*
 * Code-behind for a settings window that edits a shared StandardSettings object. On Loaded it
 * copies the settings into the checkboxes, radio buttons and the two media-type lists, and it
 * hooks the Closing event. While the window is open, several handlers write a single setting back
 * at once and enable or disable the matching panel. On closing, it updates the startup shortcut
 * and the folder shell extension, copies the rest of the controls into the settings, and rebuilds
 * both media-type lists from the list boxes. StandardSettings must be assigned before the window
 * loads, because every step reads through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Configuration;
using ShellHandler;
using FileHolder;

namespace UnpackMonitor.Windows
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        public Settings()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs once when the window loads: it fills each control from StandardSettings and
        /// attaches the closing handler, so all later saving depends on this having run.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Attach to close event
            this.Closing += new System.ComponentModel.CancelEventHandler(Settings_Closing);

            UseWebservice.IsChecked = StandardSettings.EnableWebservice;
            // The port field is editable only while the web service is on;
            // EnableWebservice_Checked keeps this in step afterwards.
            WebservicePortDock.IsEnabled = StandardSettings.EnableWebservice;
            UseWebservicePort.Text = StandardSettings.WebservicePort.ToString();

            WindowsStartUp.IsChecked = StandardSettings.WindowsStartupState;
            TrayStartUp.IsChecked = StandardSettings.TrayStartupState;
            AutoInstall.IsChecked = StandardSettings.AutoInstallUpdate;
            UpdateStartup.IsChecked = StandardSettings.UpdateAtStartUp;
            DeleteRarfilesFromHD.IsChecked = StandardSettings.StandardMonitorSettings.DeleteRarFromHarddisk;
            RemoveJobsFromList.IsChecked = StandardSettings.StandardMonitorSettings.DeleteRarFileFromListAfterUnpacking;
            SaveInDb.IsChecked = StandardSettings.StandardMonitorSettings.StoreInformationInDb;
            ShellExtension.IsChecked = StandardSettings.EnableShellExtension;
            UseSubFolderScan.IsChecked = StandardSettings.StandardMonitorSettings.UseSubFolderScan;
            UseSubTreeStructure.IsChecked = StandardSettings.StandardMonitorSettings.UseSubTree;
            UseOverWriteFunctionality.IsChecked = StandardSettings.StandardMonitorSettings.UseOverWrite;
            PermanentlyDelete.IsChecked = StandardSettings.StandardMonitorSettings.PermanentDeleteFiles;
            CustomDelete.IsChecked = StandardSettings.StandardMonitorSettings.CustomDeleteFiles;
            RecycleBin.IsChecked = StandardSettings.StandardMonitorSettings.MoveToRecycleBin;
            EnableLogging.IsChecked = StandardSettings.StandardMonitorSettings.UseLogging;
            UsePassword.IsChecked = StandardSettings.UsePasswordFiles;
            DevelopLog.IsChecked = StandardSettings.StandardMonitorSettings.UseDeveloperLog;
            // The two log-mode radio buttons are set as opposites, so exactly one of them starts
            // checked.
            UserLog.IsChecked = !StandardSettings.StandardMonitorSettings.UseDeveloperLog;
            UnpackSubfolders.IsChecked = StandardSettings.StandardMonitorSettings.UnpackSubFolders;
            SizeLimitEnabled.IsChecked = StandardSettings.StandardMonitorSettings.SizeLimit;
            MoveVideoFilesToUnpackDir.IsChecked = StandardSettings.StandardMonitorSettings.MoveVideoFiles;

            // The two list boxes start as copies of the two settings lists, so on save the lists
            // can be rebuilt from the list boxes alone.
            foreach (string type in StandardSettings.MediaTypes)
            {
                AvailableMediaTypes.Items.Add(type);
            }

            foreach (string type in StandardSettings.SelectedMediaTypes)
            {
                UsingMediaTypes.Items.Add(type);
            }
        }

        /// <summary>
        /// Saves in a fixed order: startup shortcut first, then shell registration, then the
        /// remaining settings. The first two run outside the try, so an error there is not caught
        /// by the catch below.
        /// </summary>
        void Settings_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The flag decides whether the shortcut is created or removed.
            this.RegisterStartUp(StandardSettings.WindowsStartupState);

            if (this.ShellExtension != null)
            {
                if (ShellExtension.IsChecked == true)
                {
                    // The verb is registered on folders. It runs the executable in the current
                    // directory and passes the clicked folder's long path, %L, as both arguments.
                    ShellHandler.ShellHandler.Register("Folder", "unpackMonitor", "Add to Unpack Monitor", Environment.CurrentDirectory + "\\Unpack Monitor.exe \"%L\" \"%L\"", Environment.CurrentDirectory + "\\UnpackMonitor.ico");
                }
                else
                {
                    ShellHandler.ShellHandler.Unregister("Folder", "unpackMonitor");
                }
            }

            // Any checkbox left in the indeterminate state makes IsChecked.Value throw. Control
            // then jumps to the catch, and none of the later assignments, the password path, the
            // media types or the port are saved.
            try
            {
                StandardSettings.StandardMonitorSettings.PermanentDeleteFiles = this.PermanentlyDelete.IsChecked.Value;
                StandardSettings.StandardMonitorSettings.CustomDeleteFiles = this.CustomDelete.IsChecked.Value;
                StandardSettings.StandardMonitorSettings.MoveToRecycleBin = this.RecycleBin.IsChecked.Value;
                StandardSettings.StandardMonitorSettings.UseDeveloperLog = this.DevelopLog.IsChecked.Value;
                StandardSettings.StandardMonitorSettings.UnpackSubFolders = this.UnpackSubfolders.IsChecked.Value;
                StandardSettings.UsePasswordFiles = this.UsePassword.IsChecked.Value;
                StandardSettings.StandardMonitorSettings.SizeLimit = this.SizeLimitEnabled.IsChecked.Value;
                StandardSettings.StandardMonitorSettings.MoveVideoFiles = this.MoveVideoFilesToUnpackDir.IsChecked.Value;
                StandardSettings.StandardMonitorSettings.StoreInformationInDb = this.SaveInDb.IsChecked.Value;
                StandardSettings.EnableShellExtension = this.ShellExtension.IsChecked.Value;
                StandardSettings.StandardMonitorSettings.UseSubFolderScan = this.UseSubFolderScan.IsChecked.Value;
                StandardSettings.StandardMonitorSettings.UseSubTree = this.UseSubTreeStructure.IsChecked.Value;
                StandardSettings.StandardMonitorSettings.UseOverWrite = this.UseOverWriteFunctionality.IsChecked.Value;

                // A name with no backslash is placed under c:\. For example, "pw.txt" becomes
                // "c:\pw.txt", while "d:\keys\pw.txt" is stored unchanged.
                if(PasswordFileName.Text.Contains("\\"))
                {
                    StandardSettings.StandardMonitorSettings.PasswordPath = PasswordFileName.Text;
                }
                else
                {
                    StandardSettings.StandardMonitorSettings.PasswordPath = "c:\\" + PasswordFileName.Text;
                }

                // Both lists are emptied and then refilled from the list boxes, so the settings
                // end up with exactly what the boxes show, in their order.
                StandardSettings.SelectedMediaTypes.Clear();
                StandardSettings.MediaTypes.Clear();

                foreach (object type in UsingMediaTypes.Items)
                {
                    StandardSettings.SelectedMediaTypes.Add(type.ToString());
                }

                foreach (object type in AvailableMediaTypes.Items)
                {
                    StandardSettings.MediaTypes.Add(type.ToString());
                }

                // A port that can't be read gives 9000. For example, "abc" gives 9000 and "8080"
                // gives 8080. The range is not checked.
                int portToUse;
                if(!Int32.TryParse(UseWebservicePort.Text, out portToUse))
                {
                    portToUse = 9000;
                }

                StandardSettings.WebservicePort = portToUse;
            }
            catch (Exception exp)
            {
                ErrorLogger.noteError("SettingsWindow.Close: " + exp.Message, ErrorLogger.LogType.FILE, StandardSettings.StandardMonitorSettings.StoreInformationInDb);

            }
        }

        /// <summary>
        /// Shared settings object that every handler reads and writes directly. The caller must
        /// assign it before the window loads, or the first access throws.
        /// </summary>
        public FileHolder.StandardSettings StandardSettings { get; set; }

        /// <summary>
        /// Turning Windows startup off also clears tray startup and disables its panel, because
        /// tray startup only applies when the application starts with Windows.
        /// </summary>
        private void WindowsStartUp_Checkbox(object sender, RoutedEventArgs e)
        {
            if (WindowsStartUp.IsChecked == true)
            {
                this.StandardSettings.WindowsStartupState = true;
                this.TrayDock.IsEnabled = true;
            }
            else
            {
                this.StandardSettings.WindowsStartupState = false;
                TrayStartUp.IsChecked = false;
                this.TrayDock.IsEnabled = false;
            }
        }

        private void TrayStartUp_Checkbox(object sender, RoutedEventArgs e)
        {
            // A checkbox in the indeterminate state makes .Value throw here.
            this.StandardSettings.TrayStartupState = TrayStartUp.IsChecked.Value;
        }

        /// <summary>
        ///  Removes the old registry run entry and adds or removes the startup shortcut
        /// </summary>
        /// <param name="state">A bool value that marks if this application should startup with windows = true or false.</param>
        private void RegisterStartUp(bool state)
        {
            // Opening HKLM Run for writing needs administrator rights; without them the old Run
            // value stays and the error is logged. The old Run value is removed, because startup
            // now goes through the Startup folder shortcut.
            try
            {
                // If the Run key can't be opened, OpenSubKey returns null and the next line
                // throws. Any such exception is logged, and the method goes on to the shortcut
                // step.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                {
                    string[] names = key.GetValueNames();
                    if (names.Any(app => app == "Unpack Monitor"))
                    {
                        // The second argument false stops DeleteValue from throwing if the value
                        // is already gone.
                        key.DeleteValue("Unpack Monitor", false);
                    }
                }
            }
            catch (Exception exp)
            {
                ErrorLogger.noteError("SettingsWindow.RegisterStartUp: " + exp.Message, ErrorLogger.LogType.FILE, StandardSettings.StandardMonitorSettings.StoreInformationInDb);
            }

            // The shortcut is placed in the current user's Startup folder, so startup applies only
            // to that user.
            string startup_directory = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            string shortcutAddress = startup_directory + @"\" + "Unpack Monitor.lnk";

            if (state == true)
            {

                // An existing shortcut is kept as it is, so its target stays whatever it was when
                // it was first made, even if the program has moved since.
                if (!File.Exists(shortcutAddress))
                {
                    IWshRuntimeLibrary.WshShellClass shell = new IWshRuntimeLibrary.WshShellClass();
                    IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutAddress);
                    // All paths are built from the current directory, so the shortcut points to
                    // the correct files only when that directory is the install folder.
                    shortcut.TargetPath = Environment.CurrentDirectory + "\\Unpack Monitor.exe";
                    shortcut.Description = "Launch Unpack Monitor";
                    shortcut.WorkingDirectory = Environment.CurrentDirectory;
                    shortcut.RelativePath = Environment.CurrentDirectory;
                    shortcut.IconLocation = Environment.CurrentDirectory + "\\UnpackMonitor.ico";
                    shortcut.Save();
                }
            }
            else
            {
                if (File.Exists(shortcutAddress))
                {
                    File.Delete(shortcutAddress);
                }
            }
        }

        /// <summary>
        /// An indeterminate checkbox counts as false instead of throwing. AutoInstall_Checked and
        /// EnableWebservice_Checked follow the same rule.
        /// </summary>
        private void UpdateStartup_Checked(object sender, RoutedEventArgs e)
        {
            if (UpdateStartup.IsChecked != null)
            {
                this.StandardSettings.UpdateAtStartUp = UpdateStartup.IsChecked.Value;
            }
            else
            {
                this.StandardSettings.UpdateAtStartUp = false;
            }
        }

        private void AutoInstall_Checked(object sender, RoutedEventArgs e)
        {
            if (AutoInstall.IsChecked != null)
            {
                this.StandardSettings.AutoInstallUpdate = AutoInstall.IsChecked.Value;
            }
            else
            {
                this.StandardSettings.AutoInstallUpdate = false;
            }
        }

        private void EnableWebservice_Checked(object sender, RoutedEventArgs e)
        {
            if (UseWebservice.IsChecked != null)
            {
                this.StandardSettings.EnableWebservice = UseWebservice.IsChecked.Value;
                WebservicePortDock.IsEnabled = UseWebservice.IsChecked.Value;
            }
            else
            {
                WebservicePortDock.IsEnabled = false;
                this.StandardSettings.EnableWebservice = false;
            }
        }

        /// <summary>
        /// Keeps the three delete-mode radio buttons mutually exclusive by unchecking the other
        /// two. The case strings must match the control names in the XAML, or nothing is unchecked.
        /// </summary>
        private void DeleteMode_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton control = (RadioButton)sender;
            switch (control.Name)
            {
                case "PermanentlyDelete":
                    this.RecycleBin.IsChecked = false;
                    this.CustomDelete.IsChecked = false;
                    break;
                case "RecycleBin":
                    this.PermanentlyDelete.IsChecked = false;
                    this.CustomDelete.IsChecked = false;
                    break;
                case "CustomDelete":
                    this.PermanentlyDelete.IsChecked = false;
                    this.RecycleBin.IsChecked = false;
                    break;
            }
        }

        /// <summary>
        /// The delete-mode choices are enabled only while deleting archives from disk is on,
        /// because the mode is meaningless otherwise.
        /// </summary>
        private void DeleteRarfilesFromHD_Checked(object sender, RoutedEventArgs e)
        {
            StandardSettings.StandardMonitorSettings.DeleteRarFromHarddisk = DeleteRarfilesFromHD.IsChecked.Value;
            this.DeleteModeMethods.IsEnabled = StandardSettings.StandardMonitorSettings.DeleteRarFromHarddisk;
        }

        private void RemoveJobsFromList_Checked(object sender, RoutedEventArgs e)
        {
            StandardSettings.StandardMonitorSettings.DeleteRarFileFromListAfterUnpacking = RemoveJobsFromList.IsChecked.Value;
        }

        /// <summary>
        /// Stores the logging flag at once and enables the log-mode group only while logging is on.
        /// </summary>
        private void LoggingEnabled_click(object sender, RoutedEventArgs e)
        {
            StandardSettings.StandardMonitorSettings.UseLogging = EnableLogging.IsChecked.Value;
            if (StandardSettings.StandardMonitorSettings.UseLogging == true)
            {
                UseLoggingEnabled.IsEnabled = true;
            }
            else
            {
                UseLoggingEnabled.IsEnabled = false;
            }
        }

        /// <summary>
        /// Same scheme as DeleteMode_Checked, for the two log-mode buttons: the one that was
        /// checked unchecks the other, chosen by name.
        /// </summary>
        private void LogMode_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton control = (RadioButton)sender;
            switch (control.Name)
            {
                case "DevelopLog":
                    UserLog.IsChecked = false;
                    break;
                case "UserLog":
                    DevelopLog.IsChecked = false;
                    break;
            }
        }

        /// <summary>
        /// The password file controls are enabled only while password files are in use.
        /// </summary>
        private void UsePassword_Checked(object sender, RoutedEventArgs e)
        {
            StandardSettings.UsePasswordFiles = UsePassword.IsChecked.Value;
            if (StandardSettings.UsePasswordFiles == true)
            {
                passwordFile.IsEnabled = true;
            }
            else
            {
                passwordFile.IsEnabled = false;
            }
        }

        /// <summary>
        /// Normalises the typed extension to lower case with a leading dot. For example, "MKV"
        /// becomes ".mkv", and ".Avi" becomes ".avi". Text that already contains a dot anywhere is
        /// kept as is, only lowered.
        /// </summary>
        private void AddNewFileType_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(newFileType.Text))
            {
                string fileExtension = newFileType.Text.ToLower().Contains(".") ? newFileType.Text.ToLower() : "." + newFileType.Text.ToLower();

                // Checks both list boxes, ignoring case, so the same extension can't appear in
                // either list twice. On a match, a message is shown and nothing is added.
                foreach (object filetype in AvailableMediaTypes.Items)
                {
                    if (filetype.ToString().ToLower() == fileExtension)
                    {
                        MessageBox.Show("Extension already exists in the list", "Information");
                        return;
                    }
                }

                foreach (object filetype in UsingMediaTypes.Items)
                {
                    if (filetype.ToString().ToLower() == fileExtension)
                    {
                        MessageBox.Show("Extension already exists in the list", "Information");
                        return;
                    }
                }

                // The new extension goes straight into the selected list and the "using" box. On
                // closing, the selected list is rebuilt from the box anyway.
                StandardSettings.SelectedMediaTypes.Add(fileExtension);
                UsingMediaTypes.Items.Add(fileExtension);
            }
        }

        /// <summary>
        /// Moves the selected types from the available box to the using box. Items are first copied
        /// across; then every item now in the using box is removed from the available box.
        /// </summary>
        private void AddToList_Click(object sender, RoutedEventArgs e)
        {
            if (AvailableMediaTypes.SelectedItems.Count > 0)
            {
                foreach (object selectedItem in AvailableMediaTypes.SelectedItems)
                {
                    UsingMediaTypes.Items.Add(selectedItem);
                }

                // This second loop enumerates the using box while it changes only the available
                // box, so the foreach is not disturbed. Removing an item the box doesn't hold has
                // no effect.
                foreach (object usingItem in UsingMediaTypes.Items)
                {
                    try
                    {
                        AvailableMediaTypes.Items.Remove(usingItem);
                    }
                    catch (Exception)
                    {
                    }
                }

                AvailableMediaTypes.Items.Refresh();
                UsingMediaTypes.Items.Refresh();
            }
        }

        /// <summary>
        /// Reverse of AddToList_Click. For example, with ".avi" and ".mkv" in use and ".mkv"
        /// selected, ".mkv" is added to the available box, and the second loop removes it from the
        /// using box.
        /// </summary>
        private void RemoveFromList_Click(object sender, RoutedEventArgs e)
        {
            if (UsingMediaTypes.SelectedItems.Count > 0)
            {
                foreach (object selectedItem in UsingMediaTypes.SelectedItems)
                {
                    try
                    {
                        AvailableMediaTypes.Items.Add(selectedItem);
                    }
                    catch (Exception)
                    {
                    }
                }

                // Every item in the available box is removed from the using box. This also clears
                // any item that was present in both lists, not only the selected ones.
                foreach (object usingItem in AvailableMediaTypes.Items)
                {
                    try
                    {
                        UsingMediaTypes.Items.Remove(usingItem);
                    }
                    catch (Exception)
                    {
                    }
                }

                // The views are refreshed so both boxes redraw after the batch of changes.
                AvailableMediaTypes.Items.Refresh();
                UsingMediaTypes.Items.Refresh();
            }
        }

        /// <summary>
        /// The database flag is stored at once. It is also read by the error logging calls in this
        /// window, so it affects where later errors are noted.
        /// </summary>
        private void SaveInformationInDb_Click(object sender, RoutedEventArgs e)
        {
            StandardSettings.StandardMonitorSettings.StoreInformationInDb = SaveInDb.IsChecked.Value;
        }
    }
}
