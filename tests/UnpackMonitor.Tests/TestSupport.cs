using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using APIHandler;
using Xunit;

// The code under test keeps its state in singletons and the current folder, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UnpackMonitor.Tests
{
    internal static class TestSupport
    {
        private static bool _pluginsPlaced;

        /// <summary>
        /// Puts the zip plug-in in Plugins\Zip under the current folder, where DecompressorFactory loads
        /// plug-ins from, and a copy in Plugins\Removed marked for removal; call before the factory is first used.
        /// </summary>
        public static void EnsureZipPlugin()
        {
            if (_pluginsPlaced)
                return;
            _pluginsPlaced = true;
            var plugin = typeof(ZipPlugin.ZipDecompressor).Assembly.Location;
            foreach (var name in new[] { "Zip", "Removed" })
            {
                var folder = Path.Combine(Environment.CurrentDirectory, "Plugins", name);
                Directory.CreateDirectory(folder);
                File.Copy(plugin, Path.Combine(folder, Path.GetFileName(plugin)), true);
            }

            File.WriteAllText(Path.Combine(Environment.CurrentDirectory, "Plugins", "Removed", "removeplugin.txt"), "");
        }

        public static string NewFolder(params string[] parts)
        {
            var folder = Path.Combine(Path.GetTempPath(), "um-tests", Guid.NewGuid().ToString("N"), Path.Combine(parts));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes a zip at path holding one text file named entryName.
        /// </summary>
        public static string MakeZip(string path, string entryName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry(entryName).Open()))
            {
                writer.Write("content of " + entryName);
            }

            return path;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Connects to a local port once it listens.
        /// </summary>
        public static TcpClient Connect(int port)
        {
            var client = new TcpClient();
            for (var attempt = 0; !client.Connected; attempt++)
            {
                try
                {
                    client.Connect("127.0.0.1", port);
                }
                catch (SocketException) when (attempt < 50)
                {
                    Thread.Sleep(100);
                }
            }

            return client;
        }

        /// <summary>
        /// Sends one raw request to a local port, once it listens, and returns the whole answer.
        /// </summary>
        public static string Exchange(int port, string request)
        {
            using (var client = Connect(port))
            {
                var stream = client.GetStream();
                var bytes = Encoding.ASCII.GetBytes(request);
                stream.Write(bytes, 0, bytes.Length);
                return new StreamReader(stream, Encoding.ASCII).ReadToEnd();
            }
        }
    }

    /// <summary>
    /// Sends ApiHandler's requests through the proxy at url until disposed, trusting the local server's certificate.
    /// </summary>
    internal sealed class ApiProxy : IDisposable
    {
        private readonly IWebProxy _previous = ApiHandler.Client.Proxy;
        private readonly RemoteCertificateValidationCallback _previousValidation = ServicePointManager.ServerCertificateValidationCallback;

        public ApiProxy(string url)
        {
            ApiHandler.Client.Proxy = new WebProxy(url);
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                certificate.GetCertHashString() == LocalHttpServer.Certificate.Thumbprint;
        }

        public void Dispose()
        {
            ApiHandler.Client.Proxy = _previous;
            ServicePointManager.ServerCertificateValidationCallback = _previousValidation;
        }
    }

    /// <summary>
    /// A small HTTP server on 127.0.0.1: answers each request with the body that respond gives for its
    /// request target (404 when it gives null); it also takes proxy requests, whose target is a whole URL,
    /// and tunnels (CONNECT) that it answers over TLS, recording their target as https://host:port/path.
    /// </summary>
    internal sealed class LocalHttpServer : IDisposable
    {
        public static readonly X509Certificate2 Certificate = LoadCertificate();
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Func<string, byte[]> _respond;
        public readonly List<string> Requests = new List<string>();

        public LocalHttpServer(Func<string, byte[]> respond)
        {
            _respond = respond;
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public string Url
        {
            get { return "http://127.0.0.1:" + Port; }
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (var client = _listener.AcceptTcpClient())
                    {
                        Stream stream = client.GetStream();
                        var requestLine = ReadRequestLine(stream);
                        var target = requestLine[1];
                        if (requestLine[0] == "CONNECT")
                        {
                            var established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                            stream.Write(established, 0, established.Length);
                            var tls = new SslStream(stream);
                            tls.AuthenticateAsServer(Certificate);
                            stream = tls;
                            target = "https://" + target + ReadRequestLine(stream)[1];
                        }

                        lock (Requests)
                            Requests.Add(target);
                        var body = _respond(target);
                        var head = Encoding.ASCII.GetBytes((body == null ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK") +
                                                           "\r\nContent-Length: " + (body == null ? 0 : body.Length) + "\r\nConnection: close\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        if (body != null)
                            stream.Write(body, 0, body.Length);
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private static string[] ReadRequestLine(Stream stream)
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            var requestLine = reader.ReadLine().Split(' ');
            while (!string.IsNullOrEmpty(reader.ReadLine()))
            {
            }

            return requestLine;
        }

        private static X509Certificate2 LoadCertificate()
        {
            using (var resource = typeof(LocalHttpServer).Assembly.GetManifestResourceStream("localhost.pfx"))
            using (var bytes = new MemoryStream())
            {
                resource.CopyTo(bytes);
                return new X509Certificate2(bytes.ToArray(), "");
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
