/*
 * Holds the template connector options of one list and stores them as a serialized string in the
 * property bag of the list's root folder, under a fixed key.
 */
using Lorrarex.Lib.Xml;
using Microsoft.SharePoint;
using System;

namespace Lorrarex.SharePoint.SmartDocuments
{
    [Serializable]
    public sealed class TemplateLibraryConnectorSettings
    {
        [NonSerialized]
        private const string PROPERTY_KEY = "LORRAREX_TLC_SETTINGS";
        private string _descriptionFieldName;
        private bool _enabled;
        private string _templateListId;
        private string _webId;

        /// <summary>
        /// Returns a new instance on each call, with Enabled false and empty ids. A caller can
        /// change it without affecting later calls.
        /// </summary>
        public static TemplateLibraryConnectorSettings Default
        {
            get
            {
                return new TemplateLibraryConnectorSettings
                {
                    DescriptionFieldName = "Description",
                    TemplateListId = "",
                    WebId = ""
                };
            }
        }

        public string DescriptionFieldName
        {
            get { return _descriptionFieldName; }
            set { _descriptionFieldName = value; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string TemplateListId
        {
            get { return _templateListId; }
            set { _templateListId = value; }
        }

        public string WebId
        {
            get { return _webId; }
            set { _webId = value; }
        }

        /// <summary>
        /// Returns null when nothing has been saved yet; callers then stop or use Default.
        /// </summary>
        public static TemplateLibraryConnectorSettings LoadFromList(SPList list)
        {
            if (!list.RootFolder.Properties.ContainsKey(PROPERTY_KEY))
                return null;

            return TinyXmlSerializer.Deserialize<TemplateLibraryConnectorSettings>(list.RootFolder.Properties[PROPERTY_KEY] as string);
        }

        public static void SaveToList(SPList list, TemplateLibraryConnectorSettings settings)
        {
            // Overwrites any earlier value for the key. Update writes the property bag change
            // back; without it the new value is not saved.
            list.RootFolder.Properties[PROPERTY_KEY] = TinyXmlSerializer.Serialize(settings);
            list.RootFolder.Update();
        }
    }
}
