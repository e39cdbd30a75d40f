/*
 * Holds one portal schema object in memory and serializes it to XML, writing its type, its
 * identifier and each attribute pair inside a SchemaObject element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace OBNEVIK.Documenter.Portal
{
    public class SchemaObject
    {
        public string ObjectType { get; set; }

        public string ObjectIdentifier { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public Dictionary<string, string> Attributes { get; set; }

        public SchemaObject()
        {
            Attributes = new Dictionary<string, string>();
        }

        /// <summary>
        /// Return the schema object as XML.
        /// </summary>
        public XElement GetContent()
        {
            // DisplayName and Description are not written. Each dictionary entry becomes an
            // Attribute element with Name and Value XML attributes, in the dictionary's
            // enumeration order.
            return new XElement("SchemaObject",
                new XElement("ObjectType", ObjectType),
                new XElement("ObjectIdentifier", ObjectIdentifier),
                from attr in Attributes
                select new XElement("Attribute",
                    new XAttribute("Name", attr.Key),
                    new XAttribute("Value", attr.Value)));
        }
    }
}
