// Stand-in for SharePoint's page and control classes (Microsoft.SharePoint.WebControls, .ApplicationPages and
// .WebPartPages): only the members the two parts call. A list view web part holds the library's New menu,
// which renders its sub menus and items as plain nested HTML lists.
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public class LayoutsPageBase : Page { }

    public enum PermissionContext
    {
        CurrentSite
    }

    public enum MenuFormat
    {
        ArrowSplitButton
    }

    public class Menu : Control
    {
        internal string Text;

        public MenuFormat MenuFormat { get; set; }

        /// <summary>
        /// Only the caption is written, HTML-encoded in a span whose id is ClientID plus "_t";
        /// SharePoint's Menu also writes the markup and script that open its drop-down.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<span id=\"{0}_t\">{1}</span>", ClientID, HttpUtility.HtmlEncode(Text));
        }
    }

    public class ToolBarMenuButton : Control
    {
        protected ToolBarMenuButton(string text)
        {
            MenuControl = new Menu { Text = text };
            MenuTemplateControl = new MenuTemplate();
            Controls.Add(MenuControl);
            Controls.Add(MenuTemplateControl);
        }

        public Menu MenuControl { get; private set; }
        public MenuTemplate MenuTemplateControl { get; private set; }
    }

    public class NewMenu : ToolBarMenuButton
    {
        public NewMenu() : base("New") { }
    }

    public class UploadMenu : ToolBarMenuButton
    {
        public UploadMenu() : base("Upload") { }
    }

    public class MenuTemplate : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<ul>");
            RenderChildren(writer);
            writer.Write("</ul>");
        }
    }

    public class SubMenuTemplate : MenuTemplate
    {
        public string Text { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<li><img src=\"{0}\" alt=\"\" />{1} <small>{2}</small>",
                HttpUtility.HtmlEncode(ImageUrl), HttpUtility.HtmlEncode(Text), HttpUtility.HtmlEncode(Description));
            base.Render(writer);
            writer.Write("</li>");
        }
    }

    public class MenuItemTemplate : Control
    {
        public string Text { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public SPBasePermissions Permissions { get; set; }
        public PermissionContext PermissionContext { get; set; }
        public string ClientOnClickScript { get; set; }
        public string ClientOnClickNavigateUrl { get; set; }

        /// <summary>
        /// This stub renders every item whatever its Permissions and PermissionContext, unlike
        /// SharePoint, which leaves out an item the current user lacks those permissions for.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<li><a href=\"{0}\" onclick=\"{1}\"><img src=\"{2}\" alt=\"\" />{3}</a> <small>{4}</small></li>",
                HttpUtility.HtmlEncode(ClientOnClickNavigateUrl ?? "#"), HttpUtility.HtmlEncode(ClientOnClickScript),
                HttpUtility.HtmlEncode(ImageUrl), HttpUtility.HtmlEncode(Text), HttpUtility.HtmlEncode(Description));
        }
    }
}

namespace Microsoft.SharePoint.ApplicationPages
{
    public class ListPageBase : LayoutsPageBase
    {
        public SPList List { get { return SPContext.Current.List; } }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    public class ListViewWebPart : WebPart
    {
        private string rootFolder;

        public string ListName { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            rootFolder = Page.Request.QueryString["RootFolder"];
            ListName = ListName ?? SPContext.Current.List.ID.ToString("B");
            // Mono's Part hides Controls with a collection that is neither rendered nor seen through Control
            ((Control)this).Controls.Add(new NewMenu());
        }

        // Mono's WebPart.Direction is not implemented, so the part renders its children only
        protected override void Render(HtmlTextWriter writer)
        {
            // Unlike SharePoint's ListViewWebPart, which renders the list's view and its rows,
            // this stub writes only its child controls, here the New menu.
            RenderChildren(writer);
        }
    }
}
