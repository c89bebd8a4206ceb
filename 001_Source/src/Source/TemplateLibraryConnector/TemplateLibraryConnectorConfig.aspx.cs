/*
 * Settings page for a library. On the first request it loads the library's stored settings, or
 * defaults if they are missing or fail to load, sets the enable choice and the description field,
 * and lists the hub root web's document libraries as a tree with the saved ones checked. On save,
 * each checked node's "webId|listId" value is split into two parallel comma-separated id strings,
 * which are stored on the list. The browser is then sent to the library settings page, whose URL
 * is built from the referrer.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.ApplicationPages;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;

namespace TemplateLibraryConnector
{
    public class TemplateLibraryConnectorConfig : ListPageBase
    {
        protected RadioButton RadEnableTLCNo;
        protected RadioButton RadEnableTLCYes;
        protected Label TestLabel;
        protected TextBox TextError;
        protected TextBox TextSourceDescField;
        protected TreeView TreeSourceDocLib;
        private TemplateLibraryConnectorSettings _settings;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Setup runs only on the first request, so the choices a user makes before pressing
            // Save are not reset by a postback.
            if (Page.IsPostBack) { return; }

            HideError();
            var queryUri = Request.UrlReferrer;
            string currentSiteUrl = null;

            if (queryUri != null)
            {
                // The site URL taken from the referrer is the default hub address when the web
                // application stores none.
                currentSiteUrl = TemplateLibraryConnectorUtility.GetSiteUrlFromListEdit(Request.UrlReferrer.OriginalString);
            }

            TemplateLibraryConnectorSettings settings;
            try
            {
                settings = TemplateLibraryConnectorSettings.LoadFromList(List);
                // LoadFromList returns null when the library has no stored settings, which is not
                // an error and falls back to defaults.
                settings = settings ?? TemplateLibraryConnectorSettings.Default;
            }
            catch (Exception ex)
            {
                settings = TemplateLibraryConnectorSettings.Default;
                ShowError("Error loading list settings - Loaded default values instead.<br/><br/>Details: {0}", ex.Message);
            }

            if (settings != null)
            {
                _settings = settings;
            }
            RadEnableTLCYes.Checked = _settings.Enabled;
            RadEnableTLCNo.Checked = !RadEnableTLCYes.Checked;
            // These strings use the same "webId|listId" form as the tree node values, which is how
            // the saved libraries come up checked.
            var nodes = TemplateLibraryConnectorUtility.GetSelectedTemplateLibraries(_settings);

            PopulateTree(TreeSourceDocLib, nodes, currentSiteUrl);
            TextSourceDescField.Text = _settings.DescriptionFieldName;

        }

        protected void BtnSave_Click(object sender, EventArgs e)
        {
            Uri libSettingsUri = null;
            // With no referrer, or one that is not an absolute URL, the settings are still saved
            // but no redirect follows.
            if (Request.UrlReferrer != null) { Uri.TryCreate(Request.UrlReferrer.AbsoluteUri, UriKind.Absolute, out libSettingsUri); }

            var enableTemplateLibraryConnector = RadEnableTLCYes.Checked;
            var descriptionFieldName = TextSourceDescField.Text;

            // A fresh object replaces the old settings completely; its id strings start as null
            // and grow with each checked library.
            _settings = new TemplateLibraryConnectorSettings
            {
                DescriptionFieldName = descriptionFieldName,
                Enabled = enableTemplateLibraryConnector
            };
            if (TreeSourceDocLib.CheckedNodes.Count > 0)
            {
                for (int i = 0; i < TreeSourceDocLib.CheckedNodes.Count; i++)
                {
                    var node = TreeSourceDocLib.CheckedNodes[i];
                    // A library node's value splits into two parts. E.g. checked nodes "w1|l1" and
                    // "w1|l2" give WebIds "w1,w1" and TemplateListIds "l1,l2". Any other checked
                    // value aborts the save with an error when the connector is enabled, and is
                    // skipped when it is disabled.
                    var value = node.Value.Split('|');
                    if (value.Length == 2)
                    {
                        _settings.WebIds = string.IsNullOrEmpty(_settings.WebIds) ? value[0] : _settings.WebIds + "," + value[0];
                        _settings.TemplateListIds = string.IsNullOrEmpty(_settings.TemplateListIds) ? value[1] : _settings.TemplateListIds + "," + value[1];
                    }
                    // Only documentlibraries should be value:1 and is allowed to be chosen
                    else if (enableTemplateLibraryConnector)
                    {
                        ShowError("Please select a valid Document Library in the tree view.");
                        return; // Error during save
                    }
                }
            }
            else
            {
                // Empty strings split into one empty id, which GetTemplateDocumentLibrary rejects,
                // so the picker shows its message node instead of any library.
                _settings.WebIds = string.Empty;
                _settings.TemplateListIds = string.Empty;
            }

            TemplateLibraryConnectorSettings.SaveToList(List, _settings);

            if (libSettingsUri == null) { return; }
            var libSettingsUrl = GetLibrarySettingsUrl(libSettingsUri);
            SPUtility.Redirect(libSettingsUrl, SPRedirectFlags.Default, HttpContext.Current);
        }

        public static string GetLibrarySettingsUrl(Uri libSettingsUrl)
        {
            var sitePath = GetSiteSegment(libSettingsUrl.Segments);
            return string.Format("{0}://{1}{2}{3}{4}", libSettingsUrl.Scheme, libSettingsUrl.Authority, sitePath, "_layouts/listedit.aspx", libSettingsUrl.Query);
        }

        /// <summary>
        /// The list form might be hosted on another site. This method gets the site's URL path prefix (e.g. "/sites/abc/" or "/"). 
        /// </summary>
        public static string GetSiteSegment(string[] segments)
        {
            // The loop runs from the end, but every match overwrites the index, so the earliest
            // "_layouts/" segment wins. For "/", "sites/", "abc/", "_layouts/" the match at
            // position 3 sets 2, and segments 0 to 2 join to "/sites/abc/". With no match the
            // result is just the first segment, "/".
            var layoutsSegment = 0;
            for (var i = segments.Length; i > 0; i--)
            {
                if (segments[i - 1] == "_layouts/")
                    layoutsSegment = i - 2;
            }

            var sitePath = string.Empty;
            for (var i = 0; i <= layoutsSegment; i++)
                sitePath += segments[i];
            return sitePath;
        }

        private void PopulateTree(TreeView treeView, IEnumerable<string> nodes, string defaultHubAddress)
        {
            // The hub URL stored in the web application's properties wins over the
            // referrer-derived site URL.
            var url = _settings.GetTemplateHubAddress(defaultHubAddress);
            using (var rootSite = new SPSite(url))
            {
                var templateSiteRootWeb = rootSite.RootWeb;

                var webNode = new TreeNode(templateSiteRootWeb.Title, "", "/_layouts/images/folder.gif")
                {
                    Expanded = true,
                    SelectAction = TreeNodeSelectAction.None,
                    ShowCheckBox = false
                };
                treeView.Nodes.Add(webNode);

                // Only the lists of the hub's root web are offered; lists in subwebs get no node.
                TemplateLibraryConnectorUtility.AddRelevantDocumentLibraries(templateSiteRootWeb, webNode, nodes);
            }
        }

        private void HideError()
        {
            TextError.Visible = false;
        }

        private void ShowError(string format, params string[] args)
        {
            TextError.Text = string.Format(format, args);
            TextError.Visible = true;
        }
    }
}
