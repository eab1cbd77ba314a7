/*
 * Turns XML text into data: one helper deserialises a whole document into a given type with
 * XmlSerializer, and the other parses it into a DOM and returns the root element only when its
 * name matches, so a caller can check a document's kind before reading it.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace QuavoTo
{
    public static class XmlUtil
    {
        public static T DeserializeXml<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                // Unlike LoadRoot, malformed text throws here rather than giving null, because
                // XmlSerializer wraps the parse error in an InvalidOperationException.
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        // the document's root element when the text is XML with that root, else null
        public static XmlElement LoadRoot(string text, string rootName)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            var doc = new XmlDocument();
            // With no resolver, external DTDs and entities named in the text are not fetched while
            // loading.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(text);
            }
            catch (XmlException)
            {
                return null;
            }
            var root = doc.DocumentElement;
            // Name is the qualified name and is compared case-sensitively, so a root written
            // x:save does not match "save".
            return root != null && root.Name == rootName ? root : null;
        }
    }
}
