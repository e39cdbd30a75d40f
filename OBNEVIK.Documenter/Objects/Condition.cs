/*
 * Holds one filter test of an attribute against a value with a named operation. It is rendered as
 * a Condition element with three attributes, none of which may be null.
 */
using System;
using System.Xml.Linq;

namespace OBNEVIK.Documenter.Objects
{
    public class Condition
    {
        public string Attribute { get; set; }
        public string Value { get; set; }
        public string Operation { get; set; }

        public XElement GetContent()
        {
            return new XElement("Condition", new XAttribute("Attribute", Attribute), new XAttribute("Value", Value), new XAttribute("Operation", Operation));
        }
    }
}
