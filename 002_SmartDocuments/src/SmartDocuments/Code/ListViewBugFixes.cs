/*
 * Looks inside a list view web part for its NewMenu control and, when that menu is drawn as an
 * arrow split button, registers a page startup script that replaces the mouse-over handler of the
 * element whose id is the menu's client id plus "_t". The script key includes the client id, so
 * each menu gets its own registration.
 */
using Lorrarex.Lib.Web.UI.Extensions;


using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace Lorrarex.SharePoint.SmartDocuments.Code
{
	/// <summary>
	/// ListView BugFixes
	/// </summary>
	internal sealed class ListViewBugFixes
	{
		public static void FixSplitMenuJavaScriptBug(System.Web.UI.WebControls.WebParts.WebPart wp)
		{
			var listWp = wp as ListViewWebPart;
			
			// Depth-first search over the web part's child controls; when no NewMenu is found,
			// nothing is registered.
			var outterMenu = listWp.FindChildByType<NewMenu>();
			if(outterMenu == null)
				return;

			var actualMenu = outterMenu.MenuControl;

			// The final true makes ASP.NET wrap the script in script tags.
			if(actualMenu.MenuFormat == MenuFormat.ArrowSplitButton)
				wp.Page.ClientScript.RegisterStartupScript(typeof(ListViewBugFixes),
																								 "ListViewBugFixes" + actualMenu.ClientID,
																								 "document.getElementById('"+actualMenu.ClientID+"_t').onmouseover = function(e) { try { if(g_menuHtc_lastMenu && g_menuHtc_lastMenu._arrSelected && g_menuHtc_lastMenu._arrSelected[0] != null) return false; } catch(ex) {}; MMU_PopMenuIfShowing(this.rows[0].cells[1]); MMU_EcbTableMouseOverOut(this, true); };",
																								 true);
		}
	}
}
