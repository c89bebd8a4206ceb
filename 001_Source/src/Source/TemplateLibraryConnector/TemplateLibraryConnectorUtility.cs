/*
 * Helpers shared by both pages. The URL helpers cut off the query, URL-decode the rest and strip
 * known page suffixes to get a site URL or to locate a document library. The lookup helpers reopen
 * the configured template libraries on the hub site from the two stored parallel id lists, and
 * fill a tree with the hub root web's visible document libraries. The SharePoint objects returned
 * by GetDocumentLibrary, GetTemplateDocumentLibrary and OpenWebById keep their SPSite open, and
 * the caller must dispose it.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;

namespace TemplateLibraryConnector
{
    public class TemplateLibraryConnectorUtility
    {
        internal static string GetSiteUrlFromLibrary(string fullUrl, string library)
        {
            var index = fullUrl.IndexOf("?");
            fullUrl = index >= 0 ? fullUrl.Substring(0, index) : fullUrl;
            var decodedUrl = HttpUtility.UrlDecode(fullUrl);

            if (decodedUrl == null) { return null; }
            // example decodedUrl: http://serverName:portNumber/00/WebPublishingTest/DraftsOrigin  / Forms/AllItems.aspx
            //                     library =                            WebPublishingTest/DraftsOrigin
            //          resulting siteUrl = http://serverName:portNumber/00/

            var siteUrl = decodedUrl.Replace("/Forms/AllItems.aspx", "");
            // The library title is removed wherever it occurs in the remaining URL, not only at
            // its end.
            siteUrl = siteUrl.Replace(library, "");

            if (!siteUrl.EndsWith("/")) { siteUrl += '/'; }
            return siteUrl;
        }

        internal static string GetSiteUrlFromListEdit(string fullUrl)
        {
            var index = fullUrl.IndexOf("?");
            fullUrl = index >= 0 ? fullUrl.Substring(0, index) : fullUrl;
            var decodedUrl = HttpUtility.UrlDecode(fullUrl);

            if (decodedUrl == null) { return null; }
            // example decodedUrl: http://serverName:portNumber/00/WebPublishingTest/DraftsOrigin  / Forms/listedit.aspx
            //          resulting siteUrl = http://serverName:portNumber/00/

            var siteUrl = decodedUrl.Replace("_layouts/listedit.aspx", "");
            if (!siteUrl.EndsWith("/")) { siteUrl += '/'; }
            return siteUrl;
        }

        /// <summary>
        /// E.g. ".../sites/a/sub/Docs/Forms/AllItems.aspx" on a site collection at ".../sites/a"
        /// gives relativeUrl ".../sites/a/sub/Docs", libName "Docs" and webRelativeUrl "sub/Docs".
        /// Docs sits at position 4, so the web is found by FindWebGuidForSubWeb searching for
        /// "sub". The result is null if the web cannot be found or the list is not a document
        /// library.
        /// </summary>
        internal static SPDocumentLibrary GetDocumentLibrary(string fullUrl)
        {
            var index = fullUrl.IndexOf("?");
            fullUrl = index >= 0 ? fullUrl.Substring(0, index) : fullUrl;
            var decodedUrl = HttpUtility.UrlDecode(fullUrl);

            if (decodedUrl == null) { return null; }
            var relativeUrl = decodedUrl.Replace("/Forms/AllItems.aspx", "");
            string webRelativeUrl;
            SPSite mySite;
            SPDocumentLibrary library = null;
            // Callers that already removed the page part pass a URL ending in "/", which must go,
            // or the library name taken below would be empty.
            if (relativeUrl.EndsWith("/"))
            {
                relativeUrl = relativeUrl.TrimEnd('/');
            }
            var libName = relativeUrl.Substring(relativeUrl.LastIndexOf("/") + 1);

            mySite = new SPSite(decodedUrl);
            try
            {
                var webGuid = Guid.Empty;
                // relativeUrl is still absolute here; cutting the site URL's length plus one
                // removes the site prefix and its slash.
                webRelativeUrl = relativeUrl.Substring(mySite.Url.TrimEnd('/').Length + 1);
                var pos = webRelativeUrl.IndexOf(libName);
                // Position 0 means the library sits directly in the root web.
                webGuid = pos == 0 ? mySite.RootWeb.ID : FindWebGuidForSubWeb(mySite, webRelativeUrl, pos, webGuid);
                if (webGuid != Guid.Empty)
                {
                    var web = mySite.OpenWeb(webGuid);
                    try
                    {
                        var list = web.GetList(relativeUrl);
                        // A list that is not a document library gives null, so the finally blocks
                        // dispose the web and the site.
                        library = list as SPDocumentLibrary;
                        return library;
                    }
                    finally { if (web != null && library == null) web.Dispose(); }
                }
            }
            // a returned library's web and site stay open: the caller disposes its ParentWeb.Site when done with it
            finally { if (mySite != null && library == null) { mySite.Dispose(); } }
            return null;
        }

        /// <summary>
        /// E.g. root web "/sites/a", relativeUrl "sub/Docs" and libPos 4 search for "/sites/a/sub",
        /// compared case-insensitively against every web in the site collection; with no match the
        /// passed-in Guid.Empty comes back. A root web at "/" trims to "" and gives "/sub".
        /// </summary>
        private static Guid FindWebGuidForSubWeb(SPSite site, string relativeUrl, int libPos, Guid webGuid)
        {
            var searchUrl = site.RootWeb.ServerRelativeUrl.TrimEnd('/') + "/" + relativeUrl.Substring(0, libPos - 1);
            var allWebs = site.AllWebs;
            foreach (SPWebInfo info in allWebs.WebsInfo)
            {
                if (string.Equals(searchUrl, info.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase))
                {
                    webGuid = info.Id;
                    break;
                }
            }
            return webGuid;
        }

        /// <summary>
        /// Returns null for a missing id, an unopenable web, a list the current user cannot see, or
        /// any exception, including a malformed id or a list that is not a document library, which
        /// the cast turns into an exception.
        /// </summary>
        internal static SPDocumentLibrary GetTemplateDocumentLibrary(string webId, string templateListId, string templateHubUrl)
        {
            if (string.IsNullOrEmpty(webId) || string.IsNullOrEmpty(templateListId)) { return null; }
            SPWeb web = null;
            SPDocumentLibrary library = null;
            try
            {
                web = OpenWebById(webId, templateHubUrl);
                if (web == null) { return null; }

                var listId = new Guid(templateListId);
                // With ListsForCurrentUser set, the enumeration holds only lists the current user
                // can see, so the count below works as the access check.
                web.Lists.ListsForCurrentUser = true;
                var listsCurrentUser = web.Lists.Cast<SPList>().ToList();
                var listCount = listsCurrentUser.Where(t => t.ID == listId).Count();
                if (listCount == 0) { return null; }
                library = (SPDocumentLibrary)web.Lists.GetList(listId, false);
                return library;
            }
            catch (Exception)
            {
            }
            // a returned library's web and site stay open: the caller disposes its ParentWeb.Site when done with it
            finally { if (web != null && library == null) web.Site.Dispose(); }
            return null;
        }

        internal static SPWeb OpenWebById(string webId, string templateHubUrl)
        {
            // the web's site stays open with it: the caller disposes web.Site
            var site = new SPSite(templateHubUrl);
            // A malformed id makes new Guid throw; the catch in GetTemplateDocumentLibrary turns
            // that into null.
            return site.OpenWeb(new Guid(webId));
        }

        internal static IEnumerable<SPFolder> GetTemplateLibraryRootFolders(TemplateLibraryConnectorSettings settings, string defaultHubAddress)
        {
            // Null means ids were never saved; callers treat it the same as an empty result.
            if (settings.WebIds == null || settings.TemplateListIds == null) { return null; }
            var webIds = settings.WebIds.Split(',');
            var listIds = settings.TemplateListIds.Split(',');

            var libraries = new SPDocumentLibrary[webIds.Length];
            var rootfolders = new SPFolder[webIds.Length];
            for (var i = 0; i < webIds.Length; i++)
            {
                // Entry i of the web ids pairs with entry i of the list ids, so TemplateListIds
                // needs at least as many entries as WebIds. Libraries that fail to open are
                // dropped, so the result can be shorter than the id lists.
                libraries[i] = GetTemplateDocumentLibrary(webIds[i], listIds[i], settings.GetTemplateHubAddress(defaultHubAddress));
                if (libraries[i] != null && libraries[i].RootFolder != null)
                {
                    rootfolders[i] = libraries[i].RootFolder;
                }
            }
            return rootfolders.Where(t => t != null).ToList();
        }

        /// <summary>
        /// Rebuilds the "webId|listId" values that the config page stored, so that
        /// AddRelevantDocumentLibraries can compare them directly with its node values. Empty
        /// stored strings give the single value "|", which matches no node.
        /// </summary>
        internal static IEnumerable<string> GetSelectedTemplateLibraries(TemplateLibraryConnectorSettings settings)
        {
            var nodes = new string[0];
            if (settings.WebIds != null && settings.TemplateListIds != null)
            {
                var listIds = settings.TemplateListIds.Split(',');
                var webIds = settings.WebIds.Split(',');
                nodes = new string[webIds.Length];
                for (var i = 0; i < webIds.Length; i++)
                {
                    nodes[i] = string.Format("{0}|{1}", webIds[i], listIds[i]);
                }
            }
            return nodes;
        }

        /// <summary>
        /// Each relevant list gets a node whose value is "webGuid|listGuid"; the node is checked
        /// when that exact string appears in nodes.
        /// </summary>
        internal static void AddRelevantDocumentLibraries(SPWeb web, TreeNode webNode, IEnumerable<string> nodes)
        {
            foreach (SPList list in web.Lists)
            {
                if (IsRelevant(list))
                {
                    var listNode = new TreeNode(list.Title, string.Format("{0}|{1}", web.ID, list.ID), "/_layouts/images/list.gif")
                    {
                        SelectAction = TreeNodeSelectAction.None
                    };
                    foreach (var node in nodes.Where(node => listNode.Value == node))
                        listNode.Checked = true;
                    webNode.ChildNodes.Add(listNode);
                }
            }
        }

        internal static bool IsRelevant(SPList list)
        {
            var isCorrectType = list is SPDocumentLibrary;
            // Titles are compared exactly and with case, so these three lists are excluded only
            // under these exact names.
            var isRelevantTitle = list.Title != "Style Library" && list.Title != "Form Templates" && list.Title != "Customized Reports";
            var isVisible = !list.Hidden;
            return isCorrectType && isRelevantTitle && isVisible;
        }
    }
}
