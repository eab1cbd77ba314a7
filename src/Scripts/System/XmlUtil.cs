using System.IO;
using System.Xml.Serialization;

namespace QuavoTo
{
    public static class XmlUtil
    {
        public static T DeserializeXml<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
