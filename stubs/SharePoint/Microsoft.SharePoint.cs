// Stand-in for SharePoint's server object model (Microsoft.SharePoint): only the types and members that the
// two parts call. The farm's content lives in memory, loaded once from the XML farm file that the setting
// SHAREPOINT_FARM names; what is saved in property bags lasts as long as the process. URLs are compared
// without regard to case and handed out with the scheme, host and port of the current request.
// Sign-in is not rebuilt: the current user may do everything.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    internal static class Farm
    {
        private static readonly Lazy<SPWebApplication> webApplication = new Lazy<SPWebApplication>(Load);

        internal static SPWebApplication WebApplication { get { return webApplication.Value; } }

        internal static string Authority
        {
            get { return HttpContext.Current == null ? "" : HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority); }
        }

        private static SPWebApplication Load()
        {
            var farm = XElement.Load(Environment.GetEnvironmentVariable("SHAREPOINT_FARM"));
            var application = new SPWebApplication();
            foreach (var property in farm.Elements("Property"))
                application.Properties[(string)property.Attribute("Key")] = (string)property.Attribute("Value");
            application.Sites.AddRange(farm.Elements("Web").Select(web => new SPWeb(web, null)));
            return application;
        }

        /// <summary>The decoded server-relative path of an absolute or server-relative URL.</summary>
        internal static string PathOf(string url)
        {
            var scheme = url.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
            {
                var path = url.IndexOf('/', scheme + 3);
                url = path < 0 ? "/" : url.Substring(path);
            }
            var query = url.IndexOfAny(new[] { '?', '#' });
            return Uri.UnescapeDataString(query < 0 ? url : url.Substring(0, query));
        }

        internal static bool Contains(string root, string path)
        {
            root = root.TrimEnd('/');
            return path.Equals(root, StringComparison.OrdinalIgnoreCase) || path.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase);
        }

        internal static SPWeb Deepest(IEnumerable<SPWeb> webs, string path)
        {
            return webs.Where(web => Contains(web.ServerRelativeUrl, path)).OrderBy(web => web.ServerRelativeUrl.Length).Last();
        }
    }

    public sealed class SPContext
    {
        private SPContext(HttpRequest request)
        {
            var path = Farm.PathOf(request.RawUrl);
            var layouts = path.IndexOf("/_layouts/", StringComparison.OrdinalIgnoreCase);
            path = layouts < 0 ? path : path.Substring(0, layouts + 1);
            Site = new SPSite(path);
            Web = Farm.Deepest(Site.AllWebs, path);
            var listId = request.QueryString["List"];
            List = listId != null ? Web.Lists[new Guid(listId)] : Web.Lists.FirstOrDefault(list => Farm.Contains(list.ServerRelativeUrl, path));
        }

        public static SPContext Current
        {
            get
            {
                var http = HttpContext.Current;
                if (http == null) { return null; }
                var context = http.Items[typeof(SPContext)] as SPContext;
                if (context == null) { http.Items[typeof(SPContext)] = context = new SPContext(http.Request); }
                return context;
            }
        }

        public SPSite Site { get; private set; }
        public SPWeb Web { get; private set; }
        public SPList List { get; private set; }
    }

    public class SPSite : IDisposable
    {
        public SPSite(string requestUrl)
        {
            RootWeb = Farm.Deepest(Farm.WebApplication.Sites, Farm.PathOf(requestUrl));
        }

        public SPWeb RootWeb { get; private set; }
        public string Url { get { return RootWeb.Url; } }
        public SPWebApplication WebApplication { get { return Farm.WebApplication; } }
        public SPWebCollection AllWebs { get { return new SPWebCollection(RootWeb.SelfAndDescendants); } }

        public SPWeb OpenWeb(Guid gWebId)
        {
            return AllWebs.First(web => web.ID == gWebId);
        }

        /// <summary>
        /// Does nothing here; SharePoint's SPSite.Dispose releases the unmanaged resources the site
        /// holds.
        /// </summary>
        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        internal SPWeb(XElement element, SPWeb parent)
        {
            // A new ID on every load, so web IDs hold only within one process; SharePoint keeps
            // each web's ID fixed in its content database.
            ID = Guid.NewGuid();
            ParentWeb = parent;
            Title = (string)element.Attribute("Title");
            var url = (string)element.Attribute("Url");
            ServerRelativeUrl = parent == null ? url : parent.ServerRelativeUrl.TrimEnd('/') + "/" + url;
            Lists = new SPListCollection();
            Lists.AddRange(element.Elements("Library").Select(list => new SPDocumentLibrary(list, this)));
            Lists.AddRange(element.Elements("List").Select(list => new SPList(list, this)));
            Webs = new SPWebCollection(element.Elements("Web").Select(web => new SPWeb(web, this)).ToList());
        }

        public Guid ID { get; private set; }
        public string Title { get; private set; }
        public string ServerRelativeUrl { get; private set; }
        /// <summary>
        /// With no current request Farm.Authority is empty and this URL is server-relative, whereas
        /// SharePoint's SPWeb.Url is always absolute.
        /// </summary>
        public string Url { get { return Farm.Authority + ServerRelativeUrl.TrimEnd('/'); } }
        public SPWeb ParentWeb { get; private set; }
        public SPSite Site { get { return new SPSite(ServerRelativeUrl); } }
        public bool IsRootWeb { get { return ParentWeb == null; } }
        public SPWebCollection Webs { get; private set; }
        public SPListCollection Lists { get; private set; }

        internal IEnumerable<SPWeb> SelfAndDescendants
        {
            get { return new[] { this }.Concat(Webs.SelectMany(web => web.SelfAndDescendants)); }
        }

        public SPList GetList(string strUrl)
        {
            var path = Farm.PathOf(strUrl);
            return Lists.First(list => Farm.Contains(list.ServerRelativeUrl, path));
        }

        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            return true;
        }

        public void Dispose() { }
    }

    public class SPWebCollection : List<SPWeb>
    {
        internal SPWebCollection(IEnumerable<SPWeb> webs) : base(webs) { }

        public List<SPWebInfo> WebsInfo
        {
            get { return this.Select(web => new SPWebInfo { Id = web.ID, ServerRelativeUrl = web.ServerRelativeUrl }).ToList(); }
        }
    }

    public class SPWebInfo
    {
        public Guid Id { get; internal set; }
        public string ServerRelativeUrl { get; internal set; }
    }

    public class SPListCollection : List<SPList>
    {
        public bool ListsForCurrentUser { get; set; }

        public SPList this[Guid uniqueID]
        {
            get { return GetList(uniqueID, false); }
        }

        public SPList GetList(Guid uniqueID, bool fetchMetadata)
        {
            return this.First(list => list.ID == uniqueID);
        }
    }

    public class SPList
    {
        internal SPList(XElement element, SPWeb web)
        {
            ID = Guid.NewGuid();
            ParentWeb = web;
            Title = (string)element.Attribute("Title");
            Hidden = (bool?)element.Attribute("Hidden") ?? false;
            RootFolder = new SPFolder(element, this, (string)element.Attribute("Url") ?? Title, null);
        }

        public Guid ID { get; private set; }
        public string Title { get; private set; }
        public bool Hidden { get; private set; }
        public SPWeb ParentWeb { get; private set; }
        public SPFolder RootFolder { get; private set; }

        internal string ServerRelativeUrl
        {
            get { return ParentWeb.ServerRelativeUrl.TrimEnd('/') + "/" + RootFolder.Url; }
        }
    }

    public class SPDocumentLibrary : SPList
    {
        internal SPDocumentLibrary(XElement element, SPWeb web) : base(element, web) { }
    }

    public class SPFolder
    {
        internal SPFolder(XElement element, SPList list, string url, SPListItem item)
        {
            DocumentLibrary = list as SPDocumentLibrary;
            Url = url;
            Name = url.Substring(url.LastIndexOf('/') + 1);
            Item = item;
            Properties = new Hashtable();
            SubFolders = element.Elements("Folder")
                .Select(folder => new SPFolder(folder, list, url + "/" + (string)folder.Attribute("Name"), new SPListItem(folder, list, null)))
                .ToList();
            Files = element.Elements("File").Select(file => new SPFile(file, list, url)).ToList();
        }

        public string Name { get; private set; }
        public string Url { get; private set; }
        public SPListItem Item { get; private set; }
        public SPDocumentLibrary DocumentLibrary { get; private set; }
        public List<SPFolder> SubFolders { get; private set; }
        public List<SPFile> Files { get; private set; }
        public Hashtable Properties { get; private set; }

        /// <summary>
        /// Does nothing: changes to Properties count at once, whereas SharePoint stores a folder's
        /// changes only when Update is called.
        /// </summary>
        public void Update() { }
    }

    public class SPFile
    {
        internal SPFile(XElement element, SPList list, string folderUrl)
        {
            Name = (string)element.Attribute("Name");
            Url = folderUrl + "/" + Name;
            Item = new SPListItem(element, list, this);
        }

        public string Name { get; private set; }
        public string Url { get; private set; }
        public SPListItem Item { get; private set; }
        /// <summary>
        /// Built from the extension alone, so any extension yields a name; SharePoint maps the
        /// extension through its document icon table and gives a generic icon for unknown ones.
        /// </summary>
        public string IconUrl { get { return "ic" + Path.GetExtension(Name).TrimStart('.').ToLowerInvariant() + ".gif"; } }

        public bool CanOpenFile(bool checkCanGetFileSource)
        {
            return true;
        }
    }

    public abstract class SPItem
    {
        public abstract object this[string fieldName] { get; }
    }

    public class SPListItem : SPItem
    {
        private readonly Dictionary<string, object> _fields;

        internal SPListItem(XElement element, SPList list, SPFile file)
        {
            _fields = element.Attributes().ToDictionary(field => field.Name.LocalName, field => (object)field.Value);
            ParentList = list;
            File = file;
        }

        public override object this[string fieldName] { get { return _fields[fieldName]; } }
        public string Name { get { return (string)this["Name"]; } }
        public string Title { get { object title; _fields.TryGetValue("Title", out title); return title as string; } }
        public SPList ParentList { get; private set; }
        public SPFile File { get; private set; }
    }

    [Flags]
    public enum SPBasePermissions
    {
        EmptyMask = 0,
        ViewPages = 1
    }

    public static class SPSecurity
    {
        /// <summary>
        /// Setting it changes nothing in this stub; in SharePoint it decides whether an
        /// access-denied error redirects to the access-denied page.
        /// </summary>
        public static bool CatchAccessDeniedException { get; set; }
    }
}

namespace Microsoft.SharePoint.Administration
{
    public class SPWebApplication
    {
        internal readonly List<SPWeb> Sites = new List<SPWeb>();
        private readonly Hashtable _properties = new Hashtable();

        public Hashtable Properties { get { return _properties; } }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public enum SPRedirectFlags
    {
        Default
    }

    public static class SPUtility
    {
        public static void Redirect(string url, SPRedirectFlags flags, HttpContext context)
        {
            // flags is ignored here; SharePoint's Redirect reads it to decide how the URL is
            // checked and passed on.
            context.Response.Redirect(url);
        }
    }
}
