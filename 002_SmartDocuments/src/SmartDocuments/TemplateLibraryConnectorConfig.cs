/*
 * Settings page for the template connector of the current list. On first load it fills the form
 * from the stored settings, or from defaults when none exist or loading fails. It also builds a
 * tree of webs and visible document libraries, starting at the highest ancestor web the user can
 * view, and preselects the stored library. Saving reads the selected node's "webId|listId" value,
 * checks it only when the connector is enabled, and writes the settings back to the list.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.ApplicationPages;
using System;
using System.Web.UI.WebControls;

namespace Lorrarex.SharePoint.SmartDocuments
{
    public class TemplateLibraryConnectorConfig : ListPageBase
    {
        protected RadioButton RadEnableTLCNo;
        protected RadioButton RadEnableTLCYes;
        protected Label TestLabel;
        protected TextBox TextError;
        protected TextBox TextSourceDescField;
        protected TreeView TreeSourceDocLib;

        /// <summary>
        /// When the connector is disabled, a missing selection is allowed and stores empty ids. For
        /// example, no selected node gives SelectedValue "", which splits into one part and is
        /// rejected only if enabled.
        /// </summary>
        protected void BtnSave_Click(object sender, EventArgs e)
        {
            var enabled = RadEnableTLCYes.Checked;
            var sourceWebId = "";
            var sourceDocLibId = "";
            var sourceDescFieldName = TextSourceDescField.Text;

            var selectedValue = TreeSourceDocLib.SelectedValue;
            var splitId = selectedValue.Split('|');
            if (splitId.Length == 2)
            {
                sourceWebId = splitId[0];
                sourceDocLibId = splitId[1];
            }
            else if (enabled)
            {
                ShowError("Please select a valid Document Library in the tree view.");
                return;
            }

            var settings = new TemplateLibraryConnectorSettings
            {
                WebId = sourceWebId,
                TemplateListId = sourceDocLibId,
                DescriptionFieldName = sourceDescFieldName,
                Enabled = enabled
            };

            TemplateLibraryConnectorSettings.SaveToList(List, settings);
            // Clears an error message left from an earlier failed save.
            HideError();
        }

        /// <summary>
        /// Climbs toward the root web while the user can view the parent, stopping at the root or
        /// at the first parent without ViewPages. For example, starting at /a/b with rights on /a
        /// but not on /, it returns /a.
        /// </summary>
        private static SPWeb FindHighestWebForCurrentUser(SPWeb web)
        {
            while (!web.IsRootWeb && web.ParentWeb != null)
            {
                if (web.ParentWeb.DoesUserHavePermissions(SPBasePermissions.ViewPages))
                    web = web.ParentWeb;
                else
                    break;
            }
            return web;
        }

        private void HideError()
        {
            TextError.Visible = false;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Filling the form only on the first request keeps postbacks from overwriting what the
            // user has changed.
            if (!Page.IsPostBack)
            {
                HideError();

                TemplateLibraryConnectorSettings settings;
                try
                {
                    // Missing settings give null, which is replaced by defaults. A failing load
                    // also falls back to defaults but shows the exception message.
                    settings = TemplateLibraryConnectorSettings.LoadFromList(List) ?? TemplateLibraryConnectorSettings.Default;
                }
                catch (Exception ex)
                {
                    settings = TemplateLibraryConnectorSettings.Default;
                    ShowError("Error loading list settings - Loaded default values instead.<br/><br/>Details: {0}", ex.Message);
                }

                RadEnableTLCYes.Checked = settings.Enabled;
                RadEnableTLCNo.Checked = !RadEnableTLCYes.Checked;

                var web = FindHighestWebForCurrentUser(SPContext.Current.Web);

                // The root and web nodes carry empty values and cannot be selected, so only
                // library nodes can yield a valid selection.
                var rootNode = new TreeNode("Site Content", "") { Expanded = true, SelectAction = TreeNodeSelectAction.None };
                TreeSourceDocLib.Nodes.Add(rootNode);
                PopulateTree(rootNode, web, settings.TemplateListId);

                TextSourceDescField.Text = settings.DescriptionFieldName;
            }
        }

        /// <summary>
        /// Adds the web as a node, recurses into subwebs the user can view, then adds non-hidden
        /// document libraries as selectable nodes. Their "webId|listId" value is what BtnSave_Click
        /// splits.
        /// </summary>
        private static void PopulateTree(TreeNode node, SPWeb web, string selectedListId)
        {
            var webNode = new TreeNode(web.Title, "", "/_layouts/images/folder.gif") { Expanded = true, SelectAction = TreeNodeSelectAction.None };
            node.ChildNodes.Add(webNode);

            foreach (SPWeb subWeb in web.Webs)
            {
                // Each enumerated subweb is disposed after its subtree has been added.
                using (subWeb)
                {
                    if (subWeb.DoesUserHavePermissions(SPBasePermissions.ViewPages))
                        PopulateTree(webNode, subWeb, selectedListId);
                }
            }

            foreach (SPList list in web.Lists)
            {
                if (!(list is SPDocumentLibrary) || list.Hidden)
                    continue;

                var listNode = new TreeNode(list.Title, string.Format("{0}|{1}", web.ID, list.ID), "/_layouts/images/list.gif") { SelectAction = TreeNodeSelectAction.Select };
                // Both sides use the default Guid string format, because the stored id was taken
                // from a node value built the same way.
                if (list.ID.ToString().Equals(selectedListId))
                {
                    listNode.Selected = true;
                }

                webNode.ChildNodes.Add(listNode);
            }
        }

        /// <summary>
        /// args fill the {0} and later placeholders of format through string.Format.
        /// </summary>
        private void ShowError(string format, params string[] args)
        {
            TextError.Text = string.Format(format, args);
            TextError.Visible = true;
        }
    }
}
