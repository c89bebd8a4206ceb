/*
 * Extension methods that give a ListViewWebPart's list, root folder URL, and new and upload menus,
 * read from the current SharePoint context and the part's child controls.
 */
using System;

using System.Reflection;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;

using Lorrarex.Lib.Web.UI.Extensions;
using Lorrarex.Lib.Extensions;

namespace Lorrarex.SharePoint.Lib.Extensions
{
	internal static class ListViewWebPartExtensions
	{
		public static SPList GetList(this ListViewWebPart self)
		{
			// ListName holds a GUID string; the list is looked up by that id in the current web.
			return SPContext.Current.Web.Lists[new Guid(self.ListName)];
		}

		public static NewMenu GetNewMenu(this ListViewWebPart self)
		{
			return self.FindChildByType<NewMenu>();
		}

		public static string GetRootFolder(this ListViewWebPart self, bool relative)
		{
			// Reads the private rootFolder field by reflection and appends it to the web URL when
			// set; otherwise the list's root folder URL is used, prefixed by only "/" when
			// relative is true, e.g. "/Shared Documents".
			var rootFolder = (string)(self.GetType().GetField("rootFolder", BindingFlags.Instance | BindingFlags.NonPublic)).GetValue(self);

			if(!String.IsNullOrEmpty(rootFolder))
				return SPContext.Current.Web.Url.GreedyAppend(rootFolder, relative);

			return (relative ? "" : SPContext.Current.Web.Url) + "/" + self.GetList().RootFolder.Url;
		}

		public static UploadMenu GetUploadMenu(this ListViewWebPart self)
		{
			return self.FindChildByType<UploadMenu>();
		}
	}
}
