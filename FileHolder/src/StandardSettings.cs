/*
 * Holds the program-wide options: startup state, window views, update behaviour, password files,
 * media types and the web service, plus a StandardMonitorSettings instance with the monitor
 * defaults. The constructor fills most flags and always creates that instance, so it is not null
 * on a newly built object. MediaTypes and SelectedMediaTypes stay null until assigned.
 */
using System;
using System.Collections.Generic;

namespace FileHolder
{
    // The StandardSettings is a class we use in order to hold our global
    // settings, including the default settings for a monitor.
    [Serializable()]
    public class StandardSettings
    {
        public StandardSettings()
        {
            this.WindowsStartupState = true;
            this.TrayStartupState = true;
            this.LogState = true;
            this.RunProgramState = false;
            this.LogView = true;
            this.ToolbarView = true;
            this.FolderBrowserView = true;
            this.AutoInstallUpdate = true;
            this.UpdateAtStartUp = true;
            this.UpdateOnExit = false;
            this.EnableShellExtension = false;
            this.UsePasswordFiles = true;
            // This SizeLimit is separate from StandardMonitorSettings.SizeLimit. Both default to
            // false, and neither is copied to the other here.
            this.SizeLimit = false;
            this.NotifyOnUpdate = false;
            // The port defaults to 9000 even though EnableWebservice keeps its default of false;
            // the two values are independent.
            this.WebservicePort = 9000;
            // A fresh StandardMonitorSettings carries its own constructor defaults, such as a
            // TimeInterval of 10 and all five unpack kinds enabled.
            this.StandardMonitorSettings = new StandardMonitorSettings();
        }

        public Boolean WindowsStartupState
        {
            get;
            set;
        }

        public Boolean TrayStartupState
        {
            get;
            set;
        }

        public Boolean LogState
        {
            get;
            set;
        }

        public Boolean RunProgramState
        {
            get;
            set;
        }

        public Boolean LogView
        {
            get;
            set;
        }

        public Boolean ToolbarView
        {
            get;
            set;
        }

        public Boolean FolderBrowserView
        {
            get;
            set;
        }

        public Boolean UpdateAtStartUp
        {
            get;
            set;
        }

        public Boolean UpdateOnExit
        {
            get;
            set;
        }

        public Boolean AutoInstallUpdate
        {
            get;
            set;
        }

        public Boolean EnableShellExtension
        {
            get;
            set;
        }

        public Boolean UsePasswordFiles
        {
            get;
            set;
        }

        public Boolean SizeLimit
        {
            get;
            set;
        }

        public Boolean NotifyOnUpdate
        {
            get;
            set;
        }

        public List<String>MediaTypes
        {
            get;
            set;
        }

        public List<String>SelectedMediaTypes
        {
            get;
            set;
        }

        public Boolean Registered
        {
            get;
            set;
        }

        public Boolean EnableWebservice
        {
            get;
            set;
        }

        public Int32 WebservicePort
        {
            get;
            set;
        }

        public StandardMonitorSettings StandardMonitorSettings
        {
            get;
            set;
        }
    }
}
