/*
 * Checks WebPageFetcher against a one-shot HttpListener on the loopback address: a long UTF-8 page
 * must arrive whole, and a 404 must come back through Completed as a WebException with no fetcher.
 * The Fetch helper blocks the test until Completed is raised or 30 seconds pass.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Alpha.Net;
using Xunit;

namespace Alpha.Tests
{
    public class WebPageFetcherTests
    {
        [Fact]
        public void FetchesALongMultiBytePageWhole()
        {
            // 18 bytes a run, so reads of 1024 bytes end inside a character.
            string page = string.Concat(Enumerable.Repeat("网页 fetch ü—", 400));
            WebPageFetcherArgs args = Fetch(200, page);
            // A null DetailInfo means success; an exact match of the text shows that no character
            // was broken where one read ended and the next began.
            Assert.Null(args.DetailInfo);
            Assert.Equal(page, args.Fetcher.PageText);
        }

        [Fact]
        public void ReportsAnHttpErrorThroughTheEvent()
        {
            WebPageFetcherArgs args = Fetch(404, "missing");
            Assert.Null(args.Fetcher);
            WebException error = Assert.IsType<WebException>(args.DetailInfo);
            // The WebException carries the server's response, so its status code can be checked as
            // NotFound.
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
        }

        /// <summary>
        /// Serves one response with the given status and body on 127.0.0.1 and fetches it.
        /// </summary>
        static WebPageFetcherArgs Fetch(int status, string body)
        {
            // Binding to port 0 lets the system pick a free port, and the probe is then stopped so
            // that HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();

            using (HttpListener listener = new HttpListener())
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // The listener answers exactly one request and then stops accepting.
                listener.BeginGetContext(result =>
                {
                    HttpListenerContext context = listener.EndGetContext(result);
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }, null);

                WebPageFetcherArgs args = null;
                WebPageFetcher fetcher = new WebPageFetcher(url);
                // Completed is raised on a pool thread, so the handler hands the result back
                // through args and signals the event.
                fetcher.Completed += (sender, e) => { args = e; done.Set(); };
                fetcher.Fetch();
                // The wait is bounded so that a Completed that is never raised fails the test
                // instead of hanging it.
                Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)), "Completed was not raised");
                return args;
            }
        }
    }
}
