// Stand-in for SharePoint's request module: as SharePoint does, it serves /_layouts/ below every web and the
// view page of every library (<library>/Forms/AllItems.aspx) from one file each, and the page sees the URL
// that was asked for.
using System;
using System.Web;

namespace Microsoft.SharePoint.ApplicationRuntime
{
    public sealed class SPRequestModule : IHttpModule
    {
        private const string RequestedPath = "SPRequestModule.RequestedPath";
        private const string ViewPage = "/Forms/AllItems.aspx";

        public void Init(HttpApplication application)
        {
            application.BeginRequest += (sender, e) =>
            {
                var path = application.Request.Path;
                var layouts = path.IndexOf("/_layouts/", StringComparison.OrdinalIgnoreCase);
                // Of a library's Forms pages only AllItems.aspx is mapped here; other form pages
                // pass through as requested, unlike SharePoint.
                var file = layouts > 0 ? path.Substring(layouts) : path.EndsWith(ViewPage, StringComparison.OrdinalIgnoreCase) ? ViewPage : path;
                if (file == path) { return; }
                application.Context.Items[RequestedPath] = path;
                application.Context.RewritePath(file, null, application.Request.QueryString.ToString(), false);
            };
            application.PostMapRequestHandler += (sender, e) =>
            {
                var path = application.Context.Items[RequestedPath] as string;
                if (path != null) { application.Context.RewritePath(path, null, application.Request.QueryString.ToString(), false); }
            };
        }

        public void Dispose() { }
    }
}
