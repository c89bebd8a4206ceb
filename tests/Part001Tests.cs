/*
 * Checks the first part's URL helpers, its settings round trip through a list, its hub address
 * lookup and its library filter against the in-memory sample farm. Sample.Request makes a URL the
 * current request so SPContext.Current resolves its web; Sample.List does the same, takes the list
 * and clears the context again. Tests run one at a time because that context and the farm's
 * property bags are shared by the whole process.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using TemplateLibraryConnector;
using Xunit;

namespace Tests
{
    public class Part001Tests
    {
        [Fact]
        public void LibrarySettingsUrlKeepsTheSitePathAndTheQuery()
        {
            // The segments have the form Uri.Segments gives, each ending in a slash; the expected
            // path is made of those before "_layouts/", so with none before it only "/" remains.
            Assert.Equal("/sites/abc/", TemplateLibraryConnectorConfig.GetSiteSegment(new[] { "/", "sites/", "abc/", "_layouts/", "TemplateLibraryConnector/", "TemplateLibraryConnectorConfig.aspx" }));
            Assert.Equal("/", TemplateLibraryConnectorConfig.GetSiteSegment(new[] { "/", "_layouts/", "TemplateLibraryConnector/", "TemplateLibraryConnectorConfig.aspx" }));
            // Scheme, host, port and query are kept; only the part's page below _layouts is
            // swapped for listedit.aspx.
            Assert.Equal("http://host:81/sites/abc/_layouts/listedit.aspx?List=1",
                TemplateLibraryConnectorConfig.GetLibrarySettingsUrl(new Uri("http://host:81/sites/abc/_layouts/TemplateLibraryConnector/TemplateLibraryConnectorConfig.aspx?List=1")));
        }

        [Fact]
        public void SiteUrlIsTakenFromTheLibraryViewOrTheLibrarySettingsPage()
        {
            // The library is given by its title with a space while the URL carries %20, and the
            // RootFolder query must not end up in the site URL.
            Assert.Equal("http://host/sites/abc/", TemplateLibraryConnectorUtility.GetSiteUrlFromLibrary("http://host/sites/abc/Shared%20Documents/Forms/AllItems.aspx?RootFolder=%2Fx", "Shared Documents"));
            Assert.Equal("http://host/sites/abc/", TemplateLibraryConnectorUtility.GetSiteUrlFromListEdit("http://host/sites/abc/_layouts/listedit.aspx?List=1"));
            Assert.Equal("http://host/", TemplateLibraryConnectorUtility.GetSiteUrlFromListEdit("http://host/_layouts/listedit.aspx"));
        }

        [Fact]
        public void DocumentLibraryIsFoundFromItsLowerCasedUrlInTheRootWebAndInSubWebs()
        {
            Sample.Request("http://localhost/_layouts/TemplateLibraryConnector/Selector.aspx");
            // Both URLs are lower-cased and the second carries a query, yet each must still find
            // its library, the second in the projects sub web.
            Assert.Equal("Shared Documents", TemplateLibraryConnectorUtility.GetDocumentLibrary("http://localhost/shared%20documents/").Title);
            Assert.Equal("Project Documents", TemplateLibraryConnectorUtility.GetDocumentLibrary("http://localhost/projects/project%20documents/?rootfolder=x").Title);
        }

        [Fact]
        public void SettingsAreSavedToTheListAndLoadedBack()
        {
            var list = Sample.List("http://localhost/", "Document Templates");
            // Style Library has nothing saved, which must give null rather than default settings.
            Assert.Null(TemplateLibraryConnectorSettings.LoadFromList(Sample.List("http://localhost/", "Style Library")));

            TemplateLibraryConnectorSettings.SaveToList(list, new TemplateLibraryConnectorSettings { Enabled = true, DescriptionFieldName = "Notes", WebIds = "w1,w2", TemplateListIds = "l1,l2" });
            var settings = TemplateLibraryConnectorSettings.LoadFromList(list);
            Assert.True(settings.Enabled);
            Assert.Equal("Notes", settings.DescriptionFieldName);
            // The comma-separated web and list IDs are paired by position into "web|list".
            Assert.Equal(new[] { "w1|l1", "w2|l2" }, TemplateLibraryConnectorUtility.GetSelectedTemplateLibraries(settings));

            // A value that cannot be read makes LoadFromList throw rather than give null as for a
            // list with no settings.
            list.RootFolder.Properties["LORRAREX_TLC_SETTINGS"] = "<unreadable";
            Assert.ThrowsAny<Exception>(() => TemplateLibraryConnectorSettings.LoadFromList(list));
        }

        [Fact]
        public void HubIsTheWebApplicationPropertyElseTheLibrarySite()
        {
            Sample.Request("http://localhost/_layouts/TemplateLibraryConnector/Selector.aspx");
            var properties = SPContext.Current.Site.WebApplication.Properties;
            // The bag belongs to the web application, which lasts for the process, so its value is
            // put back in finally for later tests.
            var hubUrl = properties["TemplateLibraryConnector.HubUrl"];
            Assert.Equal(hubUrl, TemplateLibraryConnectorSettings.Default.GetTemplateHubAddress("http://localhost/"));
            try
            {
                properties["TemplateLibraryConnector.HubUrl"] = "";
                // An empty hub property and a missing one both fall back to the address passed in.
                Assert.Equal("http://localhost/", TemplateLibraryConnectorSettings.Default.GetTemplateHubAddress("http://localhost/"));
                properties.Remove("TemplateLibraryConnector.HubUrl");
                Assert.Equal("http://localhost/", TemplateLibraryConnectorSettings.Default.GetTemplateHubAddress("http://localhost/"));
            }
            finally { properties["TemplateLibraryConnector.HubUrl"] = hubUrl; }
        }

        [Fact]
        public void OnlyVisibleDocumentLibrariesOtherThanSharePointsOwnAreRelevant()
        {
            Sample.Request("http://localhost/");
            var relevant = SPContext.Current.Web.Lists.Where(TemplateLibraryConnectorUtility.IsRelevant).Select(list => list.Title);
            // Style Library, which the root web has too, must be left out, and the order is that
            // of the web's lists.
            Assert.Equal(new[] { "Shared Documents", "Document Templates" }, relevant);
        }
    }
}
