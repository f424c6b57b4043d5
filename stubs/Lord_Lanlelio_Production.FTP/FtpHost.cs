// Stand-in for the FTP library's FtpHost, which can't be had here: it only carries the
// connection details that a monitor's settings save and the FTP upload uses.
using System;

namespace Lord_Lanlelio_Production.FTP
{
    [Serializable]
    public class FtpHost
    {
        public FtpHost(string host, string username, string password, int port)
        {
            Host = host;
            Username = username;
            Password = password;
            Port = port;
        }

        public string Host { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public int Port { get; set; }
    }
}
