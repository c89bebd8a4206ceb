/*
 * Serializes objects to compact XML strings with XmlSerializer and reads them back. Serialize
 * writes through a writer that drops the XML declaration and indentation, and registers an empty
 * prefix and namespace so no xmlns attributes are emitted.
 */
using System.Xml.Serialization;
using System.IO;
using System.Xml;

namespace Lorrarex.Lib.Xml
{
	internal sealed class TinyXmlSerializer
	{
		private class TinyXmlWriter: XmlTextWriter
		{
			public TinyXmlWriter(TextWriter w): base(w) {
				this.Formatting = Formatting.None;
			}

			public override void WriteStartDocument()
			{}
		}

		public static T Deserialize<T>(string s) where T:class
		{
			var serializer = new XmlSerializer(typeof(T));

			return serializer.Deserialize(new StringReader(s)) as T;
		}

		public static string Serialize<T>(T o) where T:class
		{
			var namespaces = new XmlSerializerNamespaces();
			namespaces.Add("", "");

			var sw = new StringWriter();
			new XmlSerializer(typeof(T)).Serialize(new TinyXmlWriter(sw), o, namespaces);

			return sw.ToString();
		}
	}
}
