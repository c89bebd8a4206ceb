using System;
using System.IO;
using System.Linq;
using System.Web;
using Microsoft.SharePoint;
using Xunit;

// The farm and the current request are shared by the whole process
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The sample farm that stubs/SharePoint/start serves, opened in this process.</summary>
    internal static class Sample
    {
        /// <summary>
        /// Four levels up from the test output folder is the folder that holds stubs and tests.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));

        static Sample()
        {
            // The farm file is read only once per process, on first use, so the setting has to be
            // in place before any test touches the farm.
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM", Path.Combine(Root, "stubs/SharePoint/farm.xml"));
        }

        /// <summary>Makes url the current request, as the web front does for each page.</summary>
        public static void Request(string url)
        {
            var parts = url.Split('?');
            HttpContext.Current = new HttpContext(new HttpRequest("", parts[0], parts.Length > 1 ? parts[1] : ""), new HttpResponse(TextWriter.Null));
        }

        public static SPList List(string webUrl, string title)
        {
            Request(webUrl);
            // Single throws when the web has no list with that title or has two of them.
            var found = SPContext.Current.Web.Lists.Single(list => list.Title == title);
            // Mono reads its configuration through the current request, which this one has not
            HttpContext.Current = null;
            return found;
        }
    }
}
