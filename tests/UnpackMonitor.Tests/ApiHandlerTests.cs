/*
 * Checks the API client against a local HTTPS-capable proxy server: Answer picks a canned XML body
 * from the query string of each request, and the test compares the parsed plugins, help topics and
 * passwords with it. A second block points the proxy at a dead port and expects empty results
 * instead of exceptions.
 */
using System.Linq;
using System.Text;
using APIHandler;
using Xunit;

namespace UnpackMonitor.Tests
{
    public class ApiHandlerTests
    {
        /// <summary>
        /// Matches by substring, so only the query part of the target matters; null makes
        /// LocalHttpServer answer 404. The password case requires the space in the file name to
        /// arrive encoded as %20.
        /// </summary>
        private static byte[] Answer(string target)
        {
            if (target.Contains("method=stats.getplugins"))
                return Encoding.UTF8.GetBytes("<response><data><Plugins><Plugin><Name>Zip</Name><DeveloperName>Dev</DeveloperName><Extension>.zip</Extension>" +
                                              "<Version>2.0</Version><PluginUrl>http://plugins/zip.dll</PluginUrl></Plugin></Plugins></data></response>");
            if (target.Contains("method=stats.gethelptopics"))
                return Encoding.UTF8.GetBytes("<response><HelpTopics><Topic><Title>Start</Title><Text>Add a folder</Text></Topic></HelpTopics></response>");
            if (target.Contains("method=stats.getpassword&filename=my%20file.rar"))
                return Encoding.UTF8.GetBytes("<response><Passwords>secret</Passwords><Passwords>other</Passwords></response>");
            return null;
        }

        [Fact]
        public void ApiAnswersAreReadOverTlsAndAnUnreachableServerGivesEmptyResults()
        {
            using (var server = new LocalHttpServer(Answer))
            using (new ApiProxy(server.Url))
            {
                var plugin = ApiHandler.GetPlugins().Single();
                Assert.Equal("Zip", plugin.PluginName);
                Assert.Equal(".zip", plugin.Extension);
                Assert.Equal("2.0", plugin.Version);
                Assert.Equal("http://plugins/zip.dll", plugin.PluginUrl);
                // The plugin XML has no Description element, so the property is expected to stay
                // null.
                Assert.Null(plugin.Description);
                Assert.Equal("Add a folder", ApiHandler.GetHelpTopics()["Start"]);
                Assert.Equal(new[] { "secret", "other" }, ApiHandler.GetPasswords("my file.rar"));

                ApiHandler.SavePassword("found", "my file.rar");
                Assert.Contains(server.Requests, request => request.Contains("method=stats.savepassword&password=found&filename=my%20file.rar"));
                Assert.All(server.Requests, request => Assert.StartsWith("https://", request));
            }

            // FreePort releases its port before returning it, so nothing listens there and every
            // call fails to connect.
            using (new ApiProxy("http://127.0.0.1:" + TestSupport.FreePort()))
            {
                Assert.Empty(ApiHandler.GetPlugins());
                Assert.Empty(ApiHandler.GetHelpTopics());
                Assert.Empty(ApiHandler.GetPasswords("my file.rar"));
            }
        }
    }
}
