using System;
using System.IO;
using APIHandler;

namespace Configuration
{
    // Writes the error log, umlog.txt in the current folder, and sends messages to the API when asked.
    public static class ErrorLogger
    {
        public enum LogType
        {
            INFORMATION,
            GeneralError,
            DEVMSG,
            Error,
            FILE
        }

        private static readonly object LogLock = new object();

        public static string ConnectionString { get; set; }

        public static void noteError(string message, LogType type, bool storeInDb)
        {
            try
            {
                lock (LogLock)
                {
                    File.AppendAllText("umlog.txt", DateTime.Now + " " + type + ": " + message + Environment.NewLine);
                }

                if (storeInDb)
                {
                    ApiHandler.SaveError(message, type.ToString());
                }
            }
            catch (Exception)
            {
                // Logging never throws into its caller.
            }
        }
    }
}
