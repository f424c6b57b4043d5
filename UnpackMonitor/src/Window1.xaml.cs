/*
 * Watches folders for compressed archives through a set of CompressedFilesMonitor objects and
 * shows their folders and found files in two bound lists, joined by MonitorId and RarFileId.
 * Startup in Window_Loaded loads the settings, history and media singletons, restarts saved
 * monitors and adds one from command-line arguments. It may also start an update check and a
 * remote command service whose events reuse the same start, stop and add code. Monitor events
 * (ScanDone, FoundNewFile and each file's StatusChanged) queue their UI work on the Dispatcher.
 * Finished or broken archives are written to history, and when the file list empties the chosen
 * after-job action runs. On closing, the live monitors, folder rows and history are saved and a
 * downloaded update.exe may be launched.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using APIHandler;
using Configuration;
using Decompresser;
using FileHolder;
using NorleTec;
using Monitor;
using Plugin;
using RemoteService;
using UnpackMonitor.Domain;
using UnpackMonitor.Domain.FeatureBug;
using System.Linq;
using MailWrapper;
using UnpackMonitor.Windows;
using ErrorLogger = Configuration.ErrorLogger;
using Settings = Configuration.Settings;
using History = Configuration.History;

namespace UnpackMonitor
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1: Window
    {
        /// <summary>
        /// Monitors running in this session. Each one pairs with a row in _folderCollection through
        /// MonitorId. _config.Monitors is reassigned from this list on every add, on every delete
        /// and on closing, so this list is what gets persisted.
        /// </summary>
        private readonly List<CompressedFilesMonitor> _monitorCollection = new List<CompressedFilesMonitor>();

        private const string UpdateLocation = "http://vendor.example/UnpackMonitor/update";
        private Settings _config;
        private History _history;
        /// <summary>
        /// Records of completed and broken unpacks. Configurate makes this the same list object as
        /// _history.HistoryList, so items added in item_statusChanged are already in History before
        /// each save.
        /// </summary>
        private List<HistoryItem> _historyItems = new List<HistoryItem>();
        /// <summary>
        /// One row per monitored folder, bound to FolderView. Handlers index it with
        /// FolderView.SelectedIndex, so its order must match the view's order.
        /// </summary>
        private readonly ObservableCollection<FolderViewItem> _folderCollection = new ObservableCollection<FolderViewItem>();
        /// <summary>
        /// One row per archive found, bound to RarfilesView. RarFileId ties a row to its
        /// CompressedFileInfo, and MonitorId ties it to the monitor that found it.
        /// </summary>
        private readonly ObservableCollection<CompressedFileViewItem> _fileCollection = new ObservableCollection<CompressedFileViewItem>();
        private MediaTypes _mediaTypes;
        private UpdateHelper _updateHelper;

        /// <summary>
        /// Filled from the command line. It stays empty when too few arguments are given, and
        /// AddDirectoryFromArg then skips adding a folder.
        /// </summary>
        private string _addMonitorFolderAtStartup = "";
        private string _addUnpackFolderAtStartup = "";
        /// <summary>
        /// Read on closing: while it is true, a downloaded update.exe is started.
        /// NotifyUserOnUpdate sets it to false when the user declines the update.
        /// </summary>
        public bool RunUpdate = true;

        SysTrayApp tray = new SysTrayApp();

        /// <summary>
        /// Parameterless delegate for work passed to Dispatcher.BeginInvoke or Invoke. Handlers can
        /// then be called from any thread and still touch controls.
        /// </summary>
        private delegate void UseMainThread();

        public Window1()
        {
            InitializeComponent();
            // Blocks the constructing thread for 1.5 seconds after the XAML tree is built and
            // before the window can be shown.
            Thread.Sleep(1500);
        }

        /// <summary>
        /// Reads the monitored folder and the unpack folder from the first two user arguments. When
        /// only one of the two exists, it fills the other from it.
        /// </summary>
        private void ReadAndActOnCommandArguments(string[] args)
        {
            // Environment.GetCommandLineArgs puts the executable path at index 0, so three
            // elements mean two user arguments. Any further arguments are ignored.
            if (args != null && args.Count() > 2)
            {
                _addMonitorFolderAtStartup = args[1];
                _addUnpackFolderAtStartup = args[2];
                // Example: monitor "D:\in" exists and unpack "D:\out" does not, so unpacking falls
                // back to "D:\in". When neither folder exists, both values are kept and
                // AddDirectoryFromArg later rejects them.
                if (Directory.Exists(_addMonitorFolderAtStartup))
                {
                    if (!Directory.Exists(_addUnpackFolderAtStartup))
                    {
                        _addUnpackFolderAtStartup = _addMonitorFolderAtStartup;
                    }
                }
                else if (Directory.Exists(_addUnpackFolderAtStartup))
                {
                    if (!Directory.Exists(_addMonitorFolderAtStartup))
                    {
                        // Reached when the monitored folder is missing but the unpack folder
                        // exists, so both fields end up holding the unpack folder.
                        _addMonitorFolderAtStartup = _addUnpackFolderAtStartup;
                    }
                }
            }
        }

        /// <summary>
        /// When the form is loaded, this method will be called
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Registered first so that the later startup steps are covered. Exceptions on the UI
            // thread, including those thrown inside delegates queued with BeginInvoke, reach this
            // handler.
            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            // Must run before AddDirectoryFromArg further down, which reads the two startup folder
            // fields set here.
            ReadAndActOnCommandArguments(Environment.GetCommandLineArgs());
            ProcessHelper.KillProccessIfRunning("Unpack Monitor");
            _config = Settings.Singleton();
            _history = History.Singleton();
            _history.Configuration();
            
            // Guarantees that Configurate puts a non-null list into _historyItems, which
            // item_statusChanged adds to.
            if (_history.HistoryList == null)
                _history.HistoryList = new List<HistoryItem>();

            _mediaTypes = MediaTypes.Singleton();

            // The copy in SavePath is the icon the tray uses on minimize. It is copied from the
            // working directory only when missing, so an existing copy is never overwritten.
            if (File.Exists(Environment.CurrentDirectory + "\\UnpackMonitor.ico") && !File.Exists(_config.SavePath + "\\UnpackMonitor.ico"))
            {
                File.Copy(Environment.CurrentDirectory + "\\UnpackMonitor.ico", _config.SavePath + "\\UnpackMonitor.ico");
            }

            // Configurate depends on _config, _history and _mediaTypes, which are loaded above it.
            Configurate();
            // Uses the default scan interval from the standard settings. The call only queues the
            // add, and nothing is added when either path is empty or does not exist.
            AddDirectoryFromArg(_addMonitorFolderAtStartup, _addUnpackFolderAtStartup, _config.StandardSettings.StandardMonitorSettings.TimeInterval);

            // Removes any updater left from an earlier run, so an update.exe found at closing was
            // written during this run.
            if (File.Exists(_config.SavePath + "\\update.exe"))
            {
                File.Delete(_config.SavePath + "\\update.exe");
            }

            // The automatic check happens only when enabled. Otherwise Updates_Click creates the
            // helper on demand.
            if (_config.StandardSettings.AutoInstallUpdate)
            {
                InitUpdateHandler();
            }

            SetupSysTrayAppEvents();

            // StateChanged was hooked in Configurate, so minimizing here runs
            // MainWindow_StateChanged, which hides the window and shows the tray icon.
            if (_config.StandardSettings.TrayStartupState)
            {
                WindowState = WindowState.Minimized;
            }

            // The after-job action starts as "do nothing" on every launch and is not restored from
            // settings.
            disabled.IsChecked = true;

            if (
                !_config.StandardSettings.Registered)
            {
                RegistrationHelper.Registered(_config);
            }

            if (_config.StandardSettings.EnableWebservice)
            {
                StartRemoteService();
            }

            ErrorLogger.ConnectionString =
                    "Data Source=vendorhost.example;Initial Catalog=<database>;Persist Security Info=True;User ID=<user>;Password=<password>;";
        }

        private void SetupSysTrayAppEvents()
        {
            SysTrayApp.TrayDoubleClick += SysTrayApp_TrayDoubleClick;
            SysTrayApp.TrayExit += SysTrayApp_TrayExit;
            SysTrayApp.PauseAllDirectories += SysTrayApp_PauseAllDirectories;
            SysTrayApp.ResumeAllPausedDirectories += SysTrayApp_ResumeAllPausedDirectories;
        }

        /// <summary>
        /// Logs the message and stack trace, then queues pause-all followed by resume-all, which
        /// stops and restarts every monitor. Both are queued, so they run in that order after this
        /// handler returns. Setting Handled keeps the application running instead of terminating.
        /// </summary>
        private void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            
                ErrorLogger.noteError("Global: " + e.Exception.Message, ErrorLogger.LogType.Error, false);
                ErrorLogger.noteError("Global: " + e.Exception.StackTrace, ErrorLogger.LogType.Error, false);

                SysTrayApp_PauseAllDirectories();
                SysTrayApp_ResumeAllPausedDirectories();
                e.Handled = true;
        }

        private void Window1_Closing(object sender, CancelEventArgs e)
        {

            // ToList copies the lists, but the monitor and row objects inside are shared with the
            // live collections.
            _config.Monitors = _monitorCollection.ToList();
            _config.Directories = _folderCollection.ToList();
            _config.SaveChanges();

            _history.HistoryList = _historyItems.ToList();
            _history.SaveChanges();

            // update.exe receives UpdateLocation as its only argument. It is started only when an
            // update was written during this run and the user did not decline it.
            if (File.Exists(_config.SavePath + "\\update.exe") && RunUpdate)
            {
                System.Diagnostics.Process.Start(_config.SavePath + "\\update.exe", UpdateLocation);
            }
        }
        
        /// <summary>
        /// Starts each saved monitor whose Root and MonitoredPath both exist. Monitors that fail
        /// this check stay out of _monitorCollection, so they drop out of _config.Monitors the next
        /// time it is reassigned from the live list.
        /// </summary>
        private void StartAllMonitors()
        {
            foreach (var loadedmonitor in _config.Monitors)
            {
                if (Directory.Exists(loadedmonitor.Root) && Directory.Exists(loadedmonitor.StandardMonitorSettings.MonitoredPath))
                {
                    loadedmonitor.Loaded = true;
                    // Removing each handler before adding it keeps exactly one subscription when
                    // this method runs again from Plugin_Click on the same monitor objects.
                    loadedmonitor.ScanDone -= Window1_ScanDone;
                    loadedmonitor.ScanDone += Window1_ScanDone;
                    loadedmonitor.FoundNewFile -= monitor_FoundNewFile;
                    loadedmonitor.FoundNewFile += monitor_FoundNewFile;
                    loadedmonitor.Start();
                    // The Contains check stops a second entry when Plugin_Click reruns this method
                    // over monitors already in the list.
                    if (!_monitorCollection.Contains(loadedmonitor))
                    {
                        _monitorCollection.Add(loadedmonitor);
                    }
                }
            }
        }

        /// <summary>
        /// Binds both lists, hooks the window events, starts saved monitors and restores folder
        /// rows whose directories still exist. An exception skips all remaining steps and is logged
        /// only when developer logging is on.
        /// </summary>
        public void Configurate()
        {
            try
            {
                RarfilesView.DataContext = _fileCollection;
                FolderView.DataContext = _folderCollection;
                // Shares the history list object instead of copying it.
                _historyItems = _history.HistoryList;

                Closing += Window1_Closing;
                StateChanged += MainWindow_StateChanged;
                StartAllMonitors();
                foreach (FolderViewItem folderViewItem in _config.Directories)
                {
                    if (Directory.Exists(folderViewItem.Directory))
                    {
                        // A placeholder shown until the monitor's first ScanDone sets the real
                        // next scan time.
                        folderViewItem.NextScan = " - ";
                        _folderCollection.Add(folderViewItem);
                    }
                }
            }
            catch (Exception e)
            {
                if (_config.StandardSettings.StandardMonitorSettings.UseDeveloperLog)
                {
                    ErrorLogger.noteError("Error while configuration and starting monitors. Error: " + e.Message,
                                          ErrorLogger.LogType.Error,
                                          _config.StandardSettings.StandardMonitorSettings.StoreInformationInDb);
                }
            }
        }

        /// <summary>
        /// Routes remote commands into the same code the UI uses and listens on the configured
        /// port. Each handler queues its work on the Dispatcher, so the service may raise these
        /// events from any thread.
        /// </summary>
        private void StartRemoteService()
        {
            var eventHandler = new RemoteService.EventHandler(_config);

            eventHandler.PauseAllMonitorsEvent += EventhandlerPauseAllMonitorsEvent;
            eventHandler.StartAllPausedMonitorsEvent += EventhandlerStartAllPausedMonitorsEvent;
            eventHandler.StartMonitorEvent += EventhandlerStartMonitorEvent;
            eventHandler.StopMonitorEvent += EventhandlerStopMonitorEvent;
            eventHandler.AddNewMonitor += EventhandlerAddNewMonitor;

            var remoteService = new RemoteServiceHandler(_config.StandardSettings.WebservicePort, eventHandler);
            remoteService.StartRemoteService();
        }

        /// <summary>
        /// Expects a string array holding the monitored path, the unpack path and the scan interval
        /// in minutes. Example: {"C:\in","C:\out","abc"} fails to parse, so it scans every 10
        /// minutes. A payload that isn't a string array, or has fewer than three entries, throws
        /// inside the queued delegate and ends up in Current_DispatcherUnhandledException.
        /// </summary>
        private void EventhandlerAddNewMonitor(object e)
        {
            var d = new UseMainThread(() =>
            {
                var data = (string[]) e;
                int scanTime;
                if (!Int32.TryParse(data[2], out scanTime))
                {
                    scanTime = 10;
                }
                AddDirectoryFromArg(data[0], data[1], scanTime);
            });

            Dispatcher.BeginInvoke(d);
        }

        /// <summary>
        /// Looks up the monitor by the id from e.ToString(). Unknown ids and monitors that are
        /// already stopped are ignored. Every folder row of a matched monitor is marked Stopped.
        /// </summary>
        private void EventhandlerStopMonitorEvent(object e)
        {
            var d = new UseMainThread(() =>
            {
                var id = e.ToString();
                foreach (var loadedmonitor in _monitorCollection)
                {
                    if (loadedmonitor.MonitorId == id)
                    {
                        if (loadedmonitor.IsRunning)
                        {
                            loadedmonitor.Stop();
                            foreach (var folderViewItem in _folderCollection)
                            {
                                if (folderViewItem.MonitorId.Equals(loadedmonitor.MonitorId))
                                {
                                    folderViewItem.MonitorStatus = "Stopped";
                                }
                            }
                        }
                    }
                }
            });

            Dispatcher.BeginInvoke(d);
        }

        /// <summary>
        /// Starts only a matching monitor that is not running, and marks its folder rows Running.
        /// Only ScanDone is re-hooked here, using the same remove-then-add pattern.
        /// </summary>
        private void EventhandlerStartMonitorEvent(object e)
        {
            var d = new UseMainThread(() =>
            {
                var id = e.ToString();

                foreach (var loadedmonitor in _monitorCollection)
                {
                    if (loadedmonitor.MonitorId.Equals(id))
                    {
                        if (loadedmonitor.IsRunning == false)
                        {
                            loadedmonitor.ScanDone -= Window1_ScanDone;
                            loadedmonitor.ScanDone += Window1_ScanDone;
                            loadedmonitor.Start();
                            foreach (var folderViewItem in _folderCollection)
                            {
                                if (folderViewItem.MonitorId.Equals(loadedmonitor.MonitorId))
                                {
                                    folderViewItem.MonitorStatus = "Running";
                                }
                            }
                        }
                    }
                }
            });

            Dispatcher.BeginInvoke(d);
        }

        /// <summary>
        /// Reuses the click handler with null arguments, which it never reads. It starts every live
        /// monitor, not just a selected one.
        /// </summary>
        private void EventhandlerStartAllPausedMonitorsEvent()
        {
            var d = new UseMainThread(() => { StartUnpack_Click(null, null); });

            Dispatcher.BeginInvoke(d);
        }

        /// <summary>
        /// Like the resume handler, this stops every live monitor whatever row is selected.
        /// </summary>
        private void EventhandlerPauseAllMonitorsEvent()
        {
            var d = new UseMainThread(() => { StopUnpack_Click(null, null); });

            Dispatcher.BeginInvoke(d);
        }

        /// <summary>
        /// The update check runs asynchronously. DownloadFinished uses Invoke rather than
        /// BeginInvoke, so the thread raising it waits until NotifyUserOnUpdate, including its
        /// message box, returns. CheckDone sets the status text to "None".
        /// </summary>
        public void InitUpdateHandler()
        {
            _updateHelper = new UpdateHelper(_config.Version, UpdateLocation, _config.SavePath);
            _updateHelper.DownloadFinished += () => Dispatcher.Invoke(new UseMainThread(NotifyUserOnUpdate));
            _updateHelper.CheckDone += () =>
                                           {
                                               var d = new UseMainThread(() => { updateStatus.Text = "None"; });

                                               Dispatcher.Invoke(d);
                                           };
            _updateHelper.CheckAsync();
        }

        /// <summary>
        /// Queues Close so this can be called from any thread. The Closing handler then saves state
        /// and may start the updater.
        /// </summary>
        public void Shutdown()
        {
            var close = new UseMainThread(() => Close());

            Dispatcher.BeginInvoke(close);
        }

        /// <summary>
        /// On Yes, reports the update and closes the window; RunUpdate is still true, so
        /// Window1_Closing starts update.exe. On No, RunUpdate becomes false, and the downloaded
        /// file stays until the next startup deletes it.
        /// </summary>
        public void NotifyUserOnUpdate()
        {
            updateStatus.Text = "New version available";
            if (
                MessageBox.Show("A new version is available, do you wish to update?", "Update", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) 
            {
                ApiHandler.RegisterUser(DateTime.Now.ToString(), "Updated", _config.Version);
                Shutdown();
            } 
            else
            {
                RunUpdate = false;
            }
        }
        
        /// <summary>
        /// Acts only on the minimized state; restoring is handled by the tray double-click. Errors
        /// are logged only when both logging flags are on.
        /// </summary>
        void MainWindow_StateChanged(object sender, EventArgs e)
        {
            try
            {
                if (WindowState == WindowState.Minimized)
                {
                    Hide();
                    tray.run("Unpack Monitor", _config.SavePath + "\\UnpackMonitor.ico");
                }
            }
            catch (Exception err)
            {
                if (_config.StandardSettings.StandardMonitorSettings.UseLogging && _config.StandardSettings.StandardMonitorSettings.UseDeveloperLog)
                    ErrorLogger.noteError("Window1.MainWindow_StateChanged: " + err.Message, ErrorLogger.LogType.Error, _config.StandardSettings.StandardMonitorSettings.StoreInformationInDb);
            }
        }

        /// <summary>
        /// Close raises Closing, so leaving from the tray saves state the same way as any other
        /// exit.
        /// </summary>
        private void SysTrayApp_TrayExit()
        {
            Close();
        }
        
        /// <summary>
        /// Brings the window back from the tray and disposes the tray icon. MainWindow_StateChanged
        /// runs the tray again on the next minimize.
        /// </summary>
        void SysTrayApp_TrayDoubleClick()
        {
            Show();
            WindowState = WindowState.Normal;
            tray.TrayDispose(true);
            // because the tray application cold be run a new time, we need to remove the aktion first
            SysTrayApp.TrayDoubleClick -= SysTrayApp_TrayDoubleClick;
            SysTrayApp.TrayDoubleClick += SysTrayApp_TrayDoubleClick;
        }

        /// <summary>
        /// Calls StartUnpack_Click once per folder row. That handler starts every monitor whatever
        /// is selected, so the net effect is that all monitors start. With no folder rows, nothing
        /// happens.
        /// </summary>
        void SysTrayApp_ResumeAllPausedDirectories()
        {
            var d = new UseMainThread(() =>
            {
                for (int i = 0; i < FolderView.Items.Count; i++)
                {
                    FolderView.SelectedIndex = 0;
                    StartUnpack_Click(null, null);
                }
            });

            Dispatcher.BeginInvoke(d);
        }

        /// <summary>
        /// The stopping counterpart of resume: each pass stops every monitor, and nothing happens
        /// when no folder rows exist.
        /// </summary>
        void SysTrayApp_PauseAllDirectories()
        {
            var d =new UseMainThread(() =>
            {
                for (int i = 0; i < FolderView.Items.Count; i++)
                {
                    FolderView.SelectedIndex = 0;
                    StopUnpack_Click(null, null);
                }
            });

            Dispatcher.BeginInvoke(d);
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            var about = new About.About { Title = string.Format("Version: {0}", _config.Version.Replace(",", ".")) };
            about.ShowDialog();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            
            Close();
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            // The dialog edits the same StandardSettings object that _config holds, plus the media
            // lists. After it closes, whatever its result, the settings and media types are
            // written back and saved.
            var settings = new Windows.Settings { StandardSettings = _config.StandardSettings };
            settings.StandardSettings.MediaTypes = _mediaTypes.MediaTypesList;
            settings.StandardSettings.SelectedMediaTypes = _mediaTypes.CustomSelectedMedias;
            settings.ShowDialog();


            _config.StandardSettings = settings.StandardSettings;
            _config.SaveChanges();

            _mediaTypes.MediaTypesList = settings.StandardSettings.MediaTypes;
            _mediaTypes.CustomSelectedMedias = settings.StandardSettings.SelectedMediaTypes;
            _mediaTypes.SaveChanges();
        }

        private void History_Click(object sender, RoutedEventArgs e)
        {
            var window = new Windows.History();

            // The window receives the live history list, not a copy.
            window.addItems(_historyItems);
            
            window.ShowDialog();
        }

        private void Updates_Click(object sender, RoutedEventArgs e)
        {
                // The first click creates the helper, which starts a check. Later clicks reuse it.
                // The status text is replaced later by CheckDone or NotifyUserOnUpdate.
                updateStatus.Text = "Checking";
                if (_updateHelper == null)
                    InitUpdateHandler();
                else
                    _updateHelper.CheckAsync();
        }

        private void Donate_click(object sender, RoutedEventArgs e)
        {
            // Opens the donation page through the shell's default handler for the URL.
            System.Diagnostics.Process.Start("https://www.paypal.com/cgi-bin/webscr?cmd=_donations&business=development%40vendor%2eexample&lc=DK&item_name=Alex%20Morgan&currency_code=USD&bn=PP%2dDonationsBF%3abtn_donateCC_LG%2egif%3aNonHosted");
        }

        private void ReportBug_Click(object sender, RoutedEventArgs e)
        {
            var window = new Contact { WindowTitle = "Report Bug" };
            window.ShowDialog();

            if (window.Sent)
            {
                // Sending runs on a background thread so that forum posting and SMTP do not block
                // the UI. As a background thread, it does not keep the process alive after the
                // last window closes.
                var sendMail = new Thread(SendBugEmail)
                                   {
                                       IsBackground = true,
                                       Name = "SendFeatureBugEmail"
                                   };

                // ParameterizedThreadStart passes a single object, so ContactHolder bundles the
                // dialog with the Feature flag.
                var holder = new ContactHolder
                                 {
                                     Feature = false,
                                     Contact = window
                                 };
                sendMail.Start(holder);
            }
        }

        /// <summary>
        /// Shared by bug reports and feature requests. It creates a forum thread, mails the report
        /// with the thread link and version to the project address, then mails an acknowledgement
        /// back to the sender. Runs on the worker thread started by the click handlers.
        /// </summary>
        private void SendBugEmail(object obj)
        {
            try
            {
                var holder = (ContactHolder) obj;
                var window = (Contact) holder.Contact;
                bool feature = holder.Feature;

                // The flag picks all three values: a feature request gives 4, 59 and "Feature",
                // and a bug report gives 5, 57 and "Bug".
                int forumId = feature ? 4 : 5;
                int reporter = feature ? 59 : 57;
                string emailTitleText = feature ? "Feature" : "Bug";

                var mail = new MailWrapper.MailWrapper("application@vendor.example", "application+vendor.example",
                                                       "<mail-password>", "mail.vendor.example", ConstantStrings.SMTPPort);

                // The thread is created first so that both mails can carry its link. The call
                // returns an empty string when posting fails.
                string threadLink = CreateNewThread(window.Subject, window.MailMessage, window.ContactName,
                                forumId.ToString(), reporter.ToString());

                // The report attaches umlog.txt and appends the thread link and the application
                // version to the user's message.
                mail.SendMail("unpackMonitor@vendor.example", emailTitleText + " " + window.Subject,
                              window.MailMessage + "\n " + threadLink + "\nVersion: " + _config.Version,
                              window.ContactName, window.From, "umlog.txt");

                // {0} is filled with the thread link. When CreateNewThread returned an empty
                // string, it gets a note pointing to the forum index for forumId instead.
                string responseText = string.Format(
                    feature
                        ? "\nThank you for requesting a feature for Unpack Monitor\n" +
                          "I constantly try to make the application better, and I appreciate every helping hand.\n" +
                          "I've created a thread on the feature forum, where you can read the answers and comment on this feature.\n" +
                          "The thread link is: {0} \n" +
                          "I'll look over the issue, and comment the thread.\n\n" +
                          "// Alex Morgan"
                        : "\nThank you for reporting a bug found in Unpack Monitor\n" +
                          "I constantly try to make the application better, and I appreciate every helping hand.\n" +
                          "I've created a thread on the bug forum, where you can read the answers and comment on this bug.\n" +
                          "The thread link is: {0} \n" +
                          "I'll look over the issue, and comment the thread.\n\n" +
                          "// Alex Morgan",
                        (!string.IsNullOrEmpty(threadLink)
                             ? threadLink
                             : ("Error on collecting the link, please see http://vendor.example/unpackMonitor/forum/viewtopic.php?f=" +
                                forumId + " for the topic.")));

                mail.SendMail(window.From, window.Subject,
                              responseText, "Alex Morgan", "unpackMonitor@vendor.example", "");
            } catch(Exception e)
            {
                // A failure in either mail, or in the casts above, is logged only with developer
                // logging on. The user gets no notice.
                if (_config.StandardSettings.StandardMonitorSettings.UseDeveloperLog)
                {
                    ErrorLogger.noteError(e.Message, ErrorLogger.LogType.Error, false);
                    ErrorLogger.noteError(e.StackTrace, ErrorLogger.LogType.Error, false);
                }
            }
        }

        /// <summary>
        /// Creates a forum topic through the API in four requests. Example: the latest topic id is
        /// "41", so a post is inserted for topic 42, the newest post id is read, and topic 42 is
        /// inserted pointing at that post; the result ends in "&amp;t=42". The new topic id is
        /// predicted as latest plus one rather than returned by the server. If the id isn't
        /// numeric, toInt stays 0, nothing is posted, and the link names topic 1. Any exception
        /// returns an empty string.
        /// </summary>
        private string CreateNewThread(string issueTitle, string message, string user, string forumId, string reporter)
        {

            try
            {
                var webClient = new WebClient();

                var response = webClient.DownloadString("http://vendorhost.example/UnpackMonitor/api/index.php?method=forum.GetLastestTopicId&output=xml");
                var id = GetXmlValue(response, "id");
                int toInt;
                if (Int32.TryParse(id, out toInt))
                {
                    // User-entered text is URL-encoded, while forumId and reporter are numeric
                    // strings. Post time is DateTime.Now.Ticks, counted in 100-nanosecond units.
                    webClient.DownloadString(String.Format("http://vendorhost.example/UnpackMonitor/api/index.php?method=forum.InsertNewBugPost&topicid={0}&forumid={1}&posterid={2}&posterip={3}&posttime={4}&postusername={5}&postsubject={6}&posttext={7}&output=xml", (toInt + 1), forumId, reporter, "127.0.0.1", DateTime.Now.Ticks, WebUtility.UrlEncode(user), WebUtility.UrlEncode(issueTitle), WebUtility.UrlEncode(message)));
                    // Find last posted
                    var responsePost =
                        webClient.DownloadString(
                            "http://vendorhost.example/UnpackMonitor/api/index.php?method=forum.GetLastestPostId&output=xml");

                    // The topic insert below needs this post id, so it must run after both the
                    // post insert and this lookup.
                    var lastestPostId = GetXmlValue(responsePost, "id");

                    webClient.DownloadString(
                        String.Format(
                            "http://vendorhost.example/UnpackMonitor/api/index.php?method=forum.InsertNewBugTopic&topictitle={0}&topicposter={1}&topictime={2}&topicfirstpostid={3}&topicfirstpostername={4}&forumid={5}&output=xml",
                            WebUtility.UrlEncode(issueTitle), reporter, DateTime.Now.Ticks, lastestPostId, WebUtility.UrlEncode(user), forumId));
                }
                return "http://vendor.example/unpackMonitor/forum/viewtopic.php?f=" + forumId + "&t=" + (toInt + 1);
            } catch (Exception e)
            {
                ErrorLogger.noteError(e.Message, ErrorLogger.LogType.Error, false);
                ErrorLogger.noteError(e.StackTrace, ErrorLogger.LogType.Error, false);
            }

            return "";
        }

        /// <summary>
        /// Returns the inner text of the first element with the given tag name anywhere in the
        /// document. A missing element makes the indexer yield null, giving a
        /// NullReferenceException, and malformed XML throws XmlException; CreateNewThread catches
        /// both.
        /// </summary>
        private string GetXmlValue(string xmlSource, string propertyName)
        {
            var xmlDoc = new XmlDocument();
            // With no resolver, the document loads no external DTDs or entities.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xmlSource);

            var nodes = xmlDoc.GetElementsByTagName(propertyName);
            return nodes[0].InnerText;
        }

        private void RequestFeature_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as ReportBug_Click, with Feature set to true so SendBugEmail picks the
            // feature ids and texts.
            var window = new Contact {WindowTitle = "Request Feature"};
            window.ShowDialog();

            if (window.Sent)
            {
                var sendMail = new Thread(SendBugEmail);
                sendMail.IsBackground = true;
                sendMail.Name = "SendFeatureBugEmail";
                var holder = new ContactHolder();
                holder.Feature = true;
                holder.Contact = window;
                sendMail.Start(holder);
            }
        }

        private void ViewHelp_Clicked(object sender, RoutedEventArgs e)
        {
            // Opens a non-modal window listing the topics returned by ApiHandler.
            // Changelog_Clicked does the same with the changelog topics.
            var window = new Windows.help { Topics = ApiHandler.GetHelpTopics() };
            window.collectTopics();
            window.Show();
        }

        private void Changelog_Clicked(object sender, RoutedEventArgs e)
        {
            var window = new Windows.help();
            window.Topics = ApiHandler.GetChangelogTopics();
            window.collectTopics();
            window.Show();
        }

        /// <summary>
        /// The four checks act as one choice group. Checking any of them clears the other three,
        /// and unchecking any of them falls back to disabled, so disabled cannot be cleared
        /// directly.
        /// </summary>
        private void Disabled_Checked(object sender, RoutedEventArgs e)
        {
            if (disabled.IsChecked == true)
            {
                closeProgram.IsChecked = false;
                shutdown.IsChecked = false;
                restart.IsChecked = false;
            }
            else
                disabled.IsChecked = true;
        }

        /// <summary>
        /// Unchecking the close option clears all the others and returns the group to disabled.
        /// </summary>
        private void CloseProgram_Checked(object sender, RoutedEventArgs e)
        {
            if (closeProgram.IsChecked == true)
            {
                disabled.IsChecked = false;
                shutdown.IsChecked = false;
                restart.IsChecked = false;
            }
            else
            {
                shutdown.IsChecked = false;
                closeProgram.IsChecked = false;
                restart.IsChecked = false;

                disabled.IsChecked = true;
            }
        }

        /// <summary>
        /// Shutdown follows the same rule: checked clears the rest, and unchecked falls back to
        /// disabled.
        /// </summary>
        private void Shutdown_Checked(object sender, RoutedEventArgs e)
        {
            if (shutdown.IsChecked == true)
            {
                disabled.IsChecked = false;
                closeProgram.IsChecked = false;
                restart.IsChecked = false;
            }
            else
            {
                shutdown.IsChecked = false;
                restart.IsChecked = false;
                closeProgram.IsChecked = false;

                disabled.IsChecked = true;
            }
        }
        /// <summary>
        /// Restart follows the same rule as close and shutdown.
        /// </summary>
        private void Restart_Checked(object sender, RoutedEventArgs e)
        {
            if (restart.IsChecked == true)
            {
                disabled.IsChecked = false;
                shutdown.IsChecked = false;
                closeProgram.IsChecked = false;
            }
            else
            {
                shutdown.IsChecked = false;
                restart.IsChecked = false;
                closeProgram.IsChecked = false;

                disabled.IsChecked = true;
            }
        }

        /// <summary>
        /// Runs the chosen after-job action once the file list is empty; disabled is tested first
        /// and does nothing. Close goes through Window1_Closing, so state is saved first. The
        /// Windows shutdown tool gets -s to power off or -r to restart, with -t 60 giving a
        /// 60-second delay.
        /// </summary>
        private void completeJob()
        {
            if (disabled.IsChecked)
            {
                return;
            }

            if (closeProgram.IsChecked)
            {
                Close();
                return;
            }

            if (shutdown.IsChecked)
            {
                System.Diagnostics.Process.Start("Shutdown", "-s -t 60");
                return;
            }

            if (restart.IsChecked)
            {
                System.Diagnostics.Process.Start("Shutdown", "-r -t 60");
            }
        }

        /// <summary>
        /// Stops every live monitor while the plugin window may change decompressors, rescans the
        /// decompressors, then restarts monitors from _config.Monitors. That list matches the live
        /// one because adds and deletes reassign it.
        /// </summary>
        private void Plugin_Click(object sender, RoutedEventArgs e)
        {
            foreach (CompressedFilesMonitor monitor in _monitorCollection)
            {
                monitor.Stop();
            }

            var plugin = new Windows.PluginWindow();
            plugin.ShowDialog();
            DecompressorFactory.Instance.RescanDecompressors();

            StartAllMonitors();
        }

        /// <summary>
        /// Acts on every live monitor regardless of the selected row. It re-hooks ScanDone once per
        /// monitor and marks each monitor's folder rows Running.
        /// </summary>
        private void StartUnpack_Click(object sender, RoutedEventArgs e)
        {
            foreach (var monitor in _monitorCollection)
            {
                monitor.ScanDone -= Window1_ScanDone;
                monitor.ScanDone += Window1_ScanDone;
                monitor.Start();
                foreach (var folderViewItem in _folderCollection)
                {
                    if (folderViewItem.MonitorId.Equals(monitor.MonitorId))
                    {
                        folderViewItem.MonitorStatus = "Running";
                    }
                }
            }
        }

        /// <summary>
        /// Stops every live monitor regardless of the selection and marks each monitor's folder
        /// rows Stopped.
        /// </summary>
        private void StopUnpack_Click(object sender, RoutedEventArgs e)
        {
            foreach (var monitor in _monitorCollection)
            {
                monitor.Stop();
                foreach (var folderViewItem in _folderCollection)
                {
                    if (folderViewItem.MonitorId.Equals(monitor.MonitorId))
                    {
                        folderViewItem.MonitorStatus = "Stopped";
                    }
                }
            }
        }

        private void DeleteDirectory_Click(object sender, RoutedEventArgs e)
        {
            if (FolderView.SelectedIndex != -1)
            {
                // First throws when no live monitor matches the selected row's MonitorId.
                var monitor = _monitorCollection.First(m => m.MonitorId.Equals(_folderCollection[FolderView.SelectedIndex].MonitorId));
                monitor.Stop();
                // Indexes are collected first because removing from an ObservableCollection while
                // enumerating it throws.
                var delList = new List<int>();
                int i = 0;
                foreach (var compressedFileViewItem in _fileCollection)
                {
                    if (compressedFileViewItem.MonitorId.Equals(monitor.MonitorId))
                    {
                        delList.Add(i);
                    }
                    i++;
                }

                // Each earlier removal shifts later rows down by one, so j is subtracted. Example:
                // rows 1 and 3 are removed as RemoveAt(1), then RemoveAt(3 - 1 = 2).
                for (int j = 0; j < delList.Count; j++)
                {
                    _fileCollection.RemoveAt(delList[j] - j);
                }

                _monitorCollection.Remove(monitor);
                RarfilesView.Items.Refresh();
                // The folder row is removed by the still-selected index, and the remaining lists
                // are then persisted.
                _folderCollection.RemoveAt(FolderView.SelectedIndex);

                _config.Monitors = _monitorCollection.ToList();
                _config.Directories = _folderCollection.ToList();
                _config.SaveChanges();
            }
        }

        /// <summary>
        /// Adds a monitor from a folder picker followed by the per-folder settings dialog.
        /// Cancelling the folder picker or choosing an empty path adds nothing.
        /// </summary>
        private void AddDirectory_Click(object sender, RoutedEventArgs e)
        {
            if (_config.StandardSettings.StandardMonitorSettings.UseDeveloperLog)
            {
                // Records an informational message under LogType.Error, and only when developer
                // logging is on.
                ErrorLogger.noteError("Adding new directory", ErrorLogger.LogType.Error, false);
            }
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            var result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                if (!string.IsNullOrEmpty(dialog.SelectedPath))
                {
                    // Approved types default to the extension of every loaded decompressor.
                    var window = new FolderItemViewWindow(new StandardMonitorSettings
                                                              {
                                                                  MonitoredPath = dialog.SelectedPath,
                                                                  ApprovedTypes = Decompresser.DecompressorFactory.Instance.Decompressors.Select(d => d.Extension).ToList()
                                                              });
                    window.ShowDialog();
                    // Settings are read back however the settings window was closed.
                    var setting = window.StandardMonitorSettings;
                    var monitor = new CompressedFilesMonitor(setting);
                    monitor.ScanDone += Window1_ScanDone;
                    monitor.FoundNewFile += monitor_FoundNewFile;
                    monitor.MediaFiles = _mediaTypes.CustomSelectedMedias;
                    monitor.Start();
                    _monitorCollection.Add(monitor);
                    // DelRarFList comes from the global default settings, while the other flags
                    // come from this folder's settings. A delete mode that matches none of the
                    // three cases is shown as "Recycle bin". MonitorId is read from the monitor
                    // just appended at the end of the list.
                    _folderCollection.Add(
                        new FolderViewItem
                            {
                                Directory = dialog.SelectedPath,
                                DelRarFList =
                                    _config.StandardSettings.StandardMonitorSettings.DeleteRarFileFromListAfterUnpacking ? "On" : "Off",
                                MoveVideo = setting.MoveVideoFiles ? "On" : "Off",
                                UnpackSubFiles = setting.UnpackSubFolders ? "On" : "Off",
                                SizeLimit = setting.SizeLimit ? "On" : "Off",
                                DelRarFHD = setting.RemoveFilesFromHdd ? "On" : "Off",
                                Delete = (setting.DeleteMode == DeleteMode.Permanent ? "Permanent" : setting.DeleteMode == DeleteMode.RecycleBin ? "Recycle bin" : setting.DeleteMode == DeleteMode.Custom ? "Custom" : "Recycle bin"),
                                ScanTime = setting.TimeInterval.ToString(),
                                NextScan = " - ",
                                MonitorId = _monitorCollection[_monitorCollection.Count-1].MonitorId
                            });

                    _config.Monitors = _monitorCollection.ToList();
                    _config.Directories = _folderCollection.ToList();
                    _config.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Queued, so it runs after Window_Loaded returns and may be called from the remote
        /// service's thread. Both paths must be non-empty and exist, otherwise nothing happens.
        /// Unlike AddDirectory_Click, it does not set MediaFiles, and the row comes from the
        /// FolderViewItem constructor using the global defaults.
        /// </summary>
        private void AddDirectoryFromArg(string monitorPath, string destinationPath, int scanTime)
        {
            var d = new UseMainThread(() =>
            {
                if (!string.IsNullOrEmpty(monitorPath) && !string.IsNullOrEmpty(destinationPath))
                {
                    if (Directory.Exists(monitorPath) && Directory.Exists(destinationPath))
                    {
                        var setting = new StandardMonitorSettings
                                          {
                                              MonitoredPath = monitorPath,
                                              UnpackPath = destinationPath,
                                              TimeInterval = scanTime,
                                              ApprovedTypes = DecompressorFactory.Instance.Decompressors.Select(decompressor => decompressor.Extension).ToList()
                                          };

                        var monitor = new CompressedFilesMonitor(setting);
                        monitor.FoundNewFile += monitor_FoundNewFile;
                        monitor.ScanDone += Window1_ScanDone;
                        monitor.Start();
                        _monitorCollection.Add(monitor);

                        _folderCollection.Add(new FolderViewItem(_config.StandardSettings.StandardMonitorSettings, scanTime, monitorPath, monitor.MonitorId));

                        _config.Monitors = _monitorCollection.ToList();
                        _config.Directories = _folderCollection.ToList();
                        _config.SaveChanges();
                    }
                }
            });

            Dispatcher.BeginInvoke(d);
        }

        /// <summary>
        /// time is in minutes. Example: a scan ending at 14:05 with time 10 shows "14:15",
        /// formatted by the current culture's short time pattern.
        /// </summary>
        private void Window1_ScanDone(string id, int time)
        {
            var d = new UseMainThread(() =>
            {
                foreach (FolderViewItem folderViewItem in _folderCollection)
                {
                    if (id.Equals(folderViewItem.MonitorId))
                    {
                        folderViewItem.NextScan = DateTime.Now.AddMinutes(time).ToShortTimeString();
                    }
                }
            });

            Dispatcher.BeginInvoke(d);
        }
            
        /// <summary>
        /// Triggers an immediate scan on every live monitor whose id matches the selected row.
        /// </summary>
        private void ScanNow_Click(object sender, RoutedEventArgs e)
        {
            if (FolderView.SelectedIndex == -1)
            {
                return;
            }

            foreach (CompressedFilesMonitor monitor in _monitorCollection)
            {
                if (_folderCollection[FolderView.SelectedIndex].MonitorId.Equals(monitor.MonitorId))
                {
                    monitor.ScanNow();
                }
            }
        }

        private void OpenOriginalFolder_Click(object sender, RoutedEventArgs e)
        {
            if (FolderView.SelectedIndex != -1)
            {
                string path = _folderCollection[FolderView.SelectedIndex].Directory;

                // With a directory as FileName, starting the process lets the shell open that
                // folder.
                var explorer = new System.Diagnostics.Process {StartInfo = {FileName = path}};
                explorer.Start();
            }
        }

        private void OpenExtractionFolder_Click(object sender, RoutedEventArgs e)
        {
            string path = string.Empty;
            foreach (CompressedFilesMonitor monitor in _monitorCollection)
            {
                if (FolderView.SelectedIndex != -1 && _folderCollection[FolderView.SelectedIndex].MonitorId.Equals(monitor.MonitorId))
                {
                    // Falls back to the monitored folder when no unpack path is set. With no
                    // selection, path stays empty and nothing opens.
                    path = string.IsNullOrEmpty(monitor.StandardMonitorSettings.UnpackPath) ? monitor.StandardMonitorSettings.MonitoredPath : monitor.StandardMonitorSettings.UnpackPath;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(path))
            {
                var explorer = new System.Diagnostics.Process {StartInfo = {FileName = path}};
                explorer.Start();
            }
        }

        private void FolderView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (FolderView.SelectedIndex == -1)
            {
                return;
            }

            var folderViewItem = _folderCollection[FolderView.SelectedIndex];

            // Edits the selected folder's settings. The monitor is stopped while the dialog is
            // open, its new settings are applied however the dialog closes, and it is restarted
            // with the current media types.
            CompressedFilesMonitor monitor = _monitorCollection.FirstOrDefault(m => m.MonitorId.Equals(folderViewItem.MonitorId));
            if (monitor != null)
            {
                monitor.Stop();

                var w = new FolderItemViewWindow(monitor.StandardMonitorSettings);
                // FTP fields are pre-filled only when the monitor has an FTPHost.
                if (monitor.FTPHost != null)
                {
                    w.FtpHostText.Text = monitor.FTPHost.Host;
                    w.FtpUserText.Text = monitor.FTPHost.Username;
                    w.FtpPassText.Password = monitor.FTPHost.Password;
                    w.FtpPortText.Text = monitor.FTPHost.Port.ToString();
                }
                w.ShowDialog();
                monitor.UpdateSettingsOnMonitor(w.StandardMonitorSettings);
                monitor.MediaFiles = _mediaTypes.CustomSelectedMedias;
                monitor.Loaded = true;
                monitor.Start();
                UpdateFolderItem(folderViewItem, monitor);
            }
        }

        /// <summary>
        /// Rewrites the row's display texts from the monitor's settings; a delete mode matching
        /// none of the three cases shows "Off". SaveChanges is enough without reassigning the
        /// lists, because _config holds the same monitor and row objects.
        /// </summary>
        private void UpdateFolderItem(FolderViewItem folderViewItem, CompressedFilesMonitor monitor)
        {
            folderViewItem.MoveVideo = monitor.StandardMonitorSettings.MoveVideoFiles ? "On" : "Off";
            folderViewItem.Delete = (monitor.StandardMonitorSettings.DeleteMode == DeleteMode.Permanent ? "Permanent" : monitor.StandardMonitorSettings.DeleteMode == DeleteMode.RecycleBin ? "Recycle bin" : monitor.StandardMonitorSettings.DeleteMode == DeleteMode.Custom ? "Custom" : "Off");
            folderViewItem.SizeLimit = monitor.StandardMonitorSettings.SizeLimit ? "On" : "Off";
            folderViewItem.DelRarFHD = monitor.StandardMonitorSettings.RemoveFilesFromHdd ? "On" : "Off";
            folderViewItem.UnpackSubFiles = monitor.StandardMonitorSettings.UnpackSubFolders ? "On" : "Off";
            folderViewItem.ScanTime = monitor.StandardMonitorSettings.TimeInterval.ToString();

            _config.SaveChanges();
        }

        /// <summary>
        /// Called for each archive a monitor reports. It hooks the file's status events, then
        /// queues adding a display row and updating the counters.
        /// </summary>
        private void monitor_FoundNewFile(CompressedFileInfo newFile)
        {
            // Subscribed once, here on the scan's thread, before the monitor goes on to unpack it
            newFile.StatusChanged -= item_statusChanged;
            newFile.StatusChanged += item_statusChanged;
            var d = new UseMainThread(delegate
                                          {
                                              if (newFile == null)
                                              {
                                                  return;
                                              }

                                              // An archive reported again with the same Id keeps
                                              // its existing row. A new row's status maps the enum
                                              // to text, and any status not listed, such as
                                              // Broken, is shown as "New".
                                              var first =
                                                  _fileCollection.FirstOrDefault(s => s.RarFileId.Equals(newFile.Id));

                                              if (first == null)
                                              {
                                                  _fileCollection.Add(new CompressedFileViewItem
                                                                          {
                                                                              Name = newFile.CompactFileInfo.FileName,
                                                                              PackedSize = newFile.CompactFileInfo.FileSize.ToString(),
                                                                              Password = newFile.Password,
                                                                              Path = newFile.UnpackDirectoryPath,
                                                                              Status = (newFile.UnpackStatus == CompressedFileInfo.Status.Done ? "Done" : newFile.UnpackStatus == CompressedFileInfo.Status.Skipped ? "Skipped" : newFile.UnpackStatus == CompressedFileInfo.Status.Testing ? "Testing" : newFile.UnpackStatus == CompressedFileInfo.Status.Unpacking ? "Unpacking" : "New"),
                                                                              RarFileId = newFile.Id,
                                                                              MonitorId = newFile.MonitorId
                                                                          });
                                              }

                                              // Clears the current-file and directory labels.
                                              // PacketsDone shows the number of rows in the file
                                              // list.
                                              CurrentFileName.Text = "";
                                              directoryStatus.Text = "";
                                              PacketsDone.Text = _fileCollection.Count.ToString();

                                              if (_fileCollection.Count == 0)
                                              {
                                                  completeJob();
                                              }
                                          });

            Dispatcher.BeginInvoke(d);
        }

        private void item_statusChanged(Decompresser.CompressedFileInfo compressedFileInfo)
        {
            // The status is captured when the event is raised, so the queued delegate uses that
            // value even if the file's status changes before it runs.
            var status = compressedFileInfo.UnpackStatus;
            var d = new UseMainThread(delegate
                                          {
                                              try
                                              {
                                                  CompressedFilesMonitor monitor = null;
                                                  // Done and Broken are recorded in history. Any other
                                                  // status only updates or removes the file's row.
                                                  if(status == CompressedFileInfo.Status.Done || status == CompressedFileInfo.Status.Broken) { 
                                                      foreach (CompressedFilesMonitor loadedmonitor in _monitorCollection)
                                                      {
                                                          if (loadedmonitor.MonitorId.Equals(compressedFileInfo.MonitorId))
                                                          {
                                                              monitor = loadedmonitor;
                                                              break;
                                                          }
                                                      }

                                                      // A file whose monitor is no longer live, for
                                                      // example after its folder was deleted, gets no
                                                      // history entry and no row change.
                                                      if (monitor == null)
                                                      {
                                                          return;
                                                      }

                                                      _historyItems.Add(new HistoryItem
                                                                            {
                                                                                Filename =
                                                                                    compressedFileInfo.CompactFileInfo.FileName,
                                                                                Password = compressedFileInfo.Password,
                                                                                RootDirectory =
                                                                                    monitor.StandardMonitorSettings.MonitoredPath,
                                                                                UnpackDirectory =
                                                                                    compressedFileInfo.UnpackDirectoryPath,
                                                                                UnpackedTimeStamp = DateTime.Now.ToString(),
                                                                                Status =
                                                                                    status ==
                                                                                    CompressedFileInfo.Status.Done
                                                                                        ? "Done"
                                                                                        : "Broken",
                                                                                RarID = compressedFileInfo.Id
                                                                            });
                                                      // History is saved after each completion, not only
                                                      // on closing.
                                                      _history.HistoryList = _historyItems;
                                                      _history.SaveChanges();

                                                      if (status == CompressedFileInfo.Status.Done)
                                                      {
                                                          int fileIndex = -1;
                                                          // The index is found in RarfilesView.Items but
                                                          // removed from _fileCollection, which relies on the
                                                          // view showing the collection in the same order.
                                                          for (int j = 0; j < RarfilesView.Items.Count; j++)
                                                          {
                                                              if (
                                                                  ((CompressedFileViewItem) RarfilesView.Items[j]).
                                                                      RarFileId.Equals(compressedFileInfo.Id))
                                                              {
                                                                  fileIndex = j;
                                                                  break;
                                                              }
                                                          }

                                                          if (fileIndex > -1 && fileIndex < RarfilesView.Items.Count)
                                                          {
                                                              _fileCollection.RemoveAt(fileIndex);
                                                          }

                                                          // The monitor's launch program, if set, starts after
                                                          // each Done file. A failure to start it is logged
                                                          // whatever the developer-log setting.
                                                          try
                                                          {
                                                              if (!string.IsNullOrEmpty(monitor.LaunchProgram))
                                                              {
                                                                  System.Diagnostics.Process.Start(monitor.LaunchProgram);
                                                              }
                                                          }
                                                          catch(Exception e)
                                                          {
                                                              ErrorLogger.noteError("Launch Program: " + e.Message, ErrorLogger.LogType.Error, _config.StandardSettings.StandardMonitorSettings.StoreInformationInDb);
                                                          }

                                                          // After a Done file is removed, an empty list
                                                          // triggers the after-job action. Broken files keep
                                                          // their rows and never reach this check.
                                                          if (_fileCollection.Count == 0)
                                                          {
                                                              completeJob();
                                                          }
                                                      }
                                                  } else
                                                  {
                                                      // For any other status, the row is removed when the
                                                      // archive no longer exists on disk; otherwise the
                                                      // row shows the enum name as its status.
                                                      var fileViewItem =
                                                          _fileCollection.FirstOrDefault(f => f.RarFileId.Equals(compressedFileInfo.Id));

                                                      if (fileViewItem != null)
                                                      {
                                                          // Clean up for files not existing
                                                          if (!File.Exists(compressedFileInfo.CompactFileInfo.FullFileName))
                                                          {
                                                              _fileCollection.Remove(fileViewItem);
                                                          }
                                                          else
                                                          {
                                                              fileViewItem.Status = status.ToString();
                                                          }
                                                      }
                                                  }

                                                  // Refreshes the list so that status text changed on
                                                  // the existing row objects is redrawn.
                                                  RarfilesView.Items.Refresh();
                                              }
                                              catch (Exception e)
                                              {
                                                  // Errors here are logged only when both UseLogging
                                                  // and UseDeveloperLog are on.
                                                  if (_config.StandardSettings.StandardMonitorSettings.UseLogging && _config.StandardSettings.StandardMonitorSettings.UseDeveloperLog)
                                                      ErrorLogger.noteError("Window1.item_statusChanged: " + e.Message, ErrorLogger.LogType.Error, _config.StandardSettings.StandardMonitorSettings.StoreInformationInDb);
                                              }
                                          });
            Dispatcher.BeginInvoke(d);
        }
    }
}
