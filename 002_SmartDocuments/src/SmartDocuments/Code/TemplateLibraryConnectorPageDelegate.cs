/*
 * Web control that, during pre-render, walks every web part known to the page's WebPartManager.
 * For each ListViewWebPart it first registers the split-menu mouse-over script and then sets up
 * template library connections through ListViewTemplateConnector. SharePoint's access-denied
 * catching is switched off meanwhile and restored in finally.
 */
using System;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebControls;
using Lorrarex.SharePoint.SmartDocuments.Code;
using Lorrarex.SharePoint.Lib.Extensions;

namespace Lorrarex.SharePoint.SmartDocuments
{
	/// <summary>
	/// Processes the list view web parts on the current page and sets up 
	/// their template library connections
	/// </summary>
	public sealed class TemplateLibraryConnectorPageDelegate: WebControl
	{
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			var bOldCatch = SPSecurity.CatchAccessDeniedException;
			// With the flag off, an access-denied error surfaces as an exception that reaches the
			// catch below.
			SPSecurity.CatchAccessDeniedException = false;
			try
			{
				// An exception from any web part ends processing of the rest, and the empty catch
				// discards it.
				ProcessWebParts();
			}
			catch
			{}
			finally
			{
				SPSecurity.CatchAccessDeniedException = bOldCatch;
			}
		}

		private void ProcessWebPart(WebPart wp)
		{
			if(!(wp is ListViewWebPart))
				return;

			ListViewBugFixes.FixSplitMenuJavaScriptBug(wp);

			var connector = new ListViewTemplateConnector(wp as ListViewWebPart);
			connector.SetupTemplateLibraryConnections();
		}

		private void ProcessWebParts()
		{
			WebPartManager manager = null;
			try
			{
				// If the manager can't be obtained it stays null, and no web part is processed.
				manager = WebPartManager.GetCurrentWebPartManager(Page);
			}
			catch{}

			if(manager != null)
				manager.WebParts.ForEach(ProcessWebPart);
		}
	}
}
