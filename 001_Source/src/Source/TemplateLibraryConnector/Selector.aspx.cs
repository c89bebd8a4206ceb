/*
 * Builds a picker tree of document templates for the library the user came from, on the first
 * request only. Page_Load derives the target library from the referrer URL, loads that library's
 * stored settings and sets the fields that PopulateTree, AddFolders and AddTemplates read later,
 * so those fields must be set before the tree is built. The tree is the hub site's root web, then
 * each configured template library, then that library's folders in order and, under each folder,
 * its files. Each file node's link runs client script that creates a new document from that
 * template in the target folder and then closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace TemplateLibraryConnector
{
    public class Selector : LayoutsPageBase
    {
        private const string FolderGif = "/_layouts/images/folder.gif";
        protected TreeView TreeSourceDocLib;
        private TemplateLibraryConnectorSettings _settings;
        private SPList _documentLibrary;
        private string _destination;
        private string _defaultHubAddress;

        protected void Page_Load(object sender, EventArgs e)
        {
            // First request to page.
            if (!IsPostBack)
            {
                var uri = Request.UrlReferrer;
                // Show document library and grab the files
                if (uri != null)
                {
                    // Lowercasing the whole URL lets the page part match in any case, e.g.
                    // ".../Shared%20Documents/Forms/AllItems.aspx" becomes
                    // ".../shared%20documents/", which GetDocumentLibrary accepts with its
                    // trailing slash.
                    _destination = uri.AbsoluteUri.ToLower().Replace("Forms/AllItems.aspx".ToLower(), "");
                    _documentLibrary = TemplateLibraryConnectorUtility.GetDocumentLibrary(_destination);
                    // The unlowered referrer and the library title give the site URL that serves
                    // as the hub address when the web application stores none.
                    _defaultHubAddress = TemplateLibraryConnectorUtility.GetSiteUrlFromLibrary(Request.UrlReferrer.OriginalString,_documentLibrary.Title);
                    _settings = TemplateLibraryConnectorSettings.LoadFromList(_documentLibrary);
                    // GetDocumentLibrary leaves the library's site open; it is released here
                    // because only the settings and the title were needed from it.
                    _documentLibrary.ParentWeb.Site.Dispose();
                    PopulateTree();
                }
            }
        }

        private void PopulateTree()
        {
            // Settings are null when the library has never been configured; in that case, or when
            // the connector is disabled, the tree stays empty.
            if (_settings == null || _settings.Enabled == false)
            {
                return;
            }
            else
            {
                using (var rootSite = new SPSite(_settings.GetTemplateHubAddress(_defaultHubAddress)))
                {
                    var templateSiteRootWeb = rootSite.RootWeb;
                    var webNode = new TreeNode(templateSiteRootWeb.Title, "", FolderGif)
                    {
                        Expanded = true,
                        SelectAction = TreeNodeSelectAction.None
                    };
                    TreeSourceDocLib.Nodes.Add(webNode);
                    AddFolders(webNode);
                }
            }
        }

        private void AddFolders(TreeNode webNode)
        {
            // This is null when no ids were ever saved, and empty when none of the saved libraries
            // could be opened for this user; both cases show the message node.
            var rootFolders = TemplateLibraryConnectorUtility.GetTemplateLibraryRootFolders(_settings, _defaultHubAddress);
            if (rootFolders != null && rootFolders.Count() > 0)
            {
                foreach (var folder in rootFolders)
                {
                    var libraryNode = new TreeNode(folder.DocumentLibrary.Title, "", FolderGif)
                    {
                        Expanded = true,
                        SelectAction = TreeNodeSelectAction.None
                    };
                    webNode.ChildNodes.Add(libraryNode);
                    AddTemplates(libraryNode, folder, _destination);
                    // Each library from GetTemplateDocumentLibrary keeps its site open, so it is
                    // released only after AddTemplates has read the whole subtree from it.
                    folder.DocumentLibrary.ParentWeb.Site.Dispose();
                }
            }
            else
            {
                var messageNode = new TreeNode("No template libraries to list. Either none have been selected for this library, or you do not have access to those selected.")
                {
                    Expanded = true,
                    SelectAction = TreeNodeSelectAction.None
                };
                webNode.ChildNodes.Add(messageNode);
            }
        }

        /// <summary>
        /// Works depth first: subfolders come first, sorted by name and each filled in by
        /// recursion, and then the folder's own files, also sorted by name.
        /// </summary>
        private void AddTemplates(TreeNode webNode, SPFolder folder, string targetFolderUrl)
        {
            var subFolders = folder.SubFolders.Cast<SPFolder>().ToList();
            subFolders.Sort((f1, f2) => f1.Name.CompareTo(f2.Name));
            foreach (var subFolder in subFolders)
            {
                // A folder with no list item behind it gets no node and no recursion.
                if (subFolder.Item == null) { continue; }

                var node = new TreeNode(subFolder.Item.Name, "", FolderGif)
                {
                    Expanded = true,
                    SelectAction = TreeNodeSelectAction.None
                };
                webNode.ChildNodes.Add(node);
                AddTemplates(node, subFolder, targetFolderUrl);
            }

            // Only files that CanOpenFile reports as openable are listed.
            var filesSortedList = folder.Files.Cast<SPFile>().Where(spFile => spFile.CanOpenFile(true)).ToList();
            filesSortedList.Sort((f1, f2) => f1.Name.CompareTo(f2.Name));

            foreach (var spFile in filesSortedList)
            {
                var item = spFile.Item;
                if (item == null) { continue; }
                // The template path is the web URL, a slash and the file's web-relative URL; all
                // three values pass through EncodeScriptString so that quotes or other characters
                // in them cannot end the single-quoted script literals.
                var href = string.Format("javascript:createNewDocumentWithProgID('{0}/{1}', '{2}', 'SharePoint.OpenDocuments', false);window.frameElement.commitPopup();", EncodeScriptString(item.ParentList.ParentWeb.Url), EncodeScriptString(item.File.Url), EncodeScriptString(targetFolderUrl));

                // The label reads "file name (title)", and the tooltip comes from the configured
                // description field, or is empty when the field is missing or blank.
                var node = new TreeNode(string.Format("{0} ({1})", item.File.Name, item.Title), "", "/_layouts/images/NEWDOC.gif")
                {
                    Expanded = true,
                    NavigateUrl = href,
                    SelectAction = TreeNodeSelectAction.Select,
                    ToolTip = item.GetValueOrDefault(_settings.DescriptionFieldName, "")
                };
                webNode.ChildNodes.Add(node);
            }
        }

        private static string EncodeScriptString(string value)
        {
            if (string.IsNullOrEmpty(value)) { return value; }
            var sb = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '/' || c == ':' || c == '.' || c == '-' || c == '_')
                    sb.Append(c);
                else
                    sb.AppendFormat("\\u{0:x4}", (int)c);
            }
            return sb.ToString();
        }
    }
}
