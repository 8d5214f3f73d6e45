using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace DALLAVIO.Tests
{
    public class VersionAndLogTests
    {
        /// <summary>
        /// Port 0 lets the OS pick an unused port, which is released at once for the listener
        /// below.
        /// </summary>
        static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void NewestVersionIsTheFirstLineHoldingTheKey()
        {
            string url = "http://127.0.0.1:" + FreePort() + "/";
            HttpListener server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            Task serving = Task.Run(() =>
            {
                byte[] page = Encoding.UTF8.GetBytes(
                    "<html>\n<p>tools</p>\n<li><a href=\"x\">copy_bin_v1.3&nbsp;</a></li>\n<p>copy_bin_v1.2</p>\n</html>\n");
                // Serves exactly two requests, one for each lookup below.
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext context = server.GetContext();
                    context.Response.OutputStream.Write(page, 0, page.Length);
                    context.Response.Close();
                }
            });
            try
            {
                // The first matching line wins over the later v1.2, and the trailing &nbsp; and
                // tags are cut off.
                Assert.Equal("copy_bin_v1.3", Version_update_check.get_newest_version("copy_bin_v", url));
                Assert.Null(Version_update_check.get_newest_version("release_v", url));
            }
            finally
            {
                // The wait is bounded because a failed assertion leaves the server blocked in
                // GetContext.
                serving.Wait(5000);
                server.Stop();
            }
            // Nothing listens on a fresh port, so a failed fetch gives null rather than throwing.
            Assert.Null(Version_update_check.get_newest_version("copy_bin_v", "http://127.0.0.1:" + FreePort() + "/"));
        }

        [Fact]
        public void NamedLogAppendsUntilClosedAndCrashLogIsWritten()
        {
            Bench.NewDir();
            Log log = new Log("bench.txt");
            log.Write("first");
            log.Close();
            // Writes after Close are dropped, and reopening appends to the same file.
            log.Write("dropped");
            log = new Log("bench.txt");
            log.Write("second");
            log.Close();
            string[] lines = File.ReadAllLines(Path.Combine("data", "bench.txt"));
            Assert.Equal(2, lines.Length);
            Assert.Matches(@"^\d\d:\d\d:\d\d:\d\d\d\tfirst$", lines[0]);
            Assert.EndsWith("\tsecond", lines[1]);

            new Log(new InvalidOperationException("bus lost"));
            string crash = File.ReadAllText(Path.Combine("data", "app_log"));
            Assert.Contains("System.InvalidOperationException: bus lost", crash);
        }
    }
}
