/*
 * Builds SharePoint menu item and submenu templates and adds them to a SubMenuTemplate, either at
 * the end of its Controls or at a given index. Every Add method goes through CreateMenuItem or
 * CreateSubMenu, which fill in id, text, description and an image URL resolved from a short name,
 * then inserts the new control and returns it so callers can keep working on it, for example by
 * adding items to a returned submenu. The enumerators yield only direct children of one kind and
 * skip anything else in Controls.
 */
using System;
using System.Collections.Generic;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using System.Collections;

namespace Lorrarex.SharePoint.Lib.Extensions
{
	/// <summary>
	/// Extensions for SubMenuTemplate
	/// </summary>
	public static class SubMenuTemplateExtensions
	{
		/// <summary>
		/// Defaults to the empty permission mask with the current site as permission context, then
		/// delegates to the full overload.
		/// </summary>
		public static MenuItemTemplate AddMenuItem(this SubMenuTemplate self, string id, string displayName, string imageUrl, string description, string navigateUrl, string onClickScript)
		{
			return AddMenuItem(self, id, displayName, imageUrl, description, navigateUrl, onClickScript, SPBasePermissions.EmptyMask, PermissionContext.CurrentSite);
		}

		public static MenuItemTemplate AddMenuItem(this SubMenuTemplate self, string id, string displayName, string imageUrl, string description, string navigateUrl, string onClickScript, SPBasePermissions permissions, PermissionContext context)
		{
			var mi = CreateMenuItem(id, displayName, description, permissions, context, imageUrl, navigateUrl, onClickScript);
			self.Controls.Add(mi);
			return mi;
		}

		/// <summary>
		/// Same defaults as AddMenuItem; index goes to Controls.AddAt, which throws when it is
		/// below 0 or above the current child count.
		/// </summary>
		public static MenuItemTemplate AddMenuItemAt(this SubMenuTemplate self, int index, string id, string displayName, string imageUrl, string description, string navigateUrl, string onClickScript)
		{
			return AddMenuItemAt(self, index, id, displayName, imageUrl, description, navigateUrl, onClickScript, SPBasePermissions.EmptyMask, PermissionContext.CurrentSite);
		}

		/// <summary>
		/// The index counts every child in Controls, submenus included, not only menu items.
		/// </summary>
		public static MenuItemTemplate AddMenuItemAt(this SubMenuTemplate self, int index, string id, string displayName, string imageUrl, string description, string navigateUrl, string onClickScript, SPBasePermissions permissions, PermissionContext context)
		{
			var mi = CreateMenuItem(id, displayName, description, permissions, context, imageUrl, navigateUrl, onClickScript);
			self.Controls.AddAt(index, mi);
			return mi;
		}

		public static SubMenuTemplate AddSubMenu(this SubMenuTemplate self, string id, string displayName, string imageUrl, string description)
		{
			var subMenu = CreateSubMenu(id, displayName, imageUrl, description);
			self.Controls.Add(subMenu);
			return subMenu;
		}

		public static SubMenuTemplate AddSubMenuAt(this SubMenuTemplate self, int index, string id, string displayName, string imageUrl, string description)
		{
			var subMenu = CreateSubMenu(id, displayName, imageUrl, description);
			self.Controls.AddAt(index, subMenu);
			return subMenu;
		}


		/// <summary>
		/// Creates the menu item.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="displayName">Display name of the.</param>
		/// <param name="description">The description.</param>
		/// <param name="permissions">The permissions.</param>
		/// <param name="context">The context.</param>
		/// <param name="imageUrl">The image URL.</param>
		/// <param name="navigateUrl">The navigate URL.</param>
		/// <param name="onClickScript">The on click script.</param>
		/// <returns></returns>
		public static MenuItemTemplate CreateMenuItem(string id, string displayName, string description, SPBasePermissions permissions, PermissionContext context, string imageUrl, string navigateUrl, string onClickScript)
		{
			var item = new MenuItemTemplate();
			item.ID = id;
			item.Text = displayName;
			item.Description = description;
			item.Permissions = permissions;
			item.PermissionContext = context;

			// Image URL resolution: null or empty gives the default new-item icon; a name without
			// any slash is taken as a file in /_layouts/images, so "icdoc.gif" becomes
			// "/_layouts/images/icdoc.gif"; anything containing a slash is used as given.
			if(string.IsNullOrEmpty(imageUrl))
			{
				imageUrl = "/_layouts/images/MenuNewItem.gif";
				item.ImageUrl = imageUrl;
			}
			else if(imageUrl.IndexOf("/") == -1)
			{
				imageUrl = "/_layouts/images/" + imageUrl;
				item.ImageUrl = imageUrl;
			}
			else
				item.ImageUrl = imageUrl;

			// A navigate URL takes precedence: when one is given, onClickScript is ignored, and
			// the script is set only when navigateUrl is null or empty.
			if(string.IsNullOrEmpty(navigateUrl))
				item.ClientOnClickScript = onClickScript;
			else
				item.ClientOnClickNavigateUrl = navigateUrl;

			return item;
		}

		/// <summary>
		/// Creates the sub menu.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="displayName">Display name of the.</param>
		/// <param name="imageUrl">The image URL.</param>
		/// <param name="description">The description.</param>
		/// <returns></returns>
		public static SubMenuTemplate CreateSubMenu(string id, string displayName, string imageUrl, string description)
		{
			var subMenu = new SubMenuTemplate();
			subMenu.ID = id;
			subMenu.Text = displayName;
			subMenu.Description = description;

			// Same image URL rules as CreateMenuItem.
			if(String.IsNullOrEmpty(imageUrl))
			{
				imageUrl = "/_layouts/images/MenuNewItem.gif";
				subMenu.ImageUrl = imageUrl;
			}
			else if(imageUrl.IndexOf("/") == -1)
			{
				imageUrl = "/_layouts/images/" + imageUrl;
				subMenu.ImageUrl = imageUrl;
			}
			else
				subMenu.ImageUrl = imageUrl;

			return subMenu;
		}

		/// <summary>
		/// Enumerates the menu items.
		/// </summary>
		/// <param name="self">The self.</param>
		/// <returns></returns>
		public static IEnumerable<MenuItemTemplate> EnumMenuItems(this SubMenuTemplate self)
		{
			// Lazily yields direct MenuItemTemplate children in Controls order; items inside
			// nested submenus are not visited.
			foreach(var item in self.Controls)
				if(item is MenuItemTemplate)
					yield return item as MenuItemTemplate;
		}

		/// <summary>
		/// Enumerates the sub menus.
		/// </summary>
		/// <param name="self">The self.</param>
		/// <returns></returns>
		public static IEnumerable<SubMenuTemplate> EnumSubMenus(this SubMenuTemplate self)
		{
			// Yields only direct SubMenuTemplate children, in Controls order, without descending
			// into them.
			foreach(var item in self.Controls)
				if(item is SubMenuTemplate)
					yield return item as SubMenuTemplate;
		}
	}
}
