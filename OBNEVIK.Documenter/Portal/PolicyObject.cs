/*
 * Holds one portal resource's type, identifier and attribute name/value pairs, and renders them as
 * a PolicyObject element with one Attribute child per pair.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace OBNEVIK.Documenter.Portal
{
    public class PolicyObject
    {
        public string ObjectType { get; set; }
        public string ObjectIdentifier { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Keyed by attribute name with the default case-sensitive comparer.
        /// </summary>
        public Dictionary<string, string> Attributes { get; set; }

        public PolicyObject( )
        {
            this.Attributes = new Dictionary<string, string>( );
        }

        public XElement GetContent( )
        {
            // A null attribute value makes the XAttribute constructor throw.
            return new XElement( "PolicyObject",
                new XElement( "ObjectType", ObjectType ),
                new XElement( "ObjectIdentifier", ObjectIdentifier ),
                Attributes
                .Select( attr => new XElement( "Attribute",
                    new XAttribute( "Name", attr.Key ),
                    new XAttribute( "Value", attr.Value ) ) ) );
        }

    }
}
