using System.Xml.Linq;
using System.Xml.Schema;

namespace OBNEVIK.Utils.Xml
{
    /// <summary>
    /// Null-safe reads of elements and attributes, and schema validation of a document.
    /// </summary>
    public static class XmlUtils
    {
        /// <summary>
        /// The value of the named child element, or string.Empty when the child is missing.
        /// </summary>
        public static string GetElementStringValue(XElement parent, XName name)
        {
            return GetElementStringValue(parent.Element(name));
        }

        /// <summary>
        /// The value of the element, or string.Empty when the element is null.
        /// </summary>
        public static string GetElementStringValue(XElement element)
        {
            return element != null ? element.Value : string.Empty;
        }

        /// <summary>
        /// The value of the named attribute, or string.Empty when it is missing; never null.
        /// </summary>
        public static string GetAttributeStringValue(XElement element, XName name)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute != null ? attribute.Value : string.Empty;
        }

        /// <summary>
        /// Validates the document against the XSD file for the namespace; false when the schema
        /// reports any error.
        /// </summary>
        public static bool Validate(XDocument document, XNamespace ns, string schemaFile)
        {
            XmlSchemaSet schemas = new XmlSchemaSet();
            schemas.Add(ns.NamespaceName, schemaFile);

            bool valid = true;
            document.Validate(schemas, (sender, e) => valid &= e.Severity != XmlSeverityType.Error);
            return valid;
        }
    }
}
