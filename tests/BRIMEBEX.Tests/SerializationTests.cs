/*
 * Round-trip tests for the serialization helpers. They cover the section-node form, which records
 * the type name so it can rebuild the object, the generic string form, the data-contract forms,
 * and GenericXmlSerializerDeserializer, which stamps its own name on the root. Order and
 * PurchaseOrder are the sample payloads, shaped by their attributes.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using BRIMEBEX.Xml;
using Xunit;

namespace BRIMEBEX.Tests
{
    /// <summary>
    /// An empty namespace keeps the data-contract XML free of a default namespace for Order.
    /// </summary>
    [DataContract(Namespace = "")]
    public class Order
    {
        [DataMember] public int Number { get; set; }
        [DataMember] public string Product { get; set; }
    }

    /// <summary>
    /// XmlRoot renames the root element, which is why the expected XML starts with &lt;PO&gt; and
    /// why an &lt;Order&gt; root is rejected.
    /// </summary>
    [XmlRoot("PO")]
    public class PurchaseOrder
    {
        public string Buyer { get; set; }
    }

    public class SerializationTests
    {
        [Fact]
        public void SectionNodeRoundTrip()
        {
            XmlNode node = BRIMEBEX.Serialization.XmlSerializer.Serialise(new Order { Number = 5, Product = "Pen" });
            Assert.Equal("XmlSerializerSection", node.Name);
            // StartsWith is used because the assembly-qualified name carries version and culture
            // parts after the assembly name; Deserialize reads this attribute to know which type
            // to rebuild.
            Assert.StartsWith("BRIMEBEX.Tests.Order, BRIMEBEX.Tests", node.Attributes["type"].Value);
            Order copy = (Order)BRIMEBEX.Serialization.XmlSerializer.Deserialize(node);
            Assert.Equal(5, copy.Number);
            Assert.Equal("Pen", copy.Product);
        }

        [Fact]
        public void GenericPairRoundTrip()
        {
            string xml = BRIMEBEX.Serialization.XmlSerializer.Serialize(new Order { Number = 6, Product = "Ink" });
            // The generated string declares utf-16 encoding.
            Assert.Contains("utf-16", xml);
            Assert.Equal("Ink", BRIMEBEX.Serialization.XmlSerializer.Deserialize<Order>(xml).Product);
        }

        [Fact]
        public void DataContractPairRoundTrip()
        {
            // the library's own contract keeps its default namespace
            string xml = BRIMEBEX.Serialization.XmlSerializer.SerializeDataContract(new BRIMEBEX.BusinessEntity.LookupBE<int>(7, "Cap"));
            BRIMEBEX.BusinessEntity.LookupBE<int> copy = BRIMEBEX.Serialization.XmlSerializer.DeserializeDataContract<BRIMEBEX.BusinessEntity.LookupBE<int>>(xml);
            Assert.Equal(7, copy.ID);
            Assert.Equal("Cap", copy.Name);
        }

        [Fact]
        public void DataContractSerializerRoundTrip()
        {
            string xml = BRIMEBEX.Serialization.DataContractSerializer.Serialize(new Order { Number = 8, Product = "Box" });
            Order copy = BRIMEBEX.Serialization.DataContractSerializer.Deserialize<Order>(xml);
            Assert.Equal(8, copy.Number);
            Assert.Equal("Box", copy.Product);
        }

        [Fact]
        public void GenericXmlSerializerStampsAndReadsBack()
        {
            GenericXmlSerializerDeserializer serializer = new GenericXmlSerializerDeserializer();
            string xml = serializer.SerializeToXml(new PurchaseOrder { Buyer = "Ann" });
            // The output has no XML declaration and no xsi or xsd namespace attributes, and the
            // root gains a serializer attribute naming the class.
            Assert.Equal("<PO serializer=\"BRIMEBEX.Xml.GenericXmlSerializerDeserializer\"><Buyer>Ann</Buyer></PO>", xml);
            Assert.Equal("Ann", serializer.DeserializeFromXml<PurchaseOrder>(xml).Buyer);
            // Input without the serializer stamp is still accepted.
            Assert.Equal("Bob", serializer.DeserializeFromXml<PurchaseOrder>("<PO><Buyer>Bob</Buyer></PO>").Buyer);
            // Assert.Throws needs exactly System.Exception, not a subtype, when the root element
            // does not match.
            Assert.Throws<Exception>(() => serializer.DeserializeFromXml<PurchaseOrder>("<Order><Buyer>Bob</Buyer></Order>"));
            // a type's serializer is built once, not on every call
            Assert.Same(serializer.GetSerializer(typeof(PurchaseOrder)), new GenericXmlSerializerDeserializer().GetSerializer(typeof(PurchaseOrder)));
        }
    }
}
