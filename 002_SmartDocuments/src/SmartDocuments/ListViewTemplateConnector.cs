/*
 * Adds a "Templates" submenu to a list view's New menu, filled with the folders and files of a
 * template document library named in the list's settings. SetupTemplateLibraryConnections is the
 * entry point: it loads the settings into _settings, opens the template library's web by id, and
 * walks its folder tree recursively. Each folder becomes a submenu and each file an item whose
 * click creates a document from that template in the view's root folder. The web is disposed after
 * the walk, and every entry takes its id from a per-instance counter.
 */
using Lorrarex.SharePoint.Lib.Extensions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;

namespace Lorrarex.SharePoint.SmartDocuments
{
    internal sealed class ListViewTemplateConnector
    {
        private readonly string _destinationFolderUrl;
        private readonly SPList _list;
        private readonly ListViewWebPart _listView;
        /// <summary>
        /// Null until SetupTemplateLibraryConnections assigns it. GetTemplateDocumentLibrary and
        /// AddFolderContentsToMenu read it, so they must run after that assignment.
        /// </summary>
        private TemplateLibraryConnectorSettings _settings;
        /// <summary>
        /// Starts at 0 and grows by one per menu entry created by this instance.
        /// </summary>
        private int _uniqueCounter;

        public ListViewTemplateConnector(ListViewWebPart listView)
        {
            _listView = listView;
            _list = listView.GetList();
            _destinationFolderUrl = listView.GetRootFolder(false);
        }

        /// <summary>
        /// Within each menu, subfolders come first as nested submenus, built depth-first, and files
        /// follow as items. Folders or files without a list item are skipped.
        /// </summary>
        private void AddFolderContentsToMenu(SubMenuTemplate menu, SPFolder folder, string targetFolderUrl)
        {
            foreach (SPFolder subFolder in folder.SubFolders)
            {
                if (subFolder.Item == null)
                    continue;

                var subMenu = menu.AddSubMenu(GetMenuItemUniqueId(), subFolder.Item.Name, "/_layouts/images/FLDRNEW.GIF", "");
                AddFolderContentsToMenu(subMenu, subFolder, targetFolderUrl);
            }

            foreach (SPFile file in folder.Files)
            {
                SPListItem item = file.Item;
                if (item == null)
                    continue;

                // Uses the string overload, so an empty or missing Title falls back to the file
                // name.
                var displayName = item.GetValueOrDefault("Title", item.File.Name);

                // Icon URLs starting with "ic" get a "lg_" prefix, so "icdocx.png" becomes
                // "lg_icdocx.png"; other URLs are used unchanged.
                var icon = !(item.File.IconUrl.StartsWith("ic"))
                                   ? item.File.IconUrl
                                   : "lg_" + item.File.IconUrl;

                var description = item.GetValueOrDefault(_settings.DescriptionFieldName, "");
                const string navigateUrl = "";
                // Both arguments are JavaScript-string-encoded so that quotes or backslashes in
                // URLs cannot break out of the single-quoted literals. The template URL is the web
                // URL joined to the file's Url with a slash.
                var callBack =
                        "javascript:createNewDocumentWithProgID('" + HttpUtility.JavaScriptStringEncode(item.ParentList.ParentWeb.Url + "/" + item.File.Url) + "', '" + HttpUtility.JavaScriptStringEncode(targetFolderUrl) + "', 'SharePoint.OpenDocuments', false)";
                menu.AddMenuItem(GetMenuItemUniqueId(), displayName, icon, description, navigateUrl, callBack);
            }
        }

        private string GetMenuItemUniqueId()
        {
            // Pre-increment makes the first id "GSDMid1". Ids are unique only within this
            // instance.
            return "GSDMid" + ++_uniqueCounter;
        }

        private SPDocumentLibrary GetTemplateDocumentLibrary()
        {
            // Both ids must be set. Default leaves them empty, so an unconfigured list yields no
            // menu.
            if (!string.IsNullOrEmpty(_settings.WebId) && !string.IsNullOrEmpty(_settings.TemplateListId))
            {
                SPWeb sourceWeb = null;
                SPDocumentLibrary library = null;
                try
                {
                    sourceWeb = OpenContextSiteWebById(_settings.WebId);
                    if (sourceWeb == null)
                        return null;
                    // A malformed GUID, a missing list, or a list that is not a document library
                    // all end in null. In each of these cases the finally block disposes the web.
                    library = sourceWeb.Lists.GetList(new Guid(_settings.TemplateListId), false) as SPDocumentLibrary;
                    return library;
                }
                catch
                {
                }
                finally
                {
                    // the returned library's web stays open until SetupTemplateLibraryConnections is done with it
                    if (sourceWeb != null && library == null)
                    {
                        sourceWeb.Dispose();
                    }
                }
            }
            return null;
        }

        private static SPWeb OpenContextSiteWebById(string webId)
        {
            // new Guid throws on a malformed id, and GetTemplateDocumentLibrary catches that.
            return SPContext.Current.Site.OpenWeb(new Guid(webId));
        }

        /// <summary>
        /// Leaves the menu untouched whenever the list, stored settings, New menu or template
        /// library is unavailable, or the connector is disabled.
        /// </summary>
        public void SetupTemplateLibraryConnections()
        {
            if (_list == null)
                return;

            TemplateLibraryConnectorSettings settings = TemplateLibraryConnectorSettings.LoadFromList(_list);
            if (settings == null || !settings.Enabled)
                return;

            _settings = settings;

            var newMenu = _listView.GetNewMenu();
            if (newMenu == null)
                return;

            SPDocumentLibrary templateLibrary = GetTemplateDocumentLibrary();
            if (templateLibrary == null)
                return;

            UnfoldTemplateStructure(templateLibrary, newMenu, _destinationFolderUrl);
            // Disposes the template library's web once all menu entries have been added.
            templateLibrary.ParentWeb.Dispose();
        }

        private void UnfoldTemplateStructure(SPDocumentLibrary templateLibrary, NewMenu newMenu, string targetFolderUrl)
        {
            // All template entries are nested under this single submenu.
            SubMenuTemplate menu = newMenu.AddSubMenu(GetMenuItemUniqueId(), "Templates", "/_layouts/images/FLDRNEW.GIF", "Create new document from a template");
            AddFolderContentsToMenu(menu, templateLibrary.RootFolder, targetFolderUrl);
        }
    }
}
