/*
 * Covers the desktop helpers that reach outside the process. UpdateHelper compares a version file
 * served over local HTTP and downloads an installer. MailWrapper sends SMTP to a scripted loopback
 * listener, and ShellHandler writes and removes a context-menu key under HKEY_CLASSES_ROOT. Each
 * test drives the real network or registry path and checks its visible result.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using UnpackMonitor.Domain;
using Xunit;

namespace UnpackMonitor.Tests
{
    public class DesktopTests
    {
        [Fact]
        public void ANewerVersionIsDownloadedAndAnEqualOneEndsTheCheck()
        {
            var update = Encoding.ASCII.GetBytes("update program");
            var online = "3";
            using (var server = new LocalHttpServer(target => target == "/version.txt" ? Encoding.ASCII.GetBytes(online) : target == "/Update.exe" ? update : null))
            {
                var location = TestSupport.NewFolder();
                var helper = new UpdateHelper("2", server.Url, location);
                var finished = new ManualResetEventSlim();
                var checkDone = false;
                helper.DownloadFinished += () => finished.Set();
                helper.CheckDone += () => checkDone = true;

                // Installed version 2 against online 3 counts as newer. The helper is expected to
                // save Update.exe and installLocation.txt in location and then raise
                // DownloadFinished. The test waits because that may come after updateHandler
                // returns.
                helper.updateHandler(null, null);
                Assert.True(finished.Wait(20000));
                Assert.Equal(update, File.ReadAllBytes(Path.Combine(location, "Update.exe")));
                Assert.True(File.Exists(Path.Combine(location, "installLocation.txt")));
                // CheckDone is not raised when an update was found.
                Assert.False(checkDone);

                online = "2";
                // With online equal to installed (2 and 2), nothing is downloaded, and CheckDone
                // must already be raised when updateHandler returns, since no wait comes before
                // the assert.
                helper.updateHandler(null, null);
                Assert.True(checkDone);
            }
        }

        [Fact]
        public async Task AMailIsSentWithItsAttachment()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The listener is started before the mail is sent, so the client's connect finds it.
            // Task.Run lets it answer while SendMail runs on this thread.
            var received = Task.Run(() => ReceiveOneMail(listener));
            var attachment = Path.Combine(TestSupport.NewFolder(), "umlog.txt");
            File.WriteAllText(attachment, "log line");

            // Port 0 let the system choose a free port; LocalEndpoint gives the chosen one, and
            // the mail client is pointed at it.
            new MailWrapper.MailWrapper("sender@example.org", "account", "password", "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port)
                .SendMail("to@example.org", "Bug report", "It broke", "Reporter", "reporter@example.org", attachment);

            var mail = await received;
            listener.Stop();
            Assert.Contains("RCPT TO:<to@example.org>", mail);
            Assert.Contains("Subject: Bug report", mail);
            Assert.Contains("From: \"Reporter\" <reporter@example.org>", mail);
            Assert.Contains("umlog.txt", mail);
        }

        /// <summary>
        /// Plays a minimal SMTP server for one connection. It greets with 220 and answers other
        /// commands with 250. For DATA it answers 354 and collects lines until the lone dot, and it
        /// ends on QUIT with 221. Every client line, command or message text, goes into the
        /// returned transcript, so the recipient, header and attachment checks can all search one
        /// string.
        /// </summary>
        private static string ReceiveOneMail(TcpListener listener)
        {
            using (var client = listener.AcceptTcpClient())
            {
                var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                // SMTP expects CRLF line ends, and AutoFlush sends each reply immediately so the
                // client is never left waiting on a buffered line.
                var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                var mail = new StringBuilder();
                writer.WriteLine("220 localhost");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    mail.AppendLine(line);
                    if (line.StartsWith("DATA"))
                    {
                        writer.WriteLine("354 go on");
                        // Without the null check, a client closing mid-message would make ReadLine
                        // return null forever and the loop would never end.
                        while ((line = reader.ReadLine()) != "." && line != null)
                            mail.AppendLine(line);
                        writer.WriteLine("250 queued");
                    }
                    else if (line.StartsWith("QUIT"))
                    {
                        writer.WriteLine("221 bye");
                        break;
                    }
                    else
                    {
                        writer.WriteLine("250 ok");
                    }
                }

                return mail.ToString();
            }
        }

        [Fact]
        public void TheFolderMenuEntryIsRegisteredAndRemoved()
        {
            ShellHandler.ShellHandler.Register("Folder", "unpackMonitorTest", "Add to Unpack Monitor", "monitor.exe \"%L\"", "monitor.ico");

            using (var key = Registry.ClassesRoot.OpenSubKey("Folder\\shell\\unpackMonitorTest"))
            {
                Assert.Equal("Add to Unpack Monitor", key.GetValue(null));
                Assert.Equal("monitor.ico", key.GetValue("Icon"));
                Assert.Equal("monitor.exe \"%L\"", key.OpenSubKey("command").GetValue(null));
            }

            // Unregister must remove the whole key, including its command subkey, so opening it
            // afterwards gives null.
            ShellHandler.ShellHandler.Unregister("Folder", "unpackMonitorTest");
            Assert.Null(Registry.ClassesRoot.OpenSubKey("Folder\\shell\\unpackMonitorTest"));
        }
    }
}
