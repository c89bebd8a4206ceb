/*
 * Checks the second part's helpers one at a time without a running server: its settings round trip
 * with a single web and library ID, how menu entries get their image and action, how menus order
 * their entries, the startup script registered for each list view menu, the control search
 * extensions, GreedyAppend and ForEach over web parts. Only the settings test reads the sample
 * farm, through Sample.List.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Lorrarex.Lib.Extensions;
using Lorrarex.Lib.Web.UI.Extensions;
using Lorrarex.SharePoint.Lib.Extensions;
using Lorrarex.SharePoint.SmartDocuments;
using Lorrarex.SharePoint.SmartDocuments.Code;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Xunit;

namespace Tests
{
    public class Part002Tests
    {
        [Fact]
        public void SettingsAreSavedToTheListAndLoadedBack()
        {
            var list = Sample.List("http://localhost/projects", "Project Documents");
            // The presentations library of the sites/templates web has nothing saved, so loading
            // gives null.
            Assert.Null(TemplateLibraryConnectorSettings.LoadFromList(Sample.List("http://localhost/sites/templates", "Presentations")));

            TemplateLibraryConnectorSettings.SaveToList(list, new TemplateLibraryConnectorSettings { Enabled = true, DescriptionFieldName = "Notes", WebId = "w", TemplateListId = "l" });
            var settings = TemplateLibraryConnectorSettings.LoadFromList(list);
            Assert.Equal(new object[] { true, "Notes", "w", "l" }, new object[] { settings.Enabled, settings.DescriptionFieldName, settings.WebId, settings.TemplateListId });
        }

        [Fact]
        public void MenuEntriesGetAnImageUnderLayoutsAndEitherAUrlOrAScript()
        {
            // A null image falls back to MenuNewItem.gif under /_layouts/images, a bare file name
            // is put in that folder, and a path starting with "/" is kept as given.
            Assert.Equal("/_layouts/images/MenuNewItem.gif", SubMenuTemplateExtensions.CreateMenuItem("a", "A", "", SPBasePermissions.EmptyMask, PermissionContext.CurrentSite, null, null, "go()").ImageUrl);
            Assert.Equal("/_layouts/images/lg_icdotx.gif", SubMenuTemplateExtensions.CreateSubMenu("b", "B", "lg_icdotx.gif", "").ImageUrl);
            Assert.Equal("/images/x.gif", SubMenuTemplateExtensions.CreateMenuItem("c", "C", "", SPBasePermissions.EmptyMask, PermissionContext.CurrentSite, "/images/x.gif", null, "go()").ImageUrl);
            Assert.Equal("/_layouts/images/MenuNewItem.gif", SubMenuTemplateExtensions.CreateSubMenu("d", "D", null, "").ImageUrl);

            // An empty navigate URL leaves the script as the action; a non-empty URL replaces the
            // script, which is then null.
            var script = SubMenuTemplateExtensions.CreateMenuItem("e", "E", "", SPBasePermissions.EmptyMask, PermissionContext.CurrentSite, null, "", "go()");
            Assert.Equal(new[] { "go()", null }, new[] { script.ClientOnClickScript, script.ClientOnClickNavigateUrl });
            var link = SubMenuTemplateExtensions.CreateMenuItem("f", "F", "", SPBasePermissions.EmptyMask, PermissionContext.CurrentSite, null, "/x.aspx", "go()");
            Assert.Equal(new[] { null, "/x.aspx" }, new[] { link.ClientOnClickScript, link.ClientOnClickNavigateUrl });
        }

        [Fact]
        public void MenusAreBuiltAndEnumeratedInOrder()
        {
            var menu = new NewMenu();
            var templates = menu.AddSubMenu("t", "Templates", null, "");
            // Inserting at 0 puts Start before the Templates submenu added first, just as Zero
            // goes before One.
            menu.AddSubMenuAt(0, "s", "Start", null, "");
            templates.AddMenuItem("1", "One", null, "", "", "one()");
            templates.AddMenuItemAt(0, "0", "Zero", null, "", "", "zero()");
            // Inner is nested in Folder, so Templates enumerates only Folder: each enumeration
            // gives the direct children of one kind, items and submenus apart.
            templates.AddSubMenuAt(0, "f", "Folder", null, "").AddSubMenu("g", "Inner", null, "");

            Assert.Equal(new[] { "Start", "Templates" }, menu.EnumSubMenus().Select(m => m.Text));
            Assert.Empty(menu.EnumMenuItems());
            Assert.Equal(new[] { "Zero", "One" }, templates.EnumMenuItems().Select(m => m.Text));
            Assert.Equal(new[] { "Folder" }, templates.EnumSubMenus().Select(m => m.Text));
        }

        [Fact]
        public void SplitMenuFixIsRegisteredForEachNewMenuOfThePageAndSkipsPartsWithoutOne()
        {
            var page = new Page();
            // The first part has no NewMenu and must be passed over without error; the other two
            // each get a menu below them.
            var parts = new[] { new ListViewWebPart { ID = "noMenu" }, new ListViewWebPart { ID = "first" }, new ListViewWebPart { ID = "second" } };
            foreach (var part in parts)
                page.Controls.Add(part);
            ((Control)parts[1]).Controls.Add(new NewMenu());
            ((Control)parts[2]).Controls.Add(new NewMenu());

            foreach (var part in parts)
                ListViewBugFixes.FixSplitMenuJavaScriptBug(part);
            // Each key is "ListViewBugFixes" followed by the ClientID of that menu's MenuControl,
            // so two menus on one page get two scripts.
            Assert.All(parts.Skip(1), part => Assert.True(page.ClientScript.IsStartupScriptRegistered(typeof(ListViewBugFixes), "ListViewBugFixes" + part.FindChildByType<NewMenu>().MenuControl.ClientID)));
        }

        [Fact]
        public void ChildrenAreFoundAtAnyDepth()
        {
            var root = new Panel();
            var inner = new Panel();
            var label = new Label { ID = "deep" };
            root.Controls.Add(new Literal());
            root.Controls.Add(inner);
            inner.Controls.Add(label);

            // The label sits one level down, behind a Literal sibling, so the search must descend
            // into children; a missing type or match gives null.
            Assert.Same(label, root.FindChildByType<Label>());
            Assert.Null(root.FindChildByType<TextBox>());
            Assert.Same(label, root.FindChildMatching(control => control.ID == "deep"));
            Assert.Null(root.FindChildMatching(control => control.ID == "none"));
        }

        [Fact]
        public void GreedyAppendOverlapsTheEndWithTheStart()
        {
            Assert.Equal("http://host/sites/abc/Docs/Sub", "http://host/sites/abc".GreedyAppend("/sites/abc/Docs/Sub", false));
            Assert.Equal("/Docs/Sub", "http://host/sites/abc".GreedyAppend("/sites/abc/Docs/Sub", true));
            // With no overlap the strings are simply joined, and true gives the whole second
            // string.
            Assert.Equal("http://host/Docs", "http://host".GreedyAppend("/Docs", false));
            Assert.Equal("/Docs", "http://host".GreedyAppend("/Docs", true));
        }

        [Fact]
        public void ForEachVisitsEveryWebPart()
        {
            var parts = new WebPart[] { new ListViewWebPart(), new ListViewWebPart() };
            var visited = new List<WebPart>();
            // Both parts must be visited, in the order the collection holds them.
            new WebPartCollection(parts).ForEach(visited.Add);
            Assert.Equal(parts, visited);
        }
    }
}
