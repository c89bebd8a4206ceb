/*
 * Calls the action on each web part of a WebPartCollection in order; a throwing action ends the
 * loop.
 */
using System;

using System.Web.UI.WebControls.WebParts;

namespace Lorrarex.SharePoint.Lib.Extensions
{
	public static class WebPartCollectionExtensions
	{
		public static void ForEach(this WebPartCollection self, Action<WebPart> action)
		{
			foreach(WebPart part in self)
				action(part);
		}
	}
}
