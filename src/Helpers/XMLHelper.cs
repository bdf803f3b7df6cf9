/*
 * Edits an XML template loaded from a file or URL and returns the result as a string. Every method
 * finds nodes by XPath in the private document. Overloads that take an index pick that zero-based
 * match from SelectNodes. The class derives from XmlDocument, but all edits go to the inner
 * document, so only ToXmlString reflects them.
 */
using System.Xml;

namespace BRIMEBEX.Helpers
{
    /// <summary>
    /// Class used to manipulate XML stored internally
    /// </summary>
    public class XMLHelper : XmlDocument
    {
        private XmlDocument _xml;

        /// <summary>
        /// Instantiate the XMLHelper object using the supplied location
        /// </summary>
        public XMLHelper(string location)
        {
            _xml = new XmlDocument();
            // With a null resolver, Load does not fetch external DTDs or entities.
            _xml.XmlResolver = null;
            _xml.Load(location);
        }

        /// <summary>
        /// Set a single attribute on a node identified by XPath
        /// </summary>
        public void SetAttribute(string nodeXpath, string attribute, object value)
        {
            XmlNode node = _xml.SelectSingleNode(nodeXpath);
            // Only an existing attribute is changed; a missing attribute stays absent and is not
            // added.
            if (node.Attributes[attribute] != null)
            {
                node.Attributes[attribute].Value = value.ToString();
            }
        }

        /// <summary>
        /// Set an attribute on the specified node
        /// </summary>
        public void SetAttribute(string nodeXpath, int nodeNumber, string attribute, object value)
        {
            XmlNodeList xNodes = _xml.SelectNodes(nodeXpath);
            XmlNode node = xNodes[nodeNumber];
            if (node.Attributes[attribute] != null)
            {
                node.Attributes[attribute].Value = value.ToString();
            }
        }

        /// <summary>        
        /// Add an attribute to the specified node
        /// </summary>
        public void AddAttribute(string nodeXpath, int nodeNumber, string attributeName, object value)
        {                        
            XmlNodeList xNodes = _xml.SelectNodes(nodeXpath);
            XmlNode node = xNodes[nodeNumber];            
            XmlAttribute nodeAttribute = _xml.CreateAttribute(attributeName);
            nodeAttribute.Value = value.ToString();
            // Append adds the attribute, and if an attribute with that name already exists it
            // replaces it.
            node.Attributes.Append(nodeAttribute);
        }

        /// <summary>
        /// Set the single node identified by XPath to the supplied value
        /// </summary>
        public void SetNode(string nodeXpath, object value)
        {
            XmlNode node = _xml.SelectSingleNode(nodeXpath);
            if (node != null)
            {
                // InnerXml parses the value as markup, so text such as <b>x</b> becomes a child
                // element, and a bare < fails to parse.
                node.InnerXml = value.ToString();
            }
        }

        /// <summary>
        /// Set a node
        /// </summary>
        public void SetNode(string nodeXpath, int nodeNumber, object value)
        {
            XmlNodeList xNodes = _xml.SelectNodes(nodeXpath);
            // An index past the last match gives null from the node list, and this check then
            // makes the call do nothing.
            XmlNode node = xNodes[nodeNumber];
            if (node != null)
            {
                node.InnerXml = value.ToString();
            }
        }

        /// <summary>
        /// Remove a node
        /// </summary>
        public void RemoveNode(string nodeXPath, int nodeNumber)
        {
            XmlNodeList xNodes = _xml.SelectNodes(nodeXPath);
            XmlNode node = xNodes[nodeNumber];
            node.ParentNode.RemoveChild(node);
        }

        /// <summary>
        /// Copy a node
        /// </summary>
        public void CopyNode(string nodeXpath, int numberOfNodes)
        {
            for (int i = 0; i < numberOfNodes; i++)
            {
                // Each pass selects the first match again and inserts a deep copy right after it,
                // so numberOfNodes 2 turns one A into A, A, A, with the original first.
                XmlNode xSource = _xml.SelectSingleNode(nodeXpath);
                XmlNode xParent = xSource.ParentNode;
                xParent.InsertAfter(xSource.Clone(), xSource);
            }
        }

        /// <summary>
        /// Return a string of the XML, after all manipulations.
        /// </summary>
        public string ToXmlString()
        {
            // Serializes the whole edited inner document, including every change made through this
            // instance.
            return _xml.InnerXml;
        }

    }
}
