/*
 * Wraps common lookups on System.Xml objects: an attribute by exact name, the single node matching
 * a name anywhere in a document, the first direct child with a given name ignoring case, and two
 * text dumps. The lookups report absence through false, null or an empty string instead of
 * throwing.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;

namespace GingerCore
{
    public static class XMLUtils
    {
        /// <summary>
        /// The name comparison is ordinal and case-sensitive and returns the first match;
        /// node.Attributes is null for non-element nodes such as text, so those must not be passed.
        /// </summary>
        public static bool FindAttributeValue(XmlNode node, string attribute, out string result)
        {
            for (int i = 0; i < node.Attributes.Count; i++)
            {
                if (node.Attributes[i].Name.Equals(attribute))
                {
                    result = node.Attributes[i].Value;
                    return true;
                }
            }
            result = null;
            return false;
        }

        public static bool FindDocumentSingleNode(XmlDocument doc, string nodeName, out XmlNode result)
        {
            // A name without a leading "//" gets one, so "Item" becomes "//Item" and matches at
            // any depth; finding no node or more than one returns false.
            string xpathSelection = nodeName;
            if (!nodeName.StartsWith(@"//"))
            {
                xpathSelection = @"//" + nodeName;
            }

            XmlNodeList list = doc.DocumentElement.SelectNodes(xpathSelection);
            if (list.Count != 1)
            {
                result = null;
                return false;
            }

            result = list[0];
            return true;
        }

        /// <summary>
        /// A missing node, several matching nodes and a node with empty text all return an empty
        /// string.
        /// </summary>
        public static string GetDocumentSingleNodeInnerText(XmlDocument doc, string nodeName)
        {
            XmlNode node;
            if (FindDocumentSingleNode(doc, nodeName, out node))
            {
                return node.InnerText;
            }

            return string.Empty;
        }

        public static XmlNode FindFirstChild(XmlNode parentNode, string nodeName)
        {
            foreach (XmlNode childNode in parentNode.ChildNodes)
            {
                if (childNode.Name.Equals(nodeName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return childNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Only the document's top-level nodes, such as the declaration and the root element, are
        /// checked, not their descendants.
        /// </summary>
        public static XmlNode FindFirstChild(XmlDocument doc, string nodeName)
        {
            foreach (XmlNode childNode in doc.ChildNodes)
            {
                if (childNode.Name.Equals(nodeName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return childNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Writes one "name = text" line per node and recurses depth-first, using InnerText for
        /// nodes with children and Value for leaves. Example:
        /// &lt;a&gt;&lt;b&gt;x&lt;/b&gt;&lt;/a&gt; gives "a = x", "b = x" and "#text = x".
        /// </summary>
        static void NodeToPlainText(XmlNode node, StringBuilder sb)
        {
            if (node.ChildNodes.Count == 0)
            {
                sb.Append(node.Name);
                sb.Append(" = ");
                sb.Append(node.Value);
                sb.Append("\r\n");
            }
            else 
            {
                sb.Append(node.Name);
                sb.Append(" = ");
                sb.Append(node.InnerText);
                sb.Append("\r\n");

                foreach (XmlNode cnode in node.ChildNodes)
                {
                    NodeToPlainText(cnode, sb);
                }
            }
        }

        public static string DocumentToPlainText(XmlDocument doc)
        {
            // Only inserts a line break between directly adjacent tags in OuterXml, without
            // indentation, so tags separated by whitespace or text stay on one line.
            return doc.OuterXml.Replace("><", ">\r\n<");
        }
    }
}
