/*
 * Builds XmlDocument trees by creating nodes from the owning document and appending them, which
 * UISettingManager uses to write its root/items/item layout. Every AddChildElement overload
 * funnels into the four-argument form, and every AddAttribute overload into the string one, with
 * bools written as 1 or 0.
 */
using System.Xml;

namespace BriroVan.Integration.Agent.UI.FormSettings
{
    public static class XmlHelper
    {
        public static XmlElement AddChildElement(XmlNode parentNode, string childName)
        {
            return AddChildElement(parentNode, childName, null);
        }

        /// <summary>
        /// Passing null for the params array binds it as a null array rather than as one null
        /// element, which the null check in the main overload handles.
        /// </summary>
        public static XmlElement AddChildElement(XmlNode parentNode, string childName, string childInnerText)
        {
            return AddChildElement(parentNode, childName, childInnerText, null);
        }

        public static XmlElement AddChildElement(XmlNode parentNode, string childName, int childInnerText)
        {
            return AddChildElement(parentNode, childName, childInnerText.ToString());
        }

        /// <summary>
        /// Adds a child XmlNode to and XmlNode
        /// </summary>
        /// <param name="parentNode">the parent XmlNode</param>
        /// <param name="childName">the name of the child node</param>
        /// <param name="childInnerText">the inner text of the child node</param>
        /// <param name="attributes">the attributes of the child node, given as name/value pairs</param>
        public static XmlElement AddChildElement(XmlNode parentNode, string childName, string childInnerText, params string[] attributes)
        {
            XmlDocument doc = null;

            // A document has no OwnerDocument, so when the parent is the document itself, it is
            // the factory for the new element.
            if (parentNode is XmlDocument)
            {
                doc = (XmlDocument)parentNode;
            }
            else
            {
                doc = parentNode.OwnerDocument;
            }

            XmlElement childNode = doc.CreateElement(childName);
            if (childInnerText != null)
            {
                childNode.InnerText = childInnerText;
            }
            parentNode.AppendChild(childNode);

            // Attributes come in name/value pairs. For example, id, 7, kind, x gives id="7"
            // kind="x" on the appended element.
            if (attributes != null)
            {
                for (int i = 0; i < attributes.Length; i += 2)
                {
                    XmlAttribute a = doc.CreateAttribute(attributes[i]);
                    a.Value = attributes[i + 1];
                    childNode.Attributes.Append(a);
                }
            }
            return childNode;
        }

        public static void AddAttribute(XmlNode node, string name, string value)
        {
            XmlAttribute attr = node.OwnerDocument.CreateAttribute(name);
            node.Attributes.Append(attr);
            attr.Value = value;
        }

        public static void AddAttribute(XmlNode node, string name, int value)
        {
            AddAttribute(node, name, value.ToString());
        }

        public static void AddAttribute(XmlNode node, string name, bool value)
        {
            // Bools are stored as 1 or 0, not as True or False.
            AddAttribute(node, name, value ? "1" : "0");
        }
    }
}
