/*
 * Runs the remote HTTP service on a free port over an EventHandler bound to Settings and sends it
 * raw GET requests. The test checks both the replies and the events the handler raises for pause,
 * start-all, add and scan commands. A second test sets a WebServiceListener's address through
 * properties and checks that it accepts a client.
 */
using System.Threading;
using System.Threading.Tasks;
using Configuration;
using FileHolder;
using Monitor;
using RemoteService;
using Xunit;

namespace UnpackMonitor.Tests
{
    public class RemoteServiceTests
    {
        [Fact]
        public void TheRemoteControlListsAndCommandsTheMonitors()
        {
            var settings = Settings.Singleton();
            var monitor = new CompressedFilesMonitor(new StandardMonitorSettings { MonitoredPath = TestSupport.NewFolder(), TimeInterval = 7 });
            settings.Monitors.Clear();
            settings.Monitors.Add(monitor);
            var handler = new EventHandler(settings);
            object paused = null;
            var startedAll = false;
            string[] added = null;
            handler.StopMonitorEvent += id => paused = id;
            handler.StartAllPausedMonitorsEvent += () => startedAll = true;
            handler.AddNewMonitor += parameters => added = (string[])parameters;
            var port = TestSupport.FreePort();
            var service = new RemoteServiceHandler(port, handler);
            service.StartRemoteService();
            // Exchange retries the connect until the service listens and reads until the server
            // closes, so each call returns one complete reply.
            string Get(string path) => TestSupport.Exchange(port, "GET " + path + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");

            var monitors = Get("/Get/Monitors");
            Assert.Contains("<MonitorId>" + monitor.MonitorId + "</MonitorId>", monitors);
            Assert.Contains("<TimeInterval>7</TimeInterval>", monitors);

            Assert.Contains("paused", Get("/Monitor/Pause/" + monitor.MonitorId));
            // The paused event carries the id parsed from the path as an int, so it is compared
            // with int.Parse of the string id.
            Assert.Equal(int.Parse(monitor.MonitorId), paused);

            // The lower-case path still reaches the start-all command.
            Get("/monitor/startall");
            Assert.True(startedAll);

            Get("/Monitor/Add/C:/watched,D:/unpacked,15");
            // The comma-separated tail splits into three parameters, and the forward slashes in
            // each path come back as backslashes.
            Assert.Equal(new[] { "C:\\watched", "D:\\unpacked", "15" }, added);

            var scanned = new ManualResetEventSlim();
            monitor.ScanDone += (id, time) => scanned.Set();
            Assert.Contains(monitor.MonitorId, Get("/Scan/All"));
            Assert.True(scanned.Wait(20000));
            // Resetting makes the second wait require a fresh ScanDone from the single-monitor
            // scan rather than the earlier one.
            scanned.Reset();
            Assert.Contains("<MonitorId>" + monitor.MonitorId + "</MonitorId>", Get("/Scan/Monitor/" + monitor.MonitorId));
            Assert.True(scanned.Wait(20000));

            // A non-numeric id gets an error text in the reply instead of breaking the service.
            Assert.Contains("Unable to parse id", Get("/Monitor/Pause/first"));
            Assert.Contains("/Monitor/PauseAll", Get("/help"));
            service.Stop();
        }

        [Fact]
        public async Task AListenerGivenItsAddressByPropertiesAcceptsAConnection()
        {
            var listener = new WebServiceListener { ServerIp = "127.0.0.1", Port = TestSupport.FreePort() };
            // StartTcp runs on its own task and is awaited only after Connect succeeds, so the
            // connection it waits for can arrive.
            var started = Task.Run(() => listener.StartTcp());

            using (TestSupport.Connect(listener.Port))
            {
                await started;
                Assert.True(listener.getTcpSocket().Connected);
            }

            listener.getTcpListener().Stop();
        }
    }
}
