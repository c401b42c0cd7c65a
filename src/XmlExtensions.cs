/*
 * Sets an attribute on an XML node by creating it in the node's owner document, removing any
 * attribute of the same name first, and then appending the new one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ProcDCP
{
    public static class XmlExtensions
    {
        public static XmlAttribute AddAttribute(this XmlNode node, string name, string value)
        {
            XmlAttribute xAttr = node.OwnerDocument.CreateAttribute(name);
            xAttr.Value = value;
            // Removing the old attribute first means it is replaced rather than duplicated, and
            // the replacement ends up last in the attribute list.
            if (node.Attributes[name] != null)
                node.Attributes.Remove(node.Attributes[name]);
            node.Attributes.Append(xAttr);
            return xAttr;
        }
    }
}
