/*
 * Turns the raw text of an HTTP request into a response body by routing on the path segments of
 * its first line. The first segment picks a command group, the second an action, and the third an
 * id or parameters. Monitor commands are carried out by raising events on the shared EventHandler.
 * The Get and Scan groups read the monitor list from its configuration and answer with XML built
 * by MonitorsXML. Text answers are wrapped in a small fixed HTML page, while help builds a styled
 * page of its own.
 */
using Monitor;
using System;
using System.Linq;
using System.Xml;

namespace RemoteService
{
    /// <summary>
    /// Parses the request from the Web Browser
    /// </summary>
    class RequestParser
    {
        /// <summary>
        /// Text answers are wrapped in these tags at the end of ParseRequest. Help builds its own
        /// page, and XML answers skip them.
        /// </summary>
        private const string HTMLSTARTTAG = "<html>";
        private const string HTMLENDTAG = "</html>";
        private const string HTMLHEADTAG = "<head><title>Unpack Monitor Remote Control Service</title></head>";
        private const string HTMLBODYSTARTTAG = "<body>";
        private const string HTMLBODYENDTAG = "</body>";
        
        private EventHandler eventHandler;

        /// <summary>
        /// Constructor for the RequestParser
        /// </summary>
        /// <param name="eventHandler">The eventhandler, to preform commands on the monitoring services</param>
        public RequestParser(EventHandler eventHandler)
        {
            this.eventHandler = eventHandler;
        }

