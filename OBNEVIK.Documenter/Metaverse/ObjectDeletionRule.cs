/*
 * Holds one metaverse deletion rule, meaning the object type, the rule type and the names of the
 * excluded management agents, and renders it as an ObjectDeletionRule element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace OBNEVIK.Documenter.Metaverse
{
    /// <summary>
    /// What to do when an object is removed from the MA.
    /// </summary>
    public class ObjectDeletionRule
    {
        public string objectType { get; set; }
        public List<string> ExcludeMa { get; set; }
        public string Type { get; set; }

        public XElement GetContent( )
        {
            // ExcludeMa must be set before this call; an empty list gives an empty ExcludeMas
            // element.
            return new XElement( "ObjectDeletionRule",
                new XElement( "ObjectType", objectType ),
                    new XElement( "Type", Type ),
                    new XElement( "ExcludeMas",
                        ExcludeMa.Select( ma => new XElement( "ExcludeMa", ma ) ) ) );
        }
    }
}
