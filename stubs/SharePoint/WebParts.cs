// Stand-in for ASP.NET's WebPartManager and WebPartCollection, which Mono's System.Web lacks: the manager is a
// control placed on the page, and its web parts are all the WebPart controls of that page.
using System.Collections;

namespace System.Web.UI.WebControls.WebParts
{
    public class WebPartManager : Control
    {
        public static WebPartManager GetCurrentWebPartManager(Page page)
        {
            return page.Items[typeof(WebPartManager)] as WebPartManager;
        }

        public WebPartCollection WebParts
        {
            get
            {
                var parts = new ArrayList();
                AddWebParts(Page, parts);
                return new WebPartCollection(parts);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.Items[typeof(WebPartManager)] = this;
        }

        private static void AddWebParts(Control control, ArrayList parts)
        {
            foreach (Control child in control.Controls)
            {
                if (child is WebPart) { parts.Add(child); }
                AddWebParts(child, parts);
            }
        }
    }

    public class WebPartCollection : ReadOnlyCollectionBase
    {
        public WebPartCollection(ICollection webParts)
        {
            InnerList.AddRange(webParts);
        }
    }
}
