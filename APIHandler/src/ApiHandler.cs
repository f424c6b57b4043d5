/*
 * Sends query-string requests to one fixed XML web API and turns the replies into strings, lists,
 * dictionaries and plugin records. Every call builds a URL from the Domain prefix, a method name
 * and parameters escaped by Encode, then hands it to SendRequest, which uses the one shared static
 * WebClient. The save and register methods ignore the reply, while the getters parse it with
 * XmlDocument or XDocument. SendRequest turns any failure into an empty string, so each getter
 * then returns an empty collection.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace APIHandler
{
    public class ApiHandler
    {
        /// <summary>
        /// The prefix ends in "&amp;", so each method appends "method=..." directly and adds
        /// further parameters as "&amp;name=value".
        /// </summary>
        private const string Domain = "https://unpackmonitor.example/UnpackMonitor/api/v2/index.php?output=xml&";
      

        /// <summary>
        /// Every request goes through this one instance, and because it is public, settings that
        /// callers change on it apply to all calls.
        /// </summary>
        public static WebClient Client = new WebClient();

        public static void SavePassword(string password, string filename)
        {
            // The reply is discarded, and SendRequest swallows any failure, so the caller never
            // learns whether the save arrived.
            string request = Domain + "method=stats.savepassword" + "&password=" + Encode(password) + "&filename=" + Encode(filename);
            SendRequest(request);
        }

        public static List<string> GetPasswords(string filename)
        {
            string request = Domain + "method=stats.getpassword" + "&filename=" + Encode(filename);
            var res = SendRequest(request);
            List<string> result = new List<string>();
            if (!string.IsNullOrEmpty(res))
            {
                var doc = new XmlDocument();
                // With no resolver, the document does not fetch external DTDs or entities that the
                // reply refers to.
                doc.XmlResolver = null;

                // A non-empty reply that is not well-formed XML makes LoadXml throw, and this
                // method does not catch it.
                doc.LoadXml(res);
                // This matches every element named Passwords at any depth, and InnerText joins the
                // text of all its descendants, so each match adds one string.
                var nodes = doc.GetElementsByTagName("Passwords");
                for (int i = 0; i < nodes.Count; i++)
                {
                    var node = nodes.Item(i);
                    if (node != null)
                    {
                        result.Add(node.InnerText);
                    }
                }
            }

            return result;
        }

        public static void SaveError(string message, string id)
        {
            string request = Domain + "method=stats.saveerror" + "&message=" + Encode(message) + "&id=" + Encode(id);
            SendRequest(request);
        }

        public static void RegisterUser(string timestamp, string status, string version)
        {
            string request = Domain + "method=stats.userregistration" + "&timestamp=" + Encode(timestamp) + "&status=" + Encode(status) + "&version=" + Encode(version);
            SendRequest(request);
        }

        public static Dictionary<string,string> GetHelpTopics()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            string request = Domain + "method=stats.gethelptopics";
            var res = SendRequest(request);
            if (!string.IsNullOrEmpty(res))
            {
                var doc = new XmlDocument();
                doc.XmlResolver = null;

                doc.LoadXml(res);
                var nodes = doc.GetElementsByTagName("HelpTopics");
                // Only the first HelpTopics element is read. Each child with exactly two child
                // nodes becomes an entry, keyed by the first node's text with the second node's
                // text as its value; for example, texts "Install" and "Run setup" give "Install" →
                // "Run setup".
                if (nodes.Count > 0)
                {
                    var n = nodes.Item(0);
                    for (int i = 0; i < n.ChildNodes.Count; i++)
                    {
                        var node = n.ChildNodes[i];
                        if (node.ChildNodes.Count==2)
                        {
                            // Dictionary.Add throws ArgumentException when two topics share the
                            // same key text.
                            result.Add(node.ChildNodes[0].InnerText, node.ChildNodes[1].InnerText);
                        }
                    }                   
                }
            }
            return result;
        }

        public static Dictionary<string, string> GetChangelogTopics()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            string request = Domain + "method=stats.getchangelogtopics";
            var res = SendRequest(request);
            if (!string.IsNullOrEmpty(res))
            {
                var doc = new XmlDocument();
                doc.XmlResolver = null;

                doc.LoadXml(res);
                // This uses the same two-child layout as GetHelpTopics, read from the first
                // Changelogs element.
                var nodes = doc.GetElementsByTagName("Changelogs");
                if (nodes.Count > 0)
                {
                    var n = nodes.Item(0);
                    for (int i = 0; i < n.ChildNodes.Count; i++)
                    {
                        var node = n.ChildNodes[i];
                        if (node.ChildNodes.Count == 2)
                        {
                            result.Add(node.ChildNodes[0].InnerText, node.ChildNodes[1].InnerText);
                        }
                    }
                }
            }
            return result;
        }

        private static string Encode(string value)
        {
            // Null becomes an empty value; otherwise reserved characters are percent-encoded, so
            // "a b&c" becomes "a%20b%26c" and cannot split the query.
            return value == null ? string.Empty : Uri.EscapeDataString(value);
        }

        private static string SendRequest(string request)
        {
            string response = "";
            try
            {
                // Any exception, such as a network or HTTP error, leaves the response as the empty
                // string, which callers treat as no data.
                response = Client.DownloadString(request);
            }
            catch (Exception)
            {
            }
            
            return response;
        }

        /// <summary>
        /// As an iterator, this sends the request only when enumeration starts, and each new
        /// enumeration sends it again.
        /// </summary>
        public static IEnumerable<DecompressorDto> GetPlugins()
        {
            const string requestString = Domain + "method=stats.getplugins";
            var response = SendRequest(requestString);

            if (!string.IsNullOrEmpty(response))
            {
                var doc = XDocument.Parse(response);
                if(doc.Root!=null)
                    if (doc.Root.HasElements)
                    {
                        // The expected path is root, then data, then Plugins; if any level is
                        // missing, the sequence is empty.
                        var data = doc.Root.Element("data");
                        if (data != null)
                        {
                            var pluginsElement = data.Element("Plugins");
                            if (pluginsElement != null)
                            {
                                if (pluginsElement.HasElements)
                                {
                                    foreach (var plugin in pluginsElement.Elements())
                                    {
                                        // This parsing does not set IsInstalled or CanBeUpgraded,
                                        // so they stay false.
                                        var decompressor = new DecompressorDto();
                                        decompressor.Description = TryGetValue(plugin, "Description");
                                        decompressor.DeveloperName = TryGetValue(plugin, "DeveloperName");
                                        decompressor.DeveloperUrl = TryGetValue(plugin, "DeveloperUrl");
                                        decompressor.Extension = TryGetValue(plugin, "Extension");
                                        decompressor.PluginName = TryGetValue(plugin, "Name");
                                        decompressor.PluginUrl = TryGetValue(plugin, "PluginUrl");
                                        decompressor.Version = TryGetValue(plugin, "Version");

                                        yield return decompressor;
                                    }
                                }
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// This returns null both for a missing child element and for one with empty text, so
        /// callers handle a single "no value" case.
        /// </summary>
        private static string TryGetValue(XElement element, string subElementName)
        {
            var subElement = element.Element(subElementName);
            if (subElement == null || string.IsNullOrEmpty(subElement.Value))
            {
                return null;
            }
            return subElement.Value;
        }


    }
}
