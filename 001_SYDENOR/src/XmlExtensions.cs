/*
 * Extension methods that grow an XML tree: each creates a node through the owning document,
 * attaches it to the given parent and returns it, so calls can nest. Overloads with ns create the
 * element in that namespace, and CreateAndAppendMultipleElements does this once per key with a
 * shared prefix.
 */
using System.Collections.Generic;
using System.Xml;

namespace SYDENOR{
    public static class XmlExtensions
    {
        /// <summary>
        /// Appending to the document itself makes the element the root, and XmlDocument refuses a
        /// second root element.
        /// </summary>
        public static XmlElement CreateAndAppendElement(this XmlDocument doc, string name)
        {
            XmlElement child = doc.CreateElement(name);
            doc.AppendChild(child);
            return child;
        }

        public static XmlElement CreateAndAppendElement(this XmlElement parent, string name)
        {
            XmlElement child = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(child);
            return child;
        }

        public static XmlElement CreateAndAppendElement(this XmlElement parent, string name, string ns)
        {
            XmlElement child = parent.OwnerDocument.CreateElement(name, ns);
            parent.AppendChild(child);
            return child;
        }

        public static XmlElement CreateAppendAndSetInnerText(this XmlElement parent, string name, string innerText)
        {
            XmlElement child = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(child);
            // Setting InnerText escapes markup characters instead of parsing them.
            child.InnerText = innerText;
            return child;
        }

        public static XmlElement CreateAppendAndSetInnerText(this XmlElement parent, string name, string ns, string innerText)
        {
            XmlElement child = parent.OwnerDocument.CreateElement(name, ns);
            parent.AppendChild(child);
            child.InnerText = innerText;
            return child;
        }

        public static XmlAttribute CreateAttribute(this XmlElement parent, string name, string value)
        {
            XmlAttribute att = parent.OwnerDocument.CreateAttribute(name);

            att.Value = value;
            // SetAttributeNode replaces any attribute of the same name already on parent.
            parent.SetAttributeNode(att);
            return att;
        }

        public static List<XmlElement> CreateAndAppendMultipleElements(this XmlElement parent, string[] keys, string ns, string prefix)
        {
            List<XmlElement> elements = new List<XmlElement>();

            foreach (var key in keys)
            {
                var xmlEl = parent.CreateAndAppendElement(key, ns);
                // The prefix is set after creation, and the element keeps the namespace taken from
                // ns.
                xmlEl.Prefix = prefix;
                elements.Add(xmlEl);
            }

            return elements;
        }
    }
}
