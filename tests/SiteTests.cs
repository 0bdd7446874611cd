/*
 * Starts the example web site as a separate process and tests it over HTTP. Site is a class
 * fixture: its constructor picks a free port, runs start.sh and waits until Default.aspx answers,
 * and Dispose stops the server and deletes the sample sales database. xUnit makes a new SiteTests
 * instance for each test, each with its own cookie container, so the layout cookie never carries
 * from one test to the next.
 */
using System;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MqDashBoard.Tests
{
    /// <summary>
    /// Runs the README's start command on a free loopback port for the tests of the example site.
    /// </summary>
    public class Site : IDisposable
    {
        /// <summary>
        /// Resolves the web folder from the test assembly's output folder, four levels up.
        /// </summary>
        public static readonly string Web = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../web"));
        private readonly Process _server;
        public readonly Uri Root;

        public Site()
        {
            // Binding port 0 makes the system choose a free port. The listener is stopped at once
            // so the server can bind the same port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Root = new Uri("http://127.0.0.1:" + port + "/");
            // start.sh sits in the web folder's parent and takes the port as its argument.
            _server = Process.Start(new ProcessStartInfo("bash", "../start.sh " + port) { WorkingDirectory = Web, UseShellExecute = false });
            // Polls Default.aspx every 500 ms until it answers.
            for (DateTime end = DateTime.Now.AddMinutes(2); ; Thread.Sleep(500))
            {
                // The exception filter lets the WebException escape once two minutes have passed
                // or the server has exited, so a server that never starts fails the class instead
                // of looping.
                try
                {
                    new WebClient().DownloadString(new Uri(Root, "Default.aspx"));
                    return;
                }
                catch (WebException) when (DateTime.Now < end && !_server.HasExited)
                {
                }
            }
        }

        public void Dispose()
        {
            // Waiting for kill and then for the server's exit ensures the process is gone before
            // its database file is deleted.
            Process.Start("kill", _server.Id.ToString()).WaitForExit();
            _server.WaitForExit();
            // The SQL tests changed the sample rows: the next start makes them again.
            File.Delete(Path.Combine(Web, "App_Data/sales.db"));
        }
    }

    public class SiteTests : IClassFixture<Site>
    {
        private readonly Site _site;
        private readonly CookieContainer _cookies = new CookieContainer();
        private readonly HttpClient _client;

        public SiteTests(Site site)
        {
            _site = site;
            _client = new HttpClient(new HttpClientHandler { CookieContainer = _cookies });
        }

        private Task<string> Get(string path)
        {
            return _client.GetStringAsync(new Uri(_site.Root, path));
        }

        private static string Column(string page, int column)
        {
            // Gives the page text from column N's id up to column N+1's id, or to the end of the
            // page for the last column.
            int start = page.IndexOf("id=\"column" + column + "\"");
            int end = page.IndexOf("id=\"column" + (column + 1) + "\"");
            return page.Substring(start, (end < 0 ? page.Length : end) - start);
        }

        [Fact]
        public async Task XmlPreferencesAddAndRemoveWidgetsThroughTheLayoutCookie()
        {
            // The first request carries no cookie, so no widget is installed.
            Assert.DoesNotContain("class=\"widget\"", await Get("Default.aspx"));

            string page = await Get("Default.aspx?add=1,2,3");
            // Adding 1,2,3 stores the layout in a cookie whose first column begins with widget 1.
            Assert.StartsWith("column1=1&", _cookies.GetCookies(_site.Root)["MqDashBoardXMLSettingsString"].Value);
            Assert.Contains("<h3>Welcome</h3>", Column(page, 1));
            Assert.Contains("<h3>Sales by region</h3>", page);
            Assert.Contains("<h3>Order count</h3>", page);

            page = await Get("Default.aspx?remove=2");
            Assert.Contains("<h3>Welcome</h3>", Column(page, 1));
            // After removing widget 2, its title no longer appears anywhere from column 1 onward.
            Assert.DoesNotContain("Sales by region", page.Substring(page.IndexOf("id=\"column1\"")));
            Assert.Contains("<h3>Order count</h3>", page);
        }

        [Fact]
        public async Task SqlDataRunsTheCustomQueriesAndRefusesPercentages()
        {
            // Replaces the Orders rows directly in the site's SQLite file with three known rows.
            using (OdbcConnection connection = new OdbcConnection("Driver=SQLite3;Database=" + Path.Combine(Site.Web, "App_Data/sales.db")))
            {
                connection.Open();
                new OdbcCommand("DELETE FROM Orders", connection).ExecuteNonQuery();
                new OdbcCommand("INSERT INTO Orders VALUES ('North', 4), ('South', 1), ('North', 6)", connection).ExecuteNonQuery();
            }

            // North is 4 + 6 = 10 and South is 1. Newlines and spaces are stripped so the server's
            // formatting doesn't matter.
            Assert.Equal("<Data><Item><Value>10</Value><Field>North</Field></Item><Item><Value>1</Value><Field>South</Field></Item></Data>",
                (await Get("Data.ashx?provider=SQL&method=GetData&ProjectName=Sales&QueryID=1")).Replace("\n", "").Replace(" ", ""));
            Assert.Equal("<Data><Item><Value>3</Value></Item></Data>",
                (await Get("Data.ashx?provider=SQL&method=GetCount&ProjectName=Sales&QueryID=2")).Replace("\n", "").Replace(" ", ""));

            // The SQL provider has no percentage, so the handler answers 500 with the exception's
            // name in the body.
            HttpResponseMessage refused = await _client.GetAsync(new Uri(_site.Root,
                "Data.ashx?provider=SQL&method=GetPercentage&TotalProjectName=Sales&TotalQueryID=2&SubsetProjectName=Sales&SubsetQueryID=2"));
            Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
            Assert.Contains("NotSupportedException", await refused.Content.ReadAsStringAsync());
        }
    }
}
