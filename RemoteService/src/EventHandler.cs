/*
 * Relays remote commands to whatever code subscribes to its events. Each public method raises its
 * matching event only when at least one handler is attached, and otherwise does nothing. The
 * settings given to the constructor stay readable for callers that need the monitor list itself.
 */
using Monitor;
using System;

namespace RemoteService
{
    public class EventHandler
    {

        public event EventWithOutArgs StartAllPausedMonitorsEvent;
        public event EventWithArgs StartMonitorEvent;
        public event EventWithOutArgs PauseAllMonitorsEvent;
        public event EventWithArgs StopMonitorEvent;
        public event EventWithArgs AddNewMonitor;

        /// <summary>
        /// One object argument carries the int ids from StartMonitor and StopMonitor and the string
        /// array from CreateNewMonitor, so subscribers must cast it back.
        /// </summary>
        public delegate void EventWithArgs(object e);
        public delegate void EventWithOutArgs();

        public EventHandler(Configuration.Settings config)
        {
            ConfigurationFile = config;
        }

        public Configuration.Settings ConfigurationFile { get; private set; }

        public void CreateNewMonitor(string[] param)
        {
            if (AddNewMonitor != null)
            {
                AddNewMonitor(param);
            }
        }

        public void PauseAllMonitors()
        {
            if (PauseAllMonitorsEvent != null)
            {
                PauseAllMonitorsEvent();
            }
        }

        public void StartAllPausedMonitors()
        {
            if (StartAllPausedMonitorsEvent != null)
            {
                StartAllPausedMonitorsEvent();
            }
        }

        public void StartMonitor(int id)
        {
            if (StartMonitorEvent != null)
            {
                StartMonitorEvent(id);
            }
        }

        public void StopMonitor(int id)
        {
            if (StopMonitorEvent != null)
            {
                StopMonitorEvent(id);
            }
        }
    }
    
}
