/*
 * Serves HTTP requests, one connection at a time, on the loopback address from a background
 * thread. Run creates the listener, which blocks until the first client connects. It then loops
 * while Running is set: it reads one receive of up to 1024 bytes and hands the text to
 * RequestParser. It writes back a 200 response with a Content-Length header, closes the socket and
 * waits for the next client. Stop only clears the flag, and the loop checks it between
 * connections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RemoteService
{
    public class RemoteServiceHandler
    {
        /// <summary>
        /// Header lines end in a bare newline. SendResponse appends the body length and a blank
        /// line, and the status is 200 whatever the parser answered.
        /// </summary>
        private const string HEADER = "HTTP/1.1 200 OK\nContent-Type: text/html; charset=UTF-8\nContent-Length: ";

        public int Port { get; set; }
        public bool Running { get; private set; }

        private WebServiceListener listener;
        private List<Socket> clients = new List<Socket>();

        private EventHandler eventHandler;
        private RequestParser requestParser;

        public RemoteServiceHandler(int port, EventHandler handler)
        {
            this.Port = port;
            eventHandler = handler;
            requestParser = new RequestParser(eventHandler);
        }

        /// <summary>
        /// Starts the remote service.
        /// </summary>
        public void StartRemoteService()
        {
            Running = true;
            // A background thread does not keep the process alive, so the loop ends with the
            // application even if Stop is never called.
            Thread thr = new Thread(Run);
            thr.IsBackground = true;
            thr.Name = "RemoteServiceThread";
            thr.Start();
        }
        
        /// <summary>
        /// Marks the service as stopped, so the request loop can finish
        /// </summary>
        public void Stop()
        {
            Running = false;
        }

        /// <summary>
        /// Started from StartRemoteService()
        /// </summary>
        private void Run()
        {
            listener = new WebServiceListener(Port, "127.0.0.1");
            listener.StartTcp();

            while (Running)
            {
                if (listener.getTcpSocket().Connected)
                {
                    try
                    {
                        ParserData();

                        Configuration.ErrorLogger.noteError("Request Received", Configuration.ErrorLogger.LogType.INFORMATION, false);

                    }
                    catch (Exception ex)
                    {
                        Configuration.ErrorLogger.noteError(ex.Message + " " + ex.StackTrace, Configuration.ErrorLogger.LogType.INFORMATION, false);                        
                    }
                    // Each connection serves one request. The socket is closed, then
                    // RebindTcpSocket blocks until the next client connects, so Stop takes effect
                    // only after that accept returns.
                    listener.getTcpSocket().Close();
                    listener.RebindTcpSocket();
                }
                Thread.Sleep(30);
            }
        }

        /// <summary>
        /// Parses the HTTP request from the browser into usable objects
        /// </summary>
        private void ParserData()
        {
            //read the request
            byte[] requestBytes = new byte[1024];

            // This is a single Receive of at most 1024 bytes, so a longer request is cut off. Zero
            // bytes means the client closed without sending anything.
            int i = listener.getTcpSocket().Receive(requestBytes, requestBytes.Length, SocketFlags.None);
            if(i == 0)
                return;

            // The whole buffer is decoded, so unused bytes after the received data become NUL
            // characters at the end of the string.
            string request = Encoding.ASCII.GetString(requestBytes);

            // Favicon requests get no reply; Run still closes the socket.
            if (request.ToLower().Contains("/favicon"))
            {
                return;
            }
            //tell the parser to parse the request
            if (!string.IsNullOrEmpty(request))
            {
                string responseString = requestParser.ParseRequest(request);

                //send a response
                SendResponse(responseString);
            }            
        }

        /// <summary>
        /// Sends the response to the client through TCP
        /// </summary>
        /// <param name="message">The message to send</param>
        private void SendResponse(string message)
        {
            byte[] messageBytes = Encoding.ASCII.GetBytes(message);

            // Content-Length counts body bytes only. For example, a 120-byte page gives
            // "Content-Length: 120" followed by the blank line that ends the header.
            string header = HEADER + messageBytes.Length + "\n\n";
            byte[] headerBytes = Encoding.ASCII.GetBytes(header);

            List<byte> bytesToSend = new List<byte>();
            bytesToSend.AddRange(headerBytes);
            bytesToSend.AddRange(messageBytes);

            try
            {
                if (listener.getTcpSocket().Connected)
                {
                    if (listener.getTcpSocket().Send(bytesToSend.ToArray()) == -1)
                    {
                        Configuration.ErrorLogger.noteError("Unknown error sending data", Configuration.ErrorLogger.LogType.INFORMATION, false);
                    }
                }
                else
                {
                    Configuration.ErrorLogger.noteError("The connection to the client, has been lost", Configuration.ErrorLogger.LogType.INFORMATION, false);
                }
            }
            catch (Exception ex)
            {
                Configuration.ErrorLogger.noteError("An error occured when sending data, reason: " + ex.Message, Configuration.ErrorLogger.LogType.INFORMATION, false);
            }
            
        }
    }
 }
