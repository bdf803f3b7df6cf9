/*
 * Converts objects to and from XML. Serialise wraps the object in an XmlSerializerSection element
 * whose type attribute records the assembly-qualified type name. Deserialize reads that attribute
 * to load the type and rebuild the object from the first child. The generic pair round-trips plain
 * strings with XmlSerializer. The data-contract pair writes text with XmlSerializer and reads it
 * with DataContractSerializer.
 */
using System;
using System.Text;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization;

namespace BRIMEBEX.Serialization
{
    /// <summary>
    /// Class for serializing and deserializing to and from an XML string
    /// </summary>
    public static class XmlSerializer
    {
        /// <summary>
        /// Serialize the given object into an XmlNode
        /// </summary>
        /// <param name="value">The object to serialize</param>
        /// <returns>An XmlNode representing the serialized object</returns>
        public static XmlNode Serialise(object value)
        {
            System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(value.GetType());

            StringWriter sw = new StringWriter(CultureInfo.CurrentUICulture);
            XmlTextWriter w = new XmlTextWriter(sw);
            w.WriteStartElement("XmlSerializerSection");
            // A value of type Shop.Order gives "Shop.Order, " followed by its assembly's full
            // name, so Deserialize can load the type without knowing the assembly in advance.
            w.WriteAttributeString("type", value.GetType().FullName + ", " + value.GetType().Assembly.FullName);

            lock (s)
            {
                s.Serialize(w, value);
            }

            w.WriteEndElement();
            w.Flush();

            XmlDocument d = new XmlDocument();
            d.LoadXml(sw.ToString());
            
            // Returns the wrapper element rather than the serialized object itself; pass it
            // unchanged to Deserialize.
            return d.DocumentElement;
        }

        /// <summary>
        /// Deserialized the given XmlNode into the corresponding object
        /// </summary>
        /// <param name="xmlSerializerSectionNode">An XmlNode representing a serialized object</param>
        /// <returns>The deserialized object</returns>
        public static object Deserialize(XmlNode xmlSerializerSectionNode)
        {
            // Throws if the type attribute is absent or, because throwOnError is true, if the type
            // cannot be loaded.
            string typeName = xmlSerializerSectionNode.Attributes["type"].Value;

            Type t = Type.GetType(typeName, true);

            System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(t);
            object value;

            lock (s)
            {
                // Only the first child is read, so it must be the serialized object, as Serialise
                // produces.
                value = s.Deserialize(new XmlNodeReader(xmlSerializerSectionNode.ChildNodes[0]));
            }
            
            return value;
        }

        public static string Serialize<T>(T objectToSerialize) 
        {
            System.Xml.Serialization.XmlSerializer xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            StringWriter writer = new StringWriter();
            // The StringWriter is UTF-16, so the XML declaration in the result names utf-16.
            xmlSer.Serialize(writer, objectToSerialize);
            return writer.GetStringBuilder().ToString();
        }

        public static T Deserialize<T>(string xmlString) 
        {
            System.Xml.Serialization.XmlSerializer xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            return (T)xmlSer.Deserialize(new StringReader(xmlString));
        }

        public static string SerializeDataContract<TEntity>(TEntity entity)
        {
            StringBuilder sb = new StringBuilder();
            StringWriter stringWriter = new StringWriter(sb);
            XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);

            System.Runtime.Serialization.DataContractSerializer ser = new System.Runtime.Serialization.DataContractSerializer(typeof(TEntity));

            XmlWriter xmlWriter = XmlWriter.Create(xmlTextWriter);
            XmlDictionaryWriter writer = XmlDictionaryWriter.CreateDictionaryWriter(xmlWriter);

            ser.WriteObject(writer, entity);
            writer.Flush();

            return sb.ToString();
        }


        public static TEntity DeserializeDataContract<TEntity>(string xmlString)
        {
            XmlReader reader = XmlReader.Create(new StringReader(xmlString));
            // Expects the root name and namespace that TEntity's data contract defines.
            System.Runtime.Serialization.DataContractSerializer serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(TEntity));
            return (TEntity)serializer.ReadObject(reader);
        }
    }
}
