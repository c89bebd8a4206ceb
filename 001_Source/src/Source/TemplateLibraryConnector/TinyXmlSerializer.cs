/*
 * Turns objects into compact XML strings and back with XmlSerializer. Serialized output has no XML
 * declaration, because the writer's WriteStartDocument does nothing, no indentation and, through
 * the empty namespace mapping, no xmlns attributes. Deserialize reads with the XmlResolver turned
 * off and returns null when the result is not a T.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace TemplateLibraryConnector
{
    internal sealed class TinyXmlSerializer
    {
        private class TinyXmlWriter : XmlTextWriter
        {
            public TinyXmlWriter(TextWriter w) : base(w) { Formatting = Formatting.None; }
            public override void WriteStartDocument() { }
        }

        public static T Deserialize<T>(string s) where T : class
        {
            var x = new XmlSerializer(typeof(T));
            var ob = x.Deserialize(XmlReader.Create(new StringReader(s), new XmlReaderSettings { XmlResolver = null }));
            return ob as T;
        }

        public static string Serialize<T>(T o) where T : class
        {
            var nsSerializer = new XmlSerializerNamespaces();
            nsSerializer.Add("", "");
            var sw = new StringWriter();
            var x = new XmlSerializer(typeof(T));
            x.Serialize(new TinyXmlWriter(sw), o, nsSerializer);
            return sw.ToString();
        }
    }
}
