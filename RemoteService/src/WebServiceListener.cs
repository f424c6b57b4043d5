/*
 * Wraps a TcpListener and holds one accepted socket at a time. StartTcp starts listening and
 * blocks until the first client connects. RebindTcpSocket blocks again for the next client and
 * replaces the stored socket, so getTcpSocket returns the latest connection. With the
 * parameterless constructor, ServerIp and Port must be set before StartTcp builds the listener.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace RemoteService
{
    public class WebServiceListener
    {
        public string ServerIp { get; set; }
        public int Port { get; set; }


        private Socket _tcpSocket;
        private TcpListener _tcpListener;

        public WebServiceListener()
        {
        }

        public WebServiceListener(int port, String serverIp)
        {
            ServerIp = serverIp;
            Port = port;
            // IPAddress.Parse throws on text that is not an IP address.
            _tcpListener = new TcpListener(IPAddress.Parse(serverIp), port);
        }

        /// <summary>
        /// One way to make a persistant connection is by constantly restarting the tcp socket, so new requests can be accepted.
        /// </summary>
        public void RebindTcpSocket()
        {
            // The previous socket is not closed here; Run closes it before calling this.
            _tcpSocket = _tcpListener.AcceptSocket();
        }

        public void StartTcp()
        {
            if (_tcpListener == null)
                _tcpListener = new TcpListener(IPAddress.Parse(ServerIp), Port);
            _tcpListener.Start();
            _tcpSocket = _tcpListener.AcceptSocket();
        }

        public TcpListener getTcpListener()
        {
            return _tcpListener;
        }

        public Socket getTcpSocket()
        {
            return _tcpSocket;
        }
    }

    
}
