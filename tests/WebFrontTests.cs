/*
 * Runs both parts end to end on the pages the stub server serves, in the browser that WebFront
 * plays. One WebFront is shared by all tests of the class, so settings saved by one test stay in
 * the server for the next. The selector test starts from Project Documents unconfigured and relies
 * on no other test here saving settings for it.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>The jobs as a user runs them, on the pages that the web front serves.</summary>
    public class WebFrontTests : IClassFixture<WebFront>
    {
        private const string SharedDocuments = "/Shared%20Documents/Forms/AllItems.aspx";
        private const string ProjectDocuments = "/projects/Project%20Documents/Forms/AllItems.aspx";
        /// <summary>
        /// Texts of the links on the Library Settings page that lead to each part's settings page.
        /// </summary>
        private const string Part001 = "Template Library Connector settings";
        private const string Part002 = "SmartDocuments template library settings";
        private readonly WebFront _web;

        public WebFrontTests(WebFront web)
        {
            _web = web;
        }

        [Fact]
        public void Part001SettingsPageListsTheHubsDocumentLibraries()
        {
            var settings = _web.OpenSettings(SharedDocuments, Part001);
            Assert.Equal(new[] { "Template Hub", "Contracts", "Presentations" }, settings.Nodes);
        }

        [Fact]
        public void Part001SaveKeepsTheTickedLibrariesAndGoesBackToLibrarySettings()
        {
            var settings = _web.OpenSettings(SharedDocuments, Part001);
            // The names are the posted control names; TreeSourceDocLib_cs_0_0 and _0_1 tick the
            // first two library checkboxes.
            var saved = _web.Submit(settings, "EnableTLC=RadEnableTLCYes", "TextSourceDescField=Description", "TreeSourceDocLib_cs_0_0=on", "TreeSourceDocLib_cs_0_1=on", "BtnSave=Save");

            // Saving answers with a redirect back to Library Settings; both URLs are unescaped
            // before comparing since their escaping may differ.
            Assert.Equal(Uri.UnescapeDataString(_web.Open(SharedDocuments).Link("Library Settings")), Uri.UnescapeDataString(saved.Location));
            Assert.Equal(2, Regex.Matches(_web.OpenSettings(SharedDocuments, Part001).Html, "type=\"checkbox\" checked=\"checked\"").Count);
        }

        [Fact]
        public void SelectorListsTheConnectedLibrariesWithTheirFoldersAndTemplates()
        {
            // The Referer names the Project Documents view the selector is opened from, and what
            // it lists follows that library's settings.
            Func<WebFront.Page> openSelector = () => _web.Open("/projects/_layouts/TemplateLibraryConnector/Selector.aspx", _web.Url + ProjectDocuments);
            Assert.Empty(openSelector().Nodes);
            var noLibraries = new[] { "Template Hub", "No template libraries to list. Either none have been selected for this library, or you do not have access to those selected." };

            // With only Part002 configured, and then with Part001 enabled but no library ticked,
            // the tree shows the hub and the message.
            SaveSmartDocumentsSettings(ProjectDocuments, "Document Templates");
            Assert.Equal(noLibraries, openSelector().Nodes);

            _web.Submit(_web.OpenSettings(ProjectDocuments, Part001), "EnableTLC=RadEnableTLCYes", "TextSourceDescField=Description", "BtnSave=Save");
            Assert.Equal(noLibraries, openSelector().Nodes);

            _web.Submit(_web.OpenSettings(ProjectDocuments, Part001), "EnableTLC=RadEnableTLCYes", "TextSourceDescField=Description", "TreeSourceDocLib_cs_0_0=on", "TreeSourceDocLib_cs_0_1=on", "BtnSave=Save");
            var selector = openSelector();
            // Folders come before the files of their library, as Contracts, Sales, Offer shows,
            // and each file is shown as its name with its title in brackets.
            Assert.Equal(new[] { "Template Hub", "Contracts", "Sales", "Offer.dotx (Offer)", "Agreement.dotx (Agreement)", "Nda.dotx (NDA)", "Presentations", "Pitch.potx (Pitch)" }, selector.Nodes);
            Assert.Contains("title=\"A service agreement\" href=\"javascript:createNewDocumentWithProgID(&#39;" + _web.Url + "/sites/templates/Contracts/Agreement.dotx&#39;", selector.Html);
        }

        [Fact]
        public void Part002SettingsPageShowsTheVisibleDocumentLibrariesOfTheSiteCollection()
        {
            var settings = _web.OpenSettings(ProjectDocuments, Part002);
            // The tree starts at the root web and includes sub webs; unlike Part001's filter it
            // keeps Style Library and Form Templates.
            Assert.Equal(new[] { "Site Content", "Contoso", "Projects", "Project Documents", "Shared Documents", "Document Templates", "Style Library", "Form Templates" }, settings.Nodes);
        }

        [Fact]
        public void Part002SaveNeedsALibraryWhenEnabledAndKeepsTheSelectedOne()
        {
            var refused = _web.Submit(_web.OpenSettings(SharedDocuments, Part002), "EnableTLC=RadEnableTLCYes", "TextSourceDescField=Description", "BtnSave=Save");
            Assert.Contains("Please select a valid Document Library in the tree view.", refused.Html);

            var saved = SaveSmartDocumentsSettings(SharedDocuments, "Document Templates");
            Assert.DoesNotContain("Please select", saved.Html);
            Assert.Contains("font-weight:bold;text-decoration:none;\">Document Templates<", _web.OpenSettings(SharedDocuments, Part002).Html);
        }

        [Fact]
        public void NewMenuOfAConnectedLibraryGetsTheTemplates()
        {
            SaveSmartDocumentsSettings(SharedDocuments, "Document Templates");
            // RootFolder opens the Drafts folder, which the template links must name as where the
            // new document goes.
            var view = _web.Open(SharedDocuments + "?RootFolder=%2FShared%20Documents%2FDrafts");

            var entries = Regex.Matches(view.Html, "/>([^<]*)(?:</a>)? <small>").Cast<Match>().Select(m => m.Groups[1].Value);
            Assert.Equal(new[] { "Templates", "Letters", "Letter", "Invitation", "Director&#39;s Letter", "Memo" }, entries);
            Assert.Contains("onclick=\"javascript:createNewDocumentWithProgID(&#39;" + _web.Url + "/Document Templates/Letters/Letter.dotx&#39;, &#39;" + _web.Url + "/Shared Documents/Drafts&#39;, &#39;SharePoint.OpenDocuments&#39;, false)\"><img src=\"/_layouts/images/lg_icdotx.gif\" alt=\"\" />Letter</a> <small>A formal letter</small>", view.Html);
            Assert.Contains("createNewDocumentWithProgID(&#39;" + _web.Url + "/Document Templates/Letters/Director\\u0027s Letter.dotx&#39;", view.Html);
            Assert.Contains("_t').onmouseover = function(e)", view.Html);
        }

        private WebFront.Page SaveSmartDocumentsSettings(string view, string library)
        {
            var settings = _web.OpenSettings(view, Part002);
            // The tree node's postback argument, "sel|" with digits, is read from the link whose
            // text is the library; posting it as the tree's event selects the node, and a second
            // post on the returned page saves.
            var node = Regex.Match(settings.Html, "&#39;(sel\\|[0-9_]+)&#39;\\)\"[^>]*>" + library + "<").Groups[1].Value;
            var selected = _web.Submit(settings, "__EVENTTARGET=TreeSourceDocLib", "__EVENTARGUMENT=" + node, "EnableTLC=RadEnableTLCYes", "TextSourceDescField=Description");
            return _web.Submit(selected, "EnableTLC=RadEnableTLCYes", "TextSourceDescField=Description", "BtnSave=Save");
        }
    }
}
