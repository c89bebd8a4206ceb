/*
 * Per-library settings, kept as compact XML in a property of the list's root folder: LoadFromList
 * reads them and SaveToList writes them. The template hub URL is not part of that XML; it comes
 * from the current web application's properties and falls back to an address given by the caller.
 * WebIds and TemplateListIds are parallel comma-separated lists, and entry i of each names one
 * template library.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace TemplateLibraryConnector
{
    [Serializable]
    public sealed class TemplateLibraryConnectorSettings
    {
        [NonSerialized]
        private const string PROPERTY_KEY = "LORRAREX_TLC_SETTINGS";

        [NonSerialized]
        private const string TemplateLibraryHubUrlKey = "TemplateLibraryConnector.HubUrl";

        /// <summary>
        /// Each read returns a new instance with the connector disabled and empty id lists, so
        /// callers may change it freely.
        /// </summary>
        public static TemplateLibraryConnectorSettings Default
        {
            get
            {
                return new TemplateLibraryConnectorSettings
                {
                    DescriptionFieldName = "Description",
                    TemplateListIds = "",
                    WebIds = ""
                };
            }
        }

        private static SPWebApplication WebApplication
        {
            // SPContext.Current is only set inside a SharePoint request, so hub lookups work only
            // there.
            get { return SPContext.Current.Site.WebApplication; }
        }

        public string GetTemplateHubAddress(string defaultHubaddress)
        {
            return RetrieveTextProperty(TemplateLibraryHubUrlKey, defaultHubaddress);
        }

        public string DescriptionFieldName { get; set; }
        public bool Enabled { get; set; }
        public string TemplateListIds { get; set; }
        public string WebIds { get; set; }

        public static TemplateLibraryConnectorSettings LoadFromList(SPList list)
        {
            // A list that was never saved gives null rather than defaults; callers decide how to
            // treat that.
            if (!list.RootFolder.Properties.ContainsKey(PROPERTY_KEY))
            {
                return null;
            }
            return TinyXmlSerializer.Deserialize<TemplateLibraryConnectorSettings>(list.RootFolder.Properties[PROPERTY_KEY] as string);
        }

        public static void SaveToList(SPList list, TemplateLibraryConnectorSettings settings)
        {
            list.RootFolder.Properties[PROPERTY_KEY] = TinyXmlSerializer.Serialize(settings);
            // The property change persists only after the root folder is updated.
            list.RootFolder.Update();
        }

        private static string RetrieveTextProperty(string key, string defaultValue)
        {
            var value = defaultValue;
            if (WebApplication.Properties.ContainsKey(key))
            {
                var tmpValue = WebApplication.Properties[key].ToString();
                // A stored value that is empty falls back to the default, the same as a missing
                // key.
                if (!string.IsNullOrEmpty(tmpValue)) value = tmpValue;
            }
            return value;
        }
    }
}