        /// <summary>
        /// Parses the request from the browser
        /// </summary>
        /// <param name="request">The request from the browser</param>
        /// <returns>The response html</returns>
        public string ParseRequest(String request)
        {
            // Only the request line is used. For example, "GET /Monitor/Start/4 HTTP/1.1" splits
            // on spaces into method, path and version; a line with fewer than three parts throws,
            // and Run catches and logs that.
            String[] contents = request.Split('\n');
            String[] startLine = contents[0].Split(' ');

            String method = startLine[0];
            String path = startLine[1];
            String httpVersion = startLine[2];
            // The leading '/' makes url[0] empty, so "/Monitor/Start/4" gives "", "Monitor",
            // "Start" and "4": url[1] picks the group, url[2] the action and url[3] the id.
            String[] url = path.Split('/');
            // A command's sub path and id, empty where the request has none.
            String subCommand = url.Length > 2 ? url[2].ToLower() : "";
            String id = url.Length > 3 ? url[3] : "";
            String response = "";

            #region REST Commands

            // A path without any '/' leaves the body empty. "/" yields an empty group name, which
            // falls to the unknown-request answer.
            if (url.Length > 1)
            {
                // Group and action names are lowercased before matching, so commands are case
                // insensitive; the id segment keeps its case.
                switch (url[1].ToLower())
                {
                    // Help returns a complete page directly and bypasses the wrapper at the end of
                    // the method.
                    case "help":
                        response = "<?xml version='1.0' encoding='UTF-8'?><!DOCTYPE html PUBLIC '-//W3C//DTD XHTML 1.0 Transitional//EN' 'http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd'><html xmlns='http://www.w3.org/1999/xhtml' xml:lang='en' lang='en'><head><title>Unpack Monitor Remote Control Service Help</title><style type='text/css'>a {" +
                            "    font-size: 14px;" +
                            "    text-decoration: none;" +
                            "    background: none;" +
                            "    color: #599ad6;" +
                            "}" +

                            "a:hover {" +
                            "    text-decoration: underline;" +
                            "    color:#333333;" +
                            "}" +

                            "body {" +
                            "    color: #333333;" +
                            "    background:#f0f0f0;" +
                            "    font-family: Verdana, Arial, Helvetica, sans-serif;" +
                            "    font-size: 14px;" +
                            "    vertical-align: top;" +
                            "  }" +

                            ".underline{" +
                            "    text-decoration:underline;" +
                            "  }</style></head>" + HTMLBODYSTARTTAG;
                        response += "<br />All commands are listed below, all are case insensitive.<br />";
                        response += "<br />Everything in {} are parameters<br />";
                        response += "<table border='0' cellspacing='5'>";
                        response += "<tr><td valign='top'><b>URL</b></td><td valign='top'><b>Description</b><br />&nbsp;</td></tr>";
                        response += "<tr><td valign='top'><a href='/Monitor/PauseAll'>/Monitor/PauseAll</a></td><td valign='top'>Pauses all monitors</td></tr>";
                        response += "<tr><td valign='top'><a href='/Monitor/StartAll'>/Monitor/StartAll</a></td><td valign='top'>Starts all paused monitors</td></tr>";
                        response += "<tr><td valign='top'><a href='/Monitor/Start/{id}'>/Monitor/Start/{id}</a></td><td valign='top'>Starts monitor with specified id</td></tr>";
                        response += "<tr><td valign='top'><a href='/Monitor/Pause/{id}'>/Monitor/Pause/{id}</a></td><td valign='top'>Pauses monitor with specified id</td></tr>";
                        response += "<tr><td valign='top'><a href='/Monitor/Add/{monitorPath},{destinationPath},{scantime}'>/Monitor/Add/{monitorPath},{destinationPath},{scantime}</a></td><td valign='top'>Adds a new monitor (example: /Monitor/Add/C:\\tmp,C:\\dest,10)</td></tr>";
                        response += "<tr><td valign='top'><a href='/Get/Monitors'>/Get/Monitors/{id}</a></td><td valign='top'>Returns an xml response with the data</td></tr>";
                        response += "<tr><td valign='top'><a href='/Scan/All'>/Scan/All</a></td><td valign='top'>Start a scan on every monitor</td></tr>";
                        response += "<tr><td valign='top'><a href='/Scan/Monitor/{id}'>/Scan/Monitor/{id}</a></td><td valign='top'>Starts a scan on monitor with specified id</td></tr>";
                        response += "</table>";
                        return response + HTMLBODYENDTAG + HTMLENDTAG;

                    case "monitor":
                        switch (subCommand)
                        {
                            case "pauseall":
                                eventHandler.PauseAllMonitors();
                                response = "All monitors paused";
                                break;
                            case "startall":
                                eventHandler.StartAllPausedMonitors();
                                response = "All paused monitors has been started";
                                break;
                            case "start":
                                int intToStart = -1;
                                // A missing or non-numeric id, such as "/Monitor/Start/abc",
                                // raises no event and only reports the parse failure.
                                if (int.TryParse(id, out intToStart))
                                {
                                    eventHandler.StartMonitor(intToStart);
                                    // The reply echoes the id text as received, not the parsed
                                    // number.
                                    response = "Monitor with id: " + id + " was been started";
                                }
                                else
                                {
                                    response = "Unable to parse id, please make sure it a valid id";
                                }
                                break;
                            case "pause":
                                int intToStop = -1;
                                if(int.TryParse(id, out intToStop))
                                {
                                    // A pause is carried out through the stop event.
                                    eventHandler.StopMonitor(intToStop);
                                    response = "Monitor with id: " + id + " was been paused";
                                }
                                else
                                {
                                    response = "Unable to parse id, please make sure it a valid id";
                                }
                                break;
                            case "add":
                                try
                                {
                                    string concatStr = "";

                                    // Parameters may contain '/', which splits them into several
                                    // segments, so everything from url[3] on is rejoined with a
                                    // backslash after each piece. For example,
                                    // "/Monitor/Add/C:/tmp,C:/dest,10" gives "C:\tmp,C:\dest,10\".
                                    for (int i = 3; i < url.Length; i++)
                                    {
                                        concatStr += url[i] + "\\";
                                    }

                                    // Continuing the example, splitting on ',' gives "C:\tmp",
                                    // "C:\dest" and "10\". Fewer than three parts throws
                                    // IndexOutOfRangeException, caught below as a bad request, and
                                    // parts past the third are ignored.
                                    string[] parameters = concatStr.Split(',');

                                    string newMonitorPath = parameters[0];
                                    string newDestinationPath = parameters[1];
                                    // This removes the trailing backslash added by the rejoin,
                                    // turning "10\" into "10". The scan time stays unparsed text
                                    // for the subscriber.
                                    string newScantime = parameters[2].Replace("\\", "");

                                    // The three strings reach subscribers as one object through
                                    // AddNewMonitor; nothing here checks that the paths exist.
                                    eventHandler.CreateNewMonitor(new String[] { newMonitorPath, newDestinationPath, newScantime });

                                    response = "A new monitor has been added to the list.";
                                }
                                catch (Exception)
                                {
                                    response = "Bad request, please make sure all parameters are provided";
                                }


                                break;
                            default:
                                response = "Unknown request, please check your URL, or use /help";
                                break;
                        }
                        break;
                    case "get":
                        switch (subCommand)
                        {
                            case "monitors":
                                // The XML is returned bare, without the HTML wrapper, and is sent
                                // under the same text/html header as every other answer.
                                return MonitorsXML(eventHandler.ConfigurationFile.Monitors);
                            default:
                                response = "Unknown request, please check your URL, or use /help";
                                break;
                        }
                        break;
                    case "scan":
                        switch (subCommand)
                        {
                            case "all":
                                // Every configured monitor is told to scan before the XML for all
                                // monitors is built.
                                eventHandler.ConfigurationFile.Monitors.ForEach(monitor => monitor.ScanNow());
                                return MonitorsXML(eventHandler.ConfigurationFile.Monitors);
                            case "monitor":
                                // MonitorId is matched against the raw id segment, with no parsing
                                // or lowercasing. An id that matches nothing scans no monitor and
                                // returns an empty Monitors element.
                                var scanned = eventHandler.ConfigurationFile.Monitors.Where(monitor => monitor.MonitorId == id).ToList();
                                scanned.ForEach(monitor => monitor.ScanNow());
                                return MonitorsXML(scanned);
                            default:
                                response = "Unknown request, please check your URL, or use /help";
                                break;
                        }
                        break;
                    default:
                        response = "Unknown request, please check your URL, or use /help";
                        break;
                }
            }

            #endregion
            // Commands that end with a text message, errors included, get the minimal page built
            // from the constants.
            return HTMLSTARTTAG + HTMLHEADTAG + HTMLBODYSTARTTAG + response + HTMLBODYENDTAG + HTMLENDTAG;
                         
        }

