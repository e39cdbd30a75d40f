/*
 * Records how a source object type is projected into a metaverse object type, and renders the
 * three values as attributes of a ProjectionRule element.
 */
using System.Xml.Linq;

namespace OBNEVIK.Documenter.Objects
{
    public class ProjectionRule
    {
        public string SourceObjectType { get; set; }
        public string MetaverseObjectType { get; set; }
        public string MappingType { get; set; }

        public XElement GetContent( )
        {
            // A null property makes the XAttribute constructor throw.
            return new XElement( "ProjectionRule",
                new XAttribute( "SourceObjectType", SourceObjectType ),
                new XAttribute( "MetaverseObjectType", MetaverseObjectType ),
                new XAttribute( "MappingType", MappingType ) );
        }
    }
}
