/*
 * Converts an object of type T to an XML string with the framework's DataContractSerializer, and
 * reads such a string back. The class shares that serializer's name, so the fully qualified name
 * is used inside it.
 */
using System.Text;
using System.Xml;
using System.Runtime.Serialization;

namespace BRIMEBEX.Serialization
{
    public class DataContractSerializer
    {
        public static string Serialize<T>(T objectToSerialize)
        {
            System.Runtime.Serialization.DataContractSerializer serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(T));
            StringBuilder sb = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(sb);
            serializer.WriteObject(writer, objectToSerialize);
            // Closing flushes the writer's buffered output into the StringBuilder before it is
            // read.
            writer.Close();
            return sb.ToString();
        }
        public static T Deserialize<T>(string xmlString)
        {
            // The string is encoded as UTF-16 bytes, matching the utf-16 declaration an XmlWriter
            // over a StringBuilder writes.
            System.IO.Stream stream = new System.IO.MemoryStream(System.Text.UnicodeEncoding.Unicode.GetBytes(xmlString));
            XmlReader reader = XmlReader.Create(stream);
            System.Runtime.Serialization.DataContractSerializer serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(T));
            return (T)serializer.ReadObject(reader);
        }
    }
}