        /// <summary>
        /// Builds Response, Data and Monitors elements, with one Monitor element per entry. Its
        /// children come in the order MonitorId, Root, UnpackFolder (the monitored path), Running,
        /// TimeInterval and ApprovedUnpackFileType. An empty list still yields the three outer
        /// elements, and no XML declaration is written.
        /// </summary>
        private string MonitorsXML(System.Collections.Generic.List<CompressedFilesMonitor> monitors)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement Response = doc.CreateElement("Response");
            XmlElement Data = doc.CreateElement("Data");
            XmlElement Monitors = doc.CreateElement("Monitors");

            foreach(CompressedFilesMonitor monitor in monitors)
            {
                XmlElement MonitorElm = doc.CreateElement("Monitor");
                XmlElement MonitorId = doc.CreateElement("MonitorId");
                XmlElement TimeInterval = doc.CreateElement("TimeInterval");
                XmlElement Root = doc.CreateElement("Root");
                XmlElement MonitorPath = doc.CreateElement("UnpackFolder");
                XmlElement IsRunningElm = doc.CreateElement("Running");
                XmlElement ApprovedUnpackFileTypeElm = doc.CreateElement("ApprovedUnpackFileType");

                // Adds one ApprovedFileType child per approved type, in list order.
                foreach (string type in monitor.StandardMonitorSettings.ApprovedTypes)
                {
                    XmlElement FileTypeElm = doc.CreateElement("ApprovedFileType");
                    FileTypeElm.InnerText = type;

                    ApprovedUnpackFileTypeElm.AppendChild(FileTypeElm);
                }
                
                MonitorId.InnerText = monitor.MonitorId.ToString();
                TimeInterval.InnerText = monitor.TimeInterval.ToString();
                Root.InnerText = monitor.Root;
                MonitorPath.InnerText = monitor.StandardMonitorSettings.MonitoredPath;
                // The running state is written as lowercase true or false.
                IsRunningElm.InnerText = monitor.IsRunning ? "true" : "false";

                MonitorElm.AppendChild(MonitorId);
                MonitorElm.AppendChild(Root);
                MonitorElm.AppendChild(MonitorPath);
                MonitorElm.AppendChild(IsRunningElm);
                MonitorElm.AppendChild(TimeInterval);
                MonitorElm.AppendChild(ApprovedUnpackFileTypeElm);

                Monitors.AppendChild(MonitorElm);
            }

            Data.AppendChild(Monitors);
            Response.AppendChild(Data);
            doc.AppendChild(Response);
            return  doc.OuterXml;
            
        }
    }
}
