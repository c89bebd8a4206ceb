/*
 * Runs the stub web server on a free local port and plays a small browser against it. The
 * constructor starts the start script with bash and waits until a library view answers; Dispose
 * stops it. Open fetches a page, Submit posts a page's form back through Open, and OpenSettings
 * follows links from a library view by their text, each hop sending the page before as Referer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace Tests
{
    /// <summary>stubs/SharePoint/start on the sample farm and a spare port, and a browser's part: links, Referer and post backs.</summary>
    public sealed class WebFront : IDisposable
    {
        private readonly Process _process;

        public WebFront()
        {
            // Port 0 lets the system pick a free port, which is given up at once so the server can
            // bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;
            var start = new ProcessStartInfo("bash", Path.Combine(Sample.Root, "stubs/SharePoint/start")) { UseShellExecute = false };
            start.EnvironmentVariables["PORT"] = port.ToString();
            _process = Process.Start(start);
            // Polls every 500 ms; after 120 failed tries the filter no longer matches and the
            // WebException leaves the constructor, about a minute after start.
            for (var tries = 0; ; tries++)
            {
                try { Open("/Shared%20Documents/Forms/AllItems.aspx"); break; }
                catch (WebException) when (tries < 120) { Thread.Sleep(500); }
            }
        }

        public string Url { get; private set; }

        public class Page
        {
            public string Url;
            public string Html;
            public string Location;

            public string Link(string text)
            {
                // Only an anchor with no other attributes whose whole text equals text matches;
                // the href is HTML-decoded and resolved against the page URL, and with no match
                // the empty href resolves to the page itself.
                var href = Regex.Match(Html, "<a href=\"([^\"]*)\">" + Regex.Escape(text) + "</a>").Groups[1].Value;
                return new Uri(new Uri(Url), HttpUtility.HtmlDecode(href)).AbsoluteUri;
            }

            /// <summary>The texts of the TreeView's nodes, in order.</summary>
            public IEnumerable<string> Nodes
            {
                // Tree node texts are taken from elements whose id ends in "_txt", up to the next
                // tag.
                get { return Regex.Matches(Html, "_txt\"[^>]*>([^<]*)<").Cast<Match>().Select(m => HttpUtility.HtmlDecode(m.Groups[1].Value)); }
            }
        }

        public Page Open(string url, string referer = null, string form = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url.StartsWith("http") ? url : Url + url);
            // Redirects are not followed so a test can read the Location header of the response
            // itself.
            request.AllowAutoRedirect = false;
            request.Referer = referer;
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (var body = new StreamWriter(request.GetRequestStream())) { body.Write(form); }
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return new Page { Url = request.RequestUri.AbsoluteUri, Html = reader.ReadToEnd(), Location = response.Headers["Location"] };
            }
        }

        /// <summary>Posts the page's form back with its hidden fields and the given name=value pairs.</summary>
        public Page Submit(Page page, params string[] fields)
        {
            // Hidden fields also named in fields are dropped so the given value wins; the rest are
            // HTML-decoded from the markup and URL-encoded for the body.
            var hidden = Regex.Matches(page.Html, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\"").Cast<Match>()
                .Where(m => !fields.Any(field => field.StartsWith(m.Groups[1].Value + "=")))
                .Select(m => m.Groups[1].Value + "=" + HttpUtility.UrlEncode(HttpUtility.HtmlDecode(m.Groups[2].Value)));
            var action = HttpUtility.HtmlDecode(Regex.Match(page.Html, "<form method=\"post\" action=\"([^\"]*)\"").Groups[1].Value);
            // The page's own URL is sent as Referer of the post.
            return Open(new Uri(new Uri(page.Url), action).AbsoluteUri, page.Url, string.Join("&", hidden.Concat(fields.Select(EncodeField))));
        }

        private static string EncodeField(string field)
        {
            var equals = field.IndexOf('=');
            // Only the value is URL-encoded; each field needs an "=", since Substring throws for a
            // field without one.
            return field.Substring(0, equals) + "=" + HttpUtility.UrlEncode(field.Substring(equals + 1));
        }

        /// <summary>Goes from the library's view to its Library Settings page and on to a part's settings page.</summary>
        public Page OpenSettings(string view, string link)
        {
            var library = Open(view);
            var librarySettings = Open(library.Link("Library Settings"), library.Url);
            return Open(librarySettings.Link(link), librarySettings.Url);
        }

        public void Dispose()
        {
            // kill sends the default TERM signal to the bash process, which is then awaited.
            Process.Start("kill", _process.Id.ToString()).WaitForExit();
            _process.WaitForExit();
        }
    }
}
