/*
 * Holds the options of one monitor: which folder to watch, how often to scan, which archive kinds
 * to unpack, where to unpack and what to delete, plus filters and an FTP host. The constructor
 * sets a group of defaults; every member not set there keeps its type default. So unset Booleans
 * are false, unset strings, Filters and FtpHost are null, and DeleteMode is Permanent. Instances
 * are marked for serialization, so the whole object graph is written out, including the filter and
 * FTP objects.
 */
using System;
using System.Collections.Generic;
using Filters;
using Lord_Lanlelio_Production.FTP;

namespace FileHolder
{
    /// <summary>
    /// The enum is marked serializable so it can be stored within the settings. Its first member,
    /// Permanent, has the value 0 and is what a DeleteMode property holds until it is assigned.
    /// </summary>
    [Serializable()]
    public enum DeleteMode
    {
        Permanent,
        RecycleBin,
        Custom
    }

    // The StandardMonitorSettings class is a class we use in order to create a monitor.
    // It contains all settings such as paths, time intervals, file types, filters and such.
    [Serializable()]
    public class StandardMonitorSettings
    {
        public StandardMonitorSettings()
        {
            this.DeleteRarFileFromListAfterUnpacking = true;
            this.StartUnpackingAutomatic = false;
            this.DeleteRarFromHarddisk = false;
            this.StoreInformationInDb = true;
            this.UseOverWrite = false;
            // PermanentDeleteFiles, CustomDeleteFiles and MoveToRecycleBin are separate flags that
            // sit next to the DeleteMode property. Nothing in this class keeps them consistent, so
            // a caller that changes one must set the others itself.
            this.PermanentDeleteFiles = true;
            this.CustomDeleteFiles = false;
            this.MoveToRecycleBin = false;
            this.UseDeveloperLog = true;
            this.UnpackSubFolders = false;
            this.UseSubFolderScan = false;
            this.UseLogging = true;
            this.CopyVideoFiles = false;
            this.TimeInterval = 10;
            this.Unpack7Zip = true;
            this.UnpackHjFiles = true;
            this.UnpackIso = true;
            this.UnpackRar = true;
            this.UnpackZip = true;
            this.PasswordPath = "c:\\password.txt";
        }

        public Boolean DeleteRarFileFromListAfterUnpacking
        {
            get;
            set;
        }

        public Boolean StartUnpackingAutomatic
        {
            get;
            set;
        }

        public Boolean DeleteRarFromHarddisk
        {
            get;
            set;
        }

        public Boolean PermanentDeleteFiles
        {
            get;
            set;
        }

        public Boolean CustomDeleteFiles
        {
            get;
            set;
        }

        public Boolean MoveToRecycleBin
        {
            get;
            set;
        }

        public Boolean UseDeveloperLog
        {
            get;
            set;
        }

        public Boolean UnpackSubFolders
        {
            get;
            set;
        }

        public Boolean UseOverWrite
        {
            get;
            set;
        }

        public Boolean UseLogging
        {
            get;
            set;
        }

        public Boolean SizeLimit
        {
            get;
            set;
        }

        public Boolean MoveVideoFiles
        {
            get;
            set;
        }

        public Boolean CopyVideoFiles
        {
            get;
            set;
        }

        public Boolean StoreInformationInDb
        {
            get;
            set;
        }

        public Boolean UseSubFolderScan
        {
            get;
            set;
        }

        public Boolean UseSubTree
        {
            get;
            set;
        }

        public String PasswordPath
        {
            get;
            set;
        }

        public String MonitoredPath
        {
            get;
            set;
        }

        /// <summary>
        /// ApprovedTypes is a public field, not a property, and starts as an empty list, so callers
        /// can add to it at once. This differs from Filters, which is null until assigned.
        /// </summary>
        public List<String>ApprovedTypes = new List<string>();

        public String UnpackPath
        {
            get;
            set;
        }

        public String LaunchProgram
        {
            get;
            set;
        }

        public Int32 TimeInterval
        {
            get;
            set;
        }

        public Int32 MediaSize
        {
            get;
            set;
        }

        public Int32 UnpackProtocol
        {
            get;
            set;
        }

        public Boolean RemoveFilesFromHdd
        {
            get;
            set;
        }

        public Boolean UnpackZip
        {
            get;
            set;
        }

        public Boolean UnpackRar
        {
            get;
            set;
        }

        public Boolean Unpack7Zip
        {
            get;
            set;
        }

        public Boolean UnpackIso
        {
            get;
            set;
        }

        public Boolean UnpackHjFiles
        {
            get;
            set;
        }

        public Boolean UseSeparateFolders
        {
            get;
            set;
        }

        public Boolean UseMediaSizeFilter
        {
            get;
            set;
        }

        public DeleteMode DeleteMode
        {
            get;
            set;
        }

        /// <summary>
        /// Filter and FtpHost objects stored here must be of serializable types for binary
        /// serialization of the settings to succeed.
        /// </summary>
        public List<Filter> Filters { get; set; }

        public FtpHost FtpHost { get; set; }
    }
}
