/*
 * Adds submenus to a toolbar menu button and lists its direct items and submenus, always working
 * on the button's MenuTemplateControl. When that control is null, the Add methods return null
 * without creating anything and the enumerators yield nothing, so callers must check a returned
 * submenu before adding items to it.
 */
using System.Collections.Generic;

using Microsoft.SharePoint.WebControls;

namespace Lorrarex.SharePoint.Lib.Extensions
{
	/// <summary>
	/// ToolBarMenuButton
	/// </summary>
	public static class ToolBarMenuButtonExtensions
	{
		public static SubMenuTemplate AddSubMenu(this ToolBarMenuButton self, string id, string displayName, string imageUrl, string description)
		{
			if(self.MenuTemplateControl == null)
				return null;

			// Built with the same image URL rules as SubMenuTemplateExtensions.CreateSubMenu.
			var subMenu = SubMenuTemplateExtensions.CreateSubMenu(id, displayName, imageUrl, description);
			self.MenuTemplateControl.Controls.Add(subMenu);
			return subMenu;
		}

		public static SubMenuTemplate AddSubMenuAt(this ToolBarMenuButton self, int index, string id, string displayName, string imageUrl, string description)
		{
			if(self.MenuTemplateControl == null)
				return null;

			var subMenu = SubMenuTemplateExtensions.CreateSubMenu(id, displayName, imageUrl, description);
			// The index counts all children of the template control, items and submenus alike.
			self.MenuTemplateControl.Controls.AddAt(index, subMenu);
			return subMenu;
		}
		public static IEnumerable<MenuItemTemplate> EnumMenuItems(this ToolBarMenuButton self)
		{
			// Checked when iteration starts, since an iterator body runs only then.
			if(self.MenuTemplateControl != null)
				foreach(var item in self.MenuTemplateControl.Controls)
					if(item is MenuItemTemplate)
						yield return item as MenuItemTemplate;
		}

		/// <summary>
		/// Enumerates the sub menus.
		/// </summary>
		/// <param name="self">The self.</param>
		/// <returns></returns>
		public static IEnumerable<SubMenuTemplate> EnumSubMenus(this ToolBarMenuButton self)
		{
			if(self.MenuTemplateControl != null)
				foreach(var item in self.MenuTemplateControl.Controls)
					if(item is SubMenuTemplate)
						yield return item as SubMenuTemplate;
		}
	}
}
