/*
 * Converts objects to XML and back with XmlSerializer, and stamps the root element of each output
 * with a serializer attribute naming the concrete class that wrote it. SerializeToXml gets its
 * serializer, namespaces and writer settings from three virtual hooks, so a subclass can change
 * root naming, namespace handling or output format. DeserializeFromXml reads that attribute back,
 * creates the named class from the executing assembly by reflection and uses its GetSerializer for
 * the target type. XML written by a subclass is therefore read with that subclass's rules. XML
 * without the attribute falls back to this base class.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

namespace BRIMEBEX.Xml
{
    /// <summary>
    /// Class to serialize and deserialize a given XML string.
    /// </summary>
    public class GenericXmlSerializerDeserializer
    {
        /// <summary>
        /// The serializers built below, one for each type: a serializer built with overrides is
        /// not cached by the framework, and each one loads an assembly of its own.
        /// </summary>
        private static readonly Dictionary<Type, XmlSerializer> serializers = new Dictionary<Type, XmlSerializer>();

        /// <summary>
        /// Initializes an instance of the XmlSerializer class.
        /// </summary>
        public virtual XmlSerializer GetSerializer(Type objectType)
        {
            lock (serializers)
            {
                XmlSerializer cached;
                if (serializers.TryGetValue(objectType, out cached))
                    return cached;
            }
            // Only attributes declared on the type itself are read (inherit false), so an XmlRoot
            // placed on a base class is ignored.
            object[] objectTypeCustomAttributes = objectType.GetCustomAttributes(typeof(XmlRootAttribute), false);
            XmlAttributeOverrides objectTypeXmlOverrides = new XmlAttributeOverrides();
            XmlAttributes objectTypeXmlAttributes = new XmlAttributes();
            // The root name is the declared XmlRoot ElementName when it is present and non-empty,
            // and otherwise the bare type name: a class Order marked [XmlRoot("PO")] gives <PO>,
            // and without the attribute it gives <Order>.
            objectTypeXmlAttributes.XmlRoot = new XmlRootAttribute(objectTypeCustomAttributes != null && objectTypeCustomAttributes.Length > 0 && !String.IsNullOrEmpty(((XmlRootAttribute)objectTypeCustomAttributes[0]).ElementName) ? ((XmlRootAttribute)objectTypeCustomAttributes[0]).ElementName : objectType.Name);
            objectTypeXmlAttributes.Xmlns = false;
            objectTypeXmlOverrides.Add(objectType, objectTypeXmlAttributes);
            XmlSerializer serializer = new XmlSerializer(objectType, objectTypeXmlOverrides);
            lock (serializers)
            {
                serializers[objectType] = serializer;
            }
            return serializer;
        }

        /// <summary>
        /// Returns an empty XML serializer namespaces.
        /// </summary>
        public virtual XmlSerializerNamespaces GetSerializerNamespaces()
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer from adding the
            // default xsi and xsd declarations to the root element.
            namespaces.Add("", "");
            return namespaces;           
        }

        /// <summary>
        /// Returns an XML writer settings.
        /// </summary>
        public virtual XmlWriterSettings GetSerializerWriterSettings()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            // Without the declaration the string is a bare element, which XElement.Load below
            // reparses directly.
            settings.OmitXmlDeclaration = true;
            return settings;
        }

        /// <summary>
        /// Serializes an object to XML.
        /// </summary>
        public string SerializeToXml(object objectToSerialize)
        {
            // A null argument throws here, before any writer is created.
            Type objectType = objectToSerialize.GetType();
            XmlSerializer serializer = this.GetSerializer(objectType);
            XmlWriterSettings settings = this.GetSerializerWriterSettings();

            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(new StringWriter(sb), settings))
            {
                XmlSerializerNamespaces namespaces = this.GetSerializerNamespaces();
                // A subclass can return null from GetSerializerNamespaces to keep the serializer's
                // default namespace declarations.
                if (namespaces == null)
                {
                    serializer.Serialize(writer, objectToSerialize);
                }
                else
                {
                    serializer.Serialize(writer, objectToSerialize, namespaces);
                }
                // Flushing before the writer is disposed makes sure the StringBuilder holds the
                // whole element before it is reparsed.
                writer.Flush();
            }

            // Adding a processing attribute to the root node to track the serializer.
            #region Root Attribute Functionality
            System.Xml.Linq.XElement xe = System.Xml.Linq.XElement.Load(new StringReader(sb.ToString()));
            // The value is the runtime type's full name, so a subclass records itself, and
            // DeserializeFromXml later creates that same class.
            xe.Add(new System.Xml.Linq.XAttribute("serializer", this.GetType().FullName));
            sb = new StringBuilder();
            // The element is saved again with the same settings, so the final output still has no
            // XML declaration.
            using (XmlWriter writer = XmlWriter.Create(new StringWriter(sb), settings))
            {
                xe.Save(writer);
                writer.Flush();
            }
            #endregion 

            return sb.ToString();
        }

        /// <summary>
        /// Deserializes an XML string to an object.
        /// </summary>
        public TObjectType DeserializeFromXml<TObjectType>(string xml) where TObjectType : class, new()
        {
            // The serializer named in the root attribute, which defaults to GenericXmlSerializerDeserializer
            // when no attribute is present, overrides the general behavior below.

            #region Root Attribute Override Functionality
            string serializerType = null;
            // The input is parsed twice: once here as an XElement to read the serializer
            // attribute, and again below by XmlSerializer.
            System.Xml.Linq.XElement xe = System.Xml.Linq.XElement.Load(new StringReader(xml));
            System.Xml.Linq.XAttribute serializerAttribute = xe.Attribute("serializer");
            Type xmlSerializerType = null ;
            if ( serializerAttribute != null && !string.IsNullOrEmpty(serializerAttribute.Value))
            {
                serializerType = serializerAttribute.Value;
                // Assembly.GetType searches only the executing assembly, so the attribute cannot
                // name a serializer class defined in another assembly.
                xmlSerializerType = System.Reflection.Assembly.GetExecutingAssembly().GetType(serializerType);
                if ( xmlSerializerType == null )
                    throw new Exception(string.Format("The serializer type {0} cannot be loaded or was not found in the current assembly {1}", serializerType, System.Reflection.Assembly.GetExecutingAssembly().FullName));
                // Abstract types and types not derived from this class are rejected before
                // Activator runs, so the cast below cannot fail for a type that passes here.
                if ( xmlSerializerType.IsAbstract || !typeof(GenericXmlSerializerDeserializer).IsAssignableFrom(xmlSerializerType) )
                    throw new Exception(string.Format("The serializer type {0} is not a concrete {1} in the current assembly {2}", serializerType, typeof(GenericXmlSerializerDeserializer).FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName));
            }
            else
            {
                xmlSerializerType = typeof(GenericXmlSerializerDeserializer);
                serializerType = xmlSerializerType.FullName;
            }

            // Activator needs a public parameterless constructor on the named class; without one
            // it throws an exception instead of returning null.
            GenericXmlSerializerDeserializer gxs = (GenericXmlSerializerDeserializer)Activator.CreateInstance(xmlSerializerType);
            if ( gxs == null )
                throw new Exception(string.Format("An instance of serializer type {0} cannot be created by the current assembly {1}", serializerType, System.Reflection.Assembly.GetExecutingAssembly().FullName));
            #endregion

         
            Type objectType = typeof(TObjectType);

            // The chosen instance's virtual GetSerializer fixes the expected root name, so it must
            // match the name that the serializing class used.
            XmlSerializer serializer = gxs.GetSerializer(objectType);

            // was the wrong type of XML supplied to be deserialized? it cannot be used to populate the desired object instance
            using (XmlTextReader textReader = new XmlTextReader(new StringReader(xml)))
            {
                // With a null resolver the reader does not fetch external DTDs or entities
                // referenced by the input.
                textReader.XmlResolver = null;

                // CanDeserialize compares the root element with the serializer's expected root:
                // input <Order> fails when TObjectType maps to <PO>.
                if( !serializer.CanDeserialize(textReader) ) 
                    throw new Exception("Cannot deserialize supplied xml to an object of type " + objectType.Name);

                return (TObjectType)serializer.Deserialize(textReader);
            }
        }
    }
}
